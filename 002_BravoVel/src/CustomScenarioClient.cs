/*
 * Builds the web requests for the custom scenario service. Each method only constructs a GET
 * request and never sends it; CustomScenarioCache.Load sends the download and update ones itself.
 * Query values are appended to fixed endpoint strings, and free-text values are passed through
 * EscapeURL.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

public static class CustomScenarioClient
{
	public const string BaseUrl = "http://s.scenarios.example/plague/scenarios";

	public static UnityWebRequest MakeDownloadRequest(long scenarioId)
	{
		return UnityWebRequest.Get("http://s.scenarios.example/plague/scenarios_download?id=" + scenarioId);
	}

	public static UnityWebRequest MakeUpdateRequest(long scenarioId, string dateUpdated)
	{
		// dateUpdated is the value CustomScenarioCache stored from an earlier reply. It is escaped
		// because it can contain characters such as spaces.
		return UnityWebRequest.Get("http://s.scenarios.example/plague/scenarios_play?id=" + scenarioId + "&dateUpdated=" + UnityWebRequest.EscapeURL(dateUpdated));
	}

	public static UnityWebRequest MakeVoteRequest(long scenarioId, int vote)
	{
		// vote is sent as a plain integer, with no range check.
		return UnityWebRequest.Get("http://s.scenarios.example/plague/scenarios_rate?id=" + scenarioId + "&rating=" + vote);
	}

	public static UnityWebRequest MakeQueryRequest(CustomScenarioBrowserMode mode, int currentPage, int pageSize, string search = null, string category = null, string language = null)
	{
		string text = BaseUrl;
		text = text + "?count=" + pageSize;
		if (!string.IsNullOrEmpty(search))
		{
			text = text + "&search=" + UnityWebRequest.EscapeURL(search);
		}
		// Pages are 1-based, and from is the number of items to skip. Page 3 with a page size of
		// 20 gives from=40, and page 1 or below sends no from at all.
		if (currentPage > 1)
		{
			text = text + "&from=" + (currentPage - 1) * pageSize;
		}
		// The platform value is fixed here and does not depend on the device running the code.
		string text2 = "windows";
		text = text + "&platform=" + text2;
		// A mode other than these three adds no tab parameter.
		switch (mode)
		{
		case CustomScenarioBrowserMode.Featured:
			text += "&tab=featured";
			break;
		case CustomScenarioBrowserMode.New:
			text += "&tab=new";
			break;
		case CustomScenarioBrowserMode.All:
			text += "&tab=all";
			break;
		}
		if (!string.IsNullOrEmpty(category))
		{
			text = text + "&category=" + UnityWebRequest.EscapeURL(category);
		}
		if (!string.IsNullOrEmpty(language))
		{
			text = text + "&language=" + UnityWebRequest.EscapeURL(language);
		}
		return UnityWebRequest.Get(text);
	}

	public static UnityWebRequest MakeFixedListRequest(int currentPage, int pageSize, IEnumerable<long> ids)
	{
		string text = BaseUrl;
		text = text + "?count=" + pageSize;
		if (currentPage > 1)
		{
			text = text + "&from=" + (currentPage - 1) * pageSize;
		}
		text += "&ids=";
		// Ids are joined with commas, and TrimEnd removes the last one, so ids 7 and 9 give
		// ids=7,9. An empty sequence leaves ids= with no value.
		foreach (long id in ids)
		{
			text = text + id + ",";
		}
		text = text.TrimEnd(',');
		return UnityWebRequest.Get(text);
	}
}
