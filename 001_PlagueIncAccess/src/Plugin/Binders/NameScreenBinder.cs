/*
 * Puts a spoken item list over the name-entry step and keeps the game's text field from taking
 * keystrokes while the list is in use. Bind works in a fixed order: set keys and back action,
 * reset input, detach game actions, deselect the editbox and strip its onSubmit list, build items,
 * activate the screen, speak the current name, then blank the field. Deselecting and blanking run
 * again on the next frame through AccessibilityHost.RunNextFrame. The Continue item is wrapped
 * last so it can put the saved name back. Every game member is reached by reflection on the
 * "input" field or on a named method or field, and most failures are logged or turned into null
 * instead of stopping the bind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Input;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Accessible screen for CGSNameSubScreen (name-entry step that follows
    /// custom scenario selection).
    ///
    /// While this screen is bound, the game's accept, back, continue and
    /// exit actions are detached and the editbox's onSubmit handlers are
    /// taken off, so Enter is handled by the item list. Both are put back
    /// on Unbind. Item 0 opens the game's name editor, item 1 picks a
    /// random name and item 2 continues.
    /// </summary>
    public sealed class NameScreenBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;
        private AccessibilityCore _core;
        /// <summary>
        /// Keeps the game actions it detached until Unbind calls Restore on it; it stays null if
        /// creating it fails, and Unbind skips it then.
        /// </summary>
        private CActionMgrGuard _guard;
        // onSubmit handlers detached from the editbox, reattached on Unbind.
        private List<object> _detachedSubmitHandlers;

        public string TargetTypeName { get { return "CGSNameSubScreen"; } }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Name Disease", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, isList: false, hasTabs: false);
            // Back goes through the game's own back action.
            _screen.BackAction = GsBack.ResolveBack(_gameScreen);

            // Reset Input axes once, synchronously.
            try { UnityEngine.Input.ResetInputAxes(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // Detach the game's accept, back, continue and exit actions
            // while this screen is bound.
            try
            {
                // If the constructor or Detach throws, the error is logged and binding continues
                // with the game's actions still attached.
                _guard = new CActionMgrGuard();
                _guard.Detach(new[]
                {
                    "INPUT_ACCEPT", "INPUT_GOBACK",
                    "INPUT_CONTINUE", "INPUT_EXIT"
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // Deselect the editbox now, then once more on the next frame.
            DeselectUIInput();
            // Emptying onSubmit keeps an Enter typed into the editbox from reaching the game's
            // submit handlers while the list owns Enter.
            DetachOnSubmit();

            try
            {
                // The immediate call only affects the current frame; this deferred call clears any
                // selection that is set again before the next frame runs.
                AccessibilityHost.RunNextFrame(() =>
                {
                    try { DeselectUIInput(); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    PIALog.Info("NameScreenBinder: deferred DeselectUIInput executed");
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // Item 0 Edit name
            AccessibleItem nameItem = new AccessibleItem("Edit name", ItemRole.Button)
            {
                ValueProvider = () => GetCurrentName() ?? "(empty)",
                OnActivate = OpenNameEditor,
                Description = "Press Space or Enter to open the editbox. "
                    + "Type your name, then press Enter to close the editbox. "
                    + "Down to Random name. Down again to Continue."
            };
            _screen.AddItem(nameItem);

            // Item 1 Random name
            {
                // A direct call to OnClickRandomName is tried first, then a simulated click on the
                // randomButton field; if neither exists the action is null and a static item is
                // listed instead.
                Action randomAction =
                    ResolveDirectInvoke("OnClickRandomName")
                    ?? ResolveButtonClick("randomButton");
                PIALog.Info("NameScreenBinder: randomAction resolved? " + (randomAction != null));
                if (randomAction != null)
                {
                    _screen.AddItem(new AccessibleItem("Random name", ItemRole.Button, randomAction)
                    {
                        OnFocus = () =>
                        {
                            try { DeselectUIInput(); }
                            catch { }
                        }
                    });
                }
                else
                {
                    _screen.AddItem(new AccessibleItem("Random name (unavailable)", ItemRole.StaticText, null));
                }
            }

            // Item 2 Continue. ChooseOption commits the name, then the game's
            // continue action advances to the next page.
            Action chooseOption = ResolveDirectInvoke("ChooseOption");
            Action onClickNext = GsContinue.ResolveContinue(_gameScreen);
            PIALog.Info("NameScreenBinder: chooseOption="
                + (chooseOption != null) + " onClickNext=" + (onClickNext != null));
            Action continueAction = null;
            // With both actions found, the name is committed before the page advances; with only
            // one found, Continue runs that one alone.
            if (chooseOption != null && onClickNext != null)
            {
                continueAction = () => { chooseOption(); onClickNext(); };
            }
            else
            {
                continueAction = onClickNext ?? chooseOption;
            }
            if (continueAction != null)
            {
                _screen.AddItem(new AccessibleItem("Continue", ItemRole.Button, continueAction)
                {
                    OnFocus = () =>
                    {
                        try { DeselectUIInput(); }
                        catch { }
                    }
                });
            }
            else
            {
                _screen.AddItem(new AccessibleItem("Continue (unavailable)", ItemRole.StaticText, null));
            }

            PIALog.Info("NameScreenBinder: bound with " + _screen.ItemCount + " items.");
            core.SetActiveScreen(_screen);

            // This is read before the field is blanked below, so it holds the name the game had
            // when the screen opened.
            string current = GetCurrentName();
            if (!string.IsNullOrEmpty(current))
                core.Output("Current name: " + current + ".", SpeechPriority.UI, "name-current", true);

            // Clear input.value now and again on the next frame; the name is
            // kept so it can be restored on Continue.
            string savedForRestore = current ?? "";
            // SetInputValue has no guard of its own, so each call is wrapped here.
            try { SetInputValue(""); } catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            try
            {
                AccessibilityHost.RunNextFrame(() =>
                {
                    try
                    {
                        SetInputValue("");
                        PIALog.Info("NameScreenBinder: re-cleared input.value next frame.");
                    }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            // restore-on-Continue: if the name is still empty when Continue
            // is pressed, the saved name is put back before committing.
            for (int i = _screen.ItemCount - 1; i >= 0; i--)
            {
                AccessibleItem it = _screen.GetItemAt(i);
                if (it == null) continue;
                if (it.Label != "Continue") continue;
                if (it.OnActivate == null) continue;
                Action inner = it.OnActivate;
                string toRestore = savedForRestore;
                it.OnActivate = () =>
                {
                    try
                    {
                        string newName = GetCurrentName();
                        if (string.IsNullOrEmpty(newName) && !string.IsNullOrEmpty(toRestore))
                        {
                            SetInputValue(toRestore);
                            PIALog.Info("NameScreenBinder: Continue restored snapshot '"
                                + toRestore + "' before commit.");
                        }
                    }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    // The original action runs even if the restore step threw.
                    inner();
                };
                break;
            }
        }

        public void Refresh() { }

        public void Unbind()
        {
            // The order matters: ReattachOnSubmit reaches the editbox through _gameScreen, so the
            // references are cleared only after the guard and the handlers are restored.
            try { DeselectUIInput(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            // Errors from Restore are swallowed so the remaining cleanup still runs.
            try { _guard?.Restore(); } catch { }
            _guard = null;
            ReattachOnSubmit();
            _screen = null;
            _gameScreen = null;
            _core = null;
            _detachedSubmitHandlers = null;
        }

        /// <summary>
        /// Reads onSubmit as an IList, copies its handlers in order, and then empties it. If the
        /// field is missing or is not a list, nothing is detached and the stored list keeps its
        /// earlier value.
        /// </summary>
        private void DetachOnSubmit()
        {
            try
            {
                object input = ResolveInput();
                if (input == null) return;
                FieldInfo submitField = input.GetType().GetField("onSubmit",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IList handlers = submitField?.GetValue(input) as IList;
                if (handlers == null) return;
                _detachedSubmitHandlers = new List<object>();
                foreach (object h in handlers) _detachedSubmitHandlers.Add(h);
                handlers.Clear();
                PIALog.Info("NameScreenBinder: detached " + _detachedSubmitHandlers.Count
                    + " onSubmit handler(s)");
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        private void ReattachOnSubmit()
        {
            // Handlers are appended after anything added in the meantime, keeping their own
            // relative order; the list is emptied afterwards so a second call adds nothing.
            if (_detachedSubmitHandlers == null || _detachedSubmitHandlers.Count == 0) return;
            try
            {
                object input = ResolveInput();
                if (input == null) return;
                FieldInfo submitField = input.GetType().GetField("onSubmit",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IList handlers = submitField?.GetValue(input) as IList;
                if (handlers == null) return;
                foreach (object h in _detachedSubmitHandlers)
                    handlers.Add(h);
                _detachedSubmitHandlers.Clear();
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        // ----- low-level invocations -----

        private object ResolveInput()
        {
            try
            {
                // Returns null if _gameScreen is null, if the field is missing, or if reading it
                // throws.
                FieldInfo inField = _gameScreen.GetType().GetField("input",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return inField?.GetValue(_gameScreen);
            }
            catch { return null; }
        }

        /// <summary>
        /// Clears three separate notions of selection; each step is skipped quietly when its member
        /// does not exist on this build.
        /// </summary>
        private void DeselectUIInput()
        {
            try
            {
                FieldInfo inField = _gameScreen.GetType().GetField("input",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object input = inField?.GetValue(_gameScreen);
                if (input == null) return;

                // Clears the editbox's static selection field, its
                // instance `selected` flag, and UICamera's selected object.

                Type editboxType = input.GetType();

                // (1): static field
                FieldInfo selField = editboxType.GetField("selection",
                    BindingFlags.Public | BindingFlags.Static);
                // Only a public static "selection" field is looked up, and it is set to null.
                if (selField != null) selField.SetValue(null, null);

                // (2): instance property
                PropertyInfo selectedProp = editboxType.GetProperty("selected");
                selectedProp?.SetValue(input, false, null);

                // (3): UICamera.selectedObject.
                Type cameraType = ResolveType("UICamera");
                PropertyInfo uiCamSelProp = cameraType?.GetProperty("selectedObject",
                    BindingFlags.Public | BindingFlags.Static);
                if (uiCamSelProp != null)
                {
                    uiCamSelProp.SetValue(null, null, null);
                }
                else
                {
                    // fall back to a public static field, then the private
                    // static field.
                    FieldInfo uiCamSelField = cameraType?.GetField("selectedObject",
                        BindingFlags.Public | BindingFlags.Static)
                        ?? cameraType?.GetField("mSel",
                            BindingFlags.NonPublic | BindingFlags.Static);
                    uiCamSelField?.SetValue(null, null);
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Returns the first type whose simple Name matches, in assembly load order, without regard
        /// to namespace. For a ReflectionTypeLoadException it uses the partial type list and skips
        /// the null entries; any other failure skips that assembly. It returns null if no type
        /// matches.
        /// </summary>
        private static Type ResolveType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (Type t in types)
                {
                    if (t == null) continue;
                    if (t.Name == name) return t;
                }
            }
            return null;
        }

        /// <summary>
        /// The input must be a Component that exposes a "value" property; any failure gives null,
        /// which the callers treat the same as an empty name.
        /// </summary>
        private string GetCurrentName()
        {
            try
            {
                FieldInfo inField = _gameScreen.GetType().GetField("input",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Component input = inField?.GetValue(_gameScreen) as Component;
                if (input == null) return null;
                PropertyInfo valueProp = input.GetType().GetProperty("value");
                return valueProp?.GetValue(input, null) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// Unlike the readers, this lets exceptions reach the caller, and it writes "" for a null
        /// value.
        /// </summary>
        private void SetInputValue(string value)
        {
            FieldInfo inField = _gameScreen.GetType().GetField("input",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            Component input = inField?.GetValue(_gameScreen) as Component;
            if (input == null) return;
            PropertyInfo valueProp = input.GetType().GetProperty("value");
            valueProp?.SetValue(input, value ?? "", null);
        }

        /// <summary>
        /// Speaks the prompt at once and defers the rest to the next frame. It then blanks the
        /// field and tries, in order, OnSelectChangeName, a click on changeName, and finally
        /// setting selected or isSelected to true, stopping at the first one found.
        /// </summary>
        private void OpenNameEditor()
        {
            try
            {
                _core?.Output("Type your disease name and press Enter when done.",
                    SpeechPriority.UI);

                AccessibilityHost.RunNextFrame(() =>
                {
                    try
                    {
                        try
                        {
                            FieldInfo inField = _gameScreen.GetType().GetField("input",
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            object input = inField?.GetValue(_gameScreen);
                            // Starting from a blank field is safe for the name, because the
                            // Continue wrapper restores the saved name if the field is still
                            // empty.
                            input?.GetType().GetProperty("value")?.SetValue(input, "", null);
                        }
                        catch { }

                        Action onSelect = ResolveDirectInvoke("OnSelectChangeName");
                        if (onSelect != null) { onSelect(); return; }

                        Action click = ResolveButtonClick("changeName");
                        if (click != null) { click(); return; }

                        FieldInfo inField2 = _gameScreen.GetType().GetField("input",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        object input2 = inField2?.GetValue(_gameScreen);
                        if (input2 == null) return;
                        Type t = input2.GetType();
                        PropertyInfo selected = t.GetProperty("selected");
                        if (selected != null) selected.SetValue(input2, true, null);
                        else t.GetProperty("isSelected")?.SetValue(input2, true, null);
                    }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Resolves once, for a parameterless instance method. The closure captures the method and
        /// the current screen object, so setting _gameScreen to null later does not change its
        /// target; an exception thrown during the call is logged.
        /// </summary>
        private Action ResolveDirectInvoke(string methodName)
        {
            try
            {
                MethodInfo method = _gameScreen.GetType().GetMethod(methodName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                if (method == null) return null;
                MethodInfo captured = method;
                var screen = _gameScreen;
                return () =>
                {
                    try { captured.Invoke(screen, null); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// The button object is read when this method runs, not when the action runs, so later
        /// changes to the field are not seen.
        /// </summary>
        private Action ResolveButtonClick(string fieldName)
        {
            try
            {
                FieldInfo field = _gameScreen.GetType().GetField(fieldName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object btn = field?.GetValue(_gameScreen);
                if (btn == null) return null;
                return () => NguiClick.Click(btn);
            }
            catch { return null; }
        }
    }
}
