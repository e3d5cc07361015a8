using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// World map screen binder. Lists the countries (sorted by continent, then name),
    /// the news feed or the achievements. Tab/Shift+Tab move between the country list,
    /// the achievements and the disease screen. Enter on a country opens its dossier.
    /// </summary>
    public sealed class WorldMapBinder : IScreenBinder
    {
        /// <summary>
        /// The screen built in Bind. It is cleared in Unbind, and BuildItems returns early while it
        /// is null, so a late Refresh after Unbind does nothing.
        /// </summary>
        private NewsViewableScreen _screen;
        private AccessibilityCore _core;
        private MonoBehaviour _gameScreen;
        /// <summary>
        /// Holds the country count from the last country build. RebuildAndAnnounce sets it to -1
        /// before rebuilding, and Unbind sets it to 0.
        /// </summary>
        private int _lastBoundCountryCount;
        /// <summary>
        /// Created in Bind to detach the game's ability inputs. Unbind restores it and then drops
        /// it, so each Bind/Unbind pair detaches and restores once.
        /// </summary>
        private CActionMgrGuard _abilityGuard;

        /// <summary>Which list is currently visible on the world map.</summary>
        private enum ViewMode { Countries = 0, News = 1, Achievements = 2 }

        public string TargetTypeName => "CWorldScreen";
        /// <summary>
        /// The section lives in GameplayCycle.MapSection rather than in this instance. Unbind does
        /// not reset it, so a later Bind rebuilds whichever list was showing last.
        /// </summary>
        private ViewMode _viewMode
        {
            // MapSection is read as 0 = Countries, 1 = News, 2 = Achievements.
            get => (ViewMode)GameplayCycle.MapSection;
            set => GameplayCycle.MapSection = (int)value;
        }

        /// <summary>
        /// Order matters: the screen is created and keyed first, then items are built, then the
        /// screen is made active. The arrival cue reads the ItemCount that BuildItems just
        /// produced.
        /// </summary>
        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new NewsViewableScreen("World Map", core.Speech, core.Input, this);

            // Exit is disabled here, so leaving the map goes through the section cycle or the game
            // itself.
            DefaultKeyMap.Apply(_screen, gameScreen, allowNavigation: true, allowExit: false);

            // Detach the game's ability inputs while on the world map. Restored in Unbind.
            _abilityGuard = new CActionMgrGuard();
            try
            {
                // Runs inside a try, so a failed detach is logged and binding still finishes.
                // Without it the player would have no keys on the map.
                _abilityGuard.Detach(new[] { "INPUT_ABILITY1", "INPUT_ABILITY2", "INPUT_ABILITY3" });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // Number row and keypad 1-5 fire the gem abilities.
            _screen.Context.Bind((int)KeyCode.Alpha1, LogicalAction.FireAbility1);
            // Alpha1-5 and Keypad1-5 both produce FireAbility1-5. NewsViewableScreen turns those
            // into gem indexes 0-4.
            _screen.Context.Bind((int)KeyCode.Alpha2, LogicalAction.FireAbility2);
            _screen.Context.Bind((int)KeyCode.Alpha3, LogicalAction.FireAbility3);
            _screen.Context.Bind((int)KeyCode.Alpha4, LogicalAction.FireAbility4);
            _screen.Context.Bind((int)KeyCode.Alpha5, LogicalAction.FireAbility5);
            _screen.Context.Bind((int)KeyCode.Keypad1, LogicalAction.FireAbility1);
            _screen.Context.Bind((int)KeyCode.Keypad2, LogicalAction.FireAbility2);
            _screen.Context.Bind((int)KeyCode.Keypad3, LogicalAction.FireAbility3);
            _screen.Context.Bind((int)KeyCode.Keypad4, LogicalAction.FireAbility4);
            _screen.Context.Bind((int)KeyCode.Keypad5, LogicalAction.FireAbility5);

            // Ctrl+G opens the gem list.
            _screen.Context.Bind(new KeyChord((int)KeyCode.G, true, false, false), LogicalAction.OpenGemList);

            // Items are built before SetActiveScreen so the screen already has its list when it
            // becomes active.
            BuildItems();
            core.SetActiveScreen(_screen);

            // Arrival cue, guarded for 1.5s so a quick return does not
            // re-announce. Pause state appended.
            float arrivalNow = Time.unscaledTime;
            // Example: last cue at 10.0s and now 11.2s gives 1.2, which is not above 1.5, so
            // nothing is spoken. Unscaled time keeps counting while the game is paused, so pausing
            // does not stretch the guard.
            if (arrivalNow - GameplayCycle.LastCountryArrivalAnnounce > 1.5f)
            {
                GameplayCycle.LastCountryArrivalAnnounce = arrivalNow;
                int arrivalSpeed = HudInfoHotkeys.ReadCurrentSpeed();
                // A read speed of 0 is taken as paused and adds the Escape hint to the cue.
                string pauseSuffix = arrivalSpeed == 0 ? " Game paused. Press Escape to resume." : "";
                core.Output($"World map. {_screen.ItemCount} countries.{pauseSuffix}");
            }
        }

        /// <summary>Tab/Shift+Tab: cycle Countries -> Achievements -> disease screen.</summary>
        internal void CycleSection(bool forward)
        {
            // Forward order is Countries, then Achievements, then the disease screen. News counts
            // as Countries here, so it also steps on to Achievements.
            if (forward)
            {
                switch (_viewMode)
                {
                    case ViewMode.Countries:
                    case ViewMode.News:
                        _viewMode = ViewMode.Achievements;
                        RebuildAndAnnounce("Achievements. ");
                        break;
                    case ViewMode.Achievements:
                        // Continue to the disease screen at its first tab.
                        GameplayCycle.PendingDiseaseTab = 0;
                        if (GameplayCycle.OpenDiseaseScreen()) break;
                        GameplayCycle.PendingDiseaseTab = -1;
                        _viewMode = ViewMode.Countries;
                        RebuildAndAnnounce("Disease unavailable. Countries. ");
                        break;
                }
            }
            else
            {
                switch (_viewMode)
                {
                    case ViewMode.Countries:
                        // Back to the disease screen; int.MaxValue asks for its last tab.
                        GameplayCycle.PendingDiseaseTab = int.MaxValue;
                        // If the disease screen cannot open, the pending tab is cleared and
                        // backward order wraps to Achievements instead.
                        if (GameplayCycle.OpenDiseaseScreen()) break;
                        GameplayCycle.PendingDiseaseTab = -1;
                        _viewMode = ViewMode.Achievements;
                        RebuildAndAnnounce("Disease unavailable. Achievements. ");
                        break;
                    case ViewMode.News:
                    case ViewMode.Achievements:
                        _viewMode = ViewMode.Countries;
                        RebuildAndAnnounce("Country list. ");
                        break;
                }
            }
        }

        /// <summary>
        /// Resets the bound count, rebuilds the list for the current mode, then speaks the prefix
        /// and the new item count at UI priority. Example: "Achievements. 12 items."
        /// </summary>
        private void RebuildAndAnnounce(string prefix)
        {
            _lastBoundCountryCount = -1;
            BuildItems();
            _core?.Output($"{prefix}{_screen.ItemCount} items.", PlagueIncAccess.Speech.SpeechPriority.UI, null, true);
        }

        /// <summary>Rebuild items based on current view mode.</summary>
        private void BuildItems()
        {
            // Guards against calls after Unbind, when _screen is null.
            if (_screen == null) return;
            if (_viewMode == ViewMode.Achievements)
            {
                _screen.ClearItems();
                // The achievements list is filled by HUDScreenBinder. This binder only clears the
                // screen first.
                HUDScreenBinder.BuildAchievementsList(_screen, _core);
                return;
            }
            if (_viewMode == ViewMode.News)
            {
                _screen.ClearItems();

                // News feed entries from AccessibilityMgr.
                IReadOnlyCollection<Accessibility.AccessibilityMgr.NewsEntry> feed =
                    Accessibility.AccessibilityMgr.GetRecentNews();
                // A null or empty feed gives a single placeholder item, so the list is never
                // empty.
                if (feed == null || feed.Count == 0)
                {
                    _screen.AddItem(new AccessibleItem(
                        "No news yet. The screen will fill as your plague spreads.",
                        ItemRole.StaticText));
                }
                else
                {
                    foreach (Accessibility.AccessibilityMgr.NewsEntry entry in feed)
                    {
                        // A day of 0 or less drops the prefix. Example: Day 12 gives "Day 12: "
                        // followed by the text.
                        string prefix = entry.Day > 0 ? $"Day {entry.Day}: " : "";
                        _screen.AddItem(new AccessibleItem(prefix + entry.Text, ItemRole.ListItem));
                    }
                }
                return;
            }

            // Reads the static World.instance and its public countries field by reflection. If the
            // type, instance or field is missing, countries stays null and count becomes 0.
            Type worldType = TypeCache.Resolve("World");
            object world = worldType?.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
            IList countries = world == null ? null : worldType.GetField("countries", BindingFlags.Instance | BindingFlags.Public)?.GetValue(world) as IList;

            int count = countries != null ? countries.Count : 0;
            _lastBoundCountryCount = count;
            PIALog.Info("WorldMap BuildItems: countries=" + count
                + " speed=" + HudInfoHotkeys.ReadCurrentSpeed());

            // Clearing happens after the count is read and logged, so the log shows what this
            // build found.
            _screen.ClearItems();

            // Only the CWorldScreenMP screen gets a "Map view" button, and it sits above the
            // country entries.
            if (_gameScreen != null && _gameScreen.GetType().Name == "CWorldScreenMP")
            {
                MonoBehaviour ws = _gameScreen;
                Func<string> viewName = () =>
                {
                    try
                    {
                        // The stateToggleState field maps 1, 2 and 3 to the three views. A missing
                        // field reads as 0 and a failed cast lands in the catch; both give
                        // "unknown".
                        FieldInfo fi = ws.GetType().GetField("stateToggleState",
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        int v = fi != null ? (int)fi.GetValue(ws) : 0;
                        if (v == 1) return "your disease";
                        if (v == 2) return "the opponent's disease";
                        if (v == 3) return "both diseases";
                        return "unknown";
                    }
                    catch { return "unknown"; }
                };
                // Enter calls the game's ToggleCountryListRight, speaks the new view, then
                // rebuilds the whole list, this button included.
                _screen.AddItem(new AccessibleItem(
                    "Map view", ItemRole.Button,
                    () =>
                    {
                        try
                        {
                            MethodInfo toggle = ws.GetType().GetMethod("ToggleCountryListRight",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            toggle?.Invoke(ws, null);
                            _core?.Output(
                                "Map now shows " + viewName() + ".",
                                PlagueIncAccess.Speech.SpeechPriority.UI,
                                null,
                                true);
                            BuildItems();
                        }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    })
                {
                    // The value is read again each time it is requested, so it tracks toggles made
                    // outside this button.
                    ValueProvider = () => "showing " + viewName() + ". Press Enter to switch"
                });
            }

            // With no countries, only the placeholder follows. In multiplayer the Map view button
            // still comes first.
            if (countries == null || countries.Count == 0)
            {
                _screen.AddItem(new AccessibleItem(
                    "World not yet populated. Wait for the game to start.",
                    ItemRole.StaticText));
                return;
            }

            // Each entry keeps continent, name and the game's country object, so sorting never has
            // to read the game objects again.
            var sortDump = new List<(string Continent, string Name, object Country)>(countries.Count);
            foreach (object c in countries)
            {
                // Null entries are skipped, so sortDump can be shorter than countries.Count.
                if (c == null) continue;
                Type ct = c.GetType();
                // A missing name becomes "(unknown)". A null or empty continent property falls
                // back to CountryContinentMap.ContinentOf on the name.
                string n = ct.GetField("name", BindingFlags.Instance | BindingFlags.Public)?.GetValue(c) as string
                           ?? "(unknown)";
                string continent = ct.GetProperty("continent", BindingFlags.Instance | BindingFlags.Public)
                                     ?.GetValue(c) as string;
                if (string.IsNullOrEmpty(continent))
                    continent = CountryContinentMap.ContinentOf(n);
                sortDump.Add((continent, n, c));
            }
            // Sorts by continent rank first, then by name with ordinal comparison. Example: at the
            // same rank "Brazil" comes before "Chile", and any uppercase-initial name comes before
            // a lowercase-initial one.
            sortDump.Sort((a, b) =>
            {
                int ra = CountryContinentMap.ContinentRank(a.Continent);
                int rb = CountryContinentMap.ContinentRank(b.Continent);
                if (ra != rb) return ra.CompareTo(rb);
                return string.Compare(a.Name, b.Name, StringComparison.Ordinal);
            });
            foreach (var tup in sortDump)
            {
                // Each closure gets its own country reference, so activating or describing an item
                // acts on that row's country.
                object captured = tup.Country;
                var item = new AccessibleItem(
                    label: tup.Name,
                    role: ItemRole.ListItem,
                    onActivate: () => OpenCountryPanel(captured))
                {
                    Group = tup.Continent,
                    DescriptionProvider = () => BuildDescription(captured),
                };
                _screen.AddItem(item);
            }

            // Cue when the number of listed countries changes.
            if (sortDump.Count != _lastReadyCount)
            {
                _lastReadyCount = sortDump.Count;
                _core?.Output($"Country list ready. {sortDump.Count} countries.", dedupKey: "country-list-ready");
            }
        }

        /// <summary>
        /// The guard is restored first, inside a try, so the game's ability inputs come back even
        /// if clearing the fields below were to follow a failure.
        /// </summary>
        public void Unbind()
        {
            try
            {
                _abilityGuard?.Restore();
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            _abilityGuard = null;
            _screen = null;
            _core = null;
            _gameScreen = null;
            _lastBoundCountryCount = 0;
        }

        /// <summary>
        /// Rebuilds whichever section GameplayCycle.MapSection currently selects.
        /// </summary>
        public void Refresh()
        {
            BuildItems();
        }

        /// <summary>Per-country dossier summary.</summary>
        private static string BuildDescription(object country)
        {
            // Uses default reflection lookups, which find public members only. A null population
            // just formats as an empty value.
            Type ct = country.GetType();
            string n = ct.GetField("name")?.GetValue(country) as string ?? "(unknown)";
            object pop = ct.GetProperty("currentPopulation")?.GetValue(country);
            // The game values are fractions. Example: 0.254 times 100 gives 25.4, spoken as "25.4
            // percent". A missing property counts as 0.
            float infected = GetFloat(country, "infectedPercent") * 100f;
            float dead = GetFloat(country, "deadPercent") * 100f;

            var traits = new List<string>();
            // Every trait reading true is added, in this fixed order, through LabelFor.
            foreach (string t in new[] { "wealthy", "poverty", "urban", "rural", "hot", "cold",
                                          "humid", "arid" })
            {
                if (GetBool(country, t)) traits.Add(LabelFor(t));
            }
            // Anything but a true bool, including a missing property, reads as "closed".
            string borders = GetBool(country, "borderStatus") ? "open" : "closed";
            string ports = GetBool(country, "portStatus") ? "open" : "closed";
            string airports = GetBool(country, "airportStatus") ? "open" : "closed";
            // The leading comma lets the traits continue the sentence. Example ending: "airports
            // open, wealthy, hot."
            string traitsStr = traits.Count == 0 ? "" : ", " + string.Join(", ", traits.ToArray());
            return $"{n}. Population {pop}. Infected {infected:0.0} percent, dead {dead:0.0} percent. Borders {borders}, ports {ports}, airports {airports}{traitsStr}.";
        }

        /// <summary>
        /// Only "poverty" is renamed, to "poor". Every other trait name is spoken as written.
        /// </summary>
        private static string LabelFor(string trait)
        {
            switch (trait)
            {
                case "poverty": return "poor";
                default: return trait;
            }
        }

        /// <summary>
        /// Convert.ToSingle accepts other numeric types such as int or double. A missing property
        /// or a failed conversion gives 0.
        /// </summary>
        private static float GetFloat(object obj, string propName)
        {
            try
            {
                object v = obj.GetType().GetProperty(propName)?.GetValue(obj);
                return v == null ? 0f : Convert.ToSingle(v);
            }
            catch { return 0f; }
        }

        /// <summary>
        /// Only a real bool true gives true. Other types, null and exceptions all give false.
        /// </summary>
        private static bool GetBool(object obj, string propName)
        {
            try
            {
                object v = obj.GetType().GetProperty(propName)?.GetValue(obj);
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        /// <summary>
        /// Finds the map view for this country, selects it through WorldMapController, then opens
        /// the dossier through CUIManager. Each missing piece logs a warning and stops, and any
        /// exception is logged as an error, so nothing reaches the caller.
        /// </summary>
        private static void OpenCountryPanel(object country)
        {
            try
            {
                // Find CountryView whose GetCountry() == the desired country.
                Type cvType = TypeCache.Resolve("CountryView");
                if (cvType == null)
                {
                    PIALog.Warn("OpenCountryPanel: CountryView type not found.");
                    return;
                }

                MethodInfo getCountry = cvType.GetMethod("GetCountry", BindingFlags.Public | BindingFlags.Instance);
                if (getCountry == null)
                {
                    PIALog.Warn("OpenCountryPanel: CountryView.GetCountry() not found.");
                    return;
                }

                // Scans the CountryView objects currently loaded. The match uses reference
                // equality against the object captured in BuildItems.
                UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(cvType);
                object selectedCV = null;
                foreach (UnityEngine.Object cv in all)
                {
                    object result;
                    // A view whose GetCountry throws is skipped rather than ending the search.
                    try { result = getCountry.Invoke(cv, null); }
                    catch { continue; }
                    if (result == country) { selectedCV = cv; break; }
                }

                if (selectedCV == null)
                {
                    PIALog.Warn("OpenCountryPanel: no CountryView matched (scanned " + (all != null ? all.Length : 0) + ").");
                    return;
                }

                Type wmcType = TypeCache.Resolve("WorldMapController");
                object wmc = wmcType?.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                if (wmc == null)
                {
                    PIALog.Warn("OpenCountryPanel: WorldMapController.instance not found.");
                    return;
                }

                MethodInfo setSelected = wmcType.GetMethod("SetSelectedCountry", BindingFlags.Public | BindingFlags.Instance);
                if (setSelected == null)
                {
                    PIALog.Warn("OpenCountryPanel: WorldMapController.SetSelectedCountry not found.");
                    return;
                }
                // Select the country, then open the dossier screen.
                setSelected.Invoke(wmc, new object[] { selectedCV });

                Type cuiType = TypeCache.Resolve("CUIManager");
                object cui = cuiType?.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                if (cui == null)
                {
                    PIALog.Warn("OpenCountryPanel: CUIManager.instance not found.");
                    return;
                }

                MethodInfo openCountry = cuiType.GetMethod("OpenCountryScreen", BindingFlags.Public | BindingFlags.Instance);
                if (openCountry == null)
                {
                    PIALog.Warn("OpenCountryPanel: CUIManager.OpenCountryScreen not found.");
                    return;
                }

                // Builds an all-null argument array sized to the method. Example: 2 parameters
                // gives {null, null}, and 0 parameters passes null. Reflection turns null into the
                // default value for value-type parameters.
                int expected = openCountry.GetParameters().Length;
                object[] args = expected == 0 ? null :
                                expected == 2 ? new object[2] :
                                new object[expected];
                openCountry.Invoke(cui, args);
                PIALog.Info("OpenCountryPanel: dossier opened.");
            }
            catch (Exception ex)
            {
                PIALog.Error("OpenCountryPanel: " + ex);
            }
        }

        /// <summary>
        /// Count of countries from the last "Country list ready" cue; see the check at the end of
        /// BuildItems.
        /// </summary>
        private int _lastReadyCount = -1;
    }

    /// <summary>
    /// AccessibleScreen that routes Tab and Shift+Tab to the world-map section cycle,
    /// Ctrl+G to the gem list and the ability keys to the gems.
    /// </summary>
    internal sealed class NewsViewableScreen : AccessibleScreen
    {
        /// <summary>
        /// Receives the Tab and Shift+Tab section cycling.
        /// </summary>
        private readonly WorldMapBinder _owner;
        public NewsViewableScreen(string name,
                                  PlagueIncAccess.Speech.SpeechMgr speech,
                                  PlagueIncAccess.Input.InputMgr input,
                                  WorldMapBinder owner)
            : base(name, speech, input) { _owner = owner; }

        /// <summary>
        /// Tab, Shift+Tab, Ctrl+G and the ability actions are handled here, each inside a try so an
        /// exception never leaves the input handler. Any other action goes to the base screen.
        /// </summary>
        public override void HandleAction(PlagueIncAccess.Input.LogicalAction action)
        {
            if (action == PlagueIncAccess.Input.LogicalAction.NextScreenTab)
            {
                try { _owner?.CycleSection(forward: true); } catch { /* swallow */ }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.PrevScreenTab)
            {
                try { _owner?.CycleSection(forward: false); } catch { /* swallow */ }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.OpenGemList)
            {
                try { Accessibility.AccessibilityMgr.OpenGemList(); } catch { /* swallow */ }
                return;
            }
            // FireAbility1 to 5 map to gem indexes 0 to 4. Any other action leaves the index at -1
            // and falls through.
            int gemIdx = -1;
            switch (action)
            {
                case PlagueIncAccess.Input.LogicalAction.FireAbility1: gemIdx = 0; break;
                case PlagueIncAccess.Input.LogicalAction.FireAbility2: gemIdx = 1; break;
                case PlagueIncAccess.Input.LogicalAction.FireAbility3: gemIdx = 2; break;
                case PlagueIncAccess.Input.LogicalAction.FireAbility4: gemIdx = 3; break;
                case PlagueIncAccess.Input.LogicalAction.FireAbility5: gemIdx = 4; break;
            }
            if (gemIdx >= 0)
            {
                try { Accessibility.AccessibilityMgr.FireAbility(gemIdx); } catch { /* swallow */ }
                return;
            }
            base.HandleAction(action);
        }
    }

    /// <summary>Cached game-type lookups by simple type name.</summary>
    internal static class TypeCache
    {
        /// <summary>
        /// Misses are cached as null along with hits, so repeat lookups never rescan the
        /// assemblies.
        /// </summary>
        private static readonly Dictionary<string, Type> _cache = new Dictionary<string, Type>(StringComparer.Ordinal);
        public static Type Resolve(string typeName)
        {
            Type t;
            if (_cache.TryGetValue(typeName, out t)) return t;
            // Matches by simple name only, ignoring namespace. The first loaded type with that
            // name wins.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException rtle) { types = rtle.Types; }
                catch { continue; }
                if (types == null) continue;
                for (int i = 0; i < types.Length; i++)
                {
                    Type tt = types[i];
                    if (tt != null && tt.Name == typeName)
                    {
                        _cache[typeName] = tt;
                        return tt;
                    }
                }
            }
            // Because the miss is cached, a type from an assembly loaded after this call is not
            // found by later lookups of the same name.
            _cache[typeName] = null;
            return null;
        }
    }
}
