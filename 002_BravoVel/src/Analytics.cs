/*
 * Awake registers this component as the static instance, copies the options version into ga, logs
 * an OS, processor, graphics and memory summary read from Unity's SystemInfo, and sets the static
 * prefix. The static Event overloads put that prefix and a space before the name and hand it to
 * ga, so they need Awake to have run first.
 */
using UnityEngine;
using System;

public class Analytics : MonoBehaviour {
    public static Analytics instance = null;
    public GoogleAnalytics ga = null;
    void Awake()
    {
        Analytics.instance = this;
        ga.appVersion = COptionsManager.instance.version;
        string systemInfo = "Plague Inc. Evolved Version "+COptionsManager.instance.version + "\n" ;
        systemInfo = systemInfo + "OS: " + SystemInfo.operatingSystem + "\n";
        systemInfo = systemInfo + "Processor: " + SystemInfo.processorType + " Count: " + SystemInfo.processorCount + "\n";
        systemInfo = systemInfo + "Graphics: " + SystemInfo.graphicsDeviceID + "/"+SystemInfo.graphicsDeviceName+"/"+SystemInfo.graphicsDeviceVendor+"/"+SystemInfo.graphicsDeviceVersion+"/"+SystemInfo.graphicsMemorySize + " Shader: "+SystemInfo.graphicsShaderLevel+"\n";
        systemInfo = systemInfo + "Memory: system - " + SystemInfo.systemMemorySize + " graphics - " + SystemInfo.graphicsMemorySize + "\n";
        
        Debug.Log("System Info:\n" + systemInfo);

        os = "PC";
    }
    /// <summary>
    /// With no parameter or value, the name is logged as a screen rather than as an event.
    /// </summary>
    public static void Event(string name, bool addOS = true)
    {
        instance.ga.LogScreen(os + " " + name);
    }
    public static void Event(string name, string param, bool addOS = true)
    {
        instance.ga.LogEvent(os + " " + name, param);
    }
    public static void Event(string name, int val, bool addOS = true)
    {
        instance.ga.LogEventValue(os + " " + name, val);
    }
    private static string os;
}
