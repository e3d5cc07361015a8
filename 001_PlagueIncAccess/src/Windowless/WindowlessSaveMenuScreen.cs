/*
 * Lists the game's saved games as speakable rows and loads the one the player commits, reading and
 * calling the game's CGameManager entirely through reflection. BuildRows reads the save list, keys
 * each save by slot number and produces one row per slot. Empty gaps are filled in while the span
 * of numbers is small, and repeated slot numbers are appended at the end. Each row's Detail and
 * Commit delegates capture the save object and slot. Commit re-reads the slot, refuses saves
 * marked invalid, asks for a confirming commit within twelve seconds when a game is already
 * running, then calls LoadGame and reports the outcome by comparing CGameManager.game before and
 * after. _armedSlot and _armedAtUtc are the only state shared between commits, and the base class
 * rebuilds the rows after every commit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// The windowless model for the game's own Saved Games list.
    ///
    /// Every save is read through CGameManager, which is resolved by name. This screen draws nothing,
    /// opens nothing and dismisses nothing.
    ///
    /// Loading abandons a game in progress, so activating a row while a game is running asks for a
    /// second Enter first. A save whose version the game no longer accepts is never loaded from here.
    /// Deleting a save is never offered.
    /// </summary>
    public sealed class WindowlessSaveMenuScreen : WindowlessScreen
    {
        /// <summary>
        /// Instance lookup flags for members of save metadata, the saves object and the live
        /// disease; non-public members are included so private game fields can be read.
        /// </summary>
        private const BindingFlags BF =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Static lookup flags for CGameManager and CUtils members, again including non-public
        /// ones.
        /// </summary>
        private const BindingFlags SF =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        // A save with a different version is reported as invalid and is never offered as loadable here.
        private const int CurrentSaveVersion = 3;

        // Above this span of slot numbers the empty slots are no longer listed.
        private const int MaxSlotsToEnumerate = 200;

        /// <summary>
        /// Row tag for an empty slot. The base class's Refresh finds the cursor's row again by
        /// reference equality on Tag, so each slot needs one stable instance rather than a new
        /// object per build.
        /// </summary>
        private sealed class EmptySlotTag
        {
            public readonly int Slot;
            public EmptySlotTag(int s) { Slot = s; }
        }

        /// <summary>
        /// Shared tag for the single "No saved games" row, so the cursor stays on it across
        /// refreshes.
        /// </summary>
        private static readonly object NoSavesTag = new object();

        // One tag per empty slot, kept across refreshes so the cursor can follow an empty row.
        private readonly Dictionary<int, EmptySlotTag> _emptyTags = new Dictionary<int, EmptySlotTag>();

        /// <summary>
        /// Slot waiting for a confirming commit, or -1 when none is armed; set only by Commit and
        /// cleared by Commit and ClearConfirm.
        /// </summary>
        private int _armedSlot = -1;
        /// <summary>
        /// Time the slot was armed, compared in IsArmed against ArmWindow.
        /// </summary>
        private DateTime _armedAtUtc;
        /// <summary>
        /// Example: a commit on slot 3 at 10:00:00 arms it. A second commit on slot 3 up to
        /// 10:00:12 loads, while a later one, or one on another slot, arms again instead.
        /// </summary>
        private static readonly TimeSpan ArmWindow = TimeSpan.FromSeconds(12);

        public override string Title { get { return "Saved games"; } }

        /// <summary>
        /// Drop any pending load confirmation.
        /// </summary>
        public void ClearConfirm()
        {
            // Only the slot is reset; the stored time can stay, since IsArmed checks the slot
            // first.
            _armedSlot = -1;
        }

        /// <summary>
        /// Called by the base class's Refresh with an already cleared list; rows are added in the
        /// order they will be read.
        /// </summary>
        protected override void BuildRows(List<ModelRow> rows)
        {
            // Null when CGameManager, its saves object or GetSavedGames can't be reached, which
            // leads to the no-saves row below.
            IEnumerable saves = SavedGames();

            // A slot number may appear more than once. The first save for each number goes into the
            // numbered list; any further save with the same number is listed after it.

            Dictionary<int, object> firstAt = new Dictionary<int, object>();
            // Saves whose slot number was already taken by an earlier save, in the order the game
            // returned them.
            List<object> duplicates = new List<object>();
            // lowest and highest track only the slots in firstAt, and keep their sentinel values
            // when nothing is filled.
            int lowest = int.MaxValue;
            int highest = int.MinValue;

            if (saves != null)
            {
                foreach (object meta in saves)
                {
                    if (meta == null) continue;
                    // A missing or unconvertible saveSlot field reads as 0, so all such saves
                    // share slot 0.
                    int slot = MetaInt(meta, "saveSlot");

                    // The first save returned for a slot wins, so the order of GetSavedGames
                    // decides which one that is.
                    if (firstAt.ContainsKey(slot))
                    {
                        duplicates.Add(meta);
                        continue;
                    }

                    firstAt[slot] = meta;
                    if (slot < lowest) lowest = slot;
                    if (slot > highest) highest = slot;
                }
            }

            // Duplicates are only added when firstAt already has that slot, so this is reached
            // exactly when no non-null save was read.
            if (firstAt.Count == 0 && duplicates.Count == 0)
            {
                rows.Add(new ModelRow
                {
                    Label = "No saved games",
                    Tag = NoSavesTag,
                    Detail = delegate { return "There are no saved games. Saves are created from the pause menu during a game."; },
                    Commit = delegate { Say("There is nothing to load.", true); }
                });
                return;
            }

            // Every slot from 1 (or the lowest filled slot, if lower) up to the highest filled slot is
            // listed, empty ones included, so gaps left by deleted saves are announced.
            int first = Math.Min(1, lowest == int.MaxValue ? 1 : lowest);
            // Example: filled slots 2 and 5 give first = 1 and last = 5, listing slots 1 to 5 with
            // 1, 3 and 4 as empty rows. A filled slot -2 would start the list at -2.
            int last = highest == int.MinValue ? 0 : highest;

            // The empty slots are only listed while the span of numbers is small.
            bool sequential = last - first < MaxSlotsToEnumerate;

            // Example: filled slots 1 and 250 give a span of 249, which is not below 200, so only
            // the two filled rows are listed.
            if (sequential)
            {
                for (int slot = first; slot <= last; slot++)
                {
                    object meta;
                    if (firstAt.TryGetValue(slot, out meta)) rows.Add(SaveRow(meta, slot));
                    else rows.Add(EmptyRow(slot));
                }
            }
            else
            {
                // Otherwise only the filled slots are listed, in slot order.
                List<int> order = new List<int>(firstAt.Keys);
                order.Sort();
                foreach (int slot in order) rows.Add(SaveRow(firstAt[slot], slot));
            }

            // Duplicate rows carry their own slot number, so two rows can name the same slot.
            // Committing either one loads by that number, since LoadGame receives only the slot.
            foreach (object meta in duplicates) rows.Add(SaveRow(meta, MetaInt(meta, "saveSlot")));
        }

        /// <summary>A slot with no save. Never loadable, so it is announced and left alone.</summary>
        private ModelRow EmptyRow(int slot)
        {
            EmptySlotTag tag;
            // Reuse the tag made for this slot on an earlier build, so each slot's tag is created
            // once per screen instance.
            if (!_emptyTags.TryGetValue(slot, out tag))
            {
                tag = new EmptySlotTag(slot);
                _emptyTags[slot] = tag;
            }
            // The delegates below run later, when the row is read or committed, and use this copy.
            int captured = slot;
            return new ModelRow
            {
                Label = "Slot " + captured + ", empty",
                Group = "Empty",
                Tag = tag,
                Detail = delegate { return "Slot " + captured + " is empty. Slot numbers are assigned when a save is made and are never reused, " +
                                           "so a deleted save leaves a permanent gap."; },
                Commit = delegate { Say("Slot " + captured + " is empty. There is nothing to load.", true); }
            };
        }

        /// <summary>
        /// The label and group are worked out once here. Detail is recomposed on every request, so
        /// it reflects whether a game is running at that moment.
        /// </summary>
        private ModelRow SaveRow(object meta, int slot)
        {
            object captured = meta;
            int capturedSlot = slot;
            // Computed once for the label; Commit checks loadability again on freshly read
            // metadata.
            bool loadable = IsLoadable(meta);

            return new ModelRow
            {
                Label = ComposeLabel(meta, slot, loadable),
                Group = GameModeName(meta) ?? "Saved game",
                Tag = captured,
                Detail = delegate { return ComposeDetail(captured, capturedSlot); },
                Commit = delegate { Commit(captured, capturedSlot); }
            };
        }

        /// <summary>
        /// Example: slot 4, disease name Alpha, gameTurn 120, a difficulty name D and a Classic
        /// game give "Slot 4, Alpha, day 120, D". A non-Classic mode M makes it "Slot 4, Alpha, day
        /// 120, D, M". Day 0 or less is left out.
        /// </summary>
        private string ComposeLabel(object meta, int slot, bool loadable)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Slot ").Append(slot);

            string name = MetaStr(meta, "diseaseName");
            if (!string.IsNullOrEmpty(name)) sb.Append(", ").Append(name);

            int day = MetaInt(meta, "gameTurn");
            if (day > 0) sb.Append(", day ").Append(day);

            // The difficulty, then the game mode unless it is plain Classic.
            string difficulty = DifficultyName(meta);
            string mode = GameModeName(meta);

            // category ends up as difficulty, difficulty plus mode, mode alone, or null, and is
            // appended only when non-empty.
            string category = null;
            if (!string.IsNullOrEmpty(difficulty))
            {
                category = difficulty;
                if (!string.IsNullOrEmpty(mode) && !IsPlainClassic(meta))
                    category += ", " + mode;
            }
            else if (!string.IsNullOrEmpty(mode) && !IsPlainClassic(meta))
            {
                category = mode;
            }
            if (!string.IsNullOrEmpty(category)) sb.Append(", ").Append(category);

            // The suffix follows IsLoadable, so a row that Commit refuses is already marked as
            // such in its label.
            if (!loadable) sb.Append(", cannot be loaded");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the spoken detail as a run of short sentences. Each piece is left out when its
        /// source is missing, except the three percentages, which read 0 when their fields are
        /// absent.
        /// </summary>
        private string ComposeDetail(object meta, int slot)
        {
            if (meta == null) return "Slot " + slot + " is empty.";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Slot ").Append(slot).Append(". ");

            string mode = GameModeName(meta);
            if (!string.IsNullOrEmpty(mode)) sb.Append(mode).Append(". ");

            string plagueName = PlagueTypeName(meta);
            if (!string.IsNullOrEmpty(plagueName)) sb.Append("Plague: ").Append(plagueName).Append(". ");

            string disease = MetaStr(meta, "diseaseName");
            if (!string.IsNullOrEmpty(disease)) sb.Append("Named ").Append(disease).Append(". ");

            string diff = DifficultyName(meta);
            if (!string.IsNullOrEmpty(diff)) sb.Append(diff).Append(". ");

            int day = MetaInt(meta, "gameTurn");
            if (day > 0) sb.Append("Day ").Append(day).Append(". ");

            // Percent values pass through Convert.ToInt32, so a fractional value is rounded to a
            // whole number.
            sb.Append(MetaInt(meta, "infectedPercent")).Append("% infected, ");
            sb.Append(MetaInt(meta, "deadPercent")).Append("% dead, ");
            sb.Append(MetaInt(meta, "curePercent")).Append("% cure. ");

            string scenario = MetaStr(meta, "scenario");
            // Example: a scenario value of "NDEMIC:Name" is read as "Scenario: Name."; the 7
            // characters removed are exactly the prefix.
            if (!string.IsNullOrEmpty(scenario))
            {
                // The "NDEMIC:" prefix is left out of the announcement.
                sb.Append("Scenario: ").Append(scenario.StartsWith("NDEMIC:", StringComparison.Ordinal)
                    ? scenario.Substring(7) : scenario).Append(". ");
            }

            string scenDate = MetaStr(meta, "scenScenarioDate");
            if (!string.IsNullOrEmpty(scenDate)) sb.Append("Scenario date ").Append(scenDate).Append(". ");

            string when = SavedWhen(meta);
            if (!string.IsNullOrEmpty(when)) sb.Append("Saved ").Append(when).Append(". ");

            // The version warning and the in-progress note are exclusive, so an unloadable save
            // never mentions the running game.
            if (!IsLoadable(meta))
            {
                int version = MetaInt(meta, "saveVersion");
                sb.Append("This save cannot be loaded: it is save version ").Append(version)
                  .Append(" and the game now uses version ").Append(CurrentSaveVersion)
                  .Append(". Loading it from the game's own screen would delete it, so this screen leaves it alone.");
            }
            else if (GameInProgress())
            {
                sb.Append("A game is in progress; loading this will abandon it.");
            }

            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // Loading
        // ------------------------------------------------------------------

        private void Commit(object meta, int slot)
        {
            // Metadata is read again for the slot, so a save changed or removed since the last
            // refresh is judged as it is now. The row's captured object is used only when that
            // read gives nothing.
            object live = GetMetaData(slot) ?? meta;
            if (live == null)
            {
                Say("Slot " + slot + " is empty. There is nothing to load.", true);
                _armedSlot = -1;
                return;
            }

            // Checked before arming, so an invalid save never asks for confirmation.
            if (!IsLoadable(live))
            {
                Say("Slot " + slot + " was made by an older version of the game and cannot be loaded. " +
                    "It has been left untouched.", true);
                _armedSlot = -1;
                return;
            }

            string name = MetaStr(live, "diseaseName");
            string label = string.IsNullOrEmpty(name) ? "slot " + slot : "slot " + slot + ", " + name;

            // With no game running, the load goes ahead at once. With one running, a first commit,
            // one after the window has expired, or one on another slot only arms this slot and
            // returns.
            if (GameInProgress() && !IsArmed(slot))
            {
                _armedSlot = slot;
                _armedAtUtc = DateTime.UtcNow;
                Say("Loading " + label + " will abandon the game in progress. Press Enter again to confirm.", true);
                return;
            }

            // Disarm before loading, so after a failed or unreachable load two commits are needed
            // again.
            _armedSlot = -1;

            bool customGame;
            bool reachable;
            // Kept to tell a newly started game apart from the one already running, whose object
            // would otherwise still be in this field.
            object previousGame = StaticValue("CGameManager", "game");
            bool ok = InvokeLoadGame(slot, out customGame, out reachable);

            // reachable is false only when CGameManager or a matching LoadGame wasn't found. An
            // exception thrown by LoadGame itself still counts as reached.
            if (!reachable)
            {
                Say("The game's load method could not be reached. Nothing was loaded.", true);
                return;
            }

            // When CGameManager.game is set to a new game the load is confirmed. Otherwise, if the load call
            // reported success or a custom game, it may still be finishing in the background.
            object game = StaticValue("CGameManager", "game");
            // A non-null game that is a different object from the one before the call means the
            // load started a game.
            if (game != null && !ReferenceEquals(game, previousGame))
            {
                object disease = LiveDisease();
                // The live disease's name field is preferred; the save's diseaseName fills in when
                // the disease or its name can't be read.
                string diseaseName = disease != null
                    ? (StrField(disease, "name") ?? name)
                    : name;
                // The day comes from the live disease's turnNumber property, or from the save's
                // gameTurn when no disease is found; 0 leaves the day out.
                int onDay = disease != null ? IntProp(disease, "turnNumber") : MetaInt(live, "gameTurn");

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Loaded slot ").Append(slot);
                if (!string.IsNullOrEmpty(diseaseName)) sb.Append(", ").Append(diseaseName);
                if (onDay > 0) sb.Append(", day ").Append(onDay);
                sb.Append('.');
                Say(sb.ToString(), true);
            }
            else if (ok || customGame)
            {
                // Reached when the game object didn't change but LoadGame returned true or set its
                // out flag.
                Say("Loading " + label + ". This save uses a custom scenario, which loads in the background, " +
                    "so I cannot confirm from the game's data that it finished.", true);
            }
            else Say("Loading " + label + " failed. The game did not start.", true);
        }

        /// <summary>
        /// True only for the same slot and only up to and including exactly ArmWindow after arming.
        /// </summary>
        private bool IsArmed(int slot)
        {
            return _armedSlot == slot && DateTime.UtcNow - _armedAtUtc <= ArmWindow;
        }

        /// <summary>
        /// Calls the static CGameManager.LoadGame(int, out bool). Returns its result; customGame receives
        /// the out value and reachable tells whether the method was found and invoked.
        /// </summary>
        private static bool InvokeLoadGame(int slot, out bool customGame, out bool reachable)
        {
            // Both outs are set first, so every return path leaves them defined.
            customGame = false;
            reachable = false;

            try
            {
                Type t = Plugin.Binders.TypeCache.Resolve("CGameManager");
                if (t == null) return false;

                MethodInfo want = null;

                // Match by name and parameter shape.
                foreach (MethodInfo m in t.GetMethods(SF))
                {
                    // The first static LoadGame whose parameters are an int and any by-reference
                    // second parameter is used; the by-reference type itself isn't checked.
                    if (m.Name != "LoadGame") continue;
                    if (m.GetParameters().Length != 2) continue;
                    if (m.GetParameters()[0].ParameterType != typeof(int)) continue;
                    if (!m.GetParameters()[1].ParameterType.IsByRef) continue;

                    want = m;
                    break;
                }

                if (want == null) return false;

                // Reflection passes args[1] to the by-reference parameter and writes the value the
                // method assigned back into args[1] once the call returns.
                object[] args = new object[] { slot, false };
                // Set before Invoke, so a LoadGame that throws is reported as reached but failed.
                reachable = true;
                bool result = Convert.ToBoolean(want.Invoke(null, args));
                // A non-bool out value counts as not custom.
                customGame = args[1] is bool && (bool)args[1];
                return result;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return false;
            }
        }

        // ------------------------------------------------------------------
        // Reading. Everything goes through CGameManager, which this class
        // resolves by name with TypeCache.Resolve. Nothing is patched.
        // ------------------------------------------------------------------

        private static object Saves()
        {
            return StaticValue("CGameManager", "saves");
        }

        /// <summary>
        /// Returns the game's save list as a plain IEnumerable. Returns null when the saves object
        /// or method is missing, the result isn't enumerable, or anything throws.
        /// </summary>
        private static IEnumerable SavedGames()
        {
            try
            {
                object saves = Saves();
                if (saves == null) return null;
                MethodInfo m = saves.GetType().GetMethod("GetSavedGames", BF);
                return m == null ? null : m.Invoke(saves, null) as IEnumerable;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return null;
            }
        }

        /// <summary>
        /// Asks the saves object for one slot's metadata through a GetMetaData(int) overload; null
        /// when the overload is missing, returns nothing or throws.
        /// </summary>
        private static object GetMetaData(int slot)
        {
            try
            {
                object saves = Saves();
                if (saves == null) return null;
                MethodInfo m = saves.GetType().GetMethod("GetMetaData", BF, null,
                    new Type[] { typeof(int) }, null);
                return m?.Invoke(saves, new object[] { slot });
            }
            catch { return null; }
        }

        /// <summary>
        /// A game counts as in progress whenever CGameManager.game holds any object.
        /// </summary>
        private static bool GameInProgress()
        {
            try { return StaticValue("CGameManager", "game") != null; }
            catch { return false; }
        }

        /// <summary>
        /// Looks for disease on localPlayerInfo as a field first, and as a property when the field
        /// is absent or null.
        /// </summary>
        private static object LiveDisease()
        {
            try
            {
                object plInfo = StaticValue("CGameManager", "localPlayerInfo");
                if (plInfo == null) return null;
                object disease = plInfo.GetType().GetField("disease", BF)?.GetValue(plInfo);
                if (disease == null)
                    disease = plInfo.GetType().GetProperty("disease", BF)?.GetValue(plInfo, null);
                return disease;
            }
            catch { return null; }
        }

        /// <summary>
        /// Loadability rests only on a bool field named valid. A missing field, a non-bool value or
        /// a failed read all count as loadable, and only an explicit false refuses the save.
        /// </summary>
        private static bool IsLoadable(object meta)
        {
            if (meta == null) return false;
            try
            {
                FieldInfo f = meta.GetType().GetField("valid", BF);
                if (f == null) return true;
                object v = f.GetValue(meta);
                return !(v is bool) || (bool)v;
            }
            catch { return true; }
        }

        /// <summary>
        /// Resolves gameType to a display name: the localised text of its key in
        /// CGameManager.GameTypeNames, else the key itself, else the value's text prettified.
        /// </summary>
        private static string GameModeName(object meta)
        {
            object gt = MetaValue(meta, "gameType");
            if (gt == null) return null;

            try
            {
                Type cg = Plugin.Binders.TypeCache.Resolve("CGameManager");
                object dict = cg?.GetField("GameTypeNames", SF)?.GetValue(null);
                if (dict is System.Collections.IDictionary && ((System.Collections.IDictionary)dict).Contains(gt))
                {
                    // The dictionary holds localisation keys, which are resolved before use.
                    string key = ((System.Collections.IDictionary)dict)[gt] as string;
                    string loc = AccessibilityMgr.LocaliseGameKey(key);
                    if (!string.IsNullOrEmpty(loc)) return loc;
                    if (!string.IsNullOrEmpty(key)) return key;
                }
            }
            catch { }

            // Only reached when the dictionary gives no name.
            return Prettify(gt.ToString());
        }

        /// <summary>
        /// Compares the gameType text, not its number, ignoring case.
        /// </summary>
        private static bool IsPlainClassic(object meta)
        {
            object gt = MetaValue(meta, "gameType");
            return gt != null && string.Equals(gt.ToString(), "Classic", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries in turn: the cure scenario's plague for CURE saves, then the localised
        /// diseaseTypeGui when CUtils accepts it, then the game's name for diseaseType, then the
        /// prettified diseaseType text. The Disease X suffix is added only on the two paths that
        /// use the game's disease names.
        /// </summary>
        private static string PlagueTypeName(object meta)
        {
            object dt = MetaValue(meta, "diseaseType");
            if (dt == null) return null;

            try
            {
                // A CURE save whose cure lookups give no name falls through to the later steps.
                if (string.Equals(dt.ToString(), "CURE", StringComparison.OrdinalIgnoreCase))
                {
                    // CURE reads as the plague of the save's cure scenario, through the game's own helpers.
                    string scen = MetaStr(meta, "scenario");
                    object curScen = InvokeStatic1("CGameManager", "GetCureScenarioType", scen);
                    object curDis = curScen != null ? InvokeStatic1("CGameManager", "GetCureDiseaseType", curScen) : null;
                    string name = curDis != null ? DiseaseDisplayName(curDis) : null;
                    if (!string.IsNullOrEmpty(name)) return MetaBool(meta, "isDiseaseX") ? name + " Disease X" : name;
                }

                string gui = MetaStr(meta, "diseaseTypeGui");
                if (!string.IsNullOrEmpty(gui) && IsValidScenarioText(gui))
                {
                    string loc = AccessibilityMgr.LocaliseGameKey(gui);
                    return string.IsNullOrEmpty(loc) ? gui : loc;
                }

                string disease = DiseaseDisplayName(dt);
                if (!string.IsNullOrEmpty(disease))
                    return MetaBool(meta, "isDiseaseX") ? disease + " Disease X" : disease;
            }
            catch { }

            // Also reached when any step above throws.
            return Prettify(dt.ToString());
        }

        /// <summary>
        /// Prefers GetDiseaseNameLoc. Otherwise it localises the key from GetDiseaseName, keeping
        /// the raw key if localisation gives nothing. Returns null when neither method yields text.
        /// </summary>
        private static string DiseaseDisplayName(object diseaseTypeEnum)
        {
            string loc = InvokeStatic1("CGameManager", "GetDiseaseNameLoc", diseaseTypeEnum) as string;
            if (!string.IsNullOrEmpty(loc)) return loc;
            string key = InvokeStatic1("CGameManager", "GetDiseaseName", diseaseTypeEnum) as string;
            if (string.IsNullOrEmpty(key)) return null;
            string resolved = AccessibilityMgr.LocaliseGameKey(key);
            return string.IsNullOrEmpty(resolved) ? key : resolved;
        }

        /// <summary>
        /// A missing difficulty reads as 0, which is still passed to the game's lookup.
        /// </summary>
        private static string DifficultyName(object meta)
        {
            int d = MetaInt(meta, "difficulty");
            try
            {
                Type cg = Plugin.Binders.TypeCache.Resolve("CGameManager");
                MethodInfo m = cg?.GetMethod("GetDifficultyLocalisedString", SF, null,
                    new Type[] { typeof(int), typeof(bool) }, null);
                string name = m?.Invoke(null, new object[] { d, false }) as string;
                if (!string.IsNullOrEmpty(name)) return name;
            }
            catch { }
            // Example: difficulty 2 with no game text gives "Difficulty 2". Difficulty 0 gives
            // null, so the label and detail leave difficulty out.
            return d > 0 ? "Difficulty " + d : null;
        }

        private static bool IsValidScenarioText(string s)
        {
            try
            {
                Type cu = Plugin.Binders.TypeCache.Resolve("CUtils");
                MethodInfo m = cu?.GetMethod("IsValidScenarioText", SF, null, new Type[] { typeof(string) }, null);
                // Without the game's check, any non-empty text is accepted; an exception instead
                // rejects it.
                if (m == null) return !string.IsNullOrEmpty(s);
                return Convert.ToBoolean(m.Invoke(null, new object[] { s }));
            }
            catch { return false; }
        }

        private static string SavedWhen(object meta)
        {
            try
            {
                object d = MetaValue(meta, "date");
                if (d == null) return null;
                if (d is DateTime)
                {
                    DateTime dt = (DateTime)d;
                    // Year 1 or earlier is the default DateTime and is treated as no date. The "g"
                    // format gives the current culture's short date and short time.
                    if (dt.Year <= 1) return null;
                    return dt.ToString("g");
                }
                return d.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads a static member of a game type resolved by name: the field first, then a property
        /// of the same name when the field is missing or null; any failure gives null.
        /// </summary>
        private static object StaticValue(string typeName, string member)
        {
            try
            {
                Type t = Plugin.Binders.TypeCache.Resolve(typeName);
                if (t == null) return null;
                object o = t.GetField(member, SF)?.GetValue(null);
                if (o == null)
                    o = t.GetProperty(member, SF)?.GetValue(null, null);
                return o;
            }
            catch { return null; }
        }

        /// <summary>
        /// Calls the first static one-argument overload whose parameter type accepts arg. A null
        /// arg is turned away up front, since IsInstanceOfType could never match it.
        /// </summary>
        private static object InvokeStatic1(string typeName, string method, object arg)
        {
            if (arg == null) return null;
            try
            {
                Type t = Plugin.Binders.TypeCache.Resolve(typeName);
                if (t == null) return null;
                foreach (MethodInfo m in t.GetMethods(SF))
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length != 1) continue;
                    if (!p[0].ParameterType.IsInstanceOfType(arg)) continue;
                    return m.Invoke(null, new object[] { arg });
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reads instance fields only, never properties, so metadata exposed as a property reads as
        /// null.
        /// </summary>
        private static object MetaValue(object meta, string field)
        {
            if (meta == null) return null;
            try { return meta.GetType().GetField(field, BF)?.GetValue(meta); }
            catch { return null; }
        }

        private static int MetaInt(object meta, string field)
        {
            try
            {
                object v = MetaValue(meta, field);
                // Convert.ToInt32 also accepts enums and other numeric types; a value it can't
                // convert gives 0 through the catch.
                return v == null ? 0 : Convert.ToInt32(v);
            }
            catch { return 0; }
        }

        /// <summary>
        /// A field holding a non-string gives null rather than its ToString text.
        /// </summary>
        private static string MetaStr(object meta, string field)
        {
            try { return MetaValue(meta, field) as string; }
            catch { return null; }
        }

        /// <summary>
        /// Anything but an actual true, including a missing field, reads as false.
        /// </summary>
        private static bool MetaBool(object meta, string field)
        {
            try
            {
                object v = MetaValue(meta, field);
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        /// <summary>
        /// Field-only string read, used for the live disease's name.
        /// </summary>
        private static string StrField(object o, string field)
        {
            if (o == null) return null;
            try { return o.GetType().GetField(field, BF)?.GetValue(o) as string; }
            catch { return null; }
        }

        /// <summary>
        /// Property-only counterpart to MetaInt, used for the live disease's turnNumber.
        /// </summary>
        private static int IntProp(object o, string prop)
        {
            if (o == null) return 0;
            try
            {
                object v = o.GetType().GetProperty(prop, BF)?.GetValue(o, null);
                return v == null ? 0 : Convert.ToInt32(v);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Example: "ABC_DEF" becomes "Abc def". A single character is just upper-cased, and null
        /// or empty is returned as is.
        /// </summary>
        private static string Prettify(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // Leading or trailing underscores become spaces and are trimmed away before the first
            // letter is capitalised.
            s = s.Replace('_', ' ').Trim();
            if (s.Length == 1) return s.ToUpperInvariant();
            return char.ToUpperInvariant(s[0]) + s.Substring(1).ToLowerInvariant();
        }
    }
}
