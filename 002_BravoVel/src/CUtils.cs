/*
 * Static helpers for a Unity project that load text data through EncodedResources, format numbers
 * for display, encode and compress strings, pick random values and random points on meshes,
 * convert vectors to and from text, substitute tokens and escape strings. Most methods stand
 * alone. FormatValueToDisplay hands off to FormatNumberWithCommas or to
 * FormatPercentSignificantDigits. GetRandomMeshPoint reuses a static area buffer that grows but
 * never shrinks, so its contents carry over between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

using UnityEngine;

public class CUtils : MonoBehaviour
{
	public static string LoadData(string name)
	{
		TextAsset textAsset = EncodedResources.Load("Data/" + name, typeof(TextAsset)) as TextAsset;
		if (!textAsset)
		{
			Debug.LogError("Could not load: Resources/Data/" + name + " as text asset");
			return null;
		}
		
		// CRLF becomes LF so that callers splitting on '\n' are left with no trailing '\r' on each
		// line.
		return textAsset.text.Replace("\r\n", "\n");
	}

	public static string GetFriendlyTypeName(Type t)
	{
		if (t.IsArray)
		{
			// Recursion handles jagged arrays: int[][] gives the element name "int[]" plus "[]",
			// so "int[][]".
			return GetFriendlyTypeName(t.GetElementType()) + "[]";
		}
		else if (t == typeof(int))
		{
			return "int";
		}
		else if (t == typeof(float))
		{
			return "float";
		}
		else if (t == typeof(long))
		{
			return "long";
		}
		else if (t == typeof(double))
		{
			return "double";
		}
		else if (t == typeof(string))
		{
			return "string";
		}

		// Any other type gives its short Name, with no namespace, so List<int> comes out as
		// "List`1".
		return t.Name;
	}

	/// <summary>
	/// Per-triangle areas, replaced by a larger array when a mesh has more triangles than it holds;
	/// only the first tris.Length / 3 entries belong to the current call.
	/// </summary>
	static float[] triangleAreas = new float[10000];

	public static Vector3 GetRandomMeshPoint(int[] tris, Vector3[] verts)
	{
		// tris is a flat index list with three vertex indices per triangle.
		if (tris.Length < 3)
		{
			Debug.LogError("Invalid mesh For GetRandomMeshPoint, no triangles: " + tris);
			return Vector3.zero;
		}

		if (triangleAreas.Length < tris.Length / 3)
		{
			triangleAreas = new float[tris.Length / 3];
		}

		float totalArea = 0;

		for (int i = 0; i < tris.Length / 3; i++)
		{
			Vector3 p0 = verts[tris[i * 3 + 0]];
			Vector3 p1 = verts[tris[i * 3 + 1]];
			Vector3 p2 = verts[tris[i * 3 + 2]];
			Vector3 d1 = p1 - p0;
			Vector3 d2 = p1 - p2;
			// Half the length of the cross product of two edges that share p1 is the triangle's
			// area.
			triangleAreas[i] = Vector3.Cross(d1, d2).magnitude / 2;
			totalArea += triangleAreas[i];
		}

		int selectedTri = 0;

		// Area-weighted choice: with areas 1 and 3 (total 4) and a random value of 0.5, area
		// starts at 2; it is 1 after triangle 0 and -2 after triangle 1, so triangle 1 is picked,
		// which happens with probability 3/4. If rounding never takes area to zero or below,
		// triangle 0 stays selected.
		float area = UnityEngine.Random.value * totalArea;

		for (int i = 0; i < tris.Length / 3; i++)
		{
			area -= triangleAreas[i];
			if (area <= 0)
			{
				selectedTri = i;
				break;
			}
		}

		// The three random weights, divided by their sum, give a point inside the chosen triangle;
		// forcing c to 1 when a and b are zero keeps the sum above zero.
		float a = UnityEngine.Random.value;
		float b = UnityEngine.Random.value;
		float c = UnityEngine.Random.value;
		if (a == 0.0f && b == 0.0f)
		{
			c = 1.0f;
		}
		return (verts[tris[selectedTri * 3 + 0]] * a + verts[tris[selectedTri * 3 + 1]] * b + verts[tris[selectedTri * 3 + 2]] * c) / (a + b + c);
	}

	/// <summary>
	/// 1234567 gives "1,234,567"; with simplified it keeps the first two digits and zeroes the
	/// rest, so "1200000", then "1,200,000".
	/// </summary>
	public static string FormatNumberWithCommas(long number, bool simplified)
	{
		string str = number.ToString();

		if (simplified && str.Length > 2)
		{
			string formattedTemp = "";
			formattedTemp = str.Substring(0, 2);
			for (int i = 2; i < str.Length; i++)
			{
				formattedTemp += "0";
			}
			str = formattedTemp;
		}

		string formatted = "";
		float floatNum;
		// If the digit string does not parse as a float the result is an empty string.
		if (float.TryParse(str, out floatNum))
		{
			formatted = "";
			string[] numberParts = str.Split('.');
			// Three digits at a time are peeled off the right, each with a comma before it.
			while (numberParts[0].Length > 3)
			{
				int i = numberParts[0].Length - 3;
				formatted = "," + numberParts[0].Substring(i) + formatted;
				numberParts[0] = numberParts[0].Remove(i);
			}
			formatted = numberParts[0] + formatted;
			if (numberParts.Length > 1)
			{
				formatted = formatted + "." + numberParts[1];
			}
		}
		return formatted;
	}

	public static string FormatValueToDisplay(float value, bool showPercentage = false, bool includeSign = false, bool thousandsSeparator = false)
	{
		// Negative values already carry '-', so '+' is only added for values of zero or more.
		string plusString = (!includeSign || value < 0f) ? "" : "+";
		// Separators only matter from 1000 up, where the value is shown whole anyway.
		string displayValueString = thousandsSeparator && Mathf.Abs(value) >= 1000f ? (value < 0f ? "-" : "") + FormatNumberWithCommas((long)Mathf.Round(Mathf.Abs(value)), false) : FormatPercentSignificantDigits(value);
		string percentString = showPercentage ? "%" : "";
		return plusString + displayValueString + percentString;
	}

	public static string FormatPercentSignificantDigits(float rate)
	{
		// Values strictly between -0.01 and 0.01 show as "0". Below 10 in magnitude they keep up
		// to two decimals with trailing zeros dropped, so 3.456 gives "3.46" and 2.5 gives "2.5".
		// Larger values round to whole, so 123.6 gives "124". All three use the current culture.
		if (rate < 0.01f && rate > -0.01f)
		{
			return "0";
		}
		else if (rate < 10f && rate > -10)
		{
			return rate.ToString("##0.##");
		}
		else
		{
			return rate.ToString("###################.");
		}
	}

	public static string Base64Encode(string str)
	{
		// Null or empty input gives null, not an empty string.
		if (String.IsNullOrEmpty(str))
		{
			return null;
		}

		return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
	}

	public static string Base64Encode(byte[] bytes)
	{
		return System.Convert.ToBase64String(bytes);
	}

	public static string Base64Decode(string str)
	{
		// Invalid Base64 makes Convert.FromBase64String throw a FormatException.
		return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(str));
	}

	public static byte[] Base64DecodeBytes(string str)
	{
		return System.Convert.FromBase64String(str);
	}

	public static byte[] Zip(string str)
	{
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
		// The text is turned into UTF-8 bytes before CLZF2.Compress; Unzip undoes this with
		// CLZF2.Decompress and then UTF-8 decoding.
		return CLZF2.Compress(bytes);
	}

	public static string Unzip(byte[] bytes)
	{
		byte[] zipBytes = CLZF2.Decompress(bytes);
		return System.Text.Encoding.UTF8.GetString(zipBytes);
	}

	public static int IntRand(int min, int max)
	{
		// The int overload of Random.Range excludes max, so the +1 makes max inclusive: IntRand(1,
		// 6) gives 1 to 6.
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static float FloatRand(float min, float max)
	{
		return min + (UnityEngine.Random.value * (max - min));
	}

	public static string SerializeVector3(Vector3 pos)
	{
		// Writes "(x,y,z)" using the current culture's float formatting; UnserializeVector3 reads
		// this form.
		return "(" + pos.x + "," + pos.y + "," + pos.z + ")";
	}

	public static string SerializeVector3(Vector3? pos)
	{
		if (pos.HasValue)
		{
			return "(" + pos.Value.x + "," + pos.Value.y + "," + pos.Value.z + ")";
		}

		// No value gives an empty string, which UnserializeNullableVector3 turns back into null.
		return String.Empty;
	}

	public static string SerializeVector4(Vector4 pos)
	{
		return "(" + pos.x + "," + pos.y + "," + pos.z + "," + pos.w + ")";
	}

	public static Vector3? UnserializeNullableVector3(string str)
	{
		if (!String.IsNullOrEmpty(str))
		{
			// Surrounding parentheses are trimmed before splitting. Text that is present but
			// malformed logs an error and gives Vector3.zero, not null.
			string[] parts = str.TrimStart('(').TrimEnd(')').Split(',');

			if (parts.Length != 3)
			{
				Debug.LogError("Invalid vector format: '" + str + "'");
				return Vector3.zero;
			}

			float x;
			if (!float.TryParse(parts[0], out x))
			{
				Debug.LogError("Invalid vector format: '" + str + "'");
				return Vector3.zero;
			}

			float y;
			if (!float.TryParse(parts[1], out y))
			{
				Debug.LogError("Invalid vector format: '" + str + "'");
				return Vector3.zero;
			}

			float z;
			if (!float.TryParse(parts[2], out z))
			{
				Debug.LogError("Invalid vector format: '" + str + "'");
				return Vector3.zero;
			}

			return new Vector3(x, y, z);
		}
		return null;
	}

	public static Vector3 UnserializeVector3(string str)
	{
		// Unlike the nullable version, a null string here throws a NullReferenceException at
		// TrimStart.
		string[] parts = str.TrimStart('(').TrimEnd(')').Split(',');

		if (parts.Length != 3)
		{
			Debug.LogError("Invalid vector format: '" + str + "'");
			return Vector3.zero;
		}

		float x;
		if (!float.TryParse(parts[0], out x))
		{
			Debug.LogError("Invalid vector format: '" + str + "'");
			return Vector3.zero;
		}

		float y;
		if (!float.TryParse(parts[1], out y))
		{
			Debug.LogError("Invalid vector format: '" + str + "'");
			return Vector3.zero;
		}

		float z;
		if (!float.TryParse(parts[2], out z))
		{
			Debug.LogError("Invalid vector format: '" + str + "'");
			return Vector3.zero;
		}

		return new Vector3(x, y, z);
	}

	public static Vector4 UnserializeVector4(string str)
	{
		string[] parts = str.TrimStart('(').TrimEnd(')').Split(',');

		if (parts.Length != 4)
		{
			Debug.LogError("Invalid vector4 format: '" + str + "'");
			return Vector4.zero;
		}

		float x;
		if (!float.TryParse(parts[0], out x))
		{
			Debug.LogError("Invalid vector4 format: '" + str + "'");
			// Vector3.zero converts implicitly to a Vector4 with w of 0.
			return Vector3.zero;
		}

		float y;
		if (!float.TryParse(parts[1], out y))
		{
			Debug.LogError("Invalid vector4 format: '" + str + "'");
			return Vector3.zero;
		}

		float z;
		if (!float.TryParse(parts[2], out z))
		{
			Debug.LogError("Invalid vector4 format: '" + str + "'");
			return Vector3.zero;
		}

		float w;
		if (!float.TryParse(parts[3], out w))
		{
			Debug.LogError("Invalid vector4 format: '" + str + "'");
			return Vector3.zero;
		}

		return new Vector4(x, y, z, w);
	}

	public static string FormatDate(System.DateTime date)
	{
		return date.ToString(CLocalisationManager.systemCulture);
	}

	public static string FormatDateShort(System.DateTime date)
	{
		// Day and month are not zero-padded, so day 5 of month 3 starts "5-3-".
		return date.Day.ToString() + "-" + date.Month.ToString() + "-" + date.Year.ToString();
	}

	/// <summary>
	/// Pins a byte array so that its address stays fixed for native code; the pin lasts until the
	/// finalizer frees the handle, so the object must stay referenced while the pointer is in use.
	/// </summary>
	public class BinaryDataPointer
	{
		public IntPtr pointer;
		public int length;
		public GCHandle handle;

		public BinaryDataPointer(byte[] bytes)
		{
			handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			pointer = handle.AddrOfPinnedObject();
			length = bytes.Length;
		}

		~BinaryDataPointer()
		{
			handle.Free();
		}
	}

	public static BinaryDataPointer GetDataPointer(byte[] bytes)
	{
		return new BinaryDataPointer(bytes);
	}

	public static bool IsValidScenarioText(string text)
	{
		// "0" counts as no text, just like null or empty.
		return !string.IsNullOrEmpty(text) && text != "0";
	}

	/// <summary>
	/// Replaces the i-th occurrence of token with replacements[i]: "a?b?c" with "?" and ["1","2"]
	/// gives "a1b2c". Surplus replacements are ignored and surplus occurrences stay as they are.
	/// </summary>
	public static string ReplaceTokens(string value, string token, string[] replacements)
	{
		int[] indices = new int[replacements.Length];
		int iPrev = -1;
		for (int i = 0; i < replacements.Length; i++)
		{
			indices[i] = value.IndexOf(token, iPrev + 1);
			iPrev = indices[i];
			if (iPrev < 0)
			{
				break;
			}
		}

		string final = "";
		iPrev = 0;
		for (int i = 0; i < indices.Length; i++)
		{
			if (indices[i] < 0)
			{
				break;
			}
			final = final + value.Substring(iPrev, indices[i] - iPrev) + replacements[i];
			iPrev = indices[i] + token.Length;
		}
		final = final + value.Substring(iPrev);
		return final;
	}

	public static List<T> GetEnumList<T>()
	{
		List<T> list = new List<T>();
		// T must be an enum type, or Enum.GetValues throws an ArgumentException.
		foreach (T op in System.Enum.GetValues(typeof(T)))
		{
			list.Add(op);
		}
		return list;
	}

	public static string SanitiseString(string txt)
	{
		if (txt == null)
		{
			return "";
		}

		// CRLF is collapsed first so that it becomes one escaped newline rather than two.
		txt = txt.Replace("\r\n", "\n");
		txt = txt.Replace("\r", "\n");
		txt = txt.Replace("\n", @"\n");
		txt = txt.Replace(@"""", @"\""");

		return txt;
	}

	public static string DesanitiseString(string txt)
	{
		if (txt == null)
		{
			return "";
		}

		// "*ret*" is also taken as a newline marker, besides the escaped form that SanitiseString
		// writes.
		txt = txt.Replace("*ret*", "\n");
		txt = txt.Replace(@"\n", "\n");
		txt = txt.Replace(@"\""", @"""");
		return txt;
	}

	public static string CharacterLimit(string original, int limit, string ending)
	{
		if (original.Length > limit)
		{
			// With limit 10 and ending "...", this keeps 7 characters plus the ending, 10 in all;
			// limit must be at least ending.Length.
			return original.Substring(0, limit - ending.Length) + ending;
		}
		return original;
	}

	public static Color ParseRGBA(string colorStr)
	{
		Color newColor;
		// Expects hex with no leading '#', such as "FF0000" or "FF000080"; text that does not
		// parse gives Color.clear.
		if (ColorUtility.TryParseHtmlString("#" + colorStr, out newColor))
		{
			return newColor;
		}
		return Color.clear;
	}
}
