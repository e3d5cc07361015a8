/*
 * Static table, built once in the static constructor, that maps screen URI strings to ordered
 * lists of screen names; the progress screen maps to an empty list.
 */
using System.Collections.Generic;

public static class UIFlowData
{
	public static readonly IDictionary<string, IList<string>> ixrevioUIHistoryMap;
	/// <summary>
	/// Returns the same dictionary, so lookups or edits through either name see the same entries;
	/// readonly covers only the field, not its contents.
	/// </summary>
	public static IDictionary<string, IList<string>> aurochUIHistoryMap => ixrevioUIHistoryMap;

	static UIFlowData()
	{
		Dictionary<string, IList<string>> dictionary = new Dictionary<string, IList<string>>();
		dictionary.Add("plagueinc://screen/scenarios", new List<string>
		{
			"Main_Sub_Main",
			"Main_Sub_NewGame",
			"Menu_Sub_Official"
		});
		dictionary.Add("plagueinc://screen/progress", new List<string>());
		dictionary.Add("plagueinc://screen/diseaseSelection", new List<string>
		{
			"Main_Sub_Main",
			"Main_Sub_NewGame",
			"GameSetupScreen"
		});
		dictionary.Add("plagueinc://screen/specialDiseaseSelection", new List<string>
		{
			"Main_Sub_Main",
			"Main_Sub_NewGame",
			"GameSetupScreen"
		});
		dictionary.Add("plagueinc://screen/speedruns", new List<string>
		{
			"Main_Sub_Main",
			"Main_Sub_NewGame",
			"Menu_Sub_Speedrun"
		});
		ixrevioUIHistoryMap = dictionary;
	}
}
