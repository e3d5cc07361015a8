/*
 * Keeps downloaded custom scenarios on disk and loads them. Each scenario lives in a folder named
 * by its numeric id under a fixed directory in the user's local application data, and GetCachedIDs
 * reads those folder names back. Load is a coroutine. It asks CustomScenarioClient for a download
 * or an update request depending on whether _Cache holds the id, then fetches the zip that the
 * JSON reply points to. SaveDownloadedScenario unpacks it, the reply's dateUpdated is recorded in
 * _Cache, and the Scenario built from the folder is passed to the callback. A separate in-memory
 * map holds icon bytes keyed by URL hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public static class CustomScenarioCache
{
	public static HashSet<long> GetCachedIDs()
	{
		HashSet<long> hashSet = new HashSet<long>();
		string directory = GetDirectory();
		if (Directory.Exists(directory))
		{
			string[] directories = Directory.GetDirectories(directory);
			foreach (string path in directories)
			{
				long result = 0L;
				// Folders whose names don't parse as a long are skipped, so stray directories
				// never show up as ids.
				if (long.TryParse(Path.GetFileName(path), out result))
				{
					hashSet.Add((result));
				}
			}
		}
		return hashSet;
	}

	public static void Delete(long scenarioId)
	{
		// Deletes the folder and its files recursively, then forgets the stored update date. The
		// next Load for this id therefore sends a download request instead of an update.
		Directory.Delete(GetPath(scenarioId), true);
		_Cache.Remove(scenarioId);
	}

	public static IEnumerator Load(long scenarioId, Action<Scenario> onLoaded)
	{
		string BasePath = GetPath(scenarioId);
		// _Cache is a static in-memory map, so it only knows ids fetched since startup. A folder
		// already on disk but missing from _Cache is requested in full. If that fetch fails,
		// IsCached stays false and onLoaded receives null.
		bool IsCached = _Cache.ContainsKey(scenarioId);
		UnityWebRequest request = ((!IsCached) ? CustomScenarioClient.MakeDownloadRequest(scenarioId) : CustomScenarioClient.MakeUpdateRequest(scenarioId, _Cache[scenarioId]));
		yield return request.SendWebRequest();
		if (request.isDone && string.IsNullOrEmpty(request.error))
		{
			JSONNode Json = JSON.Parse(request.downloadHandler.text);
			// The reply field read here follows the request kind. An empty or missing URL skips
			// the second fetch, and an id already in _Cache then loads its existing files as they
			// are.
			string zipUrl = (string)Json[(!IsCached) ? "downloadUrl" : "updateUrl"];
			if (!string.IsNullOrEmpty(zipUrl))
			{
				request = UnityWebRequest.Get(zipUrl);
				yield return request.SendWebRequest();
				if (request.isDone && string.IsNullOrEmpty(request.error) && SaveDownloadedScenario(BasePath, request.downloadHandler.data))
				{
					// The date is stored only after the archive yielded at least one file.
					// MakeUpdateRequest sends it back on the next Load.
					_Cache[scenarioId] = (string)Json["dateUpdated"];
					IsCached = true;
				}
			}
		}
		Scenario result = null;
		if (IsCached)
		{
			string scenarioIdStr = scenarioId.ToString();
			result = Scenario.LoadScenario(scenarioIdStr, false, true, BasePath);
			if (result != null)
			{
				result.scenarioInformation.id = scenarioIdStr;
				result.isOfficial = false;
				// Waits one frame at a time until the scenario's iconsLoading count drops to zero
				// or below. The callback therefore receives a scenario whose icons have finished
				// loading.
				while (result.iconsLoading > 0)
				{
					yield return null;
				}
			}
		}
		// onLoaded always runs, and it receives null when nothing could be loaded.
		onLoaded(result);
	}

	public static byte[] GetIcon(string url)
	{
		// Icons are keyed by the URL's string hash, not by the URL itself. The method returns null
		// when nothing is stored under that hash.
		int hashCode = url.GetHashCode();
		if (_IconCache.ContainsKey(hashCode))
		{
			return _IconCache[hashCode];
		}
		return null;
	}

	public static void CacheIcon(byte[] icon, string url)
	{
		_IconCache[url.GetHashCode()] = icon;
	}

	private static bool SaveDownloadedScenario(string BasePath, byte[] zipData)
	{
		bool result = false;
		try
		{
			// CreateDirectory succeeds if the folder already exists. An update therefore unpacks
			// over the old files, overwriting those with the same name and leaving the rest in
			// place.
			Directory.CreateDirectory(BasePath);
			foreach (KeyValuePair<string, byte[]> item in ZipUtils.UnzipFiles(zipData))
			{
				// result becomes true once the archive yields at least one entry, so an empty
				// archive returns false.
				result = true;
				// GetFileName drops any folder part of an entry's name. All files land flat in
				// BasePath, and entries that share a file name overwrite each other.
				File.WriteAllBytes(Path.Combine(BasePath, Path.GetFileName(item.Key)), item.Value);
			}
		}
		catch (IOException ex)
		{
			Debug.LogError("IO error saving custom scenario: " + ex.Message);
		}
		catch (global::ICSharpCode.SharpZipLib.SharpZipBaseException ex2)
		{
			Debug.LogError("Zip error saving custom scenario: " + ex2.Message);
		}
		catch (UnauthorizedAccessException ex3)
		{
			Debug.LogError("Zip error saving custom scenario: " + ex3.Message);
		}
		catch (Exception ex4)
		{
			Debug.LogError("Other exception: " + ex4);
		}
		// Every exception is logged and swallowed, so the caller sees only the bool.
		return result;
	}

	public static string GetDirectory()
	{
		return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Example Studio"), "Plague Inc. Evolved"), "Scenario Cache Mobile");
	}

	public static string GetPath(long scenarioId)
	{
		// A trailing separator is appended, so id 42 gives the cache directory plus "42" and a
		// final separator.
		return Path.Combine(GetDirectory(), scenarioId.ToString()) + Path.DirectorySeparatorChar;
	}

	public static string[] GetLocalFiles(string savename, string extension = ".txt")
	{
		// GetFileName strips directories from savename, so only its last path segment selects the
		// subfolder. The names returned carry no folder part.
		savename = Path.GetFileName(savename);
		string[] fileSystemEntries = Directory.GetFileSystemEntries(Path.Combine(GetDirectory(), savename), "*" + extension);
		for (int i = 0; i < fileSystemEntries.Length; i++)
		{
			fileSystemEntries[i] = Path.GetFileName(fileSystemEntries[i]);
		}
		return fileSystemEntries;
	}

	private static Dictionary<long, string> _Cache = new Dictionary<long, string>();

	private static Dictionary<int, byte[]> _IconCache = new Dictionary<int, byte[]>();
}
