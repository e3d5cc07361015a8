/*
 * Presents the game's disease stats sub-screen as static text items, one per known public widget
 * field. Each value is read from the widget's text property whenever it is needed. Nothing is
 * cached, so Refresh has no work to do.
 */
using System.Reflection;
using Accessibility;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin.Binders
{
    public sealed class DiseaseStatsBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CDiseaseStatsSubScreen"; } }

        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Disease Stats", core.Speech, core.Input);
            Plugin.Binders.DefaultKeyMap.Apply(_screen, gameScreen);

            AddLabel("Plague type", "plagueType");
            AddLabel("Difficulty", "difficulty");
            AddLabel("Start date", "startDate");
            AddLabel("Start location", "startLocation");
            AddLabel("Genetic complexity", "geneticComplexity");
            AddLabel("DNA used", "dnaUsed");
            AddLabel("Daily infections", "dailyInfections");
            AddLabel("Average infection", "averageInfection");
            AddLabel("Daily deaths", "dailyDeaths");
            AddLabel("Average deaths", "averageDeaths");

            core.SetActiveScreen(_screen);
        }

        public void Refresh() { }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        private void AddLabel(string display, string fieldName)
        {
            // Only public instance fields are looked up. When the game screen lacks the field,
            // that stat is left out rather than shown empty.
            var f = _gameScreen.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
            if (f == null) return;
            // The provider resolves the field's current widget on every read. It returns an empty
            // string when the widget is null, has no text property, or the read throws.
            _screen.AddItem(new AccessibleItem(display, ItemRole.StaticText)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var widget = f.GetValue(_gameScreen) as Component;
                        return widget?.GetType().GetProperty("text")?.GetValue(widget, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            });
        }
    }
}
