/*
 * Holds sixteen disease stats, each a {min, current, max} row whose index also selects its label
 * and tooltip. Current values can be set as a clamped percentage of the max, set directly, or
 * seeded from a cure data file chosen by diseaseType. Serialize joins the sixteen current values
 * and the type name with colons, and both deserialize methods read them back by position, so the
 * type always sits at index 16. SaveSimulatorValues and LoadSimulatorValues keep that string in
 * PlayerPrefs under a key built from the type name.
 */
using UnityEngine;
using System;
public class DiseaseSimulator
{
    /// <summary>
    /// Chooses both the PlayerPrefs key and the data file that SetSimulatorValuesFromDisease reads.
    /// </summary>
    public Disease.EDiseaseType diseaseType;

    public void SetSimulatorValuePercentage(int index, float percentageValue)
    {
        // The percentage scales the max, not the min-to-max span: for row 0 ({0, 50, 150}), 40
        // gives 60. The clamp acts only below min or above 100 percent; row 2 ({1, 1, 5}) at 10
        // gives 0.5, raised to 1.
        float value = StatValues[index][2] * (percentageValue/100f);
        value = Mathf.Clamp(value, StatValues[index][0], StatValues[index][2]);
        StatValues[index][1] = value;
    }

    /// <summary>
    /// Same scaling and clamp as SetSimulatorValuePercentage, but the result is only returned, not
    /// stored.
    /// </summary>
    public float GetSimulatorValueFromPercentage(int index, float percentageValue)
    {
        return Mathf.Clamp(StatValues[index][2] * (percentageValue / 100f), StatValues[index][0], StatValues[index][2]);
    }

    public void SetSimulatorValueDirect(int index, float value)
    {
        // Not clamped, so values read from the data file may lie outside the row's min and max.
        StatValues[index][1] = value;
    }

    public void SetSimulatorDiseaseType(Disease.EDiseaseType type)
    {
        diseaseType = type;
    }

    public string Serialize()
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < StatValues.Length; i++)
        {
            // Only the current column is written, formatted with the current culture; float.Parse
            // on load also uses the current culture, so the string reads back only under a culture
            // with the same decimal separator. The trailing colon after the type leaves an empty
            // last part after splitting.
            sb.Append(StatValues[i][1]).Append(":");
        }
        sb.Append(diseaseType.ToString()).Append(":");
        return sb.ToString();
    }

    //returns new simulator (used to load files from outside scenario)
    public static DiseaseSimulator Deserialize(string str)
    {
        string[] split = str.Split(':');
        // A new instance starts from the field initializers, so only the current column is
        // replaced and min and max keep their defaults.
        DiseaseSimulator sim = new DiseaseSimulator();
        for (int index = 0; index < sim.StatValues.Length; index++)
        {
            // Needs at least seventeen parts; too few parts, or a part that does not parse as a
            // number, throws.
            sim.StatValues[index][1] = float.Parse(split[index]);
        }
        Disease.EDiseaseType type;
        // If the name matches no enum member, TryParse leaves type at the enum's default value,
        // which is still assigned.
        System.Enum.TryParse(split[16], out type);
        sim.diseaseType = type;
        return sim;
    }

    //edits currrent simulator (used to load saved data)
    public void DeserializeToThis(string str)
    {
        // Same positional format as Deserialize, but overwrites this instance, including
        // diseaseType.
        string[] split = str.Split(':');
        for (int index = 0; index < StatValues.Length; index++)
        {
            StatValues[index][1] = float.Parse(split[index]);
        }
        Disease.EDiseaseType type;
        System.Enum.TryParse(split[16], out type);
        diseaseType = type;
    }

    public void SaveSimulatorValues()
    {
        string serializedValues = Serialize();
        // The key is the type name followed by "simulatorValues", for example
        // "BACTERIAsimulatorValues", so each disease type keeps its own saved set.
        PlayerPrefs.SetString(diseaseType.ToString() + "simulatorValues", serializedValues);
    }

    public void LoadSimulatorValues(Disease.EDiseaseType type)
    {
        string diseaseTypeString = type.ToString();
        // With no saved entry only diseaseType changes, and the current values stay whatever this
        // instance already held.
        if (PlayerPrefs.HasKey(diseaseTypeString + "simulatorValues"))
        {
            string serializedValues = PlayerPrefs.GetString(diseaseTypeString + "simulatorValues");
            DeserializeToThis(serializedValues);
        }
        else
        {
            diseaseType = type;
        }
    }

    public void SetSimulatorValuesFromDisease()
    {
        string diseaseName = "";
        TextAsset text = null;

        // BACTERIA reads from Data/Disease, while the other named types and the default case read
        // a cure.txt inside a scenario folder under Data/OfficialScenarios. The default builds the
        // folder from the lowercased result of CGameManager.GetDiseaseName, so a returned "Name"
        // maps to "cure_name.scenario/cure.txt".
        switch (diseaseType)
        {
            case Disease.EDiseaseType.BACTERIA:
                diseaseName = "cure.txt";
                text = EncodedResources.Load("Data/Disease/" + diseaseName);
                break;
            case Disease.EDiseaseType.BIO_WEAPON:
                diseaseName = "cure_bioweapon.scenario/cure.txt";
                text = EncodedResources.Load("Data/OfficialScenarios/" + diseaseName);
                break;
            case Disease.EDiseaseType.NANO_VIRUS:
                diseaseName = "cure_nanovirus.scenario/cure.txt";
                text = EncodedResources.Load("Data/OfficialScenarios/" + diseaseName);
                break;
            case Disease.EDiseaseType.FROZEN_VIRUS:
                diseaseName = "cure_frozen_virus.scenario/cure.txt";
                text = EncodedResources.Load("Data/OfficialScenarios/" + diseaseName);
                break;
            default:
                string disName = CGameManager.GetDiseaseName(diseaseType);
                diseaseName = "cure_" + disName.ToLower() + ".scenario/cure.txt";
                text = EncodedResources.Load("Data/OfficialScenarios/" + diseaseName);
                break;
        }
        
        if (text != null && text.text != null)
        {
            // CRLF endings become single newlines before splitting, so no carriage return is left
            // at the end of a value.
            string[] lines = text.text.Replace("\r\n", "\n").Split(new[] { '\n' });
            //read every line
            for (int i = 0; i < lines.Length; i++)
            {
                if (!string.IsNullOrEmpty(lines[i]))
                {
                    // Lines starting with '#' are skipped as comments, after empty lines were
                    // skipped.
                    if (lines[i][0] != '#')
                    {
                        int colonIndex = lines[i].IndexOf(':');

                        // The colon must not be the first character and must have at least one
                        // character after it.
                        if (colonIndex > 0 && lines[i].Length > colonIndex + 1)
                        {
                            // The tag starts at index 1, so the first character of each line is
                            // dropped: for "xhot:3" the colon is at 4 and the tag is "hot".
                            string tag = lines[i].Substring(1, colonIndex-1);
                            int length = lines[i].Length - (colonIndex + 1);
                            string valueString = lines[i].Substring(colonIndex + 1, length);
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                float valueFloat = 0;
                                // Parsed with the invariant culture, so a dot is the decimal
                                // separator whatever the device culture; NumberStyles.Float allows
                                // whitespace around the value, and values that fail to parse are
                                // ignored.
                                if (float.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out valueFloat))
                                {
                                    // Tags are matched case-sensitively and untrimmed; unknown
                                    // tags are ignored, and no tag sets rows 2, 14 or 15, so those
                                    // keep their current values.
                                    switch (tag)
                                    {
                                        case "global_infectiousness_max":
                                            SetSimulatorValueDirect(0, valueFloat);
                                            break;
                                        case "global_lethality_max":
                                            SetSimulatorValueDirect(1, valueFloat);
                                            break;
                                        case "air_transmission":
                                            SetSimulatorValueDirect(3, valueFloat);
                                            break;
                                        case "land_transmission":
                                            SetSimulatorValueDirect(4, valueFloat);
                                            break;
                                        case "sea_transmission":
                                            SetSimulatorValueDirect(5, valueFloat);
                                            break;
                                        case "hot":
                                            SetSimulatorValueDirect(6, valueFloat);
                                            break;
                                        case "humid":
                                            SetSimulatorValueDirect(7, valueFloat);
                                            break;
                                        case "arid":
                                            SetSimulatorValueDirect(8, valueFloat);
                                            break;
                                        case "cold":
                                            SetSimulatorValueDirect(9, valueFloat);
                                            break;
                                        case "wealthy":
                                            SetSimulatorValueDirect(10, valueFloat);
                                            break;
                                        case "poor":
                                            SetSimulatorValueDirect(11, valueFloat);
                                            break;
                                        case "urban":
                                            SetSimulatorValueDirect(12, valueFloat);
                                            break;
                                        case "rural":
                                            SetSimulatorValueDirect(13, valueFloat);
                                            break;

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Only the relative name is logged, without the folder prefix.
            Debug.LogError("Tried to load file " + diseaseName + " from encodedResources but either file or contents is null");
        }

    }

    /// <summary>
    /// Each row is {min, current, max}; the middle column is the starting current value and the
    /// only column that Serialize and the deserialize methods touch.
    /// </summary>
    public float[][] StatValues = new float[][] {
        new float[] { 0, 50, 150 },
        new float[] { 0, 1, 50 },
        new float[] { 1, 1, 5 },
        new float[] { 0, 100, 500 },
        new float[] { 0, 100, 500 },
        new float[] { 0, 100, 500 },
        new float[] { 0, 1, 10 },
        new float[] { 0, 1, 20 },
        new float[] { 0, 1, 20 },
        new float[] { 0, 1, 10 },
        new float[] { 0, 1, 10 },
        new float[] { 0, 1, 10 },
        new float[] { 0, 1, 15 },
        new float[] { 0, 1, 15 },
        new float[] { 0.01f, 1, 8 },
        new float[] { 0.01f, 1, 8 }
    };

    /// <summary>
    /// Labels share indices with the StatValues rows.
    /// </summary>
    public string[] statStrings = new string[]
    {
        "Starting Infectivity",
        "Starting Lethality",
        "Infection Duration",
        "Air Transmission Rate",
        "Land Transmission Rate",
        "Sea Transmission Rate",
        "Hot Country Effectiveness",
        "Humid Country Effectiveness",
        "Arid Country Effectiveness",
        "Cold Country Effectiveness",
        "Wealthy Country Effectiveness",
        "Poor Country Effectiveness",
        "Urban Country Effectiveness",
        "Rural Country Effectiveness",
        "Contact Tracing Effectiveness",
        "Quarantine Effectiveness"
    };

    /// <summary>
    /// Tooltips share indices with StatValues and statStrings.
    /// </summary>
    public string[] statToolTips = new string[]
    {
        "Starting infectivity of the disease.",
        "Starting lethality of the disease.",
        "Typical length of time a person can be infected.",
        "Affects ability of disease to spread via plane.",
        "Affects ability of disease to cross land borders.",
        "Affects ability of disease to spread by boat.",
        "Effectiveness of disease in Hot countries.",
        "Effectiveness of disease in Humid countries.",
        "Effectiveness of disease in Arid countries.",
        "Effectiveness of disease in Cold countries.",
        "Effectiveness of disease in Wealthy countries.",
        "Effectiveness of disease in Poor countries.",
        "Effectiveness of disease in Urban countries.",
        "Effectiveness of disease in Rural countries.",
        "Effectiveness of Contact Tracing against the disease.",
        "Effectiveness of Quarantine Measures against the disease."
    };
}
