using System.Reflection;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Handles CPauseMainSubScreen — the in-game pause overlay. Four buttons: save, load, restart, quit.
    // Each button's enabled state is read from its isEnabled property.
    public sealed class PauseMainBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public string TargetTypeName => "CPauseMainSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Pause", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);

            AddButton("Save", "buttonSave");
            AddButton("Load", "buttonLoad");
            AddButton("Restart", "buttonRestart");
            AddButton("Quit to menu", "buttonQuit");

            core.SetActiveScreen(_screen);
        }

        public void Refresh()
        {
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        private void AddButton(string label, string fieldName)
        {
            // Only public instance fields are searched here; the button must also be a Component
            // or it is skipped.
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            Component btn = f?.GetValue(_gameScreen) as Component;
            if (btn == null) return;
            // Activation clicks whether or not the button is enabled; the disabled state is only
            // reported, not enforced.
            var item = new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(btn))
            {
                ValueProvider = () =>
                {
                    // Surface the enabled flag in the live value so players hear greyed-out options.
                    try
                    {
                        // Read on every announcement, so a button that becomes enabled or disabled
                        // after binding is described correctly.
                        PropertyInfo p = btn.GetType().GetProperty("isEnabled");
                        object v = p?.GetValue(btn, null);
                        // Only an explicit false says "disabled"; a missing property or a non-bool
                        // value says nothing.
                        if (v is bool b && !b) return "disabled";
                    }
                    catch { }
                    // Null means there is no value suffix for an enabled button.
                    return null;
                }
            };
            // Also bake the enabled state into IsDisabled at bind time.
            try
            {
                // This IsDisabled snapshot is taken once and isn't updated later, unlike the live
                // value above.
                PropertyInfo p = btn.GetType().GetProperty("isEnabled");
                object v = p?.GetValue(btn, null);
                if (v is bool b) item.IsDisabled = !b;
            }
            catch { }
            _screen.AddItem(item);
        }
    }
}
