/*
 * Holds the listing data of one custom scenario and builds it from a SimpleJSON node in FromJson.
 * Strings are copied as they are and the tags array is copied element by element. Dates are parsed
 * with a fixed invariant-culture pattern, and numeric fields use SimpleJSON's As accessors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine;

public class CustomScenarioMetadata
{
	public long Id;

	public string Title;

	public string Description;

	public string IconUrl;

	public string[] Tags;

	public string Author;

	public DateTime DateCreated;

	public DateTime DateUpdated;

	public float Score;

	public int VoteUps;

	public int VoteDowns;

	public bool IsFeatured;

	public string UploadReason;

	public CustomScenarioVisibility Visibility;

	/// <summary>
	/// Parallel to CategoryTagStrings: index i in one list matches index i in the other. Both lists
	/// must keep the same order and length.
	/// </summary>
	public static readonly List<string> CategoryTags = new List<string> {
		"Real Disease", "Horror", "Sci-Fi", "Humour", "Fantasy", "Unusual" };

	public static readonly List<string> CategoryTagStrings = new List<string> {
		"FE_Tag_Real_Disease", "FE_Tag_Horror", "FE_Tag_Scifi", "FE_Tag_Humour", "FE_Tag_Fantasy", "FE_Tag_Unusual" };

	public const string JsonDateFormat = "MM/dd/yyyy HH:mm:ss";

	public static CustomScenarioMetadata FromJson(JSONNode json)
	{
		CustomScenarioMetadata customScenarioMetadata = new CustomScenarioMetadata();
		// long.Parse throws when uniqId is not a number. That exception isn't caught here, unlike
		// the date parsing below, so the whole call fails.
		customScenarioMetadata.Id = long.Parse((string)json["uniqId"]);
		customScenarioMetadata.Title = (string)json["title"];
		customScenarioMetadata.Description = (string)json["description"];
		customScenarioMetadata.IconUrl = (string)json["iconUrl"];
		JSONArray asArray = json["tags"].AsArray;
		customScenarioMetadata.Tags = new string[asArray.Count];
		for (int i = 0; i < asArray.Count; i++)
		{
			customScenarioMetadata.Tags[i] = (string)asArray[i];
		}
		customScenarioMetadata.Author = (string)json["author"];
		string text = (string)json["dateCreated"];
		string text2 = (string)json["dateUpdated"];
		// ParseExact requires the text to match the pattern exactly, including two-digit month,
		// day and hour. An empty value or a failed parse leaves the field at default(DateTime),
		// and a failure is only logged.
		if (!string.IsNullOrEmpty(text))
		{
			try
			{
				customScenarioMetadata.DateCreated = DateTime.ParseExact(text, JsonDateFormat, CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				Debug.LogError("Could not parse DateCreated: '" + text + "' with format 'MM/dd/yyyy HH:mm:ss' " + ex);
			}
		}
		if (!string.IsNullOrEmpty(text2))
		{
			try
			{
				customScenarioMetadata.DateUpdated = DateTime.ParseExact(text2, JsonDateFormat, CultureInfo.InvariantCulture);
			}
			catch (Exception ex2)
			{
				Debug.LogError("Could not parse DateUpdated: '" + text2 + "' with format 'MM/dd/yyyy HH:mm:ss' " + ex2);
			}
		}
		customScenarioMetadata.Score = json["score"].AsFloat;
		customScenarioMetadata.VoteUps = json["voteUps"].AsInt;
		customScenarioMetadata.VoteDowns = json["voteDowns"].AsInt;
		// featured arrives as a number, and any non-zero value counts as featured.
		customScenarioMetadata.IsFeatured = json["featured"].AsInt != 0;
		customScenarioMetadata.UploadReason = (string)json["uploadReason"];
		// The integer is cast to the enum without checking. A value with no named member is kept
		// as a plain number inside the enum.
		customScenarioMetadata.Visibility = (CustomScenarioVisibility)json["visibility"].AsInt;
		return customScenarioMetadata;
	}
}
