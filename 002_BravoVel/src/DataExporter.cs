/*
 * Turns objects into indented text by reflecting over public fields, either for one object or for
 * every value in a string-keyed dictionary. Output starts with the section name and separator on
 * its own line, then one name:value line per field. Field values are written with ToString, so
 * every field must be non-null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;
using System.Linq;

public class DataExporter
{
    public static string SerializeData<T>(T obj, string sectionName, string seperator = ":") where T : class, new ()
    {
        // GetFields without binding flags returns only public fields of the runtime type, so
        // properties are not written.
        FieldInfo[] fields = obj.GetType().GetFields();
        string returnVal = "\n";
        string tab = " ";
        string underscore = "_";
        string firstLine = sectionName + seperator + returnVal;
        foreach (FieldInfo fi in fields)
        {
            string nameString = fi.Name;
            // FirstOrDefault yields '\0' when the name has no uppercase letter, and the name is
            // then written unchanged.
            char upperChar = nameString.ToCharArray().FirstOrDefault(o => char.IsUpper(o));
            if (upperChar != '\0')
            {
                int index = nameString.IndexOf(upperChar);
                // Replace lowers every occurrence of that same letter while other capitals stay,
                // so "airTransmissionRate" becomes "air_transmissionRate".
                nameString = nameString.Replace(upperChar, char.ToLower(upperChar));
                nameString = nameString.Insert(index, underscore);
            }
            firstLine += (tab + nameString + seperator + fi.GetValue(obj).ToString() + returnVal);
        }
        return firstLine;
    }

    /// <summary>
    /// Only the values are walked, and keys are not written; field names come from T, not from each
    /// value's runtime type.
    /// </summary>
    public static string SerializeDataHash<T>(Dictionary<string,T> hash,string sectionName, string idVar = "id", string seperator = ":") where T : class, new()
    {
        Type forType = typeof(T);
        var fields = forType.GetFields();

        string returnVal = "\n";
        string tab = " ";
        string underscore = "_";
        string firstLine = sectionName + seperator + returnVal;
        foreach (var item in hash.Values)
        {
            // When T has a public field named by idVar, each entry opens with a blank line and an
            // indented id header, and that field is written again in the loop below.
            FieldInfo idField = forType.GetField(idVar);
            if (idField != null)
            {
                firstLine += (returnVal + tab + idField.GetValue(item).ToString() + seperator + returnVal);
            }
            foreach (FieldInfo fi in fields)
            {
                string nameString = fi.Name;
                char upperChar = nameString.ToCharArray().FirstOrDefault(o => char.IsUpper(o));
                if (upperChar != '\0')
                {
                    int index = nameString.IndexOf(upperChar);
                    nameString = nameString.Replace(upperChar, char.ToLower(upperChar));
                    nameString = nameString.Insert(index, underscore);
                }
                firstLine += (tab + tab + nameString + seperator + fi.GetValue(item).ToString() + returnVal);
            }
        }
        return firstLine;
    }
}
