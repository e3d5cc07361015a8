using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;
using LogicalAction = PlagueIncAccess.Input.LogicalAction;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Options / Preferences (CMainOptionsSubScreen) as a two-level accessible
    /// screen.
    ///
    /// Level one lists the five categories (Gameplay, Audio, Video, Controls,
    /// Accessibility) and a reset button. Enter opens the chosen category.
    /// Backspace at level one leaves Preferences.
    ///
    /// Level two lists that category's settings. Up and Down move, Left and
    /// Right change a value. Settings that the windowless options model knows
    /// are driven through that model; otherwise the open category panel is
    /// scanned for NGUI sliders, selectors, dropdowns and toggles. Backspace at
    /// level two returns to the category list.
    /// </summary>
    public sealed class OptionsBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CMainOptionsSubScreen"; } }

        /// <summary>
        /// The categories listed at the top level.
        ///
        /// Each entry names the radio button that opens it, the panel that
        /// button reveals, its spoken label and the setting groups of the
        /// windowless model that belong to it.
        /// </summary>
        private static readonly OptionsBinder.CategoryDef[] Categories = new OptionsBinder.CategoryDef[]
        {
            new OptionsBinder.CategoryDef("toggleGameplay", "catagoryGameplay", "Gameplay", new string[] { "Gameplay" }),
            new OptionsBinder.CategoryDef("toggleAudio", "catagoryAudio", "Audio", new string[] { "Audio" }),
            new OptionsBinder.CategoryDef("toggleVideo", "catagoryVideo", "Video", new string[] { "Video" }),
            new OptionsBinder.CategoryDef("toggleControls", "catagoryControls", "Controls", new string[0]),
            new OptionsBinder.CategoryDef("toggleAccessability", "catagoryAccessability", "Accessibility", new string[] { "Language", "Accessibility" }),
        };

        /// <summary>
        /// One of the five categories the top level lists.
        ///
        /// Toggle     the radio button that opens it.
        /// Panel      the container Category() reveals.
        /// Groups     the setting groups that belong to this tab.
        /// </summary>
        private sealed class CategoryDef
        {
            public readonly string Toggle;
            public readonly string Panel;
            public readonly string Label;
            public readonly string[] Groups;
            public CategoryDef(string toggle, string panel, string label, string[] groups)
            {
                Toggle = toggle;
                Panel = panel;
                Label = label;
                Groups = groups ?? new string[0];
            }
        }

        /// <summary>
        /// The windowless options model reused as the left/right setting editor.
        /// Its rows supply each setting's name, group and live value, and its
        /// toggle and adjust actions write the setting.
        /// </summary>
        private static readonly WindowlessOptionsScreen Model = new WindowlessOptionsScreen();

        private OptionsAccessibleScreen _screen;
        private MonoBehaviour _gameScreen;
        private enum View { Categories, Settings }
        private View _view = View.Categories;
        private CategoryDef _open;
        private bool _openIsModelBacked;
        private AccessibilityCore _core;
        private Action _defaultBack;
        private readonly CActionMgrGuard _guard = new CActionMgrGuard();

        /// <summary>
        /// An AccessibleScreen that can run the focused item's Left/Right
        /// handler directly instead of passing the nudge to the base screen,
        /// so the value is not echoed a second time. Off by default.
        /// </summary>
        private sealed class OptionsAccessibleScreen : AccessibleScreen
        {
            public OptionsAccessibleScreen(string name, SpeechMgr speech, InputMgr input) : base(name, speech, input) { }

            public bool SuppressNudgeEcho { get; set; }

            public override void HandleAction(LogicalAction action)
            {
                // Only nudges that have a handler on the focused item are taken over. With no
                // item, or no handler for that direction, the action falls through to the base
                // screen.
                if (SuppressNudgeEcho
                    && (action == LogicalAction.NudgeLeft || action == LogicalAction.NudgeRight))
                {
                    // Same gates base.HandleAction would apply, so a blocked or
                    // inactive screen still swallows the key.
                    if (Input.IsBlocked && !IsOverlay)
                        return;

                    AccessibleItem item = Current;
                    // Current may be null when the screen has no items, so the handler lookup is
                    // null-conditional and a null handler falls through to the base screen.
                    Action nudge = (action == LogicalAction.NudgeLeft) ? item?.OnLeft : item?.OnRight;
                    if (nudge != null)
                    {
                        // A failing nudge is logged and the key is still treated as handled. This
                        // keeps the base screen from acting on the same key.
                        try { nudge(); } catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        return;
                    }
                }
                base.HandleAction(action);
            }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _view = View.Categories;
            _open = null;
            _openIsModelBacked = false;

            _screen = new OptionsAccessibleScreen("Options", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            Model.Attach(core);
            WindowlessOptionsScreen.Page = gameScreen;

            // Left/Right nudge the focused setting's value one step.
            _screen.Context.Bind(KeyCode.LeftArrow, LogicalAction.NudgeLeft);
            _screen.Context.Bind(KeyCode.RightArrow, LogicalAction.NudgeRight);

            // Backspace returns from a category to the category list rather
            // than leaving Preferences.
            _defaultBack = _screen.BackAction;
            _screen.BackAction = OnBackPressed;
            // The page's own Backspace would leave Options as well; Unbind restores it.
            _guard.Detach(new[] { "INPUT_GOBACK" }, gameScreen.gameObject);

            Rebuild();
            core.SetActiveScreen(_screen);
            core.Output("Options. " + _screen.ItemCount + " categories. Up and Down to choose, Enter to open.", SpeechPriority.UI);
        }

        public void Refresh()
        {
            Rebuild();
        }

        public void Unbind()
        {
            _guard.Restore();
            WindowlessOptionsScreen.Page = null;
            _screen = null;
            _gameScreen = null;
            _core = null;
            _defaultBack = null;
        }

        private void OnBackPressed()
        {
            if (_view == View.Settings)
            {
                LeaveSettings();
                return;
            }
            // Any exception from the game's own back handler is swallowed, so leaving Preferences
            // never breaks the accessibility layer.
            try { _defaultBack?.Invoke(); } catch { }
        }

        /// <summary>
        /// Leaves a category's settings for the category list. Used both by
        /// Backspace and by the "Back to categories" row. When the category
        /// was driven by the model, the model persists its values first.
        /// </summary>
        private void LeaveSettings()
        {
            try
            {
                // Persist runs only for model-backed categories. Changes in scanned panels go
                // through the game's own Apply buttons instead.
                if (_openIsModelBacked)
                    Model.Persist();
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            _view = View.Categories;
            _open = null;
            _openIsModelBacked = false;

            Rebuild();
            // Rebuild resets the item list, and the count spoken here includes the reset button
            // along with the categories.
            _core?.Output("Categories. " + _screen.ItemCount + " items.", SpeechPriority.UI, interrupt: true);
        }

        private void Rebuild()
        {
            // Rebuild does nothing after Unbind, because both fields are cleared there. This also
            // covers refreshes and deferred callbacks that arrive late.
            if (_screen == null || _gameScreen == null)
                return;

            _screen.ClearItems();

            if (_view == View.Categories)
            {
                foreach (CategoryDef cat in Categories)
                    AddCategoryItem(cat);

                AddButtonItem("Reset all settings", "generalReset");
                return;
            }

            // One category's settings, under its own "Back" row.
            List<ModelRow> rows = CollectModelRows(_open);
            // The model-backed flag is decided here on each rebuild, not when the category is
            // opened. A refresh that finds no matching model rows moves the category to the panel
            // scan on the next rebuild.
            _openIsModelBacked = rows.Count > 0;
            // Only model-backed rows have their nudges run directly; scanned
            // rows go through the base screen.
            _screen.SuppressNudgeEcho = _openIsModelBacked;

            _screen.AddItem(new AccessibleItem("Back to categories", ItemRole.Button, LeaveSettings));

            if (_openIsModelBacked)
            {
                foreach (ModelRow model in rows)
                    AddModelSetting(model);
                AddButtonItem("Apply video settings", "videoApplySettings");
                return;
            }

            GameObject category = ResolveActiveCategory();
            if (category != null)
                EnumerateInteractables(category.transform);

            AddButtonItem("Apply video settings", "videoApplySettings");
            AddButtonItem("Apply controls", "controlsApplyButton");
            AddButtonItem("Reset controls", "controlsResetButton");
        }

        /// <summary>
        /// This category's own settings, taken from the windowless model's
        /// rows after refreshing the model. Only rows tagged with an
        /// OptionSetting whose group matches one of the category's groups are
        /// kept.
        /// </summary>
        private static List<ModelRow> CollectModelRows(CategoryDef cat)
        {
            List<ModelRow> list = new List<ModelRow>();
            // A category with no groups, such as Controls, yields no rows. It is therefore always
            // handled by scanning its panel.
            if (cat == null || cat.Groups.Length == 0)
                return list;

            try
            {
                Model.Refresh();
                foreach (ModelRow row in Model.Rows)
                {
                    if (row == null || !(row.Tag is OptionSetting))
                        continue;
                    if (GroupMatches(row.Group, cat.Groups))
                        list.Add(row);
                }
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                // A failure partway through drops every match, so the category falls back to
                // scanning its panel rather than showing a partial list.
                list.Clear();
            }
            return list;
        }

        /// <summary>
        /// A setting's group against a category's accepted Groups list:
        /// an exact match ignoring case, or either one containing the other.
        /// </summary>
        private static bool GroupMatches(string group, string[] wanted)
        {
            if (string.IsNullOrEmpty(group))
                return false;
            foreach (string w in wanted)
            {
                if (string.IsNullOrEmpty(w))
                    continue;
                if (string.Equals(group, w, StringComparison.OrdinalIgnoreCase))
                    return true;
                // Containment is tested in both directions. For example, a group "Audio Effects"
                // matches the wanted value "Audio", and a group "Video" matches a wanted value
                // "Video Quality". This can let one group match more than one category.
                if (group.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                if (w.IndexOf(group, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        private void AddModelSetting(ModelRow row)
        {
            OptionSetting set = row.Tag as OptionSetting;
            if (set == null)
                return;
            OptionSetting captured = set;

            AccessibleItem item = new AccessibleItem(captured.Name, RoleFor(captured.Kind))
            {
                // The live value is read from the model's own row label.
                ValueProvider = () => LiveValue(captured),
                DescriptionProvider = () => LiveDetail(captured),
                OnActivate = () => { if (FocusModelOn(captured)) Model.Toggle(); },
                OnLeft = () => { if (FocusModelOn(captured)) Model.Adjust(-1); },
                OnRight = () => { if (FocusModelOn(captured)) Model.Adjust(1); },
            };
            _screen.AddItem(item);
        }

        private static ItemRole RoleFor(SettingKind kind)
        {
            switch (kind)
            {
                case SettingKind.Percent: return ItemRole.Slider;
                case SettingKind.Choice: return ItemRole.Toggle;
                default: return ItemRole.Button;
            }
        }

        /// <summary>
        /// The live row behind a setting, or null if the model has dropped it.
        /// </summary>
        private static ModelRow LiveRow(OptionSetting set)
        {
            try
            {
                IList<ModelRow> rows = Model.Rows;
                for (int i = 0; i < rows.Count; i++)
                    if (rows[i].Tag == set)
                        return rows[i];
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Focuses the model on a setting before we act on it, refreshing the
        /// model once when the setting is not found among its current rows.
        /// The model acts on the focused row, so acting on a stale index would
        /// change the wrong setting.
        /// </summary>
        private static bool FocusModelOn(OptionSetting set)
        {
            try
            {
                IList<ModelRow> rows = Model.Rows;
                // Rows are matched by reference to the OptionSetting captured when the item was
                // built, not by index. A refresh that rebuilds the rows with new setting objects
                // leaves this item unmatched, and it then returns false and does nothing.
                for (int i = 0; i < rows.Count; i++)
                    if (rows[i].Tag == set)
                        return Model.MoveTo(i);

                // The model is refreshed at most once per call. If the setting is still missing
                // after that, nothing is written and false is returned.
                Model.Refresh();
                rows = Model.Rows;
                for (int i = 0; i < rows.Count; i++)
                    if (rows[i].Tag == set)
                        return Model.MoveTo(i);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            return false;
        }

        private static string LiveValue(OptionSetting set)
        {
            ModelRow row = LiveRow(set);
            string label = row == null ? null : row.Label;
            if (string.IsNullOrEmpty(label))
                return "";

            // A label that starts with the setting's name and a comma has that
            // prefix dropped, since the item's name is already spoken.
            string namePrefix = set.Name + ", ";
            // The length check keeps some value text after the prefix is removed. A label that
            // equals "Name, " exactly is spoken whole instead of as an empty string.
            if (set.Name != null && label.Length > namePrefix.Length
                && label.StartsWith(namePrefix, StringComparison.Ordinal))
                return label.Substring(namePrefix.Length);

            return label;
        }

        /// <summary>
        /// The row's detail text, when it has one. null means the row has
        /// nothing better than its label.
        /// </summary>
        private static string LiveDetail(OptionSetting set)
        {
            ModelRow row = LiveRow(set);
            if (row == null || row.Detail == null)
                return null;
            // Detail is a delegate supplied by the model, so it runs on every read. If it throws,
            // the item has no description instead of failing.
            try { return row.Detail(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); return null; }
        }

        private void AddCategoryItem(CategoryDef cat)
        {
            FieldInfo toggleField = _gameScreen.GetType().GetField(cat.Toggle, BindingFlags.Public | BindingFlags.Instance);
            Component toggle = toggleField?.GetValue(_gameScreen) as Component;
            // A category is hidden only when it has neither a radio button on this screen nor any
            // model groups. A model-backed category stays listed even without its button.
            if (toggle == null && cat.Groups.Length == 0)
                return;

            AccessibleItem item = new AccessibleItem(cat.Label, ItemRole.Button, () => OpenCategory(cat, toggle))
            {
                Description = "Enter opens the " + cat.Label + " settings.",
            };
            _screen.AddItem(item);
        }

        private void OpenCategory(CategoryDef cat, Component toggle)
        {
            // Select the radio button so the game's own Category() runs.
            try { toggle?.GetType().GetProperty("value")?.SetValue(toggle, true, null); }
            catch { }

            // Enter the settings view and rebuild on the next frame, so the
            // newly revealed panel is active when it is scanned.
            _view = View.Settings;
            _open = cat;
            // The game's Category() reveals the panel only after the radio button's value changes,
            // so a scan in this frame could still find the previous panel active. The deferred
            // callback checks for an Unbind that happened during the wait.
            AccessibilityHost.RunNextFrame(() =>
            {
                try
                {
                    if (_screen == null || _gameScreen == null)
                        return;
                    Rebuild();
                    // The category's place in the list would otherwise stay the focus, past the end
                    // of a short panel; focus starts on the first row.
                    _screen.TryFocusLabel("Back to categories");
                    // The first item in the settings view is always the "Back to categories" row,
                    // so it is left out of the spoken count. An empty screen reports zero rather
                    // than minus one.
                    int settings = _screen.ItemCount > 0 ? _screen.ItemCount - 1 : 0;
                    _core?.Output(cat.Label + ". " + settings + " settings. Up and Down to navigate, Left and Right to adjust. Space describes a setting. Backspace returns to categories.", SpeechPriority.UI, interrupt: true);
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            });
        }

        /// <summary>
        /// The category whose panel is showing. Prefers the opened category's
        /// panel, then falls back to the first active category panel.
        /// </summary>
        private GameObject ResolveActiveCategory()
        {
            if (_open != null)
            {
                // The opened category's panel is preferred. If it is not active yet, the first
                // active panel in Categories order is used instead.
                FieldInfo panel = _gameScreen.GetType().GetField(_open.Panel, BindingFlags.Public | BindingFlags.Instance);
                GameObject po = panel?.GetValue(_gameScreen) as GameObject;
                if (po != null && po.activeInHierarchy)
                    return po;
            }

            foreach (CategoryDef cat in Categories)
            {
                FieldInfo panel = _gameScreen.GetType().GetField(cat.Panel, BindingFlags.Public | BindingFlags.Instance);
                GameObject p = panel?.GetValue(_gameScreen) as GameObject;
                if (p != null && p.activeInHierarchy)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Walks the active nodes of the category panel depth-first. A node
        /// recognized as an interactable row is added and not descended into;
        /// any other node has its children walked.
        /// </summary>
        private void EnumerateInteractables(Transform root)
        {
            if (root == null) return;

            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                // Nodes that are inactive in the hierarchy are skipped together with their whole
                // subtree.
                if (!t.gameObject.activeInHierarchy)
                    continue;

                if (TryAddInteractable(t))
                    // Built as a row; never descend into it, so its labels
                    // aren't announced twice.
                    continue;

                // Children are pushed in reverse so they pop in their original order. This keeps
                // rows in on-screen order.
                for (int i = t.childCount - 1; i >= 0; i--)
                    stack.Push(t.GetChild(i));
            }
        }

        /// <summary>
        /// Recognizes this node as a settings control and adds the appropriate
        /// adapter. Returns true if recognized so the caller knows not to descend into it.
        /// </summary>
        private bool TryAddInteractable(Transform t)
        {
            Component[] comps = t.GetComponents<Component>();
            for (int i = 0; i < comps.Length; i++)
            {
                Component c = comps[i];
                if (c == null) continue;
                string type = c.GetType().Name;

                // The label is looked up again for every component on the node, even though it
                // depends only on the node.
                string lbl = RowDisplayName(t);
                switch (type)
                {
                    case "PercentageSlider":
                    case "UISlider":
                        AddSliderItem(c, lbl ?? CleanName(t.name));
                        return true;
                    case "OptionsSelector":
                        AddSelectorItem(c, lbl ?? CleanName(t.name));
                        return true;
                    case "UIDropdownPopupList":
                        AddDropdownItem(c, lbl ?? CleanName(t.name));
                        return true;
                    case "UIToggle":
                        AddToggleControlItem(c, lbl ?? CleanName(t.name));
                        return true;
                    case "ActionLabel":
                        AddKeyItem(c);
                        return true;
                    case "UIButton":
                    case "UIImageButton":
                        // Bare buttons are not added as rows.
                        return false;
                }
            }
            return false;
        }

        private void AddSliderItem(Component slider, string label)
        {
            bool isPct = slider.GetType().Name == "PercentageSlider";
            AccessibleItem item = new AccessibleItem(label, ItemRole.Slider)
            {
                ValueProvider = () =>
                {
                    Component s;
                    object shown;
                    try
                    {
                        s = InnerUISlider(slider, isPct);
                        if (s == null)
                            return "";
                        shown = s.GetType().GetProperty("value")?.GetValue(s, null);
                        if (shown is float)
                            return ((int)Math.Round(Mathf.Clamp01((float)shown) * 100f)) + " percent";
                    }
                    catch { }
                    return "";
                },
                Description = "Left and Right arrows adjust by 5 percent.",
                OnLeft = () => NudgeSlider(slider, isPct, -0.05f),
                OnRight = () => NudgeSlider(slider, isPct, 0.05f),
            };
            _screen.AddItem(item);
        }

        private static Component InnerUISlider(Component slider, bool isPct)
        {
            if (!isPct) return slider;
            try
            {
                FieldInfo f = slider.GetType().GetField("slider", BindingFlags.Public | BindingFlags.Instance);
                return f?.GetValue(slider) as Component;
            }
            catch { return null; }
        }

        private static void NudgeSlider(Component slider, bool isPct, float delta)
        {
            try
            {
                Component inner = InnerUISlider(slider, isPct);
                if (inner == null) return;
                PropertyInfo valProp = inner.GetType().GetProperty("value");
                if (valProp == null) return;
                float current = 0f;
                object cur = valProp.GetValue(inner, null);
                if (cur is float cf) current = cf;
                // The new value is clamped to 0..1, so nudging past either end stays at the end.
                // For example, 0.98 plus 0.05 stays at 1.
                float v = Mathf.Clamp01(current + delta);
                if (isPct)
                {
                    // A PercentageSlider is set through its own SetValue(float) when it has one.
                    // Writing the inner UISlider directly is used only when that method is absent.
                    MethodInfo setV = slider.GetType().GetMethod("SetValue", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(float) }, null);
                    if (setV != null)
                    {
                        setV.Invoke(slider, new object[] { v });
                        return;
                    }
                }

                valProp.SetValue(inner, v, null);
            }
            catch { }
        }

        private static string ReadLabelText(Component c)
        {
            if (c == null) return null;
            try
            {
                // UILabel / NGUILabel expose `text` directly.
                object txt = c.GetType().GetProperty("text")?.GetValue(c, null);
                string s = txt as string;
                if (!string.IsNullOrEmpty(s))
                    return s.Trim();

                // The search includes inactive children, because the `true` argument is passed.
                foreach (Component ch in c.GetComponentsInChildren<Component>(true))
                {
                    if (ch == null) continue;
                    if (ch.GetType().Name != "UILabel") continue;
                    object t2 = ch.GetType().GetProperty("text")?.GetValue(ch, null);
                    string s2 = t2 as string;
                    if (!string.IsNullOrEmpty(s2))
                        return s2.Trim();
                }
            }
            catch { }
            return null;
        }

        private void AddSelectorItem(Component selector, string label)
        {
            AccessibleItem item = new AccessibleItem(label, ItemRole.Button, () => StepSelector(selector, true))
            {
                ValueProvider = () =>
                {
                    try
                    {
                        Component vlComp = selector.GetType().GetField("optionCurrent", BindingFlags.Public | BindingFlags.Instance)?.GetValue(selector) as Component;
                        string vlT = ReadLabelText(vlComp);
                        if (!string.IsNullOrEmpty(vlT))
                            return vlT;

                        // When the selector's current-option label is empty, the nearest sibling
                        // label is spoken instead.
                        return NearestLabelText(selector.transform) ?? "";
                    }
                    catch { return ""; }
                },
                Description = "Left and Right arrows change this setting.",
                OnLeft = () => StepSelector(selector, false),
                OnRight = () => StepSelector(selector, true),
            };
            _screen.AddItem(item);
        }

        internal static void StepSelector(Component selector, bool next)
        {
            try
            {
                string target = next ? "optionNext" : "optionPrev";
                Component inner = selector.GetType().GetField(target, BindingFlags.Public | BindingFlags.Instance)?.GetValue(selector) as Component;
                if (inner != null) NguiClick.Click(inner);
            }
            catch { }
        }

        private void AddDropdownItem(Component dropdown, string label)
        {
            AccessibleItem item = new AccessibleItem(label, ItemRole.Button, () => StepDropdown(dropdown, true))
            {
                ValueProvider = () =>
                {
                    try
                    {
                        Component tl = dropdown.GetType().GetField("titleLabel", BindingFlags.Public | BindingFlags.Instance)?.GetValue(dropdown) as Component;
                        string t = ReadLabelText(tl);
                        if (!string.IsNullOrEmpty(t))
                            return t;
                        Component ttl = dropdown.GetType().GetField("titleLabelTranslate", BindingFlags.Public | BindingFlags.Instance)?.GetValue(dropdown) as Component;
                        string tt = ReadLabelText(ttl);
                        return tt ?? "";
                    }
                    catch { return ""; }
                },
                Description = "Left and Right arrows change this option. Then activate Apply video settings to confirm.",
                OnLeft = () => StepDropdown(dropdown, false),
                OnRight = () => StepDropdown(dropdown, true),
            };
            _screen.AddItem(item);
        }

        /// <summary>Left and Right on another page's dropdown row step it and say the row again.</summary>
        internal static void StepDropdownRow(AccessibleScreen screen, AccessibleItem item, Component dropdown)
        {
            item.OnLeft = () => { StepDropdown(dropdown, false); screen.Speech.Speak(item.ToSpeech(), SpeechPriority.UI, null, true); };
            item.OnRight = () => { StepDropdown(dropdown, true); screen.Speech.Speak(item.ToSpeech(), SpeechPriority.UI, null, true); };
        }

        /// <summary>
        /// Steps a UIDropdownPopupList one option forward or back, wrapping at
        /// either end. The current element is found by matching its
        /// elementText against the title label, and the chosen element's
        /// `value` is passed to SetByValue(string).
        /// </summary>
        internal static void StepDropdown(Component dropdown, bool next)
        {
            try
            {
                Type dt = dropdown.GetType();
                IList elements = dt.GetField("elements", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dropdown) as IList;
                if (elements == null || elements.Count == 0)
                    return;

                // Locate the current element by its elementText, which is what
                // the row's own titleLabel holds.
                Component title = dt.GetField("titleLabel", BindingFlags.Public | BindingFlags.Instance)?.GetValue(dropdown) as Component;
                string current = ReadLabelText(title);

                int index = -1;
                for (int i = 0; i < elements.Count; i++)
                {
                    object e = elements[i];
                    if (e == null) continue;
                    string text = e.GetType().GetField("elementText", BindingFlags.Public | BindingFlags.Instance)?.GetValue(e) as string;
                    if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(current)
                        && string.Equals(text.Trim(), current.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        index = i;
                        break;
                    }
                }
                // A translated title matches no element's text; the list's last selected element
                // is the current one then. With neither, the step counts from the first element:
                // Next then selects element 1, and Previous wraps to the last.
                if (index < 0)
                    index = Math.Max(0, elements.IndexOf(dt.GetField("lastSelected", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dropdown)));

                int target = next ? index + 1 : index - 1;
                // Stepping wraps at both ends. With 3 elements, Previous from 0 goes to 2, and
                // Next from 2 goes to 0.
                if (target < 0) target = elements.Count - 1;
                if (target >= elements.Count) target = 0;

                object chosen = elements[target];
                FieldInfo valueField = chosen?.GetType().GetField("value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                string value = valueField?.GetValue(chosen) as string;

                MethodInfo setByValue = dt.GetMethod("SetByValue", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
                // An element without a string value is skipped silently, and the dropdown is left
                // unchanged.
                if (setByValue != null && value != null)
                    setByValue.Invoke(dropdown, new object[] { value });
            }
            catch { }
        }

        private void AddToggleControlItem(Component toggle, string label)
        {
            AccessibleItem item = new AccessibleItem(label, ItemRole.Toggle,
                () =>
                {
                    // Flip UIToggle.value so the row's own value-change
                    // handler fires.
                    try
                    {
                        PropertyInfo vp = toggle.GetType().GetProperty("value");
                        object cur = vp?.GetValue(toggle, null);
                        // The value is written only when the current value reads as a bool. Any
                        // other value leaves the toggle as it is.
                        if (cur is bool b)
                            vp.SetValue(toggle, !b, null);
                    }
                    catch { }
                })
            {
                ValueProvider = () =>
                {
                    try
                    {
                        object v = toggle.GetType().GetProperty("value")?.GetValue(toggle, null);
                        return (v is bool b && b) ? "on" : "off";
                    }
                    catch { return ""; }
                },
            };
            _screen.AddItem(item);
        }

        /// <summary>
        /// A key binding row of the Controls panel (the game's ActionLabel copy). Enter selects
        /// its primary key field, which the layer keeps as text entry, so the next key pressed
        /// goes to the row alone (Backspace clears the key, Escape cancels); the game holds the
        /// change until Apply controls.
        /// </summary>
        private void AddKeyItem(Component row)
        {
            Component primary = ReflCache.FieldValue<Component>(row, "primaryInput"), alternate = ReflCache.FieldValue<Component>(row, "alternateInput");
            string name = ReadLabelText(ReflCache.FieldValue<Component>(row, "actionName")) ?? CleanName(row.name);
            AccessibleItem item = new AccessibleItem(name, ItemRole.Button,
                // A frame later, so the Enter that chose the row is not taken as its new key.
                () => AccessibilityHost.RunNextFrame(() =>
                {
                    primary.GetType().GetProperty("isSelected")?.SetValue(primary, true, null);
                    _core?.Output("Press the new key for " + name + ".", SpeechPriority.UI, interrupt: true);
                    SayKeyWhenTaken(primary, name);
                }))
            {
                ValueProvider = () => InputValue(primary) + ", alternate " + InputValue(alternate),
                Description = "Enter, then the new key. Backspace clears it, Escape cancels. Apply controls saves the changes.",
            };
            _screen.AddItem(item);
        }

        private void SayKeyWhenTaken(Component input, string name)
        {
            AccessibilityMgr.RunAfterDelay(0f, () =>
            {
                if (_screen == null)
                    return;
                if (input.GetType().GetProperty("isSelected")?.GetValue(input, null) is bool b && b)
                    SayKeyWhenTaken(input, name);
                else
                    _core?.Output(name + ", " + InputValue(input), SpeechPriority.UI, interrupt: true);
            });
        }

        private static string InputValue(Component input)
        {
            string v = input?.GetType().GetProperty("value")?.GetValue(input, null) as string;
            return string.IsNullOrEmpty(v) ? "none" : v;
        }

        private void AddButtonItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
            Component btn = f?.GetValue(_gameScreen) as Component;
            // Buttons that are missing or hidden are not listed. This keeps the Apply and Reset
            // rows limited to those the open panel shows.
            if (btn == null || !btn.gameObject.activeInHierarchy)
                return;

            AccessibleItem item = new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(btn));
            _screen.AddItem(item);
        }

        /// <summary>
        /// A readable label for a row: the text of the first UILabel under it
        /// whose object name contains "SubScreen", or otherwise the nearest
        /// sibling label.
        /// </summary>
        private static string RowDisplayName(Transform t)
        {
            if (t == null) return null;
            try
            {
                foreach (Component c in t.GetComponentsInChildren<Component>(true))
                {
                    if (c == null) continue;
                    if (c.GetType().Name != "UILabel") continue;
                    // Only labels whose object name contains "SubScreen" count as the row's own
                    // title. Other labels under the row, such as value text, are ignored here.
                    if (c.gameObject.name.IndexOf("SubScreen", StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    object txt = c.GetType().GetProperty("text")?.GetValue(c, null);
                    string s = txt as string;
                    if (!string.IsNullOrEmpty(s))
                        return s.Trim();
                }
            }
            catch { }

            return NearestLabelText(t);
        }

        private static string CleanName(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return "option";

            // "Options_Audio_MusicVolume" -> "MusicVolume" -> "Music Volume"
            string s = raw;
            string[] drops = { "Options_General_", "Options_Video_", "Options_Audio_", "Options_Controls_", "Options_Accessibility_", "Options_" };
            for (int i = 0; i < drops.Length; i++)
            {
                if (s.StartsWith(drops[i], StringComparison.OrdinalIgnoreCase))
                {
                    s = s.Substring(drops[i].Length);
                    // Only the first matching prefix is removed. The generic "Options_" is listed
                    // last, so a more specific prefix is removed whole when it matches.
                    break;
                }
            }
            s = s.Replace('_', ' ');

            // Split PascalCase.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A space goes only between a lower-case character and an upper-case one. For
                // example, "MusicVolume" gives "Music Volume", and runs of capitals such as "FPS"
                // stay together.
                if (i > 0 && char.IsUpper(c) && s[i - 1] != ' ' && !char.IsUpper(s[i - 1]))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// The text of the first non-empty UILabel on a sibling of this node,
        /// for rows that carry no readable label of their own.
        /// </summary>
        private static string NearestLabelText(Transform t)
        {
            if (t == null) return null;
            Transform parent = t.parent;
            if (parent == null) return null;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform sib = parent.GetChild(i);
                if (sib == t) continue;
                // Only components on the sibling itself are checked, not its children. The
                // sibling's text is returned untrimmed.
                foreach (Component c in sib.GetComponents<Component>())
                {
                    if (c == null) continue;
                    if (c.GetType().Name != "UILabel") continue;
                    try
                    {
                        object txt = c.GetType().GetProperty("text")?.GetValue(c, null);
                        string s = txt as string;
                        if (!string.IsNullOrEmpty(s))
                            return s;
                    }
                    catch { }
                }
            }
            return null;
        }
    }
}
