/*
 * XML data model for a tree of conditions: each node carries typed argument elements, comparison
 * and combination operators, attributes naming a target field, map operations or an event, and
 * nested Cond children. The XmlElement attributes on arguments let elements named after the
 * argument subclasses deserialize into one mixed array. The random, field, literal, eventTrigger
 * and techTrigger properties return the first argument of their subclass, and the event and tech
 * setters replace that argument in place or append one. ToXMLString writes a node and its subtree
 * back to XML text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Reflection;
using System.IO;

public class ParameterCondition
{
    /// <summary>
    /// Logical, arithmetic, comparison, min, max and power operators; this type stores the choice
    /// but does not evaluate it.
    /// </summary>
    public enum ECombinationOp
    {
        NONE,
        AND,
        OR,
        NOT,

        PLUS,
        MINUS,
        MULTIPLY,
        DIVIDE,

        LESS_THAN,
        GREATER_THAN,
        LESS_THAN_OR_EQUAL,
        GREATER_THAN_OR_EQUAL,
        NOT_EQUAL,
        EQUALS,
        MIN,
        MAX,
        POW
    }

    public enum EComparison
    {
        NONE,
        EQUALS,
        LESS_THAN,
        GREATER_THAN,
        LESS_THAN_OR_EQUAL,
        GREATER_THAN_OR_EQUAL,
        NOT_EQUAL,
    }

    /// <summary>
    /// Each XmlElement(typeof(...)) without a name uses the class name as the element name, so a
    /// LiteralVal child becomes a LiteralVal entry, in the order the XML lists them.
    /// </summary>
    [XmlElement(typeof(BaseArgument)), XmlElement(typeof(LiteralVal)), XmlElement(typeof(FieldVal)), XmlElement(typeof(RandomVal)), XmlElement(typeof(EventVal)), XmlElement(typeof(TechVal))]
    public BaseArgument[] arguments;                //Arguments

    [XmlAttribute("Target")]
    public EReflectionTarget target { get; set; }   //objectref related to FieldVal Xmlnode

    [XmlAttribute("Field")]
    public string fieldName { get; set; }           //field related to our condition (not args)

    /// <summary>
    /// fieldInfo, propInfo and targetOb are excluded from XML, so they stay null after
    /// deserialization until set in code.
    /// </summary>
    [XmlIgnore]
    public FieldInfo fieldInfo;

    [XmlIgnore]
    public PropertyInfo propInfo;

    [XmlIgnore]
    public IComparable targetOb;
    
    [XmlAttribute("Comp")]
    public EComparison comparison { get; set; }  //Comparison operator

    [XmlAttribute("CombineOp")]
    public ECombinationOp combinationOperation { get; set; }        //combination operator

    [XmlAttribute("MapOp")]
    public EMapOp mapOperation { get; set; }        //operator used to combine multiple flat disease effects into one (for multiple controled mutation on certain system)

    [XmlAttribute("SumOp")]
    public EMapOp sumOperation { get; set; }        //operator used to combine controlled mutation and stats of the same name  (case/quarantine/vaccines related to GLOBAL if added adds to stat??

    [XmlAttribute("MapReference")]
    public string mapReference { get; set; }        //control mutation name to be used

    [XmlAttribute("EventFired")]        //event who's ref needs to be present in game if equals eventfired other operand is ignored
    public string eventFired { get; set; }

    [XmlAttribute("Val")]               //2 value per arg {FieldVal, RandomVal, State, LiteralVa, TechVal, EventVal}
    public string val { get; set; }

    /// <summary>
    /// Unlike the Conditions wrapper used by the condition holder classes, nested conditions appear
    /// as Cond elements directly inside this node, with no wrapper element.
    /// </summary>
    [XmlElement("Cond", typeof(ParameterCondition))]       //subcondition network
    public ParameterCondition[] parameterConditions { get; set; }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances during
    /// deserialization.
    /// </summary>
    public ParameterCondition()
    {
        
    }

    /// <summary>
    /// Returns null both when arguments is null and when no RandomVal is present.
    /// </summary>
    [XmlIgnore]
    public RandomVal random
    {
        get
        {
            if (arguments != null)
            {
                var arg = arguments.Where(a => a is RandomVal).FirstOrDefault();
                if (arg != null)
                {
                    return arg as RandomVal;
                }
            }
            return null;
        }
    }
    [XmlIgnore]
    public FieldVal field
    {
        get
        {
            if (arguments != null)
            {
                var arg = arguments.Where(a => a is FieldVal).FirstOrDefault();
                if (arg != null)
                {
                    return arg as FieldVal;
                }
            }
            return null;
        }
    }
    [XmlIgnore]
    public LiteralVal literal
    {
        get
        {
            if (arguments != null)
            {
                // Same first-match rule as random and field, written as a loop.
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i] is LiteralVal)
                    {
                        return arguments[i] as LiteralVal;
                    }
                }
            }
            return null;
        }
    }

    [XmlIgnore]
    public EventVal eventTrigger
    {
        get
        {
            if (arguments != null)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i] is EventVal)
                    {
                        return arguments[i] as EventVal;
                    }
                }
            }
            return null;
        }
        // The setter does not check arguments for null; it overwrites the first EventVal in place,
        // or else copies the array into a list, appends, and assigns a new, longer array.
        set
        {
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] is EventVal)
                {
                    arguments[i] = value as EventVal;
                    return;
                }
            }
            var list = new List<BaseArgument>(arguments);
            list.Add(value as EventVal);
            arguments = list.ToArray();
        }
    }

    [XmlIgnore]
    public TechVal techTrigger
    {
        get
        {
            if (arguments != null)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i] is TechVal)
                    {
                        return arguments[i] as TechVal;
                    }
                }
            }
            return null;
        }
        // Same replace-or-append rule as the eventTrigger setter, applied to TechVal.
        set
        {
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] is TechVal)
                {
                    arguments[i] = value as TechVal;
                    return;
                }
            }
            var list = new List<BaseArgument>(arguments);
            list.Add(value as TechVal);
            arguments = list.ToArray();
        }
    }

    /// <summary>
    /// Builds a new XmlSerializer on each call and decodes the bytes as ASCII, so any byte above
    /// 127 becomes '?' in the result.
    /// </summary>
    public string ToXMLString()
    {
        using (var stringwriter = new MemoryStream())
        {
            var serializer = new XmlSerializer(typeof(ParameterCondition));
            serializer.Serialize(stringwriter, this);
            stringwriter.Position = 0;
            return System.Text.Encoding.ASCII.GetString(stringwriter.ToArray());
        }
    }
}

/// <summary>
/// Empty base type; arguments are told apart only by their runtime subclass.
/// </summary>
public abstract class BaseArgument { }

/// <summary>
/// Describes a random range by Min and Max with an IsFloat flag stored as given; no value is rolled
/// here.
/// </summary>
public class RandomVal : BaseArgument
{
    [XmlAttribute("IsFloat")] //minRandom, maxRandom
    public bool isFloat { get; set; }

    [XmlAttribute("Min")]
    public float min { get; set; }

    [XmlAttribute("Max")]
    public float max { get; set; }
}

/// <summary>
/// The literal is kept as a string, with its type named separately in DataType; this type does no
/// conversion.
/// </summary>
public class LiteralVal : BaseArgument
{
    [XmlAttribute("DataType")]      //int, float, bool
    public string dataType { get; set; }

    [XmlAttribute("Val")]
    public string val { get; set; }
}

/// <summary>
/// A field reference that can nest further FieldVal and Random children as repeated elements,
/// forming its own subtree.
/// </summary>
public class FieldVal : BaseArgument
{
    [XmlAttribute("Field")]                 //Name of the field
    public string fieldName { get; set; }

    [XmlAttribute("Op")]                    //Operator to use
    public ParameterEffect.EOperator op { get; set; }

    [XmlAttribute("Target")]
    public EReflectionTarget target { get; set; }

    [XmlAttribute("Val")]
    public string val;

    [XmlAttribute("Reference")]
    public string reference { get; set; }

    [XmlElement("Random")]
    public List<RandomVal> randoms;

    [XmlElement("FieldVal")]
    public List<FieldVal> fields;


    [NonSerialized]
    public FieldInfo fieldInfo;

    [NonSerialized]
    public PropertyInfo propInfo;

}

/// <summary>
/// Tech reference with a triggered flag; its XML attribute names are lowercase, unlike those of the
/// other argument types.
/// </summary>
public class TechVal : BaseArgument
{
    [XmlAttribute("isTriggered")]
    public bool triggered   { get; set; }

    [XmlAttribute("tech")]
    public string techID    { get; set; }
}

/// <summary>
/// Event reference with the same lowercase attribute layout as TechVal.
/// </summary>
public class EventVal : BaseArgument
{
    [XmlAttribute("isTriggered")]
    public bool triggered { get; set; }

    [XmlAttribute("event")]
    public string eventID { get; set; }
}
