/*
 * Holds the text data of a user-made scenario, plus its user-uploaded icons as PNG bytes, and
 * moves it between disk, binary form and a Scenario object. Data comes in either through
 * DeserialiseScenario, which reads one binary blob, or through LocalLoadExport, which reads a
 * folder of text files and then asks the PNG loader to call AddUserUploadedIcon once per PNG. The
 * iconsLoading countdown and the onIconsLoaded event report when those icon callbacks are done.
 * Icon bytes are decoded into Texture2D objects on demand and cached in m_loadedIcons until
 * Dispose destroys them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class ExportData : IDisposable
{
	public delegate void IconsLoadedEvent();

	/// <summary>
	/// OptionalField lets a binary file written without this field still deserialise, leaving the
	/// field at its default.
	/// </summary>
	[OptionalField]
	public string publishedID;

	[OptionalField]
	public VisibilityStatus visibility;

	public string diseaseDataText;

	public string governmentActionsDataText;

	public string countryDataText;

	public string routeDataText;

	public string scenarioDataText;

	[OptionalField]
	public string govNeuraxDataText;

	[OptionalField]
	public string govNecroaDataText;

	[OptionalField]
	public string govSimianDataText;

	[OptionalField]
	public string govVampireDataText;

	[OptionalField]
	public string govFakeNewsDataText;

	[OptionalField]
	public string govCureDataText;

	[OptionalField]
	public string eventDataText;

	[OptionalField]
	public string aaDataText;

	[OptionalField]
	public Dictionary<string, string> localisationText = new Dictionary<string, string>();

	/// <summary>
	/// Not marked NonSerialized, so the PNG bytes of every uploaded icon are written into and read
	/// back from the binary scenario file.
	/// </summary>
	private Dictionary<string, byte[]> m_userUploadedIcons;

	/// <summary>
	/// Reference count per icon name, kept only in memory: each add of a name raises it and each
	/// remove lowers it, and the bytes go when it reaches zero.
	/// </summary>
	[NonSerialized]
	public Dictionary<string, int> imageCounter;

	/// <summary>
	/// Number of icon callbacks still awaited; LocalLoadExport sets it to the PNG count and each
	/// AddUserUploadedIcon call lowers it.
	/// </summary>
	[NonSerialized]
	public int iconsLoading;

	[NonSerialized]
	private Dictionary<string, Texture2D> m_loadedIcons;

	public event IconsLoadedEvent onIconsLoaded;

	public void ClearCounter()
	{
		if (imageCounter == null)
		{
			imageCounter = new Dictionary<string, int>();
		}
		else
		{
			imageCounter.Clear();
		}
	}

	/// <summary>
	/// The first add of a name stores its PNG bytes with count 1; a later add keeps the first bytes
	/// and only raises the count, so 1 becomes 2. A null icon stores nothing but still counts down
	/// iconsLoading, so a failed load does not hold up onIconsLoaded.
	/// </summary>
	public void AddUserUploadedIcon(string name, Texture2D icon)
	{
		if (m_userUploadedIcons == null)
		{
			m_userUploadedIcons = new Dictionary<string, byte[]>();
		}
		if (imageCounter == null)
		{
			imageCounter = new Dictionary<string, int>();
		}
		if (icon == null)
		{
			Debug.Log("Can't upload a null user icon");
		}
		else if (!m_userUploadedIcons.ContainsKey(name))
		{
			byte[] value = icon.EncodeToPNG();
			m_userUploadedIcons[name] = value;
			imageCounter[name] = 1;
		}
		else
		{
			imageCounter[name] = (imageCounter.ContainsKey(name) ? imageCounter[name] : 1) + 1;
		}
		iconsLoading--;
		// With 3 PNGs the count goes 3, 2, 1, 0 and the event fires on the third call; with no
		// PNGs no callback arrives, so this path never raises it.
		if (iconsLoading < 1 && this.onIconsLoaded != null)
		{
			this.onIconsLoaded();
		}
	}

	public void RemoveUserUploadedIcon(string name)
	{
		if (!string.IsNullOrEmpty(name) && m_userUploadedIcons.ContainsKey(name))
		{
			if (imageCounter == null)
			{
				imageCounter = new Dictionary<string, int>();
			}
			// A name with no count is treated as 1, so one remove deletes its bytes.
			imageCounter[name] = (imageCounter.ContainsKey(name) ? imageCounter[name] : 1) - 1;
			if (imageCounter[name] <= 0)
			{
				Debug.Log("Delete " + name);
				m_userUploadedIcons.Remove(name);
				imageCounter.Remove(name);
			}
		}
	}

	/// <summary>
	/// The 180x180 texture is only a starting size; LoadImage resizes it to the PNG's own size.
	/// Decoded textures are cached by name and reused until Dispose, and null is returned when
	/// there are no icons, the name is unknown or the bytes fail to decode.
	/// </summary>
	public Texture2D TryGetUserUploadedIcon(string named)
	{
		if (m_userUploadedIcons == null)
		{
			return null;
		}
		if (m_loadedIcons == null)
		{
			m_loadedIcons = new Dictionary<string, Texture2D>();
		}
		if (m_loadedIcons.ContainsKey(named))
		{
			return m_loadedIcons[named];
		}
		Texture2D texture2D = null;
		if (HasUserDefinedIcon(named))
		{
			texture2D = new Texture2D(180, 180);
			if (texture2D.LoadImage(m_userUploadedIcons[named]))
			{
				m_loadedIcons[named] = texture2D;
			}
			else
			{
				texture2D = null;
			}
		}
		return texture2D;
	}

	public bool HasUserDefinedIcon(string named)
	{
		if (string.IsNullOrEmpty(named))
		{
			return false;
		}
		return m_userUploadedIcons != null && m_userUploadedIcons.ContainsKey(named);
	}

	/// <summary>
	/// Decodes every stored icon into a new texture on each call; these textures do not go into
	/// m_loadedIcons.
	/// </summary>
	public Dictionary<string, Texture2D> GetCustomIcons()
	{
		if (m_userUploadedIcons == null)
		{
			return null;
		}
		Dictionary<string, Texture2D> dictionary = new Dictionary<string, Texture2D>();
		foreach (KeyValuePair<string, byte[]> userUploadedIcon in m_userUploadedIcons)
		{
			Texture2D texture2D = new Texture2D(100, 100);
			texture2D.LoadImage(userUploadedIcon.Value);
			dictionary[userUploadedIcon.Key] = texture2D;
		}
		return dictionary;
	}

	public Scenario GetScenario()
	{
		// The scenario's title, taken from the parsed scenario text, becomes its filename; each
		// government-actions variant is passed through as raw text.
		return new Scenario
		{
			filename = GetScenarioInformation().scenTitle,
			isOfficial = false,
			scenarioInformation = GetScenarioInformation(),
			routeData = routeDataText,
			countryData = countryDataText,
			actionsData = governmentActionsDataText,
			actionsDataNeurax = govNeuraxDataText,
			actionsDataSimian = govSimianDataText,
			actionsDataVampire = govVampireDataText,
			actionsDataFakeNews = govFakeNewsDataText,
			actionsDataZombie = govNecroaDataText,
			actionsDataCure = govCureDataText,
			localisationText = localisationText,
			customIcons = GetCustomIcons(),
			diseaseData = diseaseDataText,
			eventData = eventDataText,
			aaData = aaDataText
		};
	}

	/// <summary>
	/// Parses scenarioDataText, then attaches the cached custom texture when the scenario's icon
	/// name matches an uploaded icon.
	/// </summary>
	public ScenarioInformation GetScenarioInformation()
	{
		ScenarioInformation scenarioInformation = DataImporter.ImportScenarioInformation(scenarioDataText);
		if (HasUserDefinedIcon(scenarioInformation.scenIcon))
		{
			scenarioInformation.customScenIcon = TryGetUserUploadedIcon(scenarioInformation.scenIcon);
		}
		return scenarioInformation;
	}

	/// <summary>
	/// Destroys only the cached textures from TryGetUserUploadedIcon; the stored PNG bytes stay, so
	/// icons can be decoded again later.
	/// </summary>
	public void Dispose()
	{
		if (m_loadedIcons == null)
		{
			return;
		}
		foreach (KeyValuePair<string, Texture2D> loadedIcon in m_loadedIcons)
		{
			UnityEngine.Object.Destroy(loadedIcon.Value);
		}
		m_loadedIcons.Clear();
	}

	/// <summary>
	/// Returns null both when deserialisation throws and when the root object is not an ExportData.
	/// </summary>
	public static ExportData DeserialiseScenario(byte[] data)
	{
		try
		{
			object obj = null;
			using (MemoryStream serializationStream = new MemoryStream(data))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				// The binder rejects any type name outside its list before an object of that type
				// is created.
				binaryFormatter.Binder = new ScenarioBinder();
				obj = binaryFormatter.Deserialize(serializationStream);
			}
			return obj as ExportData;
		}
		catch (Exception message)
		{
			Debug.LogError("Local File Deserialisation Failed:\n" + message);
			return null;
		}
	}

	/// <summary>Lets a scenario file name only ExportData and the types its fields hold.</summary>
	private sealed class ScenarioBinder : SerializationBinder
	{
		private static readonly Type[] allowed = new Type[]
		{
			typeof(ExportData),
			typeof(VisibilityStatus),
			typeof(Dictionary<string, string>),
			typeof(Dictionary<string, byte[]>),
			typeof(KeyValuePair<string, string>),
			typeof(KeyValuePair<string, byte[]>),
			Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[System.String]")
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			// The type is resolved from the name stored in the stream; anything not in the allowed
			// list throws, and the catch in DeserialiseScenario turns that into a null result.
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (Array.IndexOf(allowed, type) < 0)
			{
				throw new SerializationException("A scenario file cannot hold " + typeName);
			}
			return type;
		}
	}

	public static byte[] SerialiseScenario(ExportData export)
	{
		byte[] buffer;
		using (MemoryStream serializationStream = new MemoryStream())
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(serializationStream, export);
			buffer = serializationStream.GetBuffer();
		}
		return buffer;
	}

	/// <summary>
	/// Legacy scenarios are one binary file at the path; other scenarios are a folder of text and
	/// PNG files.
	/// </summary>
	public static ExportData GetFromPath(string folderPath, bool isLegacy)
	{
		ExportData result;
		if (isLegacy)
		{
			result = DeserialiseScenario(File.ReadAllBytes(folderPath));
		}
		else
		{
			result = LocalLoadExport(folderPath);
		}
		return result;
	}

	/// <summary>
	/// Missing files leave their fields null. Icons arrive later through callbacks, so the returned
	/// object may not have its icons yet; callers wait on onIconsLoaded.
	/// </summary>
	private static ExportData LocalLoadExport(string filepath)
	{
		ExportData exportData = new ExportData();
		exportData.scenarioDataText = GetFileData(filepath, "/scenario.txt");
		exportData.countryDataText = GetFileData(filepath, "/countries.txt");
		exportData.diseaseDataText = GetFileData(filepath, "/disease.txt");
		exportData.routeDataText = GetFileData(filepath, "/routes.txt");
		exportData.governmentActionsDataText = GetFileData(filepath, "/govactions_standard.txt");
		exportData.govNeuraxDataText = GetFileData(filepath, "/govactions_neurax.txt");
		exportData.govNecroaDataText = GetFileData(filepath, "/govactions_zombie.txt");
		exportData.govSimianDataText = GetFileData(filepath, "/govactions_simian_flu.txt");
		exportData.govVampireDataText = GetFileData(filepath, "/govactions_vampire.txt");
		exportData.govFakeNewsDataText = GetFileData(filepath, "/govactions_fake_news.txt");
		exportData.govCureDataText = GetFileData(filepath, "/govactions_cure.txt");
		exportData.eventDataText = GetFileData(filepath, "/events.txt");
		exportData.aaDataText = GetFileData(filepath, "/aa.txt");
		// One file per language, named by language code such as "/en.txt" for a code "en"; missing
		// or empty files are left out of the dictionary.
		string[] languages = CLocalisationManager.GetLanguages();
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (string text in languages)
		{
			string fileData = GetFileData(filepath, "/" + CLocalisationManager.GetLanguageCode(text) + ".txt");
			if (!string.IsNullOrEmpty(fileData))
			{
				dictionary[text] = fileData;
			}
		}
		exportData.localisationText = dictionary;
		string[] localFiles = GetLocalFiles(filepath, ".png");
		// Set before any load starts, so callbacks that finish early count down from the full
		// total.
		exportData.iconsLoading = localFiles.Length;
		for (int j = 0; j < localFiles.Length; j++)
		{
			PNGLoader.instance.LocalLoadPNG(localFiles[j], filepath, exportData.AddUserUploadedIcon, -1, -1, TextureFormat.ARGB32);
		}
		return exportData;
	}

	/// <summary>
	/// The name is joined to the path as given, so it must start with the separator.
	/// </summary>
	private static string GetFileData(string filepath, string filename)
	{
		if (File.Exists(filepath + filename))
		{
			StreamReader streamReader = File.OpenText(filepath + filename);
			string result = streamReader.ReadToEnd();
			streamReader.Close();
			return result;
		}
		return null;
	}

	private static string[] GetLocalFiles(string filepath, string extension = ".txt")
	{
		// Returns bare file names, not full paths, because the PNG loader is given the folder
		// separately.
		string[] fileSystemEntries = Directory.GetFileSystemEntries(filepath, "*" + extension);
		for (int i = 0; i < fileSystemEntries.Length; i++)
		{
			fileSystemEntries[i] = Path.GetFileName(fileSystemEntries[i]);
		}
		return fileSystemEntries;
	}
}
