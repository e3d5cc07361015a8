/*
 * Presents the game's disease choice as a spoken list: it reads the disease types on offer, their
 * lock state, the player's best completion and the current selection from game objects reached by
 * reflection, and commits a choice back into the game. BuildRows turns each enum value from
 * TypeList into a row whose label, detail and commit action all work from a cached DiseaseEntry.
 * Lock state is worked out on each call by Evaluate, which checks the scenario's allowed set, then
 * the setup screen's unlocked set, then the player's own record. Committing presses the
 * sub-screen's button, falls back to setting the type directly, and then re-reads the game to
 * report what it really holds. Game lookups are wrapped so that a missing type, member or object
 * gives null rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlagueIncAccess.Windowless
{
    // The disease chooser, rebuilt for a reader. The list of diseases, their lock state and the
    // current choice are read from the game by reflection; commit goes through the sub-screen's
    // own SelectDisease, with SetDiseaseType as a second route.
    public sealed class WindowlessDiseaseSelectScreen : WindowlessScreen
    {
        /// <summary>
        /// Flags for instance members of either visibility, since the game members read here may be
        /// private.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        /// <summary>
        /// Static lookups on CGameManager use this narrower public-only set. LocalPlayerInfo widens
        /// it to NonPublic when it reads the network singleton.
        /// </summary>
        private const BindingFlags PubStatic = BindingFlags.Public | BindingFlags.Static;

        // Fallback names for enum names the game's localisation does not answer for.
        private static readonly Dictionary<string, string> FallbackNames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "BACTERIA",      "Bacteria" },
            { "VIRUS",         "Virus" },
            { "FUNGUS",        "Fungus" },
            { "PARASITE",      "Parasite" },
            { "PRION",         "Prion" },
            { "NANO_VIRUS",    "Nano-Virus" },
            { "BIO_WEAPON",    "Bio-Weapon" },
            { "NEURAX",        "Neurax Worm" },
            { "NECROA",        "Necroa Virus" },
            { "SIMIAN_FLU",    "Simian Flu" },
            { "VAMPIRE",       "Shadow Plague" },
            { "FROZEN_VIRUS",  "Frozen Virus" },
            { "DISEASEX",      "Disease X" },
            { "XENOLITH_TYPE", "Xenolith" },
            { "CURE",          "Cure" },
            { "TUTORIAL",      "Tutorial" },
            { "CURETUTORIAL",  "Cure tutorial" },
            { "FAKE_NEWS",     "Fake News" }
        };

        // Diseases to list when neither the sub-screen nor the game manager yields a list.
        private static readonly string[] FallbackOrder =
        {
            "BACTERIA", "VIRUS", "FUNGUS", "NEURAX", "PARASITE", "PRION", "NECROA",
            "NANO_VIRUS", "BIO_WEAPON", "SIMIAN_FLU", "VAMPIRE", "XENOLITH_TYPE"
        };
        /// <summary>
        /// In cure mode TypeList and IsCureFlow pick this order instead. It also differs in
        /// content: it has the frozen and X entries and lacks the worm, necroa, simian and shadow
        /// entries.
        /// </summary>
        private static readonly string[] FallbackOrderCure =
        {
            "BACTERIA", "VIRUS", "PARASITE", "FUNGUS", "PRION",
            "NANO_VIRUS", "BIO_WEAPON", "FROZEN_VIRUS", "DISEASEX"
        };

        /// <summary>
        /// Indexed by the completion value the game returns: 0 is Casual and 3 is Mega Brutal. Any
        /// value of 4 or more has no word, so CompletionNote says nothing for it.
        /// </summary>
        private static readonly string[] CompletionWords = { "Casual", "Normal", "Brutal", "Mega Brutal" };

        /// <summary>
        /// Keyed by enum name, so every refresh reuses the same entry object for a disease, along
        /// with its cached boxed value.
        /// </summary>
        private readonly Dictionary<string, DiseaseEntry> _entries = new Dictionary<string, DiseaseEntry>(StringComparer.Ordinal);
        /// <summary>
        /// Sub-screen handed in by UseSubScreen. While it stays alive it is preferred over a scene
        /// search.
        /// </summary>
        private MonoBehaviour _sub;

        public override string Title { get { return "Disease type"; } }

        /// <summary>
        /// A null or destroyed sub-screen is ignored, and the previously held one is kept.
        /// </summary>
        public void UseSubScreen(MonoBehaviour sub)
        {
            // Alive also counts a plain non-Unity object as live.
            if (Alive(sub)) _sub = sub;
        }

        // ------------------------------------------------------------------ objects in the game

        private object SubScreen()
        {
            // Once the held sub-screen is destroyed, every call falls back to FindObjectOfType
            // again, so a new instance is picked up without a fresh UseSubScreen.
            if (Alive(_sub)) return _sub;
            return FindInScene("CGSDiseaseSubScreen");
        }

        private object CgsScreen()
        {
            try
            {
                // The setup screen is reached first through the sub-screen's gameSetupScreen
                // field. Only when that is missing, dead or throws does the code search the whole
                // scene.
                object sub = SubScreen();
                if (sub != null)
                {
                    object cgs = sub.GetType().GetField("gameSetupScreen", BF)?.GetValue(sub);
                    if (Alive(cgs)) return cgs;
                }
            }
            catch { }
            return FindInScene("CGSScreen");
        }

        // Cure mode asks CGameManager.IsCureGame first and falls back to the sub-screen's
        // isCureScreen flag.
        private bool IsCureFlow()
        {
            try
            {
                // When the IsCureGame property exists, its value decides, even when it is false.
                // The sub-screen flag is read only if the property is absent or throws.
                Type gm = TypeOf("CGameManager");
                PropertyInfo p = gm?.GetProperty("IsCureGame", PubStatic);
                if (p != null) return Convert.ToBoolean(p.GetValue(null, null));
            }
            catch { }
            try
            {
                object sub = SubScreen();
                object v = sub?.GetType().GetField("isCureScreen", BF)?.GetValue(sub);
                // A missing field or a non-bool value counts as not cure.
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        // ------------------------------------------------------------------ model

        protected override void BuildRows(List<ModelRow> rows)
        {
            // Without the enum type, no entry can be named or boxed, so the list stays empty.
            Type enumType = DiseaseEnum();
            if (enumType == null) return;

            foreach (object boxed in TypeList(enumType))
            {
                if (boxed == null) continue;
                string name = null;
                // Enum.GetName returns null for a value the enum does not define, and such values
                // are skipped.
                try { name = Enum.GetName(enumType, boxed); } catch { }
                if (string.IsNullOrEmpty(name)) continue;
                DiseaseEntry e = EntryFor(name);
                if (e == null) continue;
                DiseaseEntry captured = e;
                // Tag holds the entry itself, which SyncCursorFromGame and IsSelectedInGame read
                // back. The label, including any lock reason, is fixed when the row is built,
                // while Detail and Commit re-evaluate each time they run.
                rows.Add(new ModelRow
                {
                    Label = SpokenName(captured),
                    Tag = captured,
                    Detail = () => Describe(captured),
                    Commit = () => CommitDisease(captured)
                });
            }
        }

        public void RefreshFromGame()
        {
            // The rows must be rebuilt before the cursor search, because SyncCursorFromGame scans
            // Rows for the matching enum name.
            Refresh();
            SyncCursorFromGame();
        }

        // Keep the cursor on the game's current choice so a re-announce re-states what is
        // already selected.
        private void SyncCursorFromGame()
        {
            // Only the sub-screen's selectedType is consulted here, not the setup screen's
            // DiseaseType.
            object boxed = SelectedTypeInGame();
            if (boxed == null) return;
            string name = null;
            try { name = Enum.GetName(DiseaseEnum(), boxed); } catch { }
            if (string.IsNullOrEmpty(name)) return;
            for (int i = 0; i < Rows.Count; i++)
            {
                DiseaseEntry e = Rows[i].Tag as DiseaseEntry;
                // The first row with a matching name wins. When nothing matches, the cursor stays
                // where Refresh left it.
                if (e != null && e.EnumName == name) { MoveTo(i); return; }
            }
        }

        public string Header()
        {
            // Lock state is evaluated again here rather than read from the labels.
            int n = Count;
            if (n == 0) return "Disease type. No diseases available.";
            int locked = 0;
            foreach (ModelRow r in Rows)
            {
                DiseaseEntry e = r.Tag as DiseaseEntry;
                if (e != null && !Evaluate(e).Ok) locked++;
            }
            string list = "Disease type. " + n + (n == 1 ? " disease." : " diseases.");
            // For example, 12 rows with 3 locked read: "Disease type. 12 diseases. 3 are locked.
            // Locked ones are still listed and say why."
            if (locked > 0) list += " " + locked + (locked == 1 ? " is locked." : " are locked.")
                + " Locked ones are still listed and say why.";
            return list + " Up and Down arrows navigate, Enter picks, Space reads the details.";
        }

        // The list is worked out in passes - the sub-screen's allDiseases, then the static
        // active list, then the fallback orders above - and every pass is allowed to come
        // back empty.
        private IEnumerable<object> TypeList(Type enumType)
        {
            // The cure flag is read once and picks both the static list name and the fallback
            // order.
            bool cure = IsCureFlow();
            try
            {
                object sub = SubScreen();
                PropertyInfo pi = sub?.GetType().GetProperty("allDiseases", BF);
                IEnumerable list = pi?.GetValue(sub, null) as IEnumerable;
                if (list != null)
                {
                    var got = new List<object>();
                    foreach (object o in list) if (o != null) got.Add(o);
                    // An empty list from a pass counts as no answer, so the next pass is tried.
                    // Null elements are dropped in both reflection passes.
                    if (got.Count > 0) return got;
                }
            }
            catch { }

            try
            {
                Type gm = TypeOf("CGameManager");
                // A static field holding an enumerable of disease enum values, read without an
                // instance.
                FieldInfo f = gm?.GetField(cure ? "ActiveDiseases_Cure" : "ActiveDiseases", PubStatic);
                IEnumerable list = f?.GetValue(null) as IEnumerable;
                if (list != null)
                {
                    var got = new List<object>();
                    foreach (object o in list) if (o != null) got.Add(o);
                    if (got.Count > 0) return got;
                }
            }
            catch { }

            string[] order = cure ? FallbackOrderCure : FallbackOrder;
            var fromNames = new List<object>();
            foreach (string n in order)
            {
                // Names that the running game's enum does not define are dropped, so this last
                // pass can also come back empty.
                object b = Boxed(enumType, n);
                if (b != null) fromNames.Add(b);
            }
            return fromNames;
        }

        private DiseaseEntry EntryFor(string enumName)
        {
            DiseaseEntry e;
            // Repeat calls for the same name return the cached entry, so its fallback name and
            // boxed value are worked out once.
            if (_entries.TryGetValue(enumName, out e)) return e;
            string fallback;
            // Names missing from the table are prettified. For example, "SOME_TYPE" would become
            // "Some type".
            if (!FallbackNames.TryGetValue(enumName, out fallback)) fallback = Prettify(enumName);
            e = new DiseaseEntry { EnumName = enumName, FallbackName = fallback };
            _entries[enumName] = e;
            return e;
        }

        private string SpokenName(DiseaseEntry e)
        {
            string name = NameOf(e);
            Gate g = Evaluate(e);
            // For example, a locked disease reads "<name>, locked, this scenario does not offer
            // it". A locked gate with no reason says "not available yet".
            return g.Ok ? name : name + ", locked, " + (g.Reason ?? "not available yet");
        }

        private string Describe(DiseaseEntry e)
        {
            var sb = new StringBuilder();
            sb.Append(NameOf(e)).Append(". ");
            Gate g = Evaluate(e);
            if (!g.Ok)
            {
                // A locked disease still gets the rest of the detail: completion and selection
                // state are appended after the reason.
                sb.Append("Locked: ").Append(g.Reason ?? "not available yet").Append(". ");
                sb.Append("Enter will explain rather than select it. ");
            }
            string completion = CompletionNote(e);
            if (!string.IsNullOrEmpty(completion)) { sb.Append(completion); sb.Append(' '); }
            // This check is true when either the setup screen or the sub-screen holds this type.
            if (IsSelectedInGame(e)) sb.Append("This is the disease currently selected. ");
            return sb.ToString().TrimEnd();
        }

        // Display name: the game's own localisation key, guarded. A tag for any disease other
        // than Bacteria that equals Bacteria's tag is treated as unresolved, so the fallback
        // name is read instead.
        private string NameOf(DiseaseEntry e)
        {
            // The tag is a key that is passed to the game's localisation. When it is null or
            // empty, the fallback name is read.
            string key = DiseaseTag(e.EnumName);
            if (!string.IsNullOrEmpty(key) && e.EnumName != "BACTERIA")
            {
                string bacteriaTag = DiseaseTag("BACTERIA");
                // With this check in place, a disease whose tag matches Bacteria's is read by its
                // fallback name rather than as Bacteria.
                if (!string.IsNullOrEmpty(bacteriaTag) && key == bacteriaTag) key = null;
            }
            return Localise(key, e.FallbackName);
        }

        private string DiseaseTag(string enumName)
        {
            try
            {
                Type enumType = DiseaseEnum();
                object boxed = Boxed(enumType, enumName);
                if (boxed == null) return null;
                Type gm = TypeOf("CGameManager");
                // The overload is looked up by the exact enum parameter type, so an overload that
                // takes another type is not matched.
                MethodInfo m = gm?.GetMethod("GetDiseaseName", PubStatic, null, new[] { enumType }, null);
                return m == null ? null : m.Invoke(null, new object[] { boxed }) as string;
            }
            catch { return null; }
        }

        private static string Localise(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key)) return fallback;
            string got = null;
            // Any exception from the localiser counts as no result.
            try { got = Accessibility.AccessibilityMgr.LocaliseGameKey(key); } catch { }
            if (string.IsNullOrEmpty(got)) return fallback;
            // A result with an underscore but no space is not read, and the fallback is used
            // instead.
            if (got.IndexOf(' ') < 0 && got.IndexOf('_') >= 0) return fallback;
            return got;
        }

        private static string Prettify(string enumName)
        {
            if (string.IsNullOrEmpty(enumName)) return "Unknown";
            // Underscores become spaces and only the first letter is upper-cased. For example,
            // "NANO_VIRUS" gives "Nano virus". The table above gives "Nano-Virus" instead.
            string s = enumName.Replace('_', ' ').ToLowerInvariant();
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        // ------------------------------------------------------------------ gates

        private Gate Evaluate(DiseaseEntry e)
        {
            // An error while gating is logged and the disease is treated as available, so a
            // failing lookup never locks it.
            try { return Available(e); }
            catch (Exception ex) { PIALog.Error("WindowlessDiseaseSelect gate " + e.EnumName, ex); return Gate.Yes(); }
        }

        private Gate Available(DiseaseEntry e)
        {
            object boxed = BoxedOf(e);
            // The boxed value is null when the running game's enum does not define this name.
            if (boxed == null) return Gate.No("this version of the game does not have it");

            // The scenario's allowed set is checked before any unlock state, so a disease outside
            // it reads as not offered even when unlocked. A null set means no scenario restriction
            // is applied.
            ICollection allowed = AllowedDiseaseTypes();
            if (allowed != null && !Contains(allowed, boxed))
                return Gate.No("this scenario does not offer it");

            // When the setup screen exposes an unlocked set, that set alone decides, and the
            // player record is not asked.
            ICollection unlocked = UnlockedDiseaseTypes();
            if (unlocked != null)
            {
                if (Contains(unlocked, boxed)) return Gate.Yes();
                return Gate.No(UnlockHint(e));
            }

            // No unlock set available in this scene: fall back to the player's own record.
            bool? record = HasUnlockedDisease(boxed);
            // When neither source can answer, the disease counts as available rather than locked.
            if (record == null) return Gate.Yes();
            return record.Value ? Gate.Yes() : Gate.No(UnlockHint(e));
        }

        private ICollection UnlockedDiseaseTypes()
        {
            try
            {
                object cgs = CgsScreen();
                if (cgs == null) return null;
                // The property is read as a non-generic ICollection. Any other type gives null,
                // which sends Available to the player record.
                PropertyInfo p = cgs.GetType().GetProperty("DiseaseTypesUnlocked", BF);
                return p?.GetValue(cgs, null) as ICollection;
            }
            catch { return null; }
        }

        // The disease types the current setup parameters allow, or null if unknown.
        private static ICollection AllowedDiseaseTypes()
        {
            try
            {
                object game = GameObj();
                if (game == null) return null;
                // SetupParameters is tried as a property first and then as a field.
                object setup = game.GetType().GetProperty("SetupParameters", BF)?.GetValue(game, null)
                    ?? game.GetType().GetField("SetupParameters", BF)?.GetValue(game);
                if (setup == null) return null;
                // Membership is tested later through Contains by integer value, so element type
                // differences do not matter.
                return setup.GetType().GetField("allowedDiseaseTypes", BF)?.GetValue(setup) as ICollection;
            }
            catch { return null; }
        }

        // Null when the record cannot be asked.
        private static bool? HasUnlockedDisease(object boxedType)
        {
            try
            {
                object pi = LocalPlayerInfo();
                if (pi == null) return null;
                // The method is matched on the boxed value's runtime type, which is the enum type.
                MethodInfo m = pi.GetType().GetMethod("HasUnlockedDisease", BF, null, new[] { boxedType.GetType() }, null);
                if (m == null) return null;
                // The result is converted rather than cast, so any convertible return value is
                // accepted.
                return Convert.ToBoolean(m.Invoke(pi, new object[] { boxedType }));
            }
            catch { return null; }
        }

        private string UnlockHint(DiseaseEntry e)
        {
            // Xenolith gets a fixed hint, and no previous disease is looked up for it.
            if (e.EnumName == "XENOLITH_TYPE") return "it needs the Xenolith expansion";
            string previous = PreviousInChain(e);
            // A null previous disease gives the generic "you have not unlocked it yet".
            return string.IsNullOrEmpty(previous)
                ? "you have not unlocked it yet"
                : "complete " + previous + " on Normal difficulty or higher to unlock it";
        }

        private string PreviousInChain(DiseaseEntry e)
        {
            object boxed = BoxedOf(e);
            if (boxed == null) return null;
            Type gm = TypeOf("CGameManager");
            if (gm == null) return null;

            // Cure unlocks follow the scenario order, not disease order, so the disease is mapped
            // to a scenario, stepped back one place in CureUnlockOrder, and mapped back to a
            // disease.
            if (IsCureFlow())
            {
                try
                {
                    MethodInfo gct = gm.GetMethod("GetCureScenarioType", PubStatic, null, new[] { boxed.GetType() }, null);
                    object scenario = gct?.Invoke(null, new[] { boxed });
                    IList order = gm.GetField("CureUnlockOrder", PubStatic)?.GetValue(null) as IList;
                    if (scenario != null && order != null)
                    {
                        // For example, a scenario at index 3 names the disease for the scenario at
                        // index 2. Index 0 (first) or -1 (not listed) gives no previous disease.
                        int i = order.IndexOf(scenario);
                        if (i > 0)
                        {
                            object prev = order[i - 1];
                            MethodInfo gdt = gm.GetMethod("GetCureDiseaseType", PubStatic, null, new[] { prev.GetType() }, null);
                            object pBoxed = gdt?.Invoke(null, new[] { prev });
                            if (pBoxed != null) return NameOfBoxed(pBoxed);
                        }
                    }
                }
                catch { }
                // The cure branch never falls through to GetDiseasePrev.
                return null;
            }

            try
            {
                // In the normal flow, the game's own GetDiseasePrev supplies the previous disease.
                MethodInfo gdp = gm.GetMethod("GetDiseasePrev", PubStatic, null, new[] { boxed.GetType() }, null);
                object prev = gdp?.Invoke(null, new[] { boxed });
                return prev == null ? null : NameOfBoxed(prev);
            }
            catch { return null; }
        }

        private string NameOfBoxed(object boxedType)
        {
            try
            {
                string n = Enum.GetName(DiseaseEnum(), boxedType);
                // This goes through EntryFor, so naming a previous disease also creates and caches
                // its entry.
                return string.IsNullOrEmpty(n) ? null : NameOf(EntryFor(n));
            }
            catch { return null; }
        }

        private string CompletionNote(DiseaseEntry e)
        {
            object boxed = BoxedOf(e);
            if (boxed == null) return null;
            try
            {
                object pi = LocalPlayerInfo();
                if (pi == null) return null;
                Type gm = TypeOf("CGameManager");
                int best;
                // Cure completion is recorded per scenario, so the disease is first mapped to its
                // scenario type.
                if (IsCureFlow())
                {
                    MethodInfo gct = gm?.GetMethod("GetCureScenarioType", PubStatic, null, new[] { boxed.GetType() }, null);
                    object scenario = gct?.Invoke(null, new[] { boxed });
                    if (scenario == null) return null;
                    MethodInfo g = pi.GetType().GetMethod("GetCureCompletion", BF, null, new[] { scenario.GetType() }, null);
                    if (g == null) return null;
                    best = Convert.ToInt32(g.Invoke(pi, new[] { scenario }));
                }
                else
                {
                    MethodInfo g = pi.GetType().GetMethod("GetDiseaseCompletion", BF, null, new[] { boxed.GetType() }, null);
                    if (g == null) return null;
                    best = Convert.ToInt32(g.Invoke(pi, new[] { boxed }));
                }
                // A negative completion means not beaten. For example, 2 gives "Best completed on
                // Brutal.".
                if (best < 0) return "You have not beaten this one yet.";
                if (best < CompletionWords.Length) return "Best completed on " + CompletionWords[best] + ".";
                return null;
            }
            catch { return null; }
        }

        // ------------------------------------------------------------------ commit

        private void CommitDisease(DiseaseEntry e)
        {
            // The name is read before gating so that every spoken outcome, including refusals, can
            // start with it.
            string name = NameOf(e);
            Gate g = Evaluate(e);
            if (!g.Ok)
            {
                // A locked disease is only explained. No game method is called and the selection
                // stays as it was.
                Say(name + " is locked. " + Capitalise(g.Reason ?? "It is not available yet") + ".");
                return;
            }
            object sub = SubScreen();
            if (sub == null) { Say("The disease screen is not ready yet."); return; }
            object boxed = BoxedOf(e);
            if (boxed == null) { Say(name + " is not in this version of the game."); return; }

            // Find the disease's button on the sub-screen.
            object button = null;
            try
            {
                // GetButton is matched on the exact enum type. A failure is logged, and the code
                // goes on with no button.
                MethodInfo getButton = sub.GetType().GetMethod("GetButton", BF, null, new[] { boxed.GetType() }, null);
                button = getButton?.Invoke(sub, new[] { boxed });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // Select through the sub-screen's three-argument SelectDisease with that button.
            bool pressed = false;
            if (Alive(button))
            {
                try
                {
                    // Exactly one three-parameter SelectDisease must exist, otherwise
                    // MethodByArity returns null and this route is skipped.
                    MethodInfo select = MethodByArity(sub.GetType(), "SelectDisease", 3);
                    if (select != null)
                    {
                        // The two trailing flags are passed as false.
                        select.Invoke(sub, new object[] { button, false, false });
                        // This is set only after Invoke returns, so a throwing call still leads to
                        // the direct SetDiseaseType route.
                        pressed = true;
                    }
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }

            // Second route when the button could not be pressed: set the type directly.
            if (!pressed)
            {
                try
                {
                    // The exact (enum, bool) signature is preferred. Otherwise any single
                    // two-parameter SetDiseaseType is used.
                    MethodInfo set = sub.GetType().GetMethod("SetDiseaseType", BF, null, new[] { boxed.GetType(), typeof(bool) }, null)
                        ?? MethodByArity(sub.GetType(), "SetDiseaseType", 2);
                    set?.Invoke(sub, new object[] { boxed, false });
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }

            // Verify against both the sub-screen's selectedType and the setup screen's
            // DiseaseType; when they do not both agree, name what the game still has.
            bool subOk = SameType(SelectedTypeInGame(), boxed);
            // Both game objects are re-read after the calls, so the report reflects what the game
            // holds, not which route was taken.
            bool cgsOk = SameType(CgsDiseaseType(), boxed);
            if (subOk && cgsOk)
            {
                // When only the direct route ran, the success message adds a warning about
                // Continue and says to press Enter again.
                Say(pressed ? name + " selected." : name + " selected, but the game's Continue button may not accept it. If Continue does nothing, press Enter on " + name + " again.");
                return;
            }
            // The sub-screen's value is named first, and the setup screen's value only when the
            // sub-screen has none.
            string current = NameOfBoxed(SelectedTypeInGame() ?? CgsDiseaseType());
            Say(string.IsNullOrEmpty(current) ? name + " could not be selected." : name + " could not be selected. The game still has " + current + ".");
        }

        private object SelectedTypeInGame()
        {
            try
            {
                object sub = SubScreen();
                return sub?.GetType().GetField("selectedType", BF)?.GetValue(sub);
            }
            catch { return null; }
        }

        private object CgsDiseaseType()
        {
            try
            {
                object cgs = CgsScreen();
                return cgs?.GetType().GetProperty("DiseaseType", BF)?.GetValue(cgs, null);
            }
            catch { return null; }
        }

        public bool IsSelectedInGame(object tag)
        {
            DiseaseEntry e = tag as DiseaseEntry;
            if (e == null) return false;
            object boxed = BoxedOf(e);
            if (boxed == null) return false;
            // Either source agreeing is enough here, unlike CommitDisease, which needs both.
            return SameType(CgsDiseaseType(), boxed) || SameType(SelectedTypeInGame(), boxed);
        }

        private static bool SameType(object a, object b)
        {
            if (a == null || b == null) return false;
            // Values are compared as integers, so boxed enums from different sources match when
            // their numbers agree. Anything that cannot be converted counts as different.
            try { return Convert.ToInt32(a) == Convert.ToInt32(b); }
            catch { return false; }
        }

        // ------------------------------------------------------------------ type objects

        private static Type DiseaseEnum()
        {
            try
            {
                Type disease = TypeOf("Disease");
                // The enum is looked for first as EDiseaseType nested in the game's Disease type,
                // of either visibility.
                Type e = disease?.GetNestedType("EDiseaseType", BindingFlags.Public | BindingFlags.NonPublic);
                if (e != null && e.IsEnum) return e;
            }
            catch { }
            // Second pass: the element type of the game manager's ActiveDiseases array.
            try
            {
                Type gm = TypeOf("CGameManager");
                Type collection = gm?.GetField("ActiveDiseases", PubStatic)?.FieldType;
                // GetElementType answers only for arrays, so a list-typed field gives null here.
                Type element = collection?.GetElementType();
                if (element != null && element.IsEnum) return element;
            }
            catch { }
            return null;
        }

        private object BoxedOf(DiseaseEntry e)
        {
            if (e.BoxedResolved) return e.Boxed;
            // The flag is set before resolving, so a failed lookup is cached as null and not
            // retried for this entry.
            e.BoxedResolved = true;
            e.Boxed = Boxed(DiseaseEnum(), e.EnumName);
            return e.Boxed;
        }

        private static object Boxed(Type enumType, string name)
        {
            try
            {
                if (enumType == null || !enumType.IsEnum) return null;
                // The IsDefined check keeps Enum.Parse from being reached for a name this enum
                // lacks.
                if (!Enum.IsDefined(enumType, name)) return null;
                return Enum.Parse(enumType, name);
            }
            catch { return null; }
        }

        private static bool Contains(ICollection collection, object boxed)
        {
            try
            {
                // The wanted value is converted once. If that throws, the result is false.
                int wanted = Convert.ToInt32(boxed);
                foreach (object o in collection)
                {
                    if (o == null) continue;
                    // Elements that cannot be converted are skipped rather than ending the search.
                    try { if (Convert.ToInt32(o) == wanted) return true; } catch { }
                }
            }
            catch { }
            return false;
        }

        // ------------------------------------------------------------------ singletons

        private static object GameObj()
        {
            try
            {
                Type gm = TypeOf("CGameManager");
                object g = gm?.GetField("game", PubStatic)?.GetValue(null);
                // A destroyed Unity object is reported as null.
                return Alive(g) ? g : null;
            }
            catch { return null; }
        }

        private static object LocalPlayerInfo()
        {
            try
            {
                Type gm = TypeOf("CGameManager");
                object pi = gm?.GetField("localPlayerInfo", PubStatic)?.GetValue(null);
                // The game manager's static field is tried first. The network manager is asked
                // only when that field is null or missing.
                if (pi != null) return pi;
            }
            catch { }
            try
            {
                Type nm = TypeOf("CNetworkManager");
                // This field is looked up as static of either visibility, unlike the public-only
                // lookups elsewhere.
                object net = nm?.GetField("network", PubStatic | BindingFlags.NonPublic)?.GetValue(null);
                if (!Alive(net)) return null;
                return net.GetType().GetProperty("LocalPlayerInfo", BF)?.GetValue(net, null);
            }
            catch { return null; }
        }

        private static Type TypeOf(string name)
        {
            try { return TypeCache.Resolve(name); }
            catch { return null; }
        }

        // The only method of that name and arity; null when there is none or more than one.
        private static MethodInfo MethodByArity(Type t, string name, int argc)
        {
            if (t == null) return null;
            MethodInfo found = null;
            try
            {
                foreach (MethodInfo m in t.GetMethods(BF))
                {
                    if (m.Name != name) continue;
                    if (m.GetParameters().Length != argc) continue;
                    // A second match makes the method ambiguous, so null is returned at once.
                    if (found != null) return null;
                    found = m;
                }
            }
            catch { return null; }
            return found;
        }

        private static object FindInScene(string typeName)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
                Object o = Object.FindObjectOfType(t);
                // Unity's overloaded == makes a destroyed object count as null here.
                return o == null ? null : (object)o;
            }
            catch { return null; }
        }

        private static bool Alive(object o)
        {
            if (o == null) return false;
            Object u = o as Object;
            // A non-Unity object is alive whenever it is non-null. A Unity object is alive only
            // while Unity's == says it is not destroyed.
            return (object)u == null || u != null;
        }

        private static string Capitalise(string s)
        {
            // Null and empty strings come back unchanged. CommitDisease uses this to start a
            // sentence with a lower-case reason.
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        private void Say(string text)
        {
            // Output is skipped when Core is null, and any exception from it is swallowed, so
            // announcing never breaks a commit.
            try { Core?.Output(text, SpeechPriority.UI, "select", true); } catch { }
        }

        // -------------------------------------------------------------- data

        private struct Gate
        {
            public bool Ok; public string Reason;
            /// <summary>
            /// A passing gate carries no reason.
            /// </summary>
            public static Gate Yes() { return new Gate { Ok = true, Reason = null }; }
            /// <summary>
            /// Callers replace a null reason with "not available yet".
            /// </summary>
            public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; }
        }

        private sealed class DiseaseEntry
        {
            public string EnumName;
            public string FallbackName;
            /// <summary>
            /// Boxed holds the value parsed from the running game's enum. Only BoxedOf sets it.
            /// </summary>
            public object Boxed;
            /// <summary>
            /// This flag tells a cached null apart from a lookup that has not run yet.
            /// </summary>
            public bool BoxedResolved;
        }
    }
}
