using System.Collections.Generic;
using UnityEngine;

namespace PlagueIncAccess.Config
{
    // Settings model.
    public sealed class AccessibilityConfig
    {
        // Format version of this JSON file. Bump when the shape changes so
        // an incompatible save can be detected and migrated.
        public int Version { get; set; } = 1;

        // Preferred speech path.
        public string PreferredBackend { get; set; } = "tolk";

        /// <summary>
        /// SpeechRate 0 and SpeechVolume 100 are defaults. This class does not enforce or clamp any
        /// range.
        /// </summary>
        public bool SpeechEnabled      { get; set; } = true;
        public int  SpeechRate         { get; set; } = 0;
        public int  SpeechVolume       { get; set; } = 100;
        public bool CanHear            { get; set; } = true;
        /// <summary>
        /// This class only holds the flag. Whatever reads it decides its effect.
        /// </summary>
        public bool DevMode            { get; set; } = false;
        public bool ExperimentalOverlayStack { get; set; } = false;
        public bool AnnounceCountryEvents       { get; set; } = true;
        public bool AnnounceMutations           { get; set; } = true;
        public bool AnnounceCureMilestones      { get; set; } = true;
        public bool AnnounceNewsTicker          { get; set; } = false;
        public bool AnnounceBubbles             { get; set; } = true;
        /// <summary>
        /// These property names are also the JSON keys, so renaming one loses saved values unless
        /// Version is bumped and a migration is added.
        /// </summary>
        public bool AutoCollectDnaBubbles { get; set; } = true;

        // Sparse map: input action id → KeyCode value (integer, since
        // Unity KeyCode is the native key-code enum). Only entries
        // the user has explicitly overridden are stored; missing keys
        // use InputActions.Defaults.
        public Dictionary<string, int> KeyBindings { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Reads config.json from the given folder; a missing or unreadable file gives the
        /// defaults, and keys it leaves out keep theirs.
        /// </summary>
        public static AccessibilityConfig Load(string folder)
        {
            string path = System.IO.Path.Combine(folder ?? System.IO.Directory.GetCurrentDirectory(), "config.json");
            try
            {
                if (System.IO.File.Exists(path))
                    return System.Text.Json.JsonSerializer.Deserialize<AccessibilityConfig>(System.IO.File.ReadAllText(path)) ?? new AccessibilityConfig();
            }
            catch (System.Exception ex) { PlagueIncAccess.PIALog.Error("config.json", ex); }
            return new AccessibilityConfig();
        }
    }
}
