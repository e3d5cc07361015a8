/*
 * Builds a spoken menu for the outbreak mission screen by reading the game screen's fields through
 * reflection. Bind keeps the game screen, creates the accessible screen, applies the default keys,
 * fills it through BuildItems and only then makes it active. Refresh rebuilds the same screen in
 * place, and Unbind clears both references so later refreshes do nothing. Label text is read again
 * every time an item is spoken, but button objects are captured once per build, so a refresh is
 * needed to pick up replaced buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Handles CGSOutbreakSubScreen — the "select an outbreak mission" screen.
    // Enumerates: header (title/description/time remaining), three reward bars (genotype/pathogenesis/
    // emergence, each clicking its rewards button), the score button, then the dynamic mission list
    // (enumerated by walking the screen's missionButtons field), then continue.
    public sealed class OutbreakBinder : IScreenBinder
    {
        /// <summary>
        /// Reused across refreshes and emptied by BuildItems; null after Unbind.
        /// </summary>
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public string TargetTypeName => "CGSOutbreakSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            // The screen must exist before BuildItems runs, because every Add helper writes into
            // it.
            _screen = new AccessibleScreen("Outbreak Missions", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            BuildItems();

            core.SetActiveScreen(_screen);
        }

        private void BuildItems()
        {
            MonoBehaviour gameScreen = _gameScreen;
            // Clearing first is what lets Refresh call this again without duplicating every item.
            _screen.ClearItems();

            // header text fields
            AddLabel("Title", "outbreakOverviewTitle");
            AddLabel("Description", "outbreakOverviewText");
            AddLabel("Time remaining", "outbreakOverviewTime");

            // reward bars — each reads its level label and clicks its rewards button
            AddRewardBar("Genotype rewards", "genotypeLevel", "genotypeRewardsButton");
            AddRewardBar("Pathogenesis rewards", "pathogenesisLevel", "pathogenesisRewardsButton");
            AddRewardBar("Emergence rewards", "emergenceLevel", "emergenceRewardsButton");

            // score
            AddButtonItem("Score", "scoreButton");

            // missions — dynamic list, list population via missionButtons field
            FieldInfo missionField = gameScreen.GetType().GetField("missionButtons",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A missing field, a null value or a value that is not an IList all leave this null,
            // which skips the whole mission group including its header.
            IList missionButtons = missionField?.GetValue(gameScreen) as IList;
            if (missionButtons != null && missionButtons.Count > 0)
            {
                _screen.AddItem(new AccessibleItem("Available missions", ItemRole.GroupHeader));
                int idx = 0;
                foreach (var row in missionButtons)
                {
                    // Null rows still advance idx so the numbers follow list position: rows [A,
                    // null, B] are spoken as Mission 1 and Mission 3.
                    if (row == null) { idx++; continue; }
                    string difficultyLabel = ReadLabel(row, "missionDifficulty");
                    // An empty or missing difficulty gives just "Mission 1"; a difficulty text of
                    // "Hard" on the first row gives "Mission 1, Hard".
                    string title = string.IsNullOrEmpty(difficultyLabel)
                        ? "Mission " + (idx + 1)
                        : "Mission " + (idx + 1) + ", " + difficultyLabel;
                    // Unlike the other lookups, this one searches public fields only; the value is
                    // captured once, so the click targets whatever object was there at build time.
                    object underlying = row.GetType().GetField("button", BindingFlags.Instance | BindingFlags.Public)?.GetValue(row);
                    var item = new AccessibleItem(title, ItemRole.Button, () =>
                    {
                        if (underlying != null) NguiClick.Click(underlying);
                    });
                    _screen.AddItem(item);
                    idx++;
                }
            }

            // continue
            var onContinue = GsContinue.ResolveContinue(gameScreen);
            // Continue is only offered when GsContinue returns a callback, and it always lands
            // after the mission list.
            if (onContinue != null)
                _screen.AddItem(new AccessibleItem("Continue", ItemRole.Button, onContinue));
        }

        public void Refresh()
        {
            // Both checks keep a refresh arriving after Unbind from touching a released screen.
            if (_screen != null && _gameScreen != null) BuildItems();
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        private void AddLabel(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.StaticText)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var v = f.GetValue(_gameScreen) as Component;
                        // The text property is found on the runtime type of the component, so any
                        // label type with a string text works; anything else, or any exception,
                        // reads as an empty string.
                        return v?.GetType().GetProperty("text")?.GetValue(v, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            });
        }

        private void AddRewardBar(string label, string levelField, string buttonField)
        {
            FieldInfo levelF = _gameScreen.GetType().GetField(levelField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            FieldInfo buttonF = _gameScreen.GetType().GetField(buttonField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Unlike AddLabel and AddButtonItem, a reward bar is always added; with no button
            // object its activation simply does nothing.
            object btn = buttonF?.GetValue(_gameScreen);
            var item = new AccessibleItem(label, ItemRole.Button, () =>
            {
                if (btn != null) NguiClick.Click(btn);
            })
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var v = levelF?.GetValue(_gameScreen) as Component;
                        return v?.GetType().GetProperty("text")?.GetValue(v, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            };
            _screen.AddItem(item);
        }

        private void AddButtonItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object btn = f?.GetValue(_gameScreen);
            if (btn == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(btn)));
        }

        /// <summary>
        /// Returns null, not an empty string, when the field, component or text is missing or
        /// reflection throws, so callers can fall back with IsNullOrEmpty.
        /// </summary>
        private static string ReadLabel(object obj, string fieldName)
        {
            try
            {
                var f = obj.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var c = f?.GetValue(obj) as Component;
                if (c == null) return null;
                return c.GetType().GetProperty("text")?.GetValue(c, null) as string;
            }
            catch { return null; }
        }
    }
}
