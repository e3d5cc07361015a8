/*
 * Lists, writes, reads and deletes save files in numbered slots, and keeps one blob of outbreak
 * settings. SaveGame gathers metadata and ReplayData from the running game. Write serialises the
 * version, the metadata pairs and the replay through DataSerializer, and WriteFile swaps the
 * result in through a temporary file. LoadGame reads the stream back in the same order and
 * resolves the scenario, either official or cached custom, where a custom one may first be fetched
 * asynchronously. Restore then recreates the game and hands it the replay. PutReplay and GetReplay
 * carry no field names, so they must stay field-for-field in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Saved games and outbreak settings, kept as files under Application.persistentDataPath. A save
/// is one DataSerializer stream: the save version, the metadata as alternating name/value
/// strings, then the game's ReplayData (its setup, seeds and the player's actions), from which
/// loading builds the game again.
/// </summary>
public class ISaves
{
    /// <summary>Saves written with another version are listed but cannot be loaded.</summary>
    public const int SaveVersion = 3;

    /// <summary>What the load screen shows of a save, read without loading the game.</summary>
    public class SaveMetaData
    {
        public int saveSlot;
        /// <summary>
        /// Read overwrites this with the number found in the file; new metadata starts at the
        /// current version.
        /// </summary>
        public int saveVersion = SaveVersion;
        /// <summary>False for a save of another version.</summary>
        public bool valid = true;
        public DateTime date;
        public IGame.GameType gameType;
        public Disease.EDiseaseType diseaseType;
        /// <summary>Scenario text shown instead of the disease type name, when valid.</summary>
        public string diseaseTypeGui;
        public uint difficulty;
        public string diseaseName;
        public bool isDiseaseX;
        /// <summary>Id of the scenario the game was started from; empty for none.</summary>
        public string scenario;
        public string scenScenarioDate;
        public int gameTurn;
        public float infectedPercent;
        public float deadPercent;
        public float curePercent;
    }

    /// <summary>
    /// The folder is not created here; WriteFile creates it on the first write.
    /// </summary>
    private static string SaveFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Saves"); }
    }

    private static string SavePath(int saveSlot)
    {
        // Slot 4 maps to Saves/save4.sav, and GetSavedGames parses the 4 back out of this name.
        return Path.Combine(SaveFolder, "save" + saveSlot + ".sav");
    }

    private static string OutbreakSettingsPath
    {
        get { return Path.Combine(Application.persistentDataPath, "OutbreakSettings.dat"); }
    }

    #region Listing

    /// <summary>Every save on disk, in slot order; unreadable files are left out.</summary>
    public List<SaveMetaData> GetSavedGames()
    {
        List<SaveMetaData> saves = new List<SaveMetaData>();
        if (Directory.Exists(SaveFolder))
        {
            foreach (string file in Directory.GetFiles(SaveFolder, "save*.sav"))
            {
                int slot;
                string number = Path.GetFileNameWithoutExtension(file).Substring("save".Length);
                // NumberStyles.None accepts digits only, so "save12.sav" gives 12, while
                // "save.sav", "save-1.sav" and "save 3.sav" fail and are skipped.
                if (int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out slot))
                {
                    // Each file is opened again through its slot path, reading only the metadata.
                    // A save of another version is still listed, marked invalid.
                    SaveMetaData meta = GetMetaData(slot);
                    if (meta != null)
                    {
                        saves.Add(meta);
                    }
                }
            }
        }
        // Directory.GetFiles returns no fixed order, so the list is sorted by slot here.
        saves.Sort((a, b) => a.saveSlot.CompareTo(b.saveSlot));
        return saves;
    }

    /// <summary>The save in a slot, or null when there is none or it cannot be read.</summary>
    public SaveMetaData GetMetaData(int saveSlot)
    {
        SaveMetaData meta;
        ReplayData replay;
        // With withReplay false, reading stops after the metadata pairs, so listing works even
        // when a replay part would not parse.
        return Read(saveSlot, false, out meta, out replay) ? meta : null;
    }

    /// <summary>The most recently written save, or null.</summary>
    public SaveMetaData GetLastSave()
    {
        // Uses the date stored inside the save, not the file time. OrderByDescending is stable, so
        // on equal dates the lower slot wins.
        return GetSavedGames().OrderByDescending(s => s.date).FirstOrDefault();
    }

    /// <summary>The lowest slot number with no save in it.</summary>
    public int GetFreeSlot()
    {
        HashSet<int> used = new HashSet<int>(GetSavedGames().Select(s => s.saveSlot));
        // Slots start at 1. With saves in slots 1, 2 and 4, the loop stops at 3. An unreadable
        // file is not listed, so its slot counts as free.
        int slot = 1;
        while (used.Contains(slot))
        {
            slot++;
        }
        return slot;
    }

    public void DeleteGame(int saveSlot)
    {
        if (File.Exists(SavePath(saveSlot)))
        {
            File.Delete(SavePath(saveSlot));
        }
    }

    #endregion

    #region Saving and loading

    /// <summary>
    /// Saves the running single player game into a slot, replacing what was there. False when no
    /// game is running, its disease has no start country yet, or the file cannot be written.
    /// </summary>
    public bool SaveGame(int saveSlot)
    {
        // Every metadata value is a snapshot of the running game taken at this moment.
        IGame game = CGameManager.game;
        Disease disease = game != null ? game.GetMyDisease() : null;
        // When no game is running, disease is null and this check returns before game is used.
        if (disease == null || game.world == null)
        {
            return false;
        }

        World world = game.world;
        SaveMetaData meta = new SaveMetaData();
        meta.saveSlot = saveSlot;
        meta.date = DateTime.Now;
        meta.gameType = CGameManager.gameType;
        meta.diseaseType = disease.diseaseType;
        meta.difficulty = game.Difficulty;
        meta.diseaseName = disease.name;
        meta.isDiseaseX = CGameManager.usingDiseaseX;
        meta.scenario = disease.scenario ?? string.Empty;
        Scenario scenario = game.CurrentLoadedScenario;
        if (scenario != null && scenario.scenarioInformation != null)
        {
            meta.diseaseTypeGui = scenario.scenarioInformation.scenName;
            meta.scenScenarioDate = scenario.scenarioInformation.scenStartDate;
        }
        meta.gameTurn = world.DiseaseTurn;
        // Dead is summed over the countries, while infected comes from the disease's own total.
        long dead = world.countries.Sum(c => c.deadPopulation);
        // Math.Max(1, ...) avoids dividing by zero in an empty world. For example, 2,000 infected
        // out of 8,000 people gives 25.
        meta.infectedPercent = 100f * disease.totalInfected / Math.Max(1, world.totalPopulation);
        meta.deadPercent = 100f * dead / Math.Max(1, world.totalPopulation);
        // Clamped to 0–100. With a requirement of 400 and research of 100 it gives 25; with no
        // requirement it gives 0.
        meta.curePercent = disease.cureRequirements > 0f ? Mathf.Clamp(100f * disease.globalCureResearch / disease.cureRequirements, 0f, 100f) : 0f;

        // A game that recorded no replay is saved with its setup, so it can at least be rebuilt.
        ReplayData replay = game.ReplayData;
        if (!replay.hasData)
        {
            // Without a start country there is nothing to rebuild the game from, so nothing is
            // written.
            if (disease.nexus == null)
            {
                return false;
            }
            replay = new ReplayData();
            // Genes are taken over from the game's own replay; seeds and events stay as a new
            // ReplayData sets them.
            replay.genes = game.ReplayData.genes;
            replay.cheatFlags = disease.cheatFlags;
            replay.startDate = world.startDate;
            foreach (Disease d in world.diseases)
            {
                // Only diseases that already have a start country are recorded.
                if (d.nexus != null)
                {
                    replay.AddDisease(d);
                }
            }
        }
        // Returns WriteFile's result through Write, so a failed write reports false.
        return Write(meta, replay);
    }

    /// <summary>
    /// Builds the saved game again: the same game type, scenario, difficulty, cheats, genes,
    /// disease and start country, with the recorded replay handed to the game to play back.
    /// A save of another version is deleted. wasLoading is set when the save's custom scenario is
    /// still being fetched; the game then starts once it arrives.
    /// </summary>
    public bool LoadGame(int saveSlot, ref bool wasLoading)
    {
        SaveMetaData meta;
        ReplayData replay;
        // Reads with the replay. A save of another version still returns true here, with valid
        // false and replay null, and the next check handles it.
        if (!Read(saveSlot, true, out meta, out replay))
        {
            return false;
        }
        if (!meta.valid)
        {
            Debug.LogError("Save " + saveSlot + " is version " + meta.saveVersion + ", not " + SaveVersion + "; deleting it");
            DeleteGame(saveSlot);
            return false;
        }
        // Restore takes diseases[0] as the disease to set up, so an empty list cannot be loaded.
        if (replay.diseases.Count == 0)
        {
            Debug.LogError("Save " + saveSlot + " has no disease");
            return false;
        }

        Scenario scenario = null;
        long customId;
        // For custom games, meta.scenario holds the published numeric id, for example "12345". Any
        // other non-empty scenario goes to the official lookup below.
        if (!string.IsNullOrEmpty(meta.scenario) && meta.gameType == IGame.GameType.Custom && long.TryParse(meta.scenario, out customId))
        {
            // If the scenario is not cached, it is fetched in a coroutine run on the UI manager,
            // and Restore runs from the callback only when a scenario comes back. This call
            // returns false at once, and wasLoading tells the caller the load is still pending.
            if (!CustomScenarioCache.GetCachedIDs().Contains(customId))
            {
                if (CUIManager.instance == null)
                {
                    // Without a UI manager there is no object to run the coroutine on, so the load
                    // fails here.
                    return false;
                }
                wasLoading = true;
                CUIManager.instance.StartCoroutine(CustomScenarioCache.Load(customId, loaded =>
                {
                    if (loaded != null)
                    {
                        Restore(meta, replay, loaded);
                    }
                }));
                return false;
            }
            scenario = Scenario.LoadScenario(meta.scenario, false, true, CustomScenarioCache.GetPath(customId));
            if (scenario != null)
            {
                // The cached files do not hold the published id (CustomScenarioCache.Load sets it too),
                // and the game takes its scenario id from here.
                scenario.scenarioInformation.id = meta.scenario;
            }
        }
        else if (!string.IsNullOrEmpty(meta.scenario))
        {
            ScenarioInformation information = CGameManager.GetOfficialScenario(meta.scenario);
            if (information != null)
            {
                // Loads by file path when the information has one, otherwise by id. The
                // ScenarioInformation found is then put back on the loaded scenario.
                scenario = Scenario.LoadScenario(information.filePath ?? information.id, true, false, "");
                if (scenario != null)
                {
                    scenario.scenarioInformation = information;
                }
            }
        }
        // If no scenario could be resolved, the game is still restored with a null scenario.
        return Restore(meta, replay, scenario);
    }

    private static bool Restore(SaveMetaData meta, ReplayData replay, Scenario scenario)
    {
        // Only the first recorded disease sets the type, difficulty, name, genes and start country
        // below.
        ReplayData.DiseaseParameters parameters = replay.diseases[0];
        CGameManager.gameType = meta.gameType;
        CGameManager.usingDiseaseX = meta.isDiseaseX;
        // CreateGame must run first, because the cast and every Choose call below act on the game
        // it places in CGameManager.game.
        CGameManager.CreateGame(scenario, parameters.type);
        StandardGame game = CGameManager.game as StandardGame;
        if (game == null)
        {
            Debug.LogError("Only single player games can be loaded");
            return false;
        }

        game.Difficulty = (uint)parameters.difficulty;
        List<Disease.ECheatType> cheats = new List<Disease.ECheatType>();
        // cheatFlags is a bitmask, and each enum value except NONE is tested through GetCheatFlag.
        // A mask holding the flags of two cheats yields both.
        foreach (Disease.ECheatType cheat in Enum.GetValues(typeof(Disease.ECheatType)))
        {
            if (cheat != Disease.ECheatType.NONE && (replay.cheatFlags & Disease.GetCheatFlag(cheat)) != 0)
            {
                cheats.Add(cheat);
            }
        }
        game.ChooseCheats(cheats.ToArray());

        List<Gene> allGenes = DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt"));
        // Genes recorded with the disease win. An empty list, which is what PutReplay writes for a
        // null one, falls back to the replay-wide genes.
        string[] geneIds = parameters.genes != null && parameters.genes.Length > 0 ? parameters.genes : replay.genes;
        // Only ids found in genes.txt are chosen; an id with no match is dropped without notice.
        game.ChooseGenes(allGenes.FindAll(g => geneIds.Contains(g.id)).ToArray());
        game.ChooseDisease(parameters.name, parameters.type);
        if (!string.IsNullOrEmpty(parameters.nexus))
        {
            // An empty or null start country skips ChooseCountry.
            game.ChooseCountry(parameters.nexus, false);
        }

        // The replay is copied in only after every choice is made; ReplayGame then plays back the
        // recorded actions.
        CopyReplay(replay, game.ReplayData);
        game.ReplayGame();
        return true;
    }

    /// <summary>The recorded replay goes into the game's own ReplayData, field by field.</summary>
    private static void CopyReplay(ReplayData from, ReplayData to)
    {
        // Copies every public, non-readonly instance field by reflection, so new ReplayData fields
        // are carried over too. Lists and arrays are assigned by reference, so both objects share
        // them afterwards.
        foreach (FieldInfo field in typeof(ReplayData).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (!field.IsInitOnly)
            {
                field.SetValue(to, field.GetValue(from));
            }
        }
        // Rewind runs after the copy, so it acts on the copied data.
        to.Rewind();
    }

    #endregion

    #region Outbreak settings

    /// <summary>The saved outbreak settings, or null when none were saved.</summary>
    public byte[] LoadOutbreakSettings()
    {
        try
        {
            // Both a missing file and an IOException give null, so callers cannot tell the two
            // apart.
            return File.Exists(OutbreakSettingsPath) ? File.ReadAllBytes(OutbreakSettingsPath) : null;
        }
        catch (IOException e)
        {
            Debug.LogError("Could not read outbreak settings: " + e.Message);
            return null;
        }
    }

    public void SaveOutbreakSettings(byte[] data)
    {
        // Stored as opaque bytes through WriteFile, so a failed write keeps the previous settings
        // file.
        WriteFile(OutbreakSettingsPath, data);
    }

    #endregion

    #region File format

    private static bool Write(SaveMetaData meta, ReplayData replay)
    {
        DataSerializer ds = new DataSerializer();
        // The version goes first so that Read can check it before reading anything else.
        ds.Put(SaveVersion);

        List<string> keyValues = new List<string>();
        // Every public SaveMetaData field except saveSlot, saveVersion and valid becomes a
        // name/value pair. The slot comes from the file name, and the other two are worked out
        // when reading.
        foreach (FieldInfo field in typeof(SaveMetaData).GetFields())
        {
            if (field.Name == "saveSlot" || field.Name == "saveVersion" || field.Name == "valid")
            {
                continue;
            }
            object value = field.GetValue(meta);
            keyValues.Add(field.Name);
            // Dates are stored as ToBinary values so that FromBinary restores the same date and
            // kind. Other values use invariant culture, so 12.5 never turns into "12,5"; null
            // becomes empty.
            keyValues.Add(value is DateTime ? ((DateTime)value).ToBinary().ToString(CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }
        // Sent as one flat string array: name, value, name, value, and so on.
        ds.Put(keyValues.ToArray());
        // The replay comes after the metadata, so a metadata-only read can stop before it.
        PutReplay(ds, replay);
        return WriteFile(SavePath(meta.saveSlot), ds.GetBytes());
    }

    /// <summary>
    /// Reads a save's metadata and, with withReplay, its replay too. False when the file is
    /// missing or damaged. A save of another version is read as far as its metadata, with valid
    /// set to false.
    /// </summary>
    private static bool Read(int saveSlot, bool withReplay, out SaveMetaData meta, out ReplayData replay)
    {
        meta = null;
        replay = null;
        string path = SavePath(saveSlot);
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            DataSerializer ds = new DataSerializer(File.ReadAllBytes(path));
            meta = new SaveMetaData();
            meta.saveSlot = saveSlot;
            meta.saveVersion = ds.GetInt();
            // A version mismatch is not an error: the metadata is still read so that the save can
            // be listed.
            meta.valid = meta.saveVersion == SaveVersion;

            string[] keyValues;
            ds.Get(out keyValues);
            // Steps through the pairs two at a time and ignores a final name that has no value.
            // Names that are not SaveMetaData fields are skipped, and fields absent from the file
            // keep their defaults.
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                FieldInfo field = typeof(SaveMetaData).GetField(keyValues[i]);
                if (field == null)
                {
                    continue;
                }
                object value;
                if (field.FieldType == typeof(DateTime))
                {
                    long binary;
                    // A date that does not parse leaves date at its default value.
                    if (long.TryParse(keyValues[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
                    {
                        field.SetValue(meta, DateTime.FromBinary(binary));
                    }
                }
                else if (DataImporter.TryConvert(keyValues[i + 1], field.FieldType, out value))
                {
                    field.SetValue(meta, value);
                }
            }

            // The replay is read only when the version matches; otherwise replay stays null.
            if (withReplay && meta.valid)
            {
                replay = GetReplay(ds);
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Could not read save " + saveSlot + ": " + e.Message);
            // meta is cleared so that callers never receive half-read metadata after a failure.
            meta = null;
            return false;
        }
    }

    /// <summary>Writes through a temporary file, so a failed write leaves the old file whole.</summary>
    private static bool WriteFile(string path, byte[] data)
    {
        try
        {
            // Creates the folder on the first write; a folder that already exists is accepted.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temporary = path + ".tmp";
            File.WriteAllBytes(temporary, data);
            // File.Move throws when the target exists, so the old file is deleted first. Between
            // the delete and the move, only the .tmp file holds the data.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temporary, path);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Could not write " + path + ": " + e.Message);
            return false;
        }
    }

    // DataSerializer has no null string; this marks one.
    private const string NullString = "\u0000";

    /// <summary>
    /// A null is written as the marker, and GetString turns it back into null. A real string equal
    /// to the marker also reads back as null.
    /// </summary>
    private static void PutString(DataSerializer ds, string value)
    {
        ds.Put(value ?? NullString);
    }

    private static string GetString(DataSerializer ds)
    {
        string value;
        ds.Get(out value);
        return value == NullString ? null : value;
    }

    private static void PutMap(DataSerializer ds, IDictionary<string, int> map)
    {
        // A 0/1 flag says whether arrays follow, so a null map and an empty map read back
        // differently.
        ds.Put(map == null ? 0 : 1);
        if (map != null)
        {
            // A dictionary's Keys and Values enumerate in matching order, so index i pairs them up
            // again in GetMap.
            ds.Put(map.Keys.ToArray());
            ds.Put(map.Values.ToArray());
        }
    }

    private static IDictionary<string, int> GetMap(DataSerializer ds)
    {
        if (ds.GetInt() == 0)
        {
            return null;
        }
        string[] keys;
        int[] values;
        ds.Get(out keys);
        ds.Get(out values);
        Dictionary<string, int> map = new Dictionary<string, int>();
        // Reading stops at the shorter of the two arrays, and a repeated key keeps its last value.
        for (int i = 0; i < keys.Length && i < values.Length; i++)
        {
            map[keys[i]] = values[i];
        }
        return map;
    }

    private static void PutVector(DataSerializer ds, Vector3 v)
    {
        // Written as a three-float array; GetVector reads x, y and z back by index.
        ds.Put(new[] { v.x, v.y, v.z });
    }

    private static Vector3 GetVector(DataSerializer ds)
    {
        float[] v;
        ds.Get(out v);
        return new Vector3(v[0], v[1], v[2]);
    }

    private static void PutReplay(DataSerializer ds, ReplayData replay)
    {
        // Every field is written in a fixed order with no names, and GetReplay must read in
        // exactly this order.
        ds.Put(replay.diseases.Count);
        foreach (ReplayData.DiseaseParameters d in replay.diseases)
        {
            PutString(ds, d.name);
            PutString(ds, d.techWinTitle);
            PutString(ds, d.techWinText);
            PutString(ds, d.techWinIcon);
            ds.Put((int)d.type);
            ds.Put(d.difficulty);
            PutString(ds, d.nexus);
            PutString(ds, d.superCure);
            ds.Put(d.playerID);
            // A null gene array is written as an empty one, so it loads as empty rather than null.
            ds.Put(d.genes ?? new string[0]);
            PutMap(ds, d.shuffleMap);
            PutMap(ds, d.shuffleStartMap);
            PutVector(ds, d.initialSpawnPosition);
            PutString(ds, d.secondNexus);
            PutVector(ds, d.initialSecondSpawnPosition);
            PutString(ds, d.hqCountry);
        }
        ds.Put(replay.genes ?? new string[0]);

        ds.Put(replay.replayEvents.Count);
        foreach (ReplayData.ReplayEvent e in replay.replayEvents)
        {
            ds.Put((int)e.type);
            ds.Put(e.turn);
            ds.Put(e.eventTurn);
            ds.Put(e.id);
            ds.Put(e.diseaseID);
            PutString(ds, e.param);
        }

        ds.Put(replay.initialSeed);
        ds.Put(replay.initialBonusIcon);
        // startDate is written as an invariant-culture string and parsed back as a long in
        // GetReplay.
        ds.Put(replay.startDate.ToString(CultureInfo.InvariantCulture));
        ds.Put(replay.showExtraPopups ? 1 : 0);
        // -1 stands for a null geneStore and 0 for an empty one; the entries follow as key, array,
        // key, array.
        ds.Put(replay.geneStore == null ? -1 : replay.geneStore.Count);
        if (replay.geneStore != null)
        {
            foreach (KeyValuePair<int, string[]> item in replay.geneStore)
            {
                ds.Put(item.Key);
                ds.Put(item.Value ?? new string[0]);
            }
        }
        ds.Put(replay.cheatFlags);
        // The seed and turn-order lists go out as arrays; GetReplay builds new lists from them.
        ds.Put(replay.gameSeeds.ToArray());
        ds.Put(replay.eventSeeds.ToArray());
        ds.Put(replay.turnOrder.ToArray());
    }

    private static ReplayData GetReplay(DataSerializer ds)
    {
        ReplayData replay = new ReplayData();
        int diseaseCount = ds.GetInt();
        for (int i = 0; i < diseaseCount; i++)
        {
            ReplayData.DiseaseParameters d = new ReplayData.DiseaseParameters();
            d.name = GetString(ds);
            d.techWinTitle = GetString(ds);
            d.techWinText = GetString(ds);
            d.techWinIcon = GetString(ds);
            // Enums were written as their int values, so reordering an enum changes what old saves
            // load as.
            d.type = (Disease.EDiseaseType)ds.GetInt();
            d.difficulty = ds.GetInt();
            d.nexus = GetString(ds);
            d.superCure = GetString(ds);
            d.playerID = ds.GetInt();
            ds.Get(out d.genes);
            d.shuffleMap = GetMap(ds);
            d.shuffleStartMap = GetMap(ds);
            d.initialSpawnPosition = GetVector(ds);
            d.secondNexus = GetString(ds);
            d.initialSecondSpawnPosition = GetVector(ds);
            d.hqCountry = GetString(ds);
            replay.diseases.Add(d);
        }
        // Reads the same count-prefixed lists that PutReplay wrote, in the same order.
        ds.Get(out replay.genes);

        int eventCount = ds.GetInt();
        for (int i = 0; i < eventCount; i++)
        {
            ReplayData.ReplayEvent e = new ReplayData.ReplayEvent();
            e.type = (ReplayData.ReplayEventType)ds.GetInt();
            e.turn = ds.GetInt();
            e.eventTurn = ds.GetInt();
            e.id = ds.GetInt();
            e.diseaseID = ds.GetInt();
            e.param = GetString(ds);
            replay.replayEvents.Add(e);
        }

        replay.initialSeed = ds.GetInt();
        replay.initialBonusIcon = ds.GetInt();
        string startDate;
        ds.Get(out startDate);
        // Invariant culture on both sides keeps the number free of culture-specific formatting.
        replay.startDate = long.Parse(startDate, CultureInfo.InvariantCulture);
        replay.showExtraPopups = ds.GetInt() != 0;
        int geneStoreCount = ds.GetInt();
        // Any negative count, as written for a null store, leaves geneStore null.
        if (geneStoreCount >= 0)
        {
            replay.geneStore = new Dictionary<int, string[]>();
            for (int i = 0; i < geneStoreCount; i++)
            {
                int key = ds.GetInt();
                string[] genes;
                ds.Get(out genes);
                replay.geneStore[key] = genes;
            }
        }
        // The cheat mask is restored here, and Restore later turns it back into a list of cheats.
        replay.cheatFlags = ds.GetInt();
        int[] seeds;
        ds.Get(out seeds);
        replay.gameSeeds = new List<int>(seeds);
        ds.Get(out seeds);
        replay.eventSeeds = new List<int>(seeds);
        ds.Get(out seeds);
        replay.turnOrder = new List<int>(seeds);
        return replay;
    }

    #endregion
}
