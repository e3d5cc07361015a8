/*
 * Presents the start-of-game country choice as a grouped list built from a windowless
 * start-country model. Bind applies the key map with Tab moving between groups, points the model
 * at the game screen, builds the items, activates the screen and speaks the model's header. A
 * next-frame retry rebuilds only if the model was still empty. BuildItems refreshes the model and
 * creates one list item per row that commits the row when activated, or a single notice when there
 * are no rows. Unbind drops references so that a pending retry does nothing.
 */
using System;
using Accessibility;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for CCountrySelect (country-select screen at game start).
    /// </summary>
    public sealed class CountrySelectBinder : IScreenBinder, IBinderContract
    {
        public string TargetTypeName { get { return "CCountrySelect"; } }

        public string[] RequiredGameMembers
        {
            get
            {
                return new string[]
                {
                    // Model attach + rebuild.
                    "CCountrySelect.CountrySelected",
                    "CCountrySelect.OnCountryClick",
                    "CCountrySelect.AllowInteraction",
                    "CCountrySelect.SetContextCountry",
                    "CCountrySelect.mpSelectedCountry",
                    "CCountrySelect.PressContinue",
                    // Model reads:
                    "CountryView.countryID",
                    "World.countries",
                    "World.nexusCountries",
                };
            }
        }

        private AccessibleScreen _screen;
        private AccessibilityCore _core;
        private MonoBehaviour _gameScreen;
        /// <summary>
        /// Reused across binds; UseScreen is called again before each refresh so the model reads
        /// the current screen.
        /// </summary>
        private readonly WindowlessStartCountryScreen _model = new WindowlessStartCountryScreen();

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;

            _screen = new AccessibleScreen("Select starting country", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, tabCyclesGroups: true, allowTabCycle: true, hasSlider: false);

            _model.Attach(core);
            _model.UseScreen(gameScreen);
            BuildItems();

            core.SetActiveScreen(_screen);
            core.Output(_model.Header(), SpeechPriority.Critical,
                group: null, interrupt: true);

            // Retries once on the next frame for the case where the country data was not ready at
            // bind; it is skipped when rows already exist or the binder is unbound.
            AccessibilityHost.RunNextFrame(() =>
            {
                try
                {
                    if (_screen == null || _gameScreen == null) return;
                    if (_model.Count == 0) BuildItems();
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            });
        }

        public void Refresh()
        {
            BuildItems();
        }

        public void Unbind()
        {
            _screen = null;
            _core = null;
            _gameScreen = null;
        }

        private void BuildItems()
        {
            if (_screen == null || _gameScreen == null) return;
            _model.UseScreen(_gameScreen);
            _model.Refresh();

            _screen.ClearItems();

            // With no rows, the notice replaces the list, while the header spoken in Bind still
            // comes from the model.
            if (_model.Count == 0)
            {
                BuildLegacyItems();
                return;
            }

            foreach (ModelRow row in _model.Rows)
            {
                ModelRow captured = row;
                _screen.AddItem(new AccessibleItem(
                    captured.Label,
                    ItemRole.ListItem)
                {
                    Group = captured.Group,
                    IsDisabled = false,
                    DescriptionProvider = () => captured.Detail?.Invoke(),
                    OnActivate = () => { if (captured.Commit != null) captured.Commit(); },
                });
            }
        }

        /// <summary>
        /// Logs a warning and adds one static notice as the only item.
        /// </summary>
        private void BuildLegacyItems()
        {
            PIALog.Warn("CountrySelectBinder: country model empty (World.instance.countries not ready)");
            _screen.AddItem(new AccessibleItem(
                "Country list not ready. Wait a moment, then press Escape and re-enter, or click a country with the mouse.",
                ItemRole.StaticText));
        }
    }
}
