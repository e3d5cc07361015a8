/*
 * Gives the game's disease evolution screen a keyboard and speech interface. Bind builds an
 * AccessibleScreen, maps arrows, Tab and number keys to logical actions, detaches four of the
 * game's own input actions and routes input through OnAction. Tabs are read and switched through
 * the game screen's diseaseToggles by reflection. On a tech tab, BuildTechItems fills the list
 * from the shared WindowlessDiseaseScreen model when it can, or else by walking the active
 * subscreen's hexes. Activating an item calls TechSelected on the subscreen and then the upgrade
 * panel's evolve or devolve handler. DiscoverActiveTab re-reads _currentTabIndex, _activeTab and
 * _upgradePanel before each rebuild, and Unbind restores the detached actions and clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    /// Holds the state of one bound screen at a time. Bind overwrites every field and Unbind nulls
    /// them, so the methods that reach into _gameScreen assume Bind has run.
    /// </summary>
    public sealed class DiseaseScreenBinder : IScreenBinder
    {
        private AccessibilityCore _core;
        private MonoBehaviour _gameScreen;
        private AccessibleScreen _screen;
        /// <summary>
        /// The first active CTechTreeSubScreen found under the game screen, located again by each
        /// DiscoverActiveTab. While it is null, BuildTechItems leaves the list empty for any tab
        /// other than Overview.
        /// </summary>
        private MonoBehaviour _activeTab;
        /// <summary>
        /// Taken from the game screen's diseaseUpgradeScreen field, or from diseaseUpgradeDefault
        /// when the first field does not exist. Its OnClickEvolve and OnClickDeEvolve handlers
        /// perform the actual purchase or devolve.
        /// </summary>
        private MonoBehaviour _upgradePanel;
        /// <summary>
        /// Keeps the game's exit, back, left and right actions detached while this screen is bound.
        /// Unbind restores them.
        /// </summary>
        private CActionMgrGuard _guard;
        /// <summary>
        /// -1 means the tab is not yet known, 0 is Overview and 1 onward are tech tabs.
        /// DiscoverActiveTab sets it to the first toggle whose value is true and leaves it
        /// unchanged when no toggle is on.
        /// </summary>
        private int _currentTabIndex = -1;
        private DateTime _lastCrossCycleAt = DateTime.MinValue;

        /// <summary>
        /// Available lists techs that are not yet evolved, so they can be bought. Purchased lists
        /// evolved techs, so they can be devolved. Tab and Shift+Tab flip between the two, and Bind
        /// resets the view to Available.
        /// </summary>
        private enum TechView { Available, Purchased }
        private TechView _techView = TechView.Available;

        // Tab indices: 0 = Overview, 1..4 = diseaseToggles tech tabs.
        // The tab count is read from diseaseToggles[].Length when available.
        private static readonly string[] TabNames =
            new string[] { "Overview", "Transmissions", "Symptoms", "Abilities", "Genetic Code" };

        /// <summary>
        /// The model is static and shared by every bind. TryBuildTechItemsFromData therefore
        /// reassigns ExternalCommit and calls Attach on every build, so the commit closure always
        /// refers to the binder doing the current build.
        /// </summary>
        private static readonly WindowlessDiseaseScreen Model = new WindowlessDiseaseScreen();

        /// <summary>
        /// Reports the game screen type name, CDiseaseScreen, to the IScreenBinder contract.
        /// </summary>
        public string TargetTypeName
        {
            get { return "CDiseaseScreen"; }
        }

        /// <summary>
        /// Steps run in a fixed order. References are stored, the screen and its keys are set up,
        /// and the game's actions are detached. Then the tab is discovered, any pending tab request
        /// is applied, the items are built, and only after that is the screen activated and
        /// announced. A deferred rebuild runs one frame later.
        /// </summary>
        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _techView = TechView.Available;

            _screen = new AccessibleScreen("Disease Evolution", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, skipBack: false, skipPanelTab: false);

            try
            {
                // If creating the guard or detaching the actions throws, the error is logged and
                // binding continues. Unbind tolerates a null guard through its null-conditional
                // call.
                _guard = new CActionMgrGuard();
                _guard.Detach(new[] { "INPUT_EXIT", "INPUT_GOBACK", "INPUT_LEFT", "INPUT_RIGHT" });
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
            }

            // Back is replaced by a spoken notice, so Backspace never leaves this screen. The
            // _core check covers a call that arrives after Unbind has nulled it.
            _screen.BackAction = delegate
            {
                if (_core != null)
                {
                    _core.Output("Backspace disabled here. Press Ctrl+Tab to return to the world map.",
                        SpeechPriority.UI, interrupt: true);
                }
            };

            // Left and Right step between tabs without wrapping. Tab and Shift+Tab both land in
            // ToggleTechView. Keys 1 to 3 jump straight to a tech tab.
            _screen.Context.Bind((int)KeyCode.LeftArrow, LogicalAction.PrevLocalTab);
            _screen.Context.Bind((int)KeyCode.RightArrow, LogicalAction.NextLocalTab);
            _screen.Context.Bind((int)KeyCode.Tab, LogicalAction.NudgeRight);
            _screen.Context.BindShift((int)KeyCode.Tab, LogicalAction.NudgeLeft);
            _screen.Context.Bind((int)KeyCode.Alpha1, LogicalAction.OpenEvolutionTransmissions);
            _screen.Context.Bind((int)KeyCode.Alpha2, LogicalAction.OpenEvolutionSymptoms);
            _screen.Context.Bind((int)KeyCode.Alpha3, LogicalAction.OpenEvolutionAbilities);

            // Unbind removes this handler. A second Bind without an Unbind in between would
            // subscribe twice, and each key would then act twice.
            core.Input.OnAction += OnAction;

            // The active tab is discovered before the pending request is checked, so the
            // comparison with _currentTabIndex below uses the tab actually showing.
            DiscoverActiveTab();

            // Consume a pending cross-screen cycle target. Switching here, before the screen
            // announce, means the first announce names the requested tab directly.
            if (GameplayCycle.PendingDiseaseTab >= 0)
            {
                // ResolveTabCount never returns less than one, so the clamp keeps a non-negative
                // request in range. With five toggles, a request for tab 7 becomes 4.
                int tabCount = ResolveTabCount();
                int wantedIndex = GameplayCycle.PendingDiseaseTab;
                if (wantedIndex >= tabCount) wantedIndex = tabCount - 1;
                // Cleared before switching, so the request is consumed exactly once even if the
                // switch fails.
                GameplayCycle.PendingDiseaseTab = -1;
                if (wantedIndex >= 0 && wantedIndex != _currentTabIndex)
                {
                    // SwitchTab only clicks the toggle. DiscoverActiveTab then re-reads the index,
                    // subscreen and panel so the build and announcement that follow match the new
                    // tab.
                    SwitchTab(wantedIndex);
                    DiscoverActiveTab();
                }
            }

            // Items are built before SetActiveScreen, so the screen already holds its list when it
            // becomes active.
            BuildTechItems();

            core.SetActiveScreen(_screen);

            core.Output(
                "Disease evolution, " + CurrentTabName + ". " +
                DnaSummary() + " Up Down navigates evolutions. Left Right arrows switch tabs. " +
                "Enter to evolve. Ctrl+Tab returns to the country list. Escape and Backspace are disabled here.",
                SpeechPriority.UI, interrupt: false);

            // Ensure the item count reflects async-loaded model data after first announce.
            AccessibilityHost.RunNextFrame(delegate
            {
                try
                {
                    // Unbind may run before the next frame; once it has cleared these fields, the
                    // deferred rebuild does nothing.
                    if (_screen == null || _gameScreen == null) return;
                    int lastCount = _screen.ItemCount;
                    DiscoverActiveTab();
                    BuildTechItems();
                    int newCount = _screen.ItemCount;
                    if (newCount > lastCount)
                    {
                        _core?.Output(
                            CurrentTabName + ". " + newCount + " options. " + DnaSummary(),
                            SpeechPriority.UI, interrupt: true);
                    }
                }
                catch (Exception ex)
                {
                    AccessibilityUtils.LogFatalError(ex);
                }
            });
        }

        /// <summary>
        /// Flips the view, rebuilds and speaks the result. Switching to the evolved view on the
        /// Symptoms tab with nothing evolved speaks the localised view name, "Symptoms. 0 items."
        /// and a hint pointing back to the available view.
        /// </summary>
        private void ToggleTechView()
        {
            _techView = _techView == TechView.Available ? TechView.Purchased : TechView.Available;
            BuildTechItems();
            string viewName = _techView == TechView.Available ? Loc.T("tech.available") : Loc.T("tech.purchased");
            string summary = viewName + " " + CurrentTabName + ". " + _screen.ItemCount + " items";
            if (_screen.ItemCount == 0)
            {
                summary += ". " + (_techView == TechView.Purchased ? Loc.T("tech.none_evolved_back_avail") : Loc.T("tech.none_available_see_purch"));
            }
            _core?.Output(summary, SpeechPriority.UI, interrupt: true);
        }

        /// <summary>
        /// Re-reads the tab state and rebuilds the list without speaking anything.
        /// </summary>
        public void Refresh()
        {
            DiscoverActiveTab();
            BuildTechItems();
        }

        /// <summary>
        /// The guard is restored first, and a failure there is only logged, so unsubscribing and
        /// clearing the fields still happen. _techView is left as it was; the next Bind resets it.
        /// </summary>
        public void Unbind()
        {
            try { _guard?.Restore(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            _guard = null;
            if (_core != null) _core.Input.OnAction -= OnAction;
            _core = null;
            _gameScreen = null;
            _screen = null;
            _activeTab = null;
            _upgradePanel = null;
            _currentTabIndex = -1;
        }

        /// <summary>
        /// Actions that arrive after Unbind are dropped because _core is null. Any exception from a
        /// handler is logged here and not passed back to the input dispatcher.
        /// </summary>
        private void OnAction(LogicalAction action)
        {
            if (_core == null) return;

            try
            {
                switch (action)
                {
                    // The number keys open the tabs they name: toggles 1 to 3 by TabNames.
                    case LogicalAction.OpenEvolutionTransmissions:
                        GoToTab(1);
                        break;
                    case LogicalAction.OpenEvolutionSymptoms:
                        GoToTab(2);
                        break;
                    case LogicalAction.OpenEvolutionAbilities:
                        GoToTab(3);
                        break;
                    case LogicalAction.NextLocalTab:
                        CycleTabLocal(+1);
                        break;
                    case LogicalAction.PrevLocalTab:
                        CycleTabLocal(-1);
                        break;
                    // There are only two views, so both nudge directions perform the same toggle.
                    case LogicalAction.NudgeRight:
                        ToggleTechView();
                        break;
                    case LogicalAction.NudgeLeft:
                        ToggleTechView();
                        break;
                    // Screen-level tab actions go to CycleTab, which first tries to leave the
                    // disease screen for the country list.
                    case LogicalAction.NextScreenTab:
                        CycleTab(+1);
                        break;
                    case LogicalAction.PrevScreenTab:
                        CycleTab(-1);
                        break;
                    case LogicalAction.OpenDiseaseMenu:
                        break;
                    case LogicalAction.OpenWorldMenu:
                        break;
                }
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        /// <summary>
        /// No wrap-around: Left on Overview asks GoToTab for -1, which it ignores silently.
        /// </summary>
        private void CycleTabLocal(int delta)
        {
            if (_currentTabIndex < 0) DiscoverActiveTab();
            GoToTab(_currentTabIndex + delta);
        }

        /// <summary>Opens the tab at that index and speaks it; an index past either end is ignored.</summary>
        private void GoToTab(int next)
        {
            int tabCount = ResolveTabCount();
            if (next < 0 || next >= tabCount) return;

            SwitchTab(next);
            // The index is set here rather than re-read from the toggles, so CurrentTabName names
            // the new tab in the announcement just below.
            _currentTabIndex = next;

            string tabName = CurrentTabName;
            _core?.Output(tabName + ".", SpeechPriority.UI, interrupt: true);

            // The rebuild waits one frame so the game can process the toggle click. The count is
            // queued after the tab name because interrupt is false. An empty Available view adds
            // nothing to the spoken tab name.
            AccessibilityHost.RunNextFrame(delegate
            {
                try
                {
                    DiscoverActiveTab();
                    BuildTechItems();
                    string viewName = _techView == TechView.Purchased ? Loc.T("tech.purchased") : Loc.T("tech.available");
                    if (_screen.ItemCount > 0)
                    {
                        _core?.Output(viewName + ", " + _screen.ItemCount + " options. " + DnaSummary(),
                            SpeechPriority.UI, interrupt: false);
                    }
                    else if (_techView == TechView.Purchased)
                    {
                        _core?.Output(Loc.T("tech.purchased_none_evolved"),
                            SpeechPriority.UI, interrupt: false);
                    }
                }
                catch (Exception ex)
                {
                    AccessibilityUtils.LogFatalError(ex);
                }
            });
        }

        /// <summary>
        /// Cycle disease tabs forward or back, or leave the disease screen for the country list.
        /// </summary>
        private void CycleTab(int delta)
        {
            try
            {
                // Logged before anything else so the dispatch is recorded even if closing the
                // screen throws.
                PIALog.Info("CycleTab dispatched delta=" + delta + " from tab " + _currentTabIndex);
                // Record the target first so the next unbind knows which view to open.
                GameplayCycle.PendingHudView = GameplayCycle.HudView.Countries;
                // When the game screen closes, the method ends here. The wrap-around switch below
                // runs only if closing reports failure.
                if (GameplayCycle.CloseDiseaseScreen(_gameScreen)) return;

                if (_currentTabIndex < 0) DiscoverActiveTab();
                int tabCount = ResolveTabCount();
                // Wraps at both ends: with five tabs, +1 from 4 gives 0 and -1 from 0 gives 4.
                int next = _currentTabIndex + delta;
                if (next >= tabCount) next = 0;
                else if (next < 0) next = tabCount - 1;
                SwitchTab(next);
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                _core?.Output("Tab cycle failed. Try again.", SpeechPriority.UI, interrupt: true);
            }
        }

        /// <summary>
        /// Uses the length of the public diseaseToggles array when it is readable and non-empty.
        /// Otherwise it falls back to the five TabNames entries, so the result is always at least
        /// one.
        /// </summary>
        private int ResolveTabCount()
        {
            try
            {
                FieldInfo f = _gameScreen.GetType().GetField(
                    "diseaseToggles",
                    BindingFlags.Public | BindingFlags.Instance);
                Array toggles = f != null ? f.GetValue(_gameScreen) as Array : null;
                if (toggles != null && toggles.Length > 0) return toggles.Length;
            }
            catch { }
            return TabNames.Length;
        }

        /// <summary>
        /// Tab indexes without a name, such as -1 or an index past the fourth, are spoken as
        /// "Disease".
        /// </summary>
        private string CurrentTabName
        {
            get
            {
                if (_currentTabIndex >= 0 && _currentTabIndex < TabNames.Length)
                    return TabNames[_currentTabIndex];
                return "Disease";
            }
        }

        // ---------------------------------------------------------------
        // Tab discovery and switching
        // ---------------------------------------------------------------

        private void DiscoverActiveTab()
        {
            // Three lookups follow, each in its own try, so a failure in one does not stop the
            // others. A null _gameScreen throws inside this first try, and the return below then
            // skips the rest.
            try
            {
                Type gt = _gameScreen.GetType();
                FieldInfo fToggles = gt.GetField(
                    "diseaseToggles",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Array toggles = fToggles != null ? fToggles.GetValue(_gameScreen) as Array : null;
                if (toggles != null)
                {
                    for (int i = 0; i < toggles.Length; i++)
                    {
                        object toggle = toggles.GetValue(i);
                        if (toggle == null) continue;
                        // A toggle is counted as active only when it has a value property holding
                        // a bool true. Entries that are null, lack the property or hold a non-bool
                        // value are skipped.
                        PropertyInfo pv = toggle.GetType().GetProperty("value");
                        if (pv == null) continue;
                        object vv = pv.GetValue(toggle, null);
                        if (!(vv is bool)) continue;
                        if ((bool)vv)
                        {
                            _currentTabIndex = i;
                            break;
                        }
                    }
                }
            }
            catch { }

            if (_gameScreen == null) return;

            try
            {
                // Depth-first search that skips inactive objects, so only the subscreen currently
                // shown is found.
                _activeTab = FindFirstActiveOfType(_gameScreen.transform, "CTechTreeSubScreen");
            }
            catch
            {
                _activeTab = null;
            }

            try
            {
                // The ?? chooses between field definitions, not values. If diseaseUpgradeScreen
                // exists but holds null, _upgradePanel becomes null and diseaseUpgradeDefault is
                // not tried.
                FieldInfo fPanel = _gameScreen.GetType().GetField(
                           "diseaseUpgradeScreen",
                           BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? _gameScreen.GetType().GetField(
                        "diseaseUpgradeDefault",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                _upgradePanel = fPanel != null ? fPanel.GetValue(_gameScreen) as MonoBehaviour : null;
            }
            catch { }
        }

        /// <summary>
        /// Switches tabs by clicking the toggle through NguiClick rather than setting its value. A
        /// missing array, an out-of-range index or a toggle that is not a Component is ignored.
        /// _currentTabIndex is not changed here.
        /// </summary>
        private void SwitchTab(int idx)
        {
            try
            {
                Type gt = _gameScreen.GetType();
                FieldInfo fToggles = gt.GetField(
                    "diseaseToggles",
                    BindingFlags.Public | BindingFlags.Instance);
                Array toggles = fToggles != null ? fToggles.GetValue(_gameScreen) as Array : null;

                if (toggles == null || idx < 0 || idx >= toggles.Length) return;

                Component toggleComp = toggles.GetValue(idx) as Component;
                if (toggleComp == null) return;

                NguiClick.Click(toggleComp);
            }
            catch { }
        }

        // ---------------------------------------------------------------
        // Technology list — data-driven from the disease's own tech dict
        // ---------------------------------------------------------------

        /// <summary>
        /// Build the tech list straight from the disease's technology data instead of
        /// walking the on-screen hex cells. Returns false when the data route is unavailable so
        /// the caller can fall back to the hex walk. The model's tab index is the disease tab
        /// index minus one (Overview has no techs). The live hex is resolved from the active
        /// subscreen only to perform an actual purchase.
        /// </summary>
        private bool TryBuildTechItemsFromData()
        {
            // The model lists only available techs; the evolved view (devolving) is the hex walk's.
            if (_techView == TechView.Purchased) return false;
            // The model's tab index is the disease tab minus one. Symptoms at 2 maps to model tab
            // 1, and Overview would map to -1. When SetTabIndex rejects it, the caller falls back
            // to the hex walk.
            try
            {
                if (!Model.SetTabIndex(_currentTabIndex - 1)) return false;
                // Commit looks up the live hex for the chosen tech on the current subscreen. If
                // none is found, it speaks a notice and buys nothing.
                Model.ExternalCommit = delegate(object tech)
                {
                    object hex = FindHexForTech(tech);
                    if (hex == null)
                    {
                        _core?.Output("That upgrade is not available on this tab right now.",
                            SpeechPriority.UI, interrupt: true);
                        return;
                    }
                    SelectTech(tech, hex);
                };
                // Attach comes before Refresh so the model reads data through the current core.
                Model.Attach(_core);
                Model.Refresh();
                // An empty model still counts as success: it yields one static item, so the hex
                // walk is not attempted.
                if (Model.Count == 0)
                {
                    _screen.AddItem(new AccessibleItem(
                        Model.Title + ". Nothing here. Tab switches between available and evolved.",
                        ItemRole.StaticText, onActivate: null));
                    return true;
                }
                foreach (ModelRow mrow in Model.Rows)
                {
                    // Copied into a local so each item's delegates keep their own row. Missing
                    // Detail or Commit delegates are treated as no description and no action.
                    ModelRow captured = mrow;
                    _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.Button, onActivate: null)
                    {
                        DescriptionProvider = delegate { return captured.Detail != null ? captured.Detail() : null; },
                        OnActivate = delegate { if (captured.Commit != null) captured.Commit(); },
                        OnFocus = delegate { PreviewTech(captured.Tag); }
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return false;
            }
        }

        /// <summary>
        /// Finds the hex whose technology field is the very same object as tech, compared by
        /// reference, and returns the first match. It returns null when there is no active
        /// subscreen, no hexes dictionary or no match, and logs any reflection error.
        /// </summary>
        private object FindHexForTech(object tech)
        {
            try
            {
                if (_activeTab == null || tech == null) return null;
                IDictionary hexes = _activeTab.GetType()
                    .GetField("hexes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.GetValue(_activeTab) as IDictionary;
                if (hexes == null) return null;
                foreach (object hob in hexes.Values)
                {
                    if (hob == null) continue;
                    object t = hob.GetType()
                        .GetField("technology", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        ?.GetValue(hob);
                    if (t == tech) return hob;
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            return null;
        }

        /// <summary>
        /// The list is cleared first, so every path, including the early returns, leaves only fresh
        /// items. With no active subscreen on a tech tab, the list stays empty.
        /// </summary>
        private void BuildTechItems()
        {
            _screen.ClearItems();

            if (_currentTabIndex == 0)
            {
                // Overview: a stats summary panel, not an evolvable tech area.
                _screen.AddItem(new AccessibleItem(
                    "Overview tab. This is a stats summary panel. " +
                    "Press F3 for worldwide stats, F7 for disease summary, F2 for DNA. " +
                    "Tab right for Transmissions.",
                    ItemRole.StaticText, onActivate: null));
                return;
            }

            if (_activeTab == null) return;

            // Data-driven list first; fall back to walking the on-screen hex cells only if that
            // route is unavailable.
            if (TryBuildTechItemsFromData()) return;
            PIALog.Warn("Disease: data-driven tech list unavailable, using legacy hex walk.");

            try
            {
                FieldInfo fHexes = _activeTab.GetType().GetField(
                    "hexes",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IDictionary hexes = fHexes != null ? fHexes.GetValue(_activeTab) as IDictionary : null;
                if (hexes == null)
                {
                    return;
                }

                // Each entry pairs a tech with the hex that shows it, so activation can pass both
                // to TechSelected.
                List<ValueTuple<object, object>> entries =
                    new List<ValueTuple<object, object>>();

                // The disease of the subscreen's own screen is preferred. GetPlayerDisease is used
                // only when that cannot be resolved.
                object disease = ResolveTabDisease() ?? GetPlayerDisease();
                int droppedStale = 0;

                // IsTechEvolved and CanEvolve are matched by name and by a single parameter of
                // exactly the Technology type, and the first match of each is kept. If the type or
                // a method is not found, the matching flag stays false for every hex.
                MethodInfo isEvolvedM = null;
                MethodInfo canEvolveM = null;
                if (disease != null)
                {
                    Type techType = FindGameType("Technology");
                    if (techType != null)
                    {
                        foreach (MethodInfo mi in disease.GetType().GetMethods(
                            BindingFlags.Public | BindingFlags.Instance))
                        {
                            ParameterInfo[] ps = mi.GetParameters();
                            if (ps.Length != 1 || ps[0].ParameterType != techType) continue;
                            if (mi.Name == "IsTechEvolved" && isEvolvedM == null) isEvolvedM = mi;
                            else if (mi.Name == "CanEvolve" && canEvolveM == null) canEvolveM = mi;
                        }
                    }
                }

                // Re-read the active area so freshly built hex buttons are associated with the active toggle.
                ForceRefreshActiveTab();

                foreach (object hexObj in hexes.Values)
                {
                    // Hexes that are null or have no technology are skipped and are not counted as
                    // stale.
                    if (hexObj == null) continue;
                    object tech = hexObj.GetType()
                        .GetField("technology", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        ?.GetValue(hexObj);
                    if (tech == null) continue;

                    bool visible = GetBoolField(hexObj, "visible");
                    bool evolved = false;
                    bool canEvolve = false;
                    if (disease != null)
                    {
                        if (isEvolvedM != null)
                        {
                            try { evolved = (bool)isEvolvedM.Invoke(disease, new object[] { tech }); }
                            catch { }
                        }
                        if (canEvolveM != null)
                        {
                            try { canEvolve = (bool)canEvolveM.Invoke(disease, new object[] { tech }); }
                            catch { }
                        }
                    }

                    // A hex is kept only if at least one of the three flags holds. One that is
                    // hidden, not evolved and not evolvable is counted in droppedStale and dropped
                    // from both views.
                    bool emitted = visible || evolved || canEvolve;

                    // Stale-hex recovery: filter hexes whose tech is neither visible, evolved
                    // nor evolvable.
                    if (!emitted)
                    {
                        droppedStale++;
                        continue;
                    }

                    // View filter: evolved techs appear only in the Purchased view and unevolved
                    // ones only in the Available view.
                    if (_techView == TechView.Available && evolved) continue;
                    if (_techView == TechView.Purchased && !evolved) continue;

                    entries.Add(new ValueTuple<object, object>(tech, hexObj));
                }

                // Diagnostic: compare the hex dict with the disease's evolved set.
                try
                {
                    // -1 in the log means the disease's techEvolved collection could not be read.
                    int diseaseEvolvedCount = -1;
                    if (disease != null)
                    {
                        FieldInfo fEvolved = disease.GetType().GetField(
                            "techEvolved",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        ICollection evolvedSet = fEvolved != null ? fEvolved.GetValue(disease) as ICollection : null;
                        if (evolvedSet != null) diseaseEvolvedCount = evolvedSet.Count;
                    }
                    PIALog.Info("BuildTechItems tab=" + CurrentTabName +
                        " view=" + _techView.ToString() +
                        " diseaseHash=" + (disease != null ? disease.GetHashCode() : 0) +
                        " techEvolvedCount=" + diseaseEvolvedCount +
                        " hexes=" + hexes.Count +
                        " droppedStale=" + droppedStale +
                        " kept=" + entries.Count);
                }
                catch { }

                // Sorted by level, then by gridPosition, both ascending. A tech at level 1,
                // position 3 comes before one at level 2, position 0. Missing fields read as 0, so
                // such techs sort first.
                entries.Sort(delegate(ValueTuple<object, object> a, ValueTuple<object, object> b)
                {
                    int la = GetIntField(a.Item1, "level");
                    int lb = GetIntField(b.Item1, "level");
                    if (la != lb) return la - lb;
                    return GetIntField(a.Item1, "gridPosition") - GetIntField(b.Item1, "gridPosition");
                });

                // GetEvolveCost is matched the same way as the methods above. dnaNow stays 0 when
                // evoPoints cannot be read.
                MethodInfo getEvolveCostM = null;
                int dnaNow = 0;
                if (disease != null)
                {
                    Type techType = FindGameType("Technology");
                    if (techType != null)
                    {
                        foreach (MethodInfo mi in disease.GetType().GetMethods(
                            BindingFlags.Public | BindingFlags.Instance))
                        {
                            if (mi.Name != "GetEvolveCost") continue;
                            ParameterInfo[] ps = mi.GetParameters();
                            if (ps.Length != 1 || ps[0].ParameterType != techType) continue;
                            getEvolveCostM = mi;
                            break;
                        }
                    }
                    try
                    {
                        PropertyInfo pDna = disease.GetType().GetProperty(
                            "evoPoints",
                            BindingFlags.Public | BindingFlags.Instance);
                        if (pDna != null)
                            dnaNow = Convert.ToInt32(pDna.GetValue(disease, null));
                    }
                    catch { }
                }

                foreach (ValueTuple<object, object> entry in entries)
                {
                    object tech = entry.Item1;
                    object hex = entry.Item2;
                    // -1 marks the cost as unresolved. If the method is missing, throws or returns
                    // a negative value, the tech's own cost field is used instead.
                    int cost = -1;
                    if (getEvolveCostM != null)
                    {
                        try { cost = (int)getEvolveCostM.Invoke(disease, new object[] { tech }); }
                        catch { }
                    }
                    if (cost < 0)
                        cost = GetIntField(tech, "cost");

                    // With dnaNow at 0, any positive cost reads as unaffordable, while a cost of 0
                    // is always affordable.
                    bool canAfford = dnaNow >= cost;

                    AccessibleItem item = BuildTechItem(tech, hex, cost, canAfford);
                    if (item != null) _screen.AddItem(item);
                }
            }
            catch (Exception ex)
            {
                // Items added before the failure stay in the list, and the error message is spoken
                // at Critical priority.
                _core?.Output("Could not list techs: " + ex.Message, SpeechPriority.Critical, null, interrupt: true);
            }
        }

        /// <summary>
        /// Builds the spoken label from name, cost, state suffix and stat changes. An affordable
        /// tech named Alpha costing 9 DNA, with an infectivity change of 2, reads "Alpha, 9 DNA,
        /// infectivity plus 2". If it cannot be afforded, ", cannot afford" comes before the
        /// change. Names and descriptions go through TryLocalise, with the raw text as fallback.
        /// </summary>
        private AccessibleItem BuildTechItem(object tech, object hex, int cost, bool canAfford)
        {
            if (tech == null) return null;

            string name = GetStringField(tech, "name") ?? "Tech";
            string niceName = TryLocalise(name) ?? name;
            string description = GetStringField(tech, "description") ?? "";
            string niceDesc = TryLocalise(description) ?? description;
            bool padlocked = GetBoolField(tech, "padlocked");
            bool eventLocked = GetBoolField(tech, "eventLocked");
            bool isPurchasedView = _techView == TechView.Purchased;

            object capturedTech = tech;
            object capturedHex = hex;

            string suffix;
            bool devolveSentinel = false;
            // In the evolved view the suffix describes devolving: int.MinValue means it cannot be
            // undone, a negative value is spoken as a positive refund (-4 becomes 4), a positive
            // value as a cost, and 0 as a plain prompt to devolve.
            if (isPurchasedView)
            {
                // Negative devolve cost = refund, positive = cost; int.MinValue = cannot devolve.
                int devolveCost = TryGetDevolveCost(capturedTech);
                devolveSentinel = (devolveCost == int.MinValue);
                if (devolveSentinel)
                {
                    suffix = Loc.T("tech.evolved_cannot_devolve");
                }
                else if (devolveCost < 0)
                {
                    suffix = Loc.T("tech.evolved_refunds", -devolveCost);
                }
                else if (devolveCost > 0)
                {
                    suffix = Loc.T("tech.evolved_costs", devolveCost);
                }
                else
                {
                    suffix = Loc.T("tech.evolved_enter_devolve");
                }
            }
            else if (padlocked) suffix = ", locked";
            else if (eventLocked) suffix = ", locked by event";
            else if (!canAfford) suffix = ", cannot afford";
            else suffix = "";

            string deltas = "";
            // Stat changes are listed only for techs that can be bought now or later, not for
            // evolved or locked ones.
            if (!isPurchasedView && !padlocked && !eventLocked)
            {
                deltas = TryFormatDeltas(tech);
            }

            // The DNA cost appears only when it is positive and the view is Available. In the
            // evolved view the suffix carries the devolve amount instead.
            string label = (cost > 0 && !isPurchasedView)
                ? string.Format("{0}, {1} DNA{2}{3}", niceName, cost, suffix, deltas)
                : niceName + suffix + deltas;

            // In the evolved view, Enter devolves. In the available view with a positive cost it
            // first checks affordability and speaks the amount needed. Otherwise it hands the tech
            // to SelectTech.
            AccessibleItem item = new AccessibleItem(label, ItemRole.Button, onActivate: null)
            {
                IsDisabled = padlocked || eventLocked,
                Description = niceDesc,
                OnActivate = delegate
                {
                    if (isPurchasedView)
                    {
                        DevolveTech(capturedTech, capturedHex);
                    }
                    else if (!canAfford && cost > 0)
                    {
                        _core?.Output(string.Format("Cannot afford. {0} DNA needed.", cost),
                            SpeechPriority.UI, interrupt: true);
                    }
                    else
                    {
                        SelectTech(capturedTech, capturedHex);
                    }
                },
                OnFocus = delegate { PreviewTech(capturedTech); }
            };

            // Locked items get a description such as "Locked. Requires: A and B, or C." followed
            // by the tech's own description.
            if (padlocked || eventLocked)
            {
                string prereqs = TryFormatPrereqs(tech);
                string prefix = padlocked ? "Locked." : "Locked by event.";
                item.Description = prefix +
                    (string.IsNullOrEmpty(prereqs) ? "" : " " + prereqs) +
                    (string.IsNullOrEmpty(item.Description) ? "" : " " + item.Description);
            }

            return item;
        }

        /// <summary>
        /// Read the two prerequisite id arrays off a Technology and format them as
        /// a single spoken sentence: "and" between AND entries, "or" between OR entries.
        /// Example: Requires: Exposure and Cultural immunity, or Gradual accumulation.
        /// Returns "" when both arrays are null or empty.
        /// </summary>
        private static string TryFormatPrereqs(object tech)
        {
            if (tech == null) return "";
            try
            {
                FieldInfo fAnd = tech.GetType().GetField(
                    "requiredTechAND",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo fOr = tech.GetType().GetField(
                    "requiredTechOR",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                string[] ands = fAnd != null ? fAnd.GetValue(tech) as string[] : null;
                string[] ors = fOr != null ? fOr.GetValue(tech) as string[] : null;

                // Each array is joined on its own. If either yields text, the sentence starts with
                // "Requires: ", and the ", or " separator appears only when both do.
                string andStr = JoinPrereqs(ands, " and ");
                string orStr = JoinPrereqs(ors, " or ");
                if (string.IsNullOrEmpty(andStr) && string.IsNullOrEmpty(orStr)) return "";

                System.Text.StringBuilder sb = new System.Text.StringBuilder("Requires: ");
                if (!string.IsNullOrEmpty(andStr)) sb.Append(andStr);
                if (!string.IsNullOrEmpty(andStr) && !string.IsNullOrEmpty(orStr)) sb.Append(", or ");
                if (!string.IsNullOrEmpty(orStr)) sb.Append(orStr);
                sb.Append('.');
                return sb.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Join a prerequisite id list into spoken form (underscores -> spaces, first letter capitalised).</summary>
        private static string JoinPrereqs(string[] ids, string joiner)
        {
            // Empty or null ids are skipped. An underscored id such as "x_y_z" becomes "X y z";
            // only the first letter is capitalised.
            if (ids == null || ids.Length == 0) return "";
            List<string> parts = new List<string>();
            foreach (string raw in ids)
            {
                if (string.IsNullOrEmpty(raw)) continue;
                string spoken = raw.Replace('_', ' ');
                if (spoken.Length > 0) spoken = char.ToUpperInvariant(spoken[0]) + spoken.Substring(1);
                parts.Add(spoken);
            }
            if (parts.Count == 0) return "";
            return string.Join(joiner, parts.ToArray());
        }

        /// <summary>
        /// Try the game's CLocalisationManager.GetText so localisation keys render as translated text.
        /// Text without an underscore is returned unchanged. Returns null when the manager type is
        /// not loaded, the method is missing, or the translation round trips unchanged.
        /// </summary>
        private static string TryLocalise(string key)
        {
            // Null or empty text gives null, so callers fall back to their own default through ??.
            if (string.IsNullOrEmpty(key)) return null;
            // Skip strings that have no chance of being a localisation key (no underscore = free-form text).
            if (key.IndexOf('_') < 0) return key;
            try
            {
                Type mgr = FindGameType("CLocalisationManager");
                if (mgr == null) return null;
                MethodInfo[] methods = mgr.GetMethods(BindingFlags.Public | BindingFlags.Static);
                foreach (MethodInfo m in methods)
                {
                    // Tries each public static GetText whose first parameter is a string. Extra
                    // parameters are filled with defaults: zero-like values for value types and
                    // null otherwise. The first result that is non-empty and differs from the key
                    // wins.
                    if (m.Name != "GetText") continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || ps[0].ParameterType != typeof(string)) continue;
                    object[] args = new object[ps.Length];
                    args[0] = key;
                    for (int i = 1; i < ps.Length; i++)
                        args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
                    string localized = m.Invoke(null, args) as string;
                    if (!string.IsNullOrEmpty(localized) && localized != key) return localized;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Find a game class by simple name across every loaded assembly.
        /// </summary>
        private static Type FindGameType(string name)
        {
            // Assemblies that only partly load still offer the types that did load, through
            // ReflectionTypeLoadException.Types, whose null entries are skipped. The first
            // simple-name match in GetAssemblies order is returned.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (Type t in types)
                    if (t != null && t.Name == name) return t;
            }
            return null;
        }

        /// <summary>
        /// World.instance.diseases[0] is the disease;
        /// GetInfSevLethChange(Technology, bool) returns float[3] of
        /// [infectivity, severity, lethality] changes.
        /// </summary>
        private static string TryFormatDeltas(object tech)
        {
            if (tech == null) return "";
            try
            {
                // Stat changes are read from the first disease in World.instance.diseases, not
                // from the disease the tab resolves.
                Type worldType = FindGameType("World");
                object world = worldType != null
                    ? worldType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    : null;
                IList diseases = worldType != null
                    ? (worldType.GetField("diseases", BindingFlags.Public | BindingFlags.Instance)?.GetValue(world) as IList)
                    : null;
                if (diseases == null || diseases.Count == 0) return "";
                object disease = diseases[0];
                if (disease == null) return "";

                Type techType = FindGameType("Technology");
                if (techType == null) return "";
                MethodInfo changeM = null;
                // Only GetInfSevLethChange taking exactly a Technology and a bool is accepted. It
                // is called with true, and a result of fewer than three floats gives no text.
                foreach (MethodInfo mi in disease.GetType().GetMethods(
                    BindingFlags.Public | BindingFlags.Instance))
                {
                    if (mi.Name != "GetInfSevLethChange") continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length != 2) continue;
                    if (ps[0].ParameterType != techType) continue;
                    if (ps[1].ParameterType != typeof(bool)) continue;
                    changeM = mi;
                    break;
                }
                if (changeM == null) return "";

                float[] change = changeM.Invoke(disease, new object[] { tech, true }) as float[];
                if (change == null || change.Length < 3) return "";

                bool any = false;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                AppendDelta(sb, "infectivity", change[0], ref any);
                AppendDelta(sb, "severity", change[1], ref any);
                AppendDelta(sb, "lethality", change[2], ref any);
                // When at least one stat passes AppendDelta's threshold, the text gets a leading
                // ", " so it can be appended straight to a label, as in ", infectivity plus 2,
                // lethality minus 0.5".
                return any ? ", " + sb.ToString() : "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Append "label plus N" / "label minus N" when the tech would move a
        /// disease stat by a noticeable amount.
        /// </summary>
        private static void AppendDelta(System.Text.StringBuilder sb, string label, float delta, ref bool any)
        {
            // Changes smaller than 0.05 either way are left out, so 0.04 is skipped. The value is
            // written with at most one decimal place, so 1.24 reads "plus 1.2".
            if (Math.Abs(delta) < 0.05f) return;
            if (any) sb.Append(", ");
            string sign = delta >= 0 ? "plus " : "minus ";
            sb.Append(label).Append(' ').Append(sign).Append(Math.Abs(delta).ToString("0.#"));
            any = true;
        }

        /// <summary>
        /// Devolve an already-purchased technology: select it on the active tab, then call the
        /// upgrade panel's OnClickDeEvolve handler.
        /// </summary>
        private void DevolveTech(object tech, object hex)
        {
            try
            {
                // TechSelected runs first so the upgrade panel acts on this tech. A missing
                // subscreen or method skips the selection without stopping the devolve.
                if (_activeTab != null)
                {
                    MethodInfo tsm = _activeTab.GetType().GetMethod(
                        "TechSelected",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (tsm != null) tsm.Invoke(_activeTab, new object[] { tech, hex });
                }

                if (_upgradePanel == null)
                {
                    _core?.Output("Cannot devolve: upgrade panel unavailable.", SpeechPriority.Critical, null, interrupt: true);
                    return;
                }

                MethodInfo devM = _upgradePanel.GetType().GetMethod(
                    "OnClickDeEvolve",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (devM == null)
                {
                    _core?.Output("Cannot devolve: method not found.", SpeechPriority.Critical, null, interrupt: true);
                    return;
                }

                // The handler receives the game screen's GameObject as its single argument, the
                // same one SelectTech passes to OnClickEvolve.
                devM.Invoke(_upgradePanel, new object[] { _gameScreen.gameObject });
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                _core?.Output("Devolve failed: " + ex.Message, SpeechPriority.Critical, null, interrupt: true);
            }
        }

        /// <summary>
        /// Selects the tech on the subscreen, calls the panel's evolve handler, then asks the
        /// disease whether the tech is now evolved to decide between a failure message and
        /// "Evolved". If IsTechEvolved cannot be found for the tech's exact runtime type, the
        /// success message is spoken without that check.
        /// </summary>
        private void SelectTech(object tech, object hex)
        {
            try
            {
                if (_activeTab != null)
                {
                    MethodInfo tsm = _activeTab.GetType().GetMethod(
                        "TechSelected",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (tsm != null) tsm.Invoke(_activeTab, new object[] { tech, hex });
                }

                if (_upgradePanel != null)
                {
                    MethodInfo evoM = _upgradePanel.GetType().GetMethod(
                        "OnClickEvolve",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (evoM != null)
                    {
                        evoM.Invoke( _upgradePanel,new object[] { _gameScreen.gameObject });
                        // The game may refuse (too little DNA, locked): say so rather than "Evolved".
                        object disease = ResolveTabDisease() ?? GetPlayerDisease();
                        MethodInfo isEvolvedM = disease?.GetType().GetMethod("IsTechEvolved", new[] { tech.GetType() });
                        if (isEvolvedM != null && !(bool)isEvolvedM.Invoke(disease, new[] { tech }))
                        {
                            _core?.Output("Cannot evolve " + (GetStringField(tech, "name") ?? "tech") + ". " + DnaSummary(),
                                SpeechPriority.Critical, null, interrupt: true);
                            return;
                        }
                        // Reached only when the game went ahead with the purchase.
                        _core?.Output("Evolved " + (GetStringField(tech, "name") ?? "tech") + ". Still on Disease screen.",
                            SpeechPriority.Critical, null, interrupt: true);
                        return;
                    }
                }

                // Reached when there is no upgrade panel or it has no OnClickEvolve method.
                _core?.Output("Could not evolve: upgrade panel unavailable", SpeechPriority.Critical, null, interrupt: true);
            }
            catch (Exception ex)
            {
                _core?.Output("Evolve failed: " + ex.Message, SpeechPriority.Critical, null, interrupt: true);
            }
        }

        /// <summary>
        /// Called as focus moves onto an item, so the game screen shows the focused tech. A missing
        /// PreviewTech method or an exception from it is ignored.
        /// </summary>
        private void PreviewTech(object tech)
        {
            try
            {
                MethodInfo prM = _gameScreen.GetType().GetMethod(
                    "PreviewTech",
                    BindingFlags.Public | BindingFlags.Instance);
                if (prM != null) prM.Invoke(_gameScreen, new[] { tech });
            }
            catch { }
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private string DnaSummary()
        {
            // The disease's evoPoints comes first: a value of 23 gives "23 DNA available.". If
            // that cannot be read, the text of the screen's dnaPoints label is used as shown. An
            // empty string means neither source worked.
            try
            {
                object disease = GetPlayerDisease();
                PropertyInfo pi = disease != null
                    ? disease.GetType().GetProperty(
                        "evoPoints",
                        BindingFlags.Public | BindingFlags.Instance)
                    : null;
                if (pi != null)
                {
                    int v = Convert.ToInt32(pi.GetValue(disease, null));
                    return v + " DNA available.";
                }
            }
            catch { }

            try
            {
                FieldInfo fDna = _gameScreen.GetType().GetField(
                    "dnaPoints",
                    BindingFlags.Public | BindingFlags.Instance);
                Component dnaLabel = fDna != null ? fDna.GetValue(_gameScreen) as Component : null;
                if (dnaLabel == null) return "";
                string raw = dnaLabel.GetType().GetProperty("text")?.GetValue(dnaLabel, null) as string;
                if (string.IsNullOrEmpty(raw)) return "";
                return raw + " DNA available.";
            }
            catch { }

            return "";
        }

        /// <summary>
        /// Calls a public parameterless Refresh on the active subscreen, if it has one. A failure
        /// is only logged at info level, so the hex walk continues with the dictionary as it is.
        /// </summary>
        private void ForceRefreshActiveTab()
        {
            try
            {
                if (_activeTab == null) return;
                MethodInfo refresh = _activeTab.GetType().GetMethod(
                    "Refresh",
                    BindingFlags.Public | BindingFlags.Instance,
                    null,
                    Type.EmptyTypes,
                    null);
                refresh?.Invoke(_activeTab, null);
            }
            catch (Exception ex)
            {
                PIALog.Info("ForceRefreshActiveTab failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the subscreen's diseaseScreen, then looks for a disease field one class level at a
        /// time. DeclaredOnly at each level also reaches private fields declared in base classes,
        /// which a single GetField call would miss. The walk stops at MonoBehaviour and returns the
        /// first non-null value.
        /// </summary>
        private object ResolveTabDisease()
        {
            try
            {
                if (_activeTab == null) return null;
                FieldInfo fD = _activeTab.GetType().GetField(
                    "diseaseScreen",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                MonoBehaviour screen = fD != null ? fD.GetValue(_activeTab) as MonoBehaviour : null;
                if (screen == null) return null;

                for (Type t = screen.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    FieldInfo fDisease = t.GetField(
                        "disease",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (fDisease == null) continue;
                    object d = fDisease.GetValue(screen);
                    if (d != null) return d;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Tries three sources in order: a disease field on the bound game screen's class chain,
        /// then CInterfaceManager's localPlayerDisease, then the first entry of
        /// World.instance.diseases. It returns null only when all three fail.
        /// </summary>
        private object GetPlayerDisease()
        {
            // Walk the owning disease screen's class chain first.
            try
            {
                if (_gameScreen != null)
                {
                    for (Type t = _gameScreen.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        FieldInfo f = t.GetField(
                            "disease",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                        if (f == null) continue;
                        object d = f.GetValue(_gameScreen);
                        if (d != null) return d;
                    }
                }
            }
            catch { }

            // Next: localPlayerDisease via the CInterfaceManager singleton.
            try
            {
                Type ifaceType = FindGameType("CInterfaceManager");
                object iface = null;
                FieldInfo fInst = ifaceType != null
                    ? ifaceType.GetField("instance", BindingFlags.Public | BindingFlags.Static)
                    : null;
                if (fInst != null) iface = fInst.GetValue(null);
                // The singleton is read as a static field first and as a static property only when
                // the field is missing or null.
                if (iface == null)
                {
                    PropertyInfo pInst = ifaceType?.GetProperty("instance", BindingFlags.Public | BindingFlags.Static);
                    if (pInst != null) iface = pInst.GetValue(null, null);
                }
                if (iface != null)
                {
                    PropertyInfo pLD = iface.GetType().GetProperty(
                        "localPlayerDisease",
                        BindingFlags.Public | BindingFlags.Instance);
                    object first = pLD != null ? pLD.GetValue(iface, null) : null;
                    // localPlayerDisease is read as a property first, then as a field when the
                    // property is missing or null.
                    if (first == null)
                    {
                        FieldInfo fLD = iface.GetType().GetField(
                            "localPlayerDisease",
                            BindingFlags.Public | BindingFlags.Instance);
                        first = fLD != null ? fLD.GetValue(iface) : null;
                    }
                    if (first != null) return first;
                }
            }
            catch { }

            // World.instance.diseases[0] is the same disease in single-player; last fallback.
            try
            {
                Type worldType = FindGameType("World");
                object world = worldType != null
                    ? worldType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    : null;
                IList diseases = worldType != null
                    ? (worldType.GetField("diseases", BindingFlags.Public | BindingFlags.Instance)?.GetValue(world) as IList)
                    : null;
                if (diseases != null && diseases.Count > 0) return diseases[0];
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns 0 for a null object, a missing field or a value that cannot be converted. That
        /// is why missing level or cost fields count as 0 in sorting and pricing.
        /// </summary>
        private static int GetIntField(object obj, string name)
        {
            if (obj == null) return 0;
            try
            {
                FieldInfo f = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f == null) return 0;
                return Convert.ToInt32(f.GetValue(obj));
            }
            catch { return 0; }
        }

        /// <summary>
        /// Returns false for a null object, a missing field or a value that cannot be converted, so
        /// a tech without a padlocked field counts as unlocked.
        /// </summary>
        private static bool GetBoolField(object obj, string name)
        {
            if (obj == null) return false;
            try
            {
                FieldInfo f = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f == null) return false;
                return Convert.ToBoolean(f.GetValue(obj));
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns null when the field is missing or not a string, which callers replace through
        /// ??.
        /// </summary>
        private static string GetStringField(object obj, string name)
        {
            if (obj == null) return null;
            try
            {
                FieldInfo f = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f == null) return null;
                return f.GetValue(obj) as string;
            }
            catch { return null; }
        }

        private static string GetStringProperty(object obj, string name)
        {
            if (obj == null) return null;
            try
            {
                PropertyInfo p = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (p == null) return null;
                return p.GetValue(obj, null) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads only the first entry of World.instance.diseases, with none of GetPlayerDisease's
        /// other sources. TryGetDevolveCost uses it.
        /// </summary>
        private object ResolvePlayerDisease()
        {
            try
            {
                Type worldType = FindGameType("World");
                object world = worldType != null
                    ? worldType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    : null;
                IList diseases = worldType != null
                    ? (worldType.GetField("diseases", BindingFlags.Public | BindingFlags.Instance)?.GetValue(world) as IList)
                    : null;
                if (diseases != null && diseases.Count > 0) return diseases[0];
            }
            catch { }
            return null;
        }


        /// <summary>
        /// Iterative depth-first search. An inactive object is skipped along with its whole
        /// subtree, because activeInHierarchy is false for its children too. Children are pushed in
        /// index order, so later siblings are visited first. Components are matched by simple type
        /// name and returned as MonoBehaviour, or null if the match is not one.
        /// </summary>
        private static UnityEngine.MonoBehaviour FindFirstActiveOfType(Transform root, string typeName)
        {
            if (root == null) return null;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeInHierarchy) continue;
                Component[] comps = t.GetComponents<Component>();
                for (int i = 0; i < comps.Length; i++)
                {
                    Component c = comps[i];
                    if (c == null) continue;
                    if (c.GetType().Name == typeName) return c as MonoBehaviour;
                }
                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            return null;
        }

        /// <summary>
        /// Devolve cost of a technology (positive = cost, negative = refund), taken from the
        /// disease's GetDeEvolveCost or else the tech's devolveCost field.
        /// int.MinValue is a sentinel for "cannot devolve": either the cantDevolve flag is set or
        /// devolveCostMultipler is -1.
        /// </summary>
        private int TryGetDevolveCost(object tech)
        {
            // A null tech gives 0, which BuildTechItem speaks as a plain devolve prompt.
            if (tech == null) return 0;
            try
            {
                if (GetBoolField(tech, "cantDevolve")) return int.MinValue;

                int raw = GetIntField(tech, "devolveCostMultipler");
                if (raw == -1) return int.MinValue;

                object disease = ResolvePlayerDisease();
                if (disease != null)
                {
                    // Each one-parameter GetDeEvolveCost overload is tried in turn, and one that
                    // throws is skipped. The first that succeeds gives the cost. If none does, the
                    // tech's devolveCost field is used, defaulting to 0.
                    foreach (MethodInfo mi in disease.GetType().GetMethods(
                        BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (mi.Name != "GetDeEvolveCost") continue;
                        ParameterInfo[] ps = mi.GetParameters();
                        if (ps.Length != 1) continue;
                        try
                        {
                            object v = mi.Invoke(disease, new[] { tech });
                            return Convert.ToInt32(v);
                        }
                        catch { }
                    }
                }

                return GetIntField(tech, "devolveCost");
            }
            catch { return 0; }
        }
    }
}
