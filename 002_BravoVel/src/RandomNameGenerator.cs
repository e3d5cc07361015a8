/*
 * Builds random two-word names from a categorized word list read in Awake. ParseRandomNames groups
 * the entries by NameType. GenerateName rolls a type for each of two slots from weight tables,
 * picks a word for each within a 20-character budget and joins them. The result is also kept in
 * lastRandomName.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RandomNameGenerator : MonoBehaviour
{

    public static RandomNameGenerator instance;
    private IDictionary<NameType, List<string>> names = new Dictionary<NameType, List<string>>();
    /// <summary>
    /// Rows are the two slots and columns are NameType ordinals, so the first slot draws Prefix
    /// 0.3, StartWord 0.5 and BothWord 0.2.
    /// </summary>
    private float[][] wordChances = new float[][] { new float[] { 0.0f, 0.3f, 0.5f, 0.0f, 0.2f, 0.0f }, // First Name
                                        new float[] {   0.0f, 0.0f, 0.0f, 0.3f, 0.2f, 0.5f }, // Last Name
                                     };

    public static string lastRandomName = "";

    public enum NameType
    {
        None,
        Prefix,     // eg. "The Mages"
        StartWord,  // eg. "Megafast"
        Suffix,     // eg. "LPs"
        BothWord,   // eg. "Get"
        EndWord     // eg. "Owned"
    }
	
    void Awake()
    {
        instance = this;

        lastRandomName = "";

        TextAsset myData = EncodedResources.Load("Data/Game/randomnames.txt");

        if (myData == null)
        {
            Debug.LogError("Unable to load random names");
            return;
        }

        ParseRandomNames(myData.text);
    }

    private void ParseRandomNames(string txt)
    {
        names.Clear();

        txt = txt.Replace("\r\n", "\n");
        txt = txt.Replace("\r", "\n");
        string[] lines = txt.Split('\n');
        List<string> currentList = null;
        for (int i = 0; i < lines.Length; ++i)
        {
            string line = lines[i];
            if (line.StartsWith("#") || line.Length <= 1)
                continue;

            // Unindented lines are headers like "Suffix:", and a repeated header replaces that
            // type's earlier list. Indented lines lose their first character.
            if (!line.StartsWith(" ") && line.Length > 0)
            {
                int colonIndex = line.IndexOf(":");
                if (colonIndex < 0)
                    continue;
                string sType = line.Substring(0, colonIndex);
                try
                {
                    NameType type = (NameType)System.Enum.Parse(typeof(NameType), sType);
                    currentList = new List<string>();
                    names[type] = currentList;
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error: " + e);
                }

                continue;
            }

            if (currentList != null)
                currentList.Add(line.Substring(1));
        }
    }

    public string GenerateName()
    {
        NameType[] rolls = new NameType[2];
        for (int j = 0; j < rolls.Length; ++j)
        {
            float sum = 0.0f;
            for (int i = 0; i < wordChances[j].Length; ++i)
            {
                sum += wordChances[j][i];
            }
            // Scale the weight total by a value in [0,1], then subtract weights until the
            // remainder reaches zero. With 0.6, the first slot gives 0.6-0.3=0.3, then 0.3-0.5
            // goes negative, so StartWord is chosen.
            sum *= Random.value;

            for (int i = 0; i < wordChances[j].Length; ++i)
            {
                if (wordChances[j][i] > 0)
                {
                    sum -= wordChances[j][i];
                    if (sum <= 0.0f)
                    {
                        rolls[j] = (NameType)i;
                        break;
                    }
                }
            }
        }

        // Each rolled type needs a section with at least one word that fits, or the lookup or
        // indexing below throws.
        int charLimit = 20;

        List<string> words1 = names[rolls[0]].FindAll(delegate (string str) { return str.Length <= charLimit; });
        string word1 = words1[Random.Range(0, words1.Count)];
        charLimit -= word1.Length;
        // Reserve a character for the space that is used unless a Prefix leads or a Suffix trails,
        // so an 8-letter first word leaves 11.
        if (rolls[0] != NameType.Prefix && rolls[1] != NameType.Suffix)
            charLimit--;

        // If no word that differs from the first fits the remaining budget, the first word alone
        // becomes the name.
        List<string> words2 = names[rolls[1]].FindAll(delegate (string str) { return str.Length <= charLimit && str != word1; });
        if (words2.Count == 0)
        {
            lastRandomName = word1;
            return lastRandomName;
        }
        string word2 = words2[Random.Range(0, words2.Count)];

        string space = "";
        if (rolls[0] != NameType.Prefix && rolls[1] != NameType.Suffix)
            space = " ";
        else
            word2 = word2.Substring(0, 1).ToLowerInvariant() + word2.Substring(1);

        lastRandomName = word1 + space + word2;

        return lastRandomName;
    }
}
