/*
 * Builds random vehicle names from XML loaded through Unity Resources. A pattern is a list of
 * component names, and a component lists text options. Load deserializes the XML and calls
 * Initialise, which indexes the options by component name. Generate picks a random pattern, then a
 * random option for each of its elements, and joins them with spaces. The Boat and Plane
 * generators load during the class's static initialisation.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Text;

[System.Xml.Serialization.XmlRootAttribute("Generator")]
public class VehicleNameGenerator
{
    public class Component
    {
        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public string name;

        public List<Option> Options = new List<Option>();

        public class Option
        {
            [System.Xml.Serialization.XmlAttributeAttribute("text")]
            public string text;
        }
    }

    public class Pattern
    {
        public List<Element> Elements = new List<Element>();

        public class Element
        {
            [System.Xml.Serialization.XmlAttributeAttribute("component")]
            public string component;
        }
    }

    public List<Component> Components = new List<Component>();
    public List<Pattern> Patterns = new List<Pattern>();

    [System.Xml.Serialization.XmlIgnoreAttribute]
    public Dictionary<string, List<Component.Option>> ComponentNames
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute]
    public static VehicleNameGenerator Boat = Load("Data/VehicleNaming/Boat");
    [System.Xml.Serialization.XmlIgnoreAttribute]
    public static VehicleNameGenerator Plane = Load("Data/VehicleNaming/Plane");

    public void Initialise()
    {
        ComponentNames = new Dictionary<string, List<Component.Option>>();
        foreach (var component in Components)
        {
            // A repeated component name replaces the earlier entry.
            ComponentNames[component.name] = component.Options;
        }
    }

    public string Generate()
    {
        var sb = new StringBuilder();
        foreach (var element in Patterns[UnityEngine.Random.Range(0, Patterns.Count)].Elements)
        {
            // An element naming an unknown component throws KeyNotFoundException.
            var options = ComponentNames[element.component];
            var option = options[UnityEngine.Random.Range(0, options.Count)];
            // Each option is followed by a space, so a result looks like "Sea Queen " with a
            // trailing space.
            sb.Append(string.Format("{0} ", option.text));
        }
        return sb.ToString();
    }

    public static VehicleNameGenerator Load(string path)
    {
        TextAsset _xml = Resources.Load(path) as TextAsset;
        // A missing resource gives null here, so Boat or Plane can be null.
        if (_xml == null)
        {
            Debug.LogError("Failed to load name generation xml.");
            return null;
        }

        XmlSerializer serializer = new XmlSerializer(typeof(VehicleNameGenerator));

        using (StringReader reader = new StringReader(_xml.text))
        {
            var instance = serializer.Deserialize(reader) as VehicleNameGenerator;
            instance.Initialise();
            return instance;
        }       
    }
}
