using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A loaded scenario: its description and the data texts that replace the standard ones, in the
/// layout ExportData.LocalLoadExport reads (scenario.txt, countries.txt, disease.txt, routes.txt,
/// govactions_*.txt, events.txt, aa.txt, one localisation file per language code, PNG icons).
/// </summary>
public class Scenario
{
    public string filename;
    public bool isOfficial;
    public ScenarioInformation scenarioInformation;

    public string countryData;
    public string routeData;
    public string diseaseData;
    public string eventData;
    public string aaData;

    public string actionsData;
    public string actionsDataNeurax;
    public string actionsDataSimian;
    public string actionsDataVampire;
    public string actionsDataFakeNews;
    public string actionsDataZombie;
    public string actionsDataCure;

    /// <summary>Localisation file text keyed by language name.</summary>
    public Dictionary<string, string> localisationText = new Dictionary<string, string>();

    /// <summary>Icons shipped with a custom scenario, keyed by file name.</summary>
    public Dictionary<string, Texture2D> customIcons;

    /// <summary>Set for a scenario read from disk, whose icons load after it.</summary>
    private ExportData export;

    /// <summary>Icons of a scenario read from disk that have not finished loading.</summary>
    public int iconsLoading
    {
        get { return export != null ? Mathf.Max(0, export.iconsLoading) : 0; }
    }

    /// <summary>The scenario's own icon, when it ships one under its scen_icon name.</summary>
    public Texture2D customScenarioIcon
    {
        get
        {
            if (scenarioInformation == null)
            {
                return null;
            }
            Texture2D icon;
            if (customIcons != null && !string.IsNullOrEmpty(scenarioInformation.scenIcon) && customIcons.TryGetValue(scenarioInformation.scenIcon, out icon))
            {
                return icon;
            }
            return scenarioInformation.customScenIcon;
        }
    }

    /// <summary>
    /// Loads a scenario. An official one that is not local is read from the resources folder path
    /// (its ScenarioInformation.filePath, e.g. "Data/OfficialScenarios/name.scenario"). Any other
    /// is read from disk: basePath, or path itself when basePath is empty; a folder as the
    /// scenario editor lays it out, a single file as the older serialised export. Null when
    /// nothing is there.
    /// </summary>
    public static Scenario LoadScenario(string path, bool isOfficial, bool isLocal, string basePath)
    {
        if (isOfficial && !isLocal)
        {
            return LoadOfficial(path);
        }

        string folder = string.IsNullOrEmpty(basePath) ? path : basePath;
        bool isLegacy = File.Exists(folder) && !Directory.Exists(folder);
        if (!isLegacy && !File.Exists(Path.Combine(folder, "scenario.txt")))
        {
            Debug.LogError("No scenario at " + folder);
            return null;
        }

        ExportData exportData = ExportData.GetFromPath(folder.TrimEnd('/', '\\'), isLegacy);
        if (exportData == null)
        {
            return null;
        }
        Scenario scenario = exportData.GetScenario();
        scenario.filename = path;
        scenario.isOfficial = isOfficial;
        scenario.export = exportData;
        scenario.scenarioInformation.filePath = folder;
        // PNG icons arrive after this returns; the icon table is rebuilt once they are all in.
        exportData.onIconsLoaded += () => scenario.customIcons = exportData.GetCustomIcons();
        return scenario;
    }

    /// <summary>
    /// folder may also be just the scenario id or its folder name, which are looked up under
    /// Data/OfficialScenarios.
    /// </summary>
    private static Scenario LoadOfficial(string folder)
    {
        folder = (folder ?? string.Empty).TrimEnd('/');
        if (!folder.Contains("/"))
        {
            folder = "Data/OfficialScenarios/" + (folder.EndsWith(".scenario") ? folder : folder + ".scenario");
        }
        string scenarioText = ReadResource(folder, "scenario");
        if (scenarioText == null)
        {
            Debug.LogError("No official scenario at " + folder);
            return null;
        }

        Scenario scenario = new Scenario();
        scenario.filename = folder;
        scenario.isOfficial = true;
        scenario.scenarioInformation = DataImporter.ImportScenarioInformation(scenarioText);
        scenario.scenarioInformation.filePath = folder;
        if (string.IsNullOrEmpty(scenario.scenarioInformation.id))
        {
            scenario.scenarioInformation.id = Path.GetFileNameWithoutExtension(folder);
        }
        scenario.countryData = ReadResource(folder, "countries");
        scenario.routeData = ReadResource(folder, "routes");
        scenario.diseaseData = ReadResource(folder, "disease");
        scenario.eventData = ReadResource(folder, "events");
        scenario.aaData = ReadResource(folder, "aa");
        scenario.actionsData = ReadResource(folder, "govactions_standard");
        scenario.actionsDataNeurax = ReadResource(folder, "govactions_neurax");
        scenario.actionsDataZombie = ReadResource(folder, "govactions_zombie");
        scenario.actionsDataSimian = ReadResource(folder, "govactions_simian_flu");
        scenario.actionsDataVampire = ReadResource(folder, "govactions_vampire");
        scenario.actionsDataFakeNews = ReadResource(folder, "govactions_fake_news");
        scenario.actionsDataCure = ReadResource(folder, "govactions_cure");
        foreach (string language in CLocalisationManager.GetLanguages())
        {
            string text = ReadResource(folder, CLocalisationManager.GetLanguageCode(language));
            if (!string.IsNullOrEmpty(text))
            {
                scenario.localisationText[language] = text;
            }
        }
        return scenario;
    }

    private static string ReadResource(string folder, string name)
    {
        string path = folder + "/" + name;
        TextAsset asset = EncodedResources.instance != null ? EncodedResources.Load(path) : null;
        if (asset == null)
        {
            asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
        }
        return asset != null ? asset.text : null;
    }
}
