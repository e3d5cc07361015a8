/*
 * Maps RPC method names to their positions in a list and back, exposed through a static instance
 * that the most recently awakened component sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetworkRPCCache : MonoBehaviour {
    public List<string> rpcMethodNames;
    public static NetworkRPCCache instance;
    
    public void Awake()
    {
        instance = this;
    }

    public string GetMethodName(int id)
    {
        if(rpcMethodNames.Count > id && id >= 0)
            return rpcMethodNames[id];
        else
            return "";
    }

    public int GetMethodID(string methodName)
    {
        // When a name appears more than once, the first index wins; unknown names give -1.
        if(rpcMethodNames.Contains(methodName))
        {
            return rpcMethodNames.IndexOf(methodName);
        }

        Debug.LogError("Unknown RPC Method: " + methodName);
        return -1;
    }
}
