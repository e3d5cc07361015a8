/*
 * Drives the in-game world screen for the screen reader. On bind it wraps the game's HUD in a
 * navigator screen, maps keys, and detaches the game's ability input axes. It then fills the list
 * according to a view mode that lives in GameplayCycle.MapSection, so the mode outlasts any single
 * binder instance. The country view is built from the shared static WindowlessCountryScanner's
 * rows, and activating a country goes through the game's own OnCountryClick, reached by
 * reflection. The news view reads AccessibilityMgr's recent news, and the achievements view uses a
 * shared windowless list with a reflection-based fallback. CycleSection, CycleFilter and the
 * relabel step are handed to the navigator screen as callbacks and rebuild the list in place,
 * while Unbind restores the detached axes and drops the references Bind set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Live in-game world (CHUDScreen). Ctrl+Tab flips between the
    /// country list, achievements and the disease screen. Enter on
    /// a country item opens its status panel via the game's own
    /// CHUDScreen.OnCountryClick handler.
    /// </summary>
    public sealed class HUDScreenBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CHUDScreen"; } }

        /// <summary>
        /// Kept as an int in GameplayCycle.MapSection rather than on the instance, so the chosen
        /// view survives Unbind and is picked up by the next Bind. The casts rely on ViewMode's
        /// explicit values 0, 1 and 2.
        /// </summary>
        private ViewMode _viewMode
        {
            get { return (ViewMode)PlagueIncAccess.Plugin.GameplayCycle.MapSection; }
            set { PlagueIncAccess.Plugin.GameplayCycle.MapSection = (int)value; }
        }

        /// <summary>
        /// The navigator screen built in Bind. It is null after Unbind, which BuildItems checks
        /// before touching it.
        /// </summary>
        private NewsViewableScreenForHud _screen;
        private AccessibilityCore _core;
        /// <summary>
        /// The live game screen object. ClickCountry invokes OnCountryClick on it by reflection,
        /// and does nothing while this is null.
        /// </summary>
        private MonoBehaviour _gameScreen;

        // The windowless country scan. This binder builds its
        // navigator items from the scanner's rows; the scanner
        // owns the game reads and the name decisions (see
        // WindowlessCountryScanner).
        internal static readonly WindowlessCountryScanner Scanner =
            new WindowlessCountryScanner();
        /// <summary>
        /// Pairs each country item from the last BuildItems with its plain display name. This lets
        /// RelabelCountriesForTargeting decorate from the undecorated name instead of stacking
        /// decorations on a label already decorated. It is cleared on every build, so it holds
        /// items of the current list only.
        /// </summary>
        private readonly List<KeyValuePair<AccessibleItem,
            string>> _countryItems =
            new List<KeyValuePair<AccessibleItem, string>>();
        /// <summary>
        /// Static, so the long help announcement is spoken once per process. Later binds in the
        /// country view get the short, throttled line instead.
        /// </summary>
        private static bool s_verboseAnnounceSpokenThisSession = false;

        private int _lastBoundCountryCount;

        /// <summary>
        /// Rewrites the label of every current country item through
        /// AbilityTargeting.DecorateCountry, using the stored plain name. It is passed to the
        /// navigator screen as a callback and also called after a deployment attempt, so labels
        /// follow the armed state. Null items are skipped, and an exception is logged rather than
        /// passed to the caller.
        /// </summary>
        private void RelabelCountriesForTargeting()
        {
            try
            {
                foreach (KeyValuePair<AccessibleItem,
                    string> pair in _countryItems)
                {
                    if (pair.Key == null) continue;
                    pair.Key.Label =
                        Accessibility.AbilityTargeting.DecorateCountry(
                            pair.Value);
                }
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            // Honor any pending view request left by GameplayCycle
            // (e.g. the disease hotkey or Ctrl+Tab chord asked for the
            // country list before the news screen rebinds). Without
            // this, both would open the country list on every rebind.
            if (PlagueIncAccess.Plugin.GameplayCycle.PendingHudView.HasValue)
            {
                // Any pending request other than News maps to the country view. The request is
                // cleared at once, so it shapes this bind only.
                _viewMode = PlagueIncAccess.Plugin.GameplayCycle.PendingHudView.Value ==
                    PlagueIncAccess.Plugin.GameplayCycle.HudView.News
                    ? ViewMode.News
                    : ViewMode.Countries;
                PlagueIncAccess.Plugin.GameplayCycle.PendingHudView = null;
            }
            // The screen receives speech and input from the core plus three callbacks into this
            // binder: section cycling, filter cycling and relabelling. These let the screen reach
            // back here without a rebind.
            _screen = new NewsViewableScreenForHud(
                "Game", core.Speech, core.Input,
                CycleSection, CycleFilter,
                RelabelCountriesForTargeting);
            // The default map with Tab cycling groups. In the country view the groups are the
            // continent names set on each item in BuildItems.
            DefaultKeyMap.Apply(
                _screen, gameScreen,
                tabCyclesGroups: true, hasDropdowns: true, hasTimeouts: false);
            // Left and Right are bound to nudge actions on top of the default map.
            _screen.Context.Bind(
                KeyCode.RightArrow, LogicalAction.NudgeRight);
            _screen.Context.Bind(
                KeyCode.LeftArrow, LogicalAction.NudgeLeft);
            // The game's CActionMgr also reads the three ability
            // axes, so Ctrl+C/V/B would reach the game even while
            // the navigator's own ability keys claim number keys.
            // Detach them; restore on the way out.
            _abilityGuard = new CActionMgrGuard();
            try
            {
                // Called with the three ability axis names and an empty GameObject array. A
                // failure is logged and binding carries on, with the game then still reading those
                // axes.
                _abilityGuard.Detach(
                    new string[] { "INPUT_ABILITY1", "INPUT_ABILITY2", "INPUT_ABILITY3" },
                    new GameObject[0]);
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
            // Ability keys: numbers are context sensitive.
            // World + nothing armed: they ARM the ability
            // (AbilityTargeting); countries are then read as
            // deployment targets, Enter deploys.
            _screen.Context.Bind(
                KeyCode.Alpha1, LogicalAction.FireAbility1);
            _screen.Context.Bind(
                KeyCode.Alpha2, LogicalAction.FireAbility2);
            _screen.Context.Bind(
                KeyCode.Alpha3, LogicalAction.FireAbility3);
            _screen.Context.Bind(
                KeyCode.Alpha4, LogicalAction.FireAbility4);
            _screen.Context.Bind(
                KeyCode.Alpha5, LogicalAction.FireAbility5);
            // Keypad digits map to the same five actions as the top-row digits, so either set of
            // number keys arms an ability.
            _screen.Context.Bind(
                KeyCode.Keypad1, LogicalAction.FireAbility1);
            _screen.Context.Bind(
                KeyCode.Keypad2, LogicalAction.FireAbility2);
            _screen.Context.Bind(
                KeyCode.Keypad3, LogicalAction.FireAbility3);
            _screen.Context.Bind(
                KeyCode.Keypad4, LogicalAction.FireAbility4);
            _screen.Context.Bind(
                KeyCode.Keypad5, LogicalAction.FireAbility5);
            // Both chords require Control with Shift and Alt up, so a plain G or A stays free for
            // type-ahead on the list.
            _screen.Context.Bind(
                new KeyChord(KeyCode.G, control: true,
                    shift: false, alt: false),
                LogicalAction.OpenGemList);
            _screen.Context.Bind(
                new KeyChord(KeyCode.A, control: true,
                    shift: false, alt: false),
                LogicalAction.DescribeArmedAbility);
            // Backspace cancels an armed ability. While one is armed, country labels read as
            // deployment targets until RelabelCountriesForTargeting runs again.
            _screen.Context.Bind(
                KeyCode.Backspace, LogicalAction.CancelArmedAbility);
            // Items are built before the screen is made active. The announcements below read
            // _screen.ItemCount, so this order decides the count that is spoken.
            BuildItems();
            core.SetActiveScreen(_screen);
            // The first thing spoken on a world rebind tells
            // the player what just happened, then points to
            // the real work. Repeated rebinds (e.g. Esc twice)
            // would otherwise nag the same preamble.
            if (_viewMode == ViewMode.Countries)
            {
                // Once the long help has played, a rebind speaks only a short count line, and only
                // when more than 1.5 seconds of unscaled time have passed since the last one. For
                // example, rebinds at 10.0 s and 11.0 s speak once, while rebinds at 10.0 s and
                // 12.0 s speak twice. Unscaled time keeps counting while the game is paused.
                if (s_verboseAnnounceSpokenThisSession)
                {
                    float now = UnityEngine.Time.unscaledTime;
                    if (now - PlagueIncAccess.Plugin.GameplayCycle
                        .LastCountryArrivalAnnounce > 1.5f)
                    {
                        PlagueIncAccess.Plugin.GameplayCycle
                            .LastCountryArrivalAnnounce = now;
                        // A current speed of 0 is taken as paused and adds the hint to press
                        // Escape; any other speed adds nothing.
                        int armedSpeedPre =
                            PlagueIncAccess.Plugin
                                .HudInfoHotkeys.ReadCurrentSpeed();
                        string pausedSuffix = armedSpeedPre == 0
                            ? " Game paused. Press Escape to resume."
                            : "";
                        core.Output(
                            "World. " + _screen.ItemCount
                                + " countries." + pausedSuffix,
                            SpeechPriority.UI, null, interrupt: false);
                    }
                }
                else
                {
                    // First country-view bind of the session: the full key guide is spoken, and
                    // the static flag is set right after. Later binds fall into the short branch
                    // above.
                    core.Output(
                        "Game world. " + _screen.ItemCount
                            + " countries. Up Down navigates countries. "
                            + "Tab cycles continents. Enter opens a country "
                            + "panel. Press Ctrl+Tab once for achievements, "
                            + "twice to open the disease screen and spend DNA. "
                            + "Press [ and ] to cycle notification buffer kinds "
                            + "(All, Popups, Warnings, News, Mutations, Bubbles, "
                            + "Closures, Cure, Tech, Nukes, Achievements; MP "
                            + "added when in multiplayer). Comma and Period step "
                            + "through entries in the current buffer. Shift plus "
                            + "Comma jumps to the oldest, Shift plus Period "
                            + "jumps to the newest. Press F9 to hear loaded "
                            + "active abilities. Keys 1 to 5 arm an active "
                            + "ability; once armed, each country reads as "
                            + "deploy that ability on it, so arrow to one and "
                            + "press Enter to deploy. Shift plus A says which "
                            + "ability is armed, and Backspace cancels it. F1 "
                            + "pop bubbles, Ctrl F1 toggles auto-collect, F2 "
                            + "DNA, F3 stats, F4 cure, F5 news, F6 day, F7 "
                            + "disease summary, F9 abilities, F11 help, F12 "
                            + "diagnostic.",
                        SpeechPriority.UI, null, interrupt: false);
                    s_verboseAnnounceSpokenThisSession = true;
                }
            }
            else
            {
                // The news view gets a plain count line with no throttle and no help text.
                core.Output(
                    "News headlines. " + _screen.ItemCount + " items.",
                    SpeechPriority.UI, null, interrupt: false);
            }
        }

        // Ctrl+Tab while in the world flips forward:
        // countries -> achievements -> disease -> countries.
        // Ctrl+Shift+Tab flips the other way. No rebind
        // round trip; the disease step does open the game
        // screen, accepted as part of the flow.
        internal void CycleSection(bool forward)
        {
            // News has no slot of its own in the cycle. Forward from News lands on Achievements,
            // and backward from News lands on Countries, as from the two listed views.
            if (forward)
            {
                switch (_viewMode)
                {
                    case ViewMode.Countries:
                        _viewMode = ViewMode.Achievements;
                        RebuildAndAnnounce("Achievements. ");
                        break;
                    case ViewMode.News:
                        _viewMode = ViewMode.Achievements;
                        RebuildAndAnnounce("Achievements. ");
                        break;
                    case ViewMode.Achievements:
                        // Forward into the disease screen sets PendingDiseaseTab to 0 before
                        // opening it. If OpenDiseaseScreen reports failure, the request is reset
                        // to -1 and the cycle moves on to Countries, so the key still changes
                        // view. On success, the view mode and list are left as they are.
                        PlagueIncAccess.Plugin.GameplayCycle
                            .PendingDiseaseTab = 0;
                        if (!PlagueIncAccess.Plugin.GameplayCycle
                            .OpenDiseaseScreen())
                        {
                            PlagueIncAccess.Plugin.GameplayCycle
                                .PendingDiseaseTab = -1;
                            _viewMode = ViewMode.Countries;
                            RebuildAndAnnounce(
                                "Disease unavailable. Countries. ");
                        }
                        break;
                }
            }
            else
            {
                switch (_viewMode)
                {
                    case ViewMode.News:
                        _viewMode = ViewMode.Countries;
                        RebuildAndAnnounce("Country list. ");
                        break;
                    case ViewMode.Achievements:
                        _viewMode = ViewMode.Countries;
                        RebuildAndAnnounce("Country list. ");
                        break;
                    case ViewMode.Countries:
                        // Backward from Countries reaches the disease screen with
                        // PendingDiseaseTab set to int.MaxValue. If opening fails, the request is
                        // reset to -1 and the view steps on to Achievements, the next stop going
                        // backward.
                        PlagueIncAccess.Plugin.GameplayCycle
                            .PendingDiseaseTab = int.MaxValue;
                        if (!PlagueIncAccess.Plugin.GameplayCycle
                            .OpenDiseaseScreen())
                        {
                            PlagueIncAccess.Plugin.GameplayCycle
                                .PendingDiseaseTab = -1;
                            _viewMode = ViewMode.Achievements;
                            RebuildAndAnnounce(
                                "Disease unavailable. Achievements. ");
                        }
                        break;
                }
            }
        }

        // Steps the scanner's category filter forward or back,
        // rebuilds the country list and speaks the category header.
        // Only in the country view.
        internal void CycleFilter(bool forward)
        {
            // Filters apply only to the country list. Nothing is rebuilt or spoken when the
            // scanner reports that the category did not change.
            if (_viewMode != ViewMode.Countries) return;
            if (!Scanner.CycleCategory(forward)) return;
            _lastBoundCountryCount = -1;
            BuildItems();
            // _core is null after Unbind, hence the null-conditional call. The header is read from
            // the scanner after the rebuild, so it names the new category.
            _core?.Output(Scanner.CategoryHeader(),
                SpeechPriority.UI, null, interrupt: true);
        }

        /// <summary>
        /// Rebuilds the list for the current view and speaks the prefix followed by the new item
        /// count. For example, "Achievements. " with 42 rows speaks "Achievements. 42 items.".
        /// </summary>
        private void RebuildAndAnnounce(string prefix)
        {
            _lastBoundCountryCount = -1;
            BuildItems();
            _core?.Output(
                prefix + _screen.ItemCount + " items.",
                SpeechPriority.UI,
                null, interrupt: true);
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Restores the ability axes detached in Bind before dropping the references. A failed
        /// restore is logged, and the guard is discarded either way, so a second Unbind does not
        /// retry it.
        /// </summary>
        public void Unbind()
        {
            try
            {
                _abilityGuard?.Restore();
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
            _abilityGuard = null;
            _screen = null;
            _core = null;
            _gameScreen = null;
            _lastBoundCountryCount = 0;
        }

        private CActionMgrGuard _abilityGuard;

        /// <summary>
        /// Replaces the navigator's items for the current view and does nothing when unbound. Each
        /// branch clears the screen itself, and an empty source gets a single static text item in
        /// its place.
        /// </summary>
        private void BuildItems()
        {
            if (_screen == null) return;
            // Cleared for every view, so outside the country view there are no items for
            // RelabelCountriesForTargeting to touch.
            _countryItems.Clear();
            if (_viewMode == ViewMode.News)
            {
                _screen.ClearItems();
                IReadOnlyCollection<AccessibilityMgr.NewsEntry> news
                    = Accessibility.AccessibilityMgr.GetRecentNews();
                if (news == null || news.Count == 0)
                {
                    _screen.AddItem(new AccessibleItem(
                        "No news yet. The buffer fills as your plague spreads.",
                        ItemRole.StaticText, null));
                }
                else
                {
                    foreach (AccessibilityMgr.NewsEntry entry in news)
                    {
                        // Day 0 or lower gets no prefix, while day 12 gives "Day 12: " in front of
                        // the headline text.
                        string prefix = entry.Day > 0
                            ? "Day " + entry.Day + ": " : "";
                        _screen.AddItem(new AccessibleItem(
                            prefix + entry.Text,
                            ItemRole.ListItem, null));
                    }
                }
            }
            else if (_viewMode == ViewMode.Achievements)
            {
                // The same list the disease screen's achievements
                // tab shows.
                _screen.ClearItems();
                BuildAchievementsList(_screen, _core);
            }
            else
            {
                // The scan is timed because one over 50 ms is logged as a performance warning
                // along with the row count.
                Stopwatch scanSw = Stopwatch.StartNew();
                // Attached to the current core on each build, because the scanner is static and
                // shared across binder instances.
                Scanner.Attach(_core);
                Scanner.Refresh();
                scanSw.Stop();
                if (scanSw.ElapsedMilliseconds > 50)
                    PIALog.Warn("PERF: Scanner.Refresh took " + scanSw.ElapsedMilliseconds + " ms for " + Scanner.Count + " rows — this is the world-map stall.");
                int count = Scanner.Count;
                _lastBoundCountryCount = count;
                PIALog.Info("HUD BuildItems: category=" + Scanner.CategoryName + " rows=" + count + " speed=" + PlagueIncAccess.Plugin.HudInfoHotkeys.ReadCurrentSpeed());
                _screen.ClearItems();
                if (count == 0)
                {
                    _screen.AddItem(new AccessibleItem(
                        Scanner.EmptyMessage(),
                        ItemRole.StaticText, null));
                }
                else
                {
                    // The row's label is spoken; its detail
                    // (infected, dead, containment) is read as the
                    // item's description.
                    foreach (ModelRow row in Scanner.Rows)
                    {
                        // The row's tag and detail are copied into locals, so each lambda below
                        // keeps this row's values.
                        object captured = row.Tag;
                        System.Func<string> detail = row.Detail;
                        // The row's group is the continent header; when
                        // the scanner left it empty, map the country's
                        // name to its continent.
                        string rowGroup = row.Group;
                        if (string.IsNullOrEmpty(rowGroup))
                        {
                            rowGroup = CountryContinentMap.ContinentOf(
                                WindowlessCountryScanner.NameOf(captured));
                        }
                        // The name is the label and the category's note its value, read as it
                        // is spoken, so the figures follow the days.
                        string name = WindowlessCountryScanner.DisplayNameOf(captured);
                        // The label is fixed at build time, while the value and description are
                        // providers called when the item is read. Activation passes the row's tag
                        // to OpenCountryPanel.
                        AccessibleItem item = new AccessibleItem(
                            name,
                            ItemRole.ListItem,
                            () => OpenCountryPanel(captured))
                            {
                                ValueProvider = () => Scanner.Annotation(captured),
                                Group = rowGroup,
                                TypeAheadText = name,
                                DescriptionProvider = () => detail != null
                                    ? detail() : null
                            };
                        // The plain name is recorded beside the item for later relabelling for
                        // ability targeting.
                        _countryItems.Add(
                            new KeyValuePair<AccessibleItem, string>(item, name));
                        _screen.AddItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when Enter is pressed on a country item. The armed ability's name is read before
        /// the click, because a successful deploy can clear it. When nothing is armed, this only
        /// clicks the country, which opens its panel through the game.
        /// </summary>
        private void OpenCountryPanel(object country)
        {
            try
            {
                // When an ability is armed, Enter deploys it on
                // this country through the game's own country
                // click; the game runs its own checks.
                bool armed = AbilityTargeting.IsArmed;
                string armedName = armed
                    ? AbilityTargeting.ArmedName : null;
                // A country with no display name is spoken as "that country".
                string countryName =
                    WindowlessCountryScanner.DisplayNameOf(country)
                    ?? "that country";
                if (armed)
                {
                    ClickCountry(country);
                    // Still armed afterwards is read as the game
                    // refusing the target.
                    bool stillArmed = AbilityTargeting.IsArmed;
                    // Marked as announced before the result is spoken below.
                    AbilityTargeting.MarkAnnounced();
                    Accessibility.AccessibilityMgr.Say(
                        stillArmed
                            ? armedName + " not deployed on " + countryName
                                + ". That target is not valid; try"
                                + " another country, or press Backspace"
                                + " to cancel."
                            : armedName + " deployed on " + countryName + ".",
                        interrupt: true);
                    // Labels are redecorated because the deployment may have changed whether an
                    // ability is still armed.
                    RelabelCountriesForTargeting();
                    return;
                }
                ClickCountry(country);
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        // The game's own country-select path: find the CountryView
        // whose country field is this object and fire
        // CHUDScreen.OnCountryClick(view, clickPosition, ...).
        // Shared by activation and arming deployment.
        private void ClickCountry(object country)
        {
            try
            {
                // The matching view is found by reference equality between its country field and
                // the tag, so the tag must be the very object the view holds. The first match
                // wins.
                System.Type cvType = TypeCache.Resolve("CountryView");
                if (cvType == null) return;
                // Every CountryView in the scene is fetched on each click.
                UnityEngine.Object[] all
                    = UnityEngine.Object.FindObjectsOfType(cvType);
                UnityEngine.Component target = null;
                foreach (UnityEngine.Object o in all)
                {
                    UnityEngine.Component c = o as UnityEngine.Component;
                    if (c == null) continue;
                    FieldInfo cf
                        = c.GetType().GetField("country",
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance);
                    if (cf != null
                        && cf.GetValue(c) == country)
                    {
                        target = c;
                        break;
                    }
                }
                // When no view matches, or the binder has been unbound, the click does nothing.
                if (target == null || _gameScreen == null) return;
                MethodInfo m
                    = _gameScreen.GetType().GetMethod("OnCountryClick",
                        BindingFlags.Public | BindingFlags.Instance);
                if (m == null) return;
                // The method is invoked with the view, the view's world position and true. Because
                // the lookup is by name alone, more than one public overload named OnCountryClick
                // would make GetMethod throw, which the catch logs.
                m.Invoke(_gameScreen,
                    new object[] { target,
                        target.transform.position, true });
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        private static string BuildDescription(object country)
        {
            Type t = country.GetType();
            string name
                = t.GetField("name")?.GetValue(country) as string
                  ?? "(unknown)";
            float infectedPct = GetFloat(country, "infectedPercent") * 100f;
            float deadPct = GetFloat(country, "deadPercent") * 100f;
            string borders = GetBool(country, "borderStatus") ? "open" : "closed";
            string ports = GetBool(country, "portStatus") ? "open" : "closed";
            string airports = GetBool(country, "airportStatus") ? "open" : "closed";
            return string.Format(
                "{0}. Infected {1:0.0}%, dead {2:0.0}%. Borders {3}, ports {4}, airports {5}.",
                name, infectedPct, deadPct, borders, ports, airports);
        }

        private static float GetFloat(object obj, string prop)
        {
            try
            {
                object v = obj.GetType()
                    .GetProperty(prop)?.GetValue(obj, null);
                return v == null ? 0f : Convert.ToSingle(v);
            }
            catch { return 0f; }
        }

        private static bool GetBool(object obj, string prop)
        {
            try
            {
                object v = obj.GetType()
                    .GetProperty(prop)?.GetValue(obj, null);
                return v is bool b && b;
            }
            catch { return false; }
        }

        /// <summary>
        /// Static, so one windowless achievements list is reused across binds and by every caller
        /// of the internal static BuildAchievementsList.
        /// </summary>
        private static readonly PlagueIncAccess.Windowless.WindowlessAchievementsScreen SharedAchievements =
            new PlagueIncAccess.Windowless.WindowlessAchievementsScreen();

        /// <summary>
        /// HUD Achievements view: the shared windowless achievements
        /// list. Falls back to the legacy reflection read when that
        /// list throws or comes back empty.
        /// </summary>
        internal static void BuildAchievementsList(
            AccessibleScreen screen, AccessibilityCore core)
        {
            try
            {
                // Without a core the shared list cannot attach, so the legacy reflection read runs
                // instead.
                if (core != null)
                {
                    SharedAchievements.Attach(core);
                    SharedAchievements.Refresh();
                    // Rows are copied as list items with their group and a lazily read detail.
                    // Returning here skips the legacy path; a zero count falls through to it.
                    if (SharedAchievements.Count > 0)
                    {
                        foreach (PlagueIncAccess.Windowless.ModelRow row
                            in SharedAchievements.Rows)
                        {
                            PlagueIncAccess.Windowless.ModelRow captured = row;
                            screen.AddItem(new AccessibleItem(
                                captured.Label,
                                role: ItemRole.ListItem,
                                onActivate: null)
                            {
                                Group = captured.Group,
                                DescriptionProvider = () =>
                                    captured.Detail != null
                                        ? captured.Detail() : null
                            });
                        }
                        return;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Don't kill the screen — drop through to the legacy
                // path as a last-resort fallback.
                AccessibilityUtils.LogFatalError(e);
            }
            BuildAchievementsListLegacy(screen);
        }

        /// <summary>
        /// Walks every EAchievement value except one named None. Titles and descriptions come from
        /// CGameManager statics and the unlocked flag from the local player's GetAchievement, all
        /// by reflection. Unlocked items are added ahead of locked ones, and each item is grouped
        /// as Unlocked or Locked.
        /// </summary>
        private static void BuildAchievementsListLegacy(
            AccessibleScreen screen)
        {
            try
            {
                System.Type cGameManager
                    = TypeCache.Resolve("CGameManager");
                System.Type eAchievement
                    = TypeCache.Resolve("EAchievement");
                // Without either type nothing can be listed, so one explanatory item is added
                // instead.
                if (cGameManager == null || eAchievement == null)
                {
                    screen.AddItem(new AccessibleItem(
                        "Achievement data unavailable (game type lookup"
                        + " failed).",
                        ItemRole.StaticText, null));
                    return;
                }

                MethodInfo getTitle
                    = cGameManager.GetMethod(
                        "GetAchievementTitle",
                        BindingFlags.Public | BindingFlags.Static);
                MethodInfo getDesc
                    = cGameManager.GetMethod(
                        "GetAchievementDescription",
                        BindingFlags.Public | BindingFlags.Static);

                // CNetworkManager.network carries LocalPlayerInfo
                // with the game's own GetAchievement check.
                System.Type cNetworkManager
                    = TypeCache.Resolve("CNetworkManager");
                // The network field may be public or non-public but must be static.
                // LocalPlayerInfo is tried as a property first, then as a field.
                object networkMgr
                    = cNetworkManager
                        ?.GetField("network", BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Static)
                        ?.GetValue(null);
                object playerInfo
                    = networkMgr?.GetType()
                        .GetProperty("LocalPlayerInfo")
                        ?.GetValue(networkMgr, null)
                        ?? networkMgr?.GetType()
                            .GetField("LocalPlayerInfo")
                            ?.GetValue(networkMgr);
                // If any link in this chain is missing, this is null and every achievement reads
                // as locked.
                MethodInfo getAchieved
                    = playerInfo?.GetType()
                        .GetMethod("GetAchievement");

                Array values = Enum.GetValues(eAchievement);
                int unlocked = 0;
                int locked = 0;
                var unlockedItems = new System.Collections.Generic
                    .List<AccessibleItem>();
                var lockedItems = new System.Collections.Generic
                    .List<AccessibleItem>();
                foreach (object value in values)
                {
                    string name = value?.ToString() ?? "";
                    if (name == "None") continue;
                    string title = null;
                    string desc = null;
                    // Each lookup has its own guard, so a failure for one value only loses that
                    // piece of text.
                    try
                    {
                        title = getTitle?.Invoke(null,
                            new object[] { value }) as string;
                    }
                    catch { }
                    try
                    {
                        desc = getDesc?.Invoke(null,
                            new object[] { value }) as string;
                    }
                    catch { }
                    // A missing title falls back to the enum name, and a missing description to an
                    // empty string.
                    string localTitle
                        = LocaliseOrFallback(title, name);
                    string localDesc
                        = LocaliseOrFallback(desc, "");
                    bool achieved = false;
                    try
                    {
                        // A null result becomes false, and a non-bool result throws on the cast
                        // and is swallowed, which also leaves false.
                        achieved = (bool)(getAchieved?.Invoke(
                            playerInfo, new object[] { value })
                            ?? (object)false);
                    }
                    catch { }
                    AccessibleItem item = new AccessibleItem(
                        localTitle, ItemRole.ListItem, null)
                        { Description = localDesc,
                          Group = achieved ? "Unlocked" : "Locked" };
                    if (achieved) { unlockedItems.Add(item); unlocked++; }
                    else { lockedItems.Add(item); locked++; }
                }

                // Unlocked items come first, and each group keeps enum order.
                foreach (AccessibleItem it in unlockedItems)
                {
                    screen.AddItem(it);
                }
                foreach (AccessibleItem it in lockedItems)
                {
                    screen.AddItem(it);
                }
                // Reached when the enum holds nothing but None.
                if (screen.ItemCount == 0)
                {
                    screen.AddItem(new AccessibleItem(
                        "No achievements registered yet.",
                        ItemRole.StaticText, null));
                }
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                // On an outer failure, the exception message becomes a list item, so the view
                // explains itself instead of going blank.
                screen.AddItem(new AccessibleItem(
                    "Achievement read failed: " + e.Message,
                    ItemRole.StaticText, null));
            }
        }

        // Runs the key through CLocalisationManager.GetText and
        // returns the translation; the key itself when none is
        // found, the fallback only for an empty key.
        private static string LocaliseOrFallback(
            string key, string fallback)
        {
            // Only an empty or null key returns the fallback; a non-empty key is returned itself
            // when nothing translates it.
            if (string.IsNullOrEmpty(key)) return fallback;
            try
            {
                System.Type loc
                    = TypeCache.Resolve("CLocalisationManager");
                MethodInfo[] methods
                    = loc?.GetMethods(BindingFlags.Public
                        | BindingFlags.Static)
                    ?? new MethodInfo[0];
                // Every public static overload named GetText whose first parameter is a string is
                // tried in turn. Any other parameters get default values: a default instance for
                // value types and null otherwise.
                foreach (MethodInfo c in methods)
                {
                    if (c.Name != "GetText") continue;
                    ParameterInfo[] ps
                        = c.GetParameters();
                    if (ps.Length == 0) continue;
                    if (ps[0].ParameterType != typeof(string)) continue;
                    object[] args = new object[ps.Length];
                    args[0] = key;
                    for (int i = 1; i < ps.Length; i++)
                        args[i] = ps[i].ParameterType.IsValueType
                            ? System.Activator.CreateInstance(ps[i].ParameterType)
                            : null;
                    string result = c.Invoke(null, args) as string;
                    // The first result that is non-empty and differs from the key wins. A key that
                    // comes back unchanged moves on to the next overload and, in the end, to
                    // returning the key.
                    if (!string.IsNullOrEmpty(result)
                        && result != key)
                        return result;
                }
            }
            catch { }
            return key;
        }

        /// <summary>
        /// The values are stored as ints in GameplayCycle.MapSection, so their numbers must stay
        /// stable.
        /// </summary>
        private enum ViewMode
        {
            Countries = 0,
            News = 1,
            Achievements = 2,
        }
    }
}
