/*
 * Makes the game's official-scenario sub-screen usable by speech and keyboard. Bind builds an
 * accessible screen and maps the arrow keys, and one frame later the game screen's scenario
 * buttons are read by reflection into two parallel lists: one of components and one of spoken
 * labels, both indexed by _index. Cycling wraps the index, passes the choice to the game through
 * its fields and methods, and speaks the label with the title and description read from the game's
 * text labels. Activating the banner item starts the scenario. Unbind detaches the input handler
 * and resets all state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    public sealed class OfficialScenariosBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CMainOfficialSubScreen"; } }

        private AccessibleScreen _screen;
        private MonoBehaviour _target;
        private AccessibilityCore _core;
        /// <summary>
        /// Kept parallel to _scenarioLabels: CacheScenarios adds to both lists in the same pass, so
        /// the same position in each list is the same scenario.
        /// </summary>
        private readonly List<Component> _scenarioButtons = new List<Component>();
        private readonly List<string> _scenarioLabels = new List<string>();
        /// <summary>
        /// Position in both lists of the current scenario. The value -1 means none selected, which
        /// is the state before the delayed read and after Unbind; the banner value and ClickPlay
        /// both range-check it.
        /// </summary>
        private int _index = -1;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _target = gameScreen;
            _screen = new AccessibleScreen("Official Scenarios", core.Speech, core.Input);

            DefaultKeyMap.Apply(_screen, gameScreen, false, false);
            _screen.BackAction = BackButtonHelper.ResolveClickBack(gameScreen);

            // Arrow keys become nudge actions on this screen's context, and OnAction turns those
            // into scenario cycling.
            _screen.Context.Bind(KeyCode.LeftArrow, LogicalAction.NudgeLeft);
            _screen.Context.Bind(KeyCode.RightArrow, LogicalAction.NudgeRight);

            // The handler sits on the shared input object, so Unbind must remove it, or cycling
            // would keep running after the screen is gone.
            core.Input.OnAction += OnAction;
            core.SetActiveScreen(_screen);
            // The screen makes its scenario list after it is shown, so the list is read a frame later.
            Accessibility.AccessibilityMgr.RunAfterDelay(0f, ReadList);
        }

        /// <summary>
        /// If Unbind runs before the delay ends, _core is null and nothing is read. Otherwise the
        /// heading carries the count, e.g. three scenarios give "Official Scenarios. 3 available.
        /// ...".
        /// </summary>
        private void ReadList()
        {
            if (_core == null) return;
            CacheScenarios();
            BuildItems();

            // Auto-select first scenario (so SelectScenarioInGame runs)
            if (_scenarioButtons.Count > 0)
            {
                _index = 0;
                SelectScenarioInGame(_scenarioButtons[0]);
            }

            string heading = _scenarioButtons.Count == 0
                ? "Official Scenarios. None unlocked yet."
                : "Official Scenarios. " + _scenarioButtons.Count + " available. Left and right arrows cycle. Enter plays. Space reads details.";
            _core.Output(heading, SpeechPriority.UI, null, false);
        }

        /// <summary>
        /// Leaves _index unchanged. If the list shrinks past it, the banner reports no selection
        /// until the next cycle wraps it back into range.
        /// </summary>
        public void Refresh()
        {
            CacheScenarios();
            BuildItems();
        }

        /// <summary>
        /// The handler is removed before _core is cleared, since removal needs the input object.
        /// </summary>
        public void Unbind()
        {
            if (_core != null) _core.Input.OnAction -= OnAction;
            _screen = null;
            _target = null;
            _core = null;
            _scenarioButtons.Clear();
            _scenarioLabels.Clear();
            _index = -1;
        }

        /// <summary>
        /// Handles only the two nudge actions, and none at all once unbound.
        /// </summary>
        private void OnAction(LogicalAction action)
        {
            if (_core == null) return;
            switch (action)
            {
                case LogicalAction.NudgeRight: Cycle(+1); break;
                case LogicalAction.NudgeLeft: Cycle(-1); break;
            }
        }

        /// <summary>
        /// Entries that are null or not Components are skipped, and the fallback number counts only
        /// kept entries. For example, [null, btnA] names btnA "Scenario 1" if its title can't be
        /// resolved. A missing mpScenarios field or a value that isn't a list leaves both lists
        /// empty.
        /// </summary>
        private void CacheScenarios()
        {
            _scenarioButtons.Clear();
            _scenarioLabels.Clear();
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo fi = _target.GetType().GetField("mpScenarios", flags);
                IList list = fi != null ? fi.GetValue(_target) as IList : null;
                if (list == null) return;

                int i = 0;
                foreach (object item in list)
                {
                    if (item == null) continue;
                    Component comp = item as Component;
                    if (comp == null) continue;

                    _scenarioButtons.Add(comp);

                    // Get the scenario's display title via GetText if possible
                    string label = ResolveScenarioLabel(comp);
                    if (label == null) label = "Scenario " + (i + 1);
                    if (IsLocked(comp)) label += ", locked";
                    _scenarioLabels.Add(label);
                    i++;
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Items are rebuilt from scratch. The banner's value and description are computed each
        /// time they are read, so they follow _index and the game's labels without a rebuild.
        /// </summary>
        private void BuildItems()
        {
            _screen.ClearItems();

            // Selected scenario banner (activating it starts the scenario)
            _screen.AddItem(new AccessibleItem(
                label: "Selected scenario",
                role: ItemRole.Button,
                onActivate: ClickPlay)
            {
                ValueProvider = () => (_index >= 0 && _index < _scenarioLabels.Count)
                    ? _scenarioLabels[_index] + " — Enter to play"
                    : "no scenario selected",
                DescriptionProvider = BuildDetailString,
            });

            // Detail fields (labels only; cycling reads these via the combined description)
            _screen.AddItem(new AccessibleItem("Details", ItemRole.GroupHeader, null));
            AddLabelItem("Title", "textTypeTitle");
            AddLabelItem("Description", "textTypeDescription");
            AddButtonItem("More info (Steam page)", "moreInfoButton");
            AddButtonItem("Play", "scenarioContinue");
        }

        private void Cycle(int delta)
        {
            if (_scenarioButtons.Count == 0) return;
            int n = _scenarioButtons.Count;
            // Wraps in both directions. With n = 4, left from 0 gives ((0 - 1) % 4 + 4) % 4 = 3,
            // because C# % keeps the sign of the left operand and adding n makes it non-negative.
            // From -1 with no selection, +1 gives 0.
            _index = ((_index + delta) % n + n) % n;
            SelectScenarioInGame(_scenarioButtons[_index]);
            // Details are read after SelectScenarioInGame, so they come from the labels as they
            // stand once the game has been told of the new selection.
            _core?.Output(_scenarioLabels[_index] + ". " + BuildDetailString(),
                SpeechPriority.UI, null, true);
        }

        /// <summary>
        /// Stores the button in mpCurrentScenario, calls SetCurrentScenario with the button's
        /// scenario object, then sets the UIToggle value. Each step is skipped when its field,
        /// method or component is missing, and the call is also skipped when the button has no
        /// scenario.
        /// </summary>
        private void SelectScenarioInGame(Component button)
        {
            // Invoke CMainOfficialSubScreen.SetCurrentScenario(btn.scenario)
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo scenField = button.GetType().GetField("scenario", flags);
                object scenario = scenField != null ? scenField.GetValue(button) : null;

                FieldInfo curField = _target.GetType().GetField("mpCurrentScenario", flags);
                curField?.SetValue(_target, button);

                MethodInfo setMeth = _target.GetType().GetMethod("SetCurrentScenario", flags);
                if (setMeth != null && scenario != null) setMeth.Invoke(_target, new object[] { scenario });

                // Also flip the underlying toggle on so the game's selection highlight syncs
                Component toggle = button.GetComponent("UIToggle");
                if (toggle != null)
                {
                    PropertyInfo valProp = toggle.GetType().GetProperty("value");
                    valProp?.SetValue(toggle, true, null);
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Checks in this order: a valid index, the lock state, the game's startup method, then the
        /// continue button. It reports play unavailable only when both ways to start fail.
        /// </summary>
        private void ClickPlay()
        {
            if (_index < 0 || _index >= _scenarioButtons.Count)
            {
                _core?.Output("No scenario selected.", SpeechPriority.UI, null, true);
                return;
            }
            // The game starts no locked scenario and says nothing; the open ones unlock the rest.
            if (IsLocked(_scenarioButtons[_index]))
            {
                _core?.Output(_scenarioLabels[_index] + ". Win an unlocked scenario to unlock it.", SpeechPriority.UI, null, true);
                return;
            }
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                // Type.EmptyTypes limits the lookup to an overload with no parameters, which
                // matches the null argument list passed to Invoke.
                MethodInfo runMeth = _target.GetType().GetMethod("RunScenarioStartup", flags, null, Type.EmptyTypes, null);
                if (runMeth != null)
                {
                    runMeth.Invoke(_target, null);
                    _core?.Output("Starting " + _scenarioLabels[_index], SpeechPriority.Critical, null, true);
                    return;
                }
                // Fallback: press the scenarioContinue button
                FieldInfo contField = _target.GetType().GetField("scenarioContinue", flags);
                Component cont = contField != null ? contField.GetValue(_target) as Component : null;
                // A continue button that is inactive in the hierarchy is not clicked.
                if (cont != null && cont.gameObject.activeInHierarchy)
                {
                    NguiClick.Click(cont);
                    _core?.Output("Starting " + _scenarioLabels[_index], SpeechPriority.Critical, null, true);
                    return;
                }
                _core?.Output("Scenario locked. Play unavailable.", SpeechPriority.UI, null, true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// A missing property, a non-bool value or a throwing getter all count as unlocked, so play
        /// is then attempted.
        /// </summary>
        private static bool IsLocked(Component scenarioBtn)
        {
            try { return scenarioBtn.GetType().GetProperty("IsLocked")?.GetValue(scenarioBtn, null) as bool? == true; }
            catch { return false; }
        }

        /// <summary>
        /// Produces "Title: X. Description: Y". An empty field is dropped along with its separator,
        /// and if both are empty the result is an empty string.
        /// </summary>
        private string BuildDetailString()
        {
            StringBuilder sb = new StringBuilder();
            Action<string, string> add = (label, field) =>
            {
                string v = ReadLabel(field);
                if (!string.IsNullOrEmpty(v))
                {
                    if (sb.Length > 0) sb.Append(". ");
                    sb.Append(label).Append(": ").Append(v);
                }
            };
            add("Title", "textTypeTitle");
            add("Description", "textTypeDescription");
            return sb.ToString();
        }

        /// <summary>
        /// Follows button.scenario.scenTitle to a key, then tries each public static GetText on
        /// CLocalisationManager whose first parameter is a string. The first call that doesn't
        /// throw decides the result, even when it returns null or a non-string. If no method
        /// qualifies or every call throws, the raw key is returned. A null result makes
        /// CacheScenarios use a numbered label.
        /// </summary>
        private string ResolveScenarioLabel(Component scenarioBtn)
        {
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo scenField = scenarioBtn.GetType().GetField("scenario", flags);
                object scen = scenField != null ? scenField.GetValue(scenarioBtn) : null;
                if (scen == null) return null;

                // The scenario's scenTitle field holds a localisation key
                FieldInfo titleField = scen.GetType().GetField("scenTitle", flags);
                string titleKey = titleField != null ? titleField.GetValue(scen) as string : null;
                if (string.IsNullOrEmpty(titleKey)) return null;

                // GetText(title, ...) — CLocalisationManager static
                Type locMgr = ResolveType("CLocalisationManager");
                if (locMgr != null)
                {
                    MethodInfo[] meths = locMgr.GetMethods(BindingFlags.Public | BindingFlags.Static);
                    foreach (MethodInfo m in meths)
                    {
                        if (m.Name != "GetText") continue;
                        ParameterInfo[] pi = m.GetParameters();
                        if (pi.Length < 1 || pi[0].ParameterType != typeof(string)) continue;
                        object[] args = new object[pi.Length];
                        args[0] = titleKey;
                        for (int i = 1; i < pi.Length; i++)
                            args[i] = pi[i].ParameterType.IsValueType ? Activator.CreateInstance(pi[i].ParameterType) : null;
                        try { return m.Invoke(null, args) as string; } catch { }
                    }
                }
                return titleKey;
            }
            catch { return null; }
        }

        /// <summary>
        /// Every failure, whether a missing field, a null component or no text property, gives an
        /// empty string and never null, so callers can test with IsNullOrEmpty.
        /// </summary>
        private string ReadLabel(string fieldName)
        {
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo fi = _target.GetType().GetField(fieldName, flags);
                Component c = fi != null ? fi.GetValue(_target) as Component : null;
                if (c == null) return "";
                PropertyInfo pi = c.GetType().GetProperty("text");
                return pi != null ? pi.GetValue(c, null) as string ?? "" : "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// The closure reads the field again on every access, so the item follows the game's label
        /// as the selection changes.
        /// </summary>
        private void AddLabelItem(string label, string fieldName)
        {
            _screen.AddItem(new AccessibleItem(
                label: label, role: ItemRole.StaticText, onActivate: null)
            { ValueProvider = () => ReadLabel(fieldName) });
        }

        /// <summary>
        /// The button is looked up once per build, and a missing field or null value adds no item
        /// at all. Refresh looks it up again.
        /// </summary>
        private void AddButtonItem(string label, string fieldName)
        {
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo fi = _target.GetType().GetField(fieldName, flags);
                Component btn = fi != null ? fi.GetValue(_target) as Component : null;
                if (btn == null) return;
                _screen.AddItem(new AccessibleItem(label: label, role: ItemRole.Button,
                    onActivate: () => NguiClick.Click(btn)));
            }
            catch { }
        }

        /// <summary>
        /// Returns the first type in any loaded assembly whose short name matches, whatever its
        /// namespace. When an assembly can load only some of its types, the loaded ones are still
        /// searched and the null entries skipped. Any other failure skips that assembly.
        /// </summary>
        private static Type ResolveType(string name)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                // ReflectionTypeLoadException.Types holds the types that did load, with null in
                // place of those that failed.
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types; } catch { continue; }
                if (types == null) continue;
                foreach (Type t in types) if (t != null && t.Name == name) return t;
            }
            return null;
        }
    }
}
