/*
 * Describes one parameter change read from XML: a field name, an operator and a value string, with
 * an optional map operation, random value, population types, conditions and nested effects. The
 * population types are carried as strings through wrapper properties that parse into nullable
 * enums.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

public class ParameterEffect
{
	[XmlAttribute("MapOp")]
	public EMapOp mapOperation { get; set; }

	[XmlElement("Random")]
	public RandomVal random;

	[XmlAttribute("MapReference")]
	public string mapReference { get; set; }

	[XmlAttribute("Target")]
	public EReflectionTarget target { get; set; }

	[XmlAttribute("PopulationFrom")]
	public string popFromString
	{
		get
		{
			if (this.popFrom != null)
			{
				return this.popFrom.ToString();
			}
			return string.Empty;
		}
		// An empty or missing attribute clears popFrom. Any other text must be an exact
		// Country.EPopulationType name, because Enum.Parse throws on an unknown name.
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				this.popFrom = null;
				return;
			}
			this.popFrom = new Country.EPopulationType?((Country.EPopulationType)Enum.Parse(typeof(Country.EPopulationType), value));
		}
	}

	/// <summary>
	/// XmlIgnore keeps this nullable enum out of the XML, and popFromString carries it instead.
	/// </summary>
	[XmlIgnore]
	public Country.EPopulationType? popFrom { get; set; }

	[XmlAttribute("PopulationTo")]
	public string popToString
	{
		get
		{
			if (this.popTo != null)
			{
				return this.popTo.ToString();
			}
			return string.Empty;
		}
		// Uses the same parsing rules as popFromString: empty clears the value, and an unknown
		// name throws.
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				this.popTo = null;
				return;
			}
			this.popTo = new Country.EPopulationType?((Country.EPopulationType)Enum.Parse(typeof(Country.EPopulationType), value));
		}
	}

	[XmlIgnore]
	public Country.EPopulationType? popTo { get; set; }

	[XmlElement("Parameter", typeof(ParameterCondition))]
	public ParameterCondition[] parameters { get; set; }

	[XmlElement("Effect", typeof(ParameterEffect))]
	public ParameterEffect[] effects { get; set; }

	[XmlAttribute("Field")]
	public string fieldName { get; set; }

	[XmlElement("FieldVal")]
	public FieldVal field;

	[NonSerialized]
	public FieldInfo fieldInfo;

	[NonSerialized]
	public PropertyInfo propInfo;

	[XmlAttribute("Op")]
	public ParameterEffect.EOperator op { get; set; }

	[XmlAttribute("Val")]
	public string val { get; set; }

	/// <summary>
	/// SET is 0, so op stays SET when the Op attribute is omitted.
	/// </summary>
	public enum EOperator
	{
		SET,
		PLUS,
		MINUS,
		TIMES,
		DIVIDED_BY
	}
}
