/*
 * Announces the outcome of a finished game and offers its actions as a list. Bind first tries the
 * shared windowless end-game model. When the model yields rows, the spoken summary is the model's
 * Outcome and each row becomes an item. Otherwise the summary is assembled from the screen's label
 * widgets, the world's win flag and the game manager's difficulty, and items come from whichever
 * known button and toggle fields exist, each clicked through NguiClick. In both paths the summary
 * is output before SetActiveScreen.
 */
using System;
using System.Reflection;
using Accessibility;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Builds a spoken summary of the end-of-game screen and exposes the action buttons
    /// (retry, replay restart, replay speed, share, exit) as menu items.
    /// </summary>
    public sealed class EndGameScreenBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CEndGameScreen"; } }

        // The model is shared across rebinds of the end-game screen.
        private AccessibleScreen _screen;
        /// <summary>
        /// Static, so every instance uses the same model object; each bind re-attaches it to the
        /// current core and refreshes it before reading rows.
        /// </summary>
        private static readonly WindowlessEndGameScreen EndModel = new WindowlessEndGameScreen();

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            PIALog.Info("EndGameScreenBinder.Bind: entered. Game type: " +
                        (gameScreen == null ? "<null>" : gameScreen.GetType().FullName));

            _screen = new AccessibleScreen("End Game", core.Speech, core.Input);
            Plugin.Binders.DefaultKeyMap.Apply(_screen, gameScreen);

            // Must run after _screen is created, because TryBuildFromModel adds its rows to it.
            bool modelled = TryBuildFromModel(core);
            string summary = modelled ? EndModel.Outcome() : BuildSummary(gameScreen);
            PIALog.Info("EndGameScreenBinder.Bind: modelled=" + modelled +
                        " summary='" + summary + "'");
            core.Output(summary, SpeechPriority.Critical, null, true);

            // The summary is spoken before the screen is activated.
            if (modelled)
            {
                core.SetActiveScreen(_screen);
                PIALog.Info("EndGameScreenBinder.Bind: registered " +
                            _screen.ItemCount + " model items.");
            }
            else
            {
                // Fallback: click the game's own end-screen widgets.
                AddButtonItem(gameScreen, "retry",
                              "Retry — same disease, same difficulty");
                // Each widget is looked up by field name, public or private. Missing or null
                // fields add nothing, so the list holds only the widgets this screen really has.
                AddButtonItem(gameScreen, "restartReplay",
                              "Restart replay");
                AddToggleItem(gameScreen, "pauseReplayTgl", "Pause replay");
                AddToggleItem(gameScreen, "playReplayTgl", "Play replay");
                AddToggleItem(gameScreen, "fastReplayTgl", "Fast replay");
                AddToggleItem(gameScreen, "superFastReplayTgl", "Super-fast replay");
                AddButtonItem(gameScreen, "shareFacebook", "Share to Facebook");
                AddButtonItem(gameScreen, "shareTwitter", "Share to Twitter");
                AddButtonItem(gameScreen, "shareEmail", "Share via email");
                AddButtonItem(gameScreen, "exit", "Exit to main menu");

                PIALog.Info("EndGameScreenBinder.Bind: registered " +
                            _screen.ItemCount + " items.");

                // When none of the widget fields exist, this single static line keeps the screen
                // from being empty and tells the player how to leave.
                if (_screen.ItemCount == 0)
                {
                    _screen.AddItem(new AccessibleItem("Game over. Press Escape to return to the main menu.", ItemRole.StaticText));
                }
                core.SetActiveScreen(_screen);
            }
        }

        /// <summary>
        /// Returns true only when the refreshed model has at least one row. Zero rows, or any
        /// exception, returns false so Bind takes the widget path.
        /// </summary>
        bool TryBuildFromModel(AccessibilityCore core)
        {
            try
            {
                EndModel.Attach(core);
                EndModel.Refresh();
                if (EndModel.Count == 0)
                {
                    return false;
                }
                foreach (ModelRow model_row in EndModel.Rows)
                {
                    ModelRow captured = model_row;
                    // Rows with a Commit become buttons and the rest static text. The constructor
                    // action is null and OnActivate calls Commit only when present, so activating
                    // a text row does nothing.
                    _screen.AddItem(new AccessibleItem(
                        captured.Label,
                        captured.Commit != null
                            ? ItemRole.Button
                            : ItemRole.StaticText,
                        null)
                    {
                        DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                        OnActivate = () => { if (captured.Commit != null) captured.Commit(); }
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                return false;
            }
        }

        /// <summary>
        /// Nothing is re-read after binding; the summary and items stay as Bind built them.
        /// </summary>
        public void Refresh() { }

        public void Unbind()
        {
            _screen = null;
        }

        /// <summary>
        /// The field's value is captured at bind time, so the click targets that object even if the
        /// field is later reassigned.
        /// </summary>
        void AddButtonItem(MonoBehaviour screen, string fieldName, string label)
        {
            var f = screen.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var btn = f == null ? null : f.GetValue(screen);
            if (btn == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(btn)));
        }

        /// <summary>
        /// Same lookup as AddButtonItem, but the item carries the Toggle role; activation still
        /// just clicks the widget.
        /// </summary>
        void AddToggleItem(MonoBehaviour screen, string fieldName, string label)
        {
            var f = screen.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var tgl = f == null ? null : f.GetValue(screen);
            if (tgl == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Toggle, () => NguiClick.Click(tgl)));
        }

        /// <summary>
        /// Outcome / stat summary read from the end-of-game screen's widgets. The win flag is taken
        /// from World.instance.gameWon, falling back to the screen's gameWasWon field.
        /// </summary>
        static string BuildSummary(MonoBehaviour screen)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("Game over. "); // used only when the end-game model could not be built

            // World.instance.gameWon is preferred, and the screen's gameWasWon field is read only
            // when that gives null. With neither, the won/lost sentence is left out.
            bool? won = ReadWorldGameWon();
            if (!won.HasValue) won = ReadBool(screen, "gameWasWon");
            if (won.HasValue) sb.Append(won.Value ? "You won. " : "You lost. ");

            // mainTitle takes no prefix. Each label that has text adds its trimmed text followed
            // by '. '.
            AppendLabel(sb, screen, "mainTitle", null);
            AppendLabel(sb, screen, "gameType", "Game type: ");
            // The game manager's difficulty takes precedence; the screen's difficulty label is
            // read only when that name is null or empty.
            string diff = ReadCommittedDifficulty();
            if (!string.IsNullOrEmpty(diff))
            {
                sb.Append("Difficulty: "); sb.Append(diff); sb.Append(". ");
            }
            else
            {
                AppendLabel(sb, screen, "difficulty", "Difficulty: ");
            }
            AppendLabel(sb, screen, "deadText", "Dead: ");
            AppendLabel(sb, screen, "infectedText", "Infected: ");
            AppendLabel(sb, screen, "healthyText", "Healthy: ");
            AppendLabel(sb, screen, "cureProgress", "Cure: ");
            AppendLabel(sb, screen, "geneticComplexity", "Genetic complexity: ");

            // TrimEnd drops the space after the last '. '. A won game where only deadText reads
            // 100 gives: Game over. You won. Dead: 100.
            return sb.ToString().TrimEnd();
        }

        static void AppendLabel(System.Text.StringBuilder sb, MonoBehaviour screen, string fieldName, string prefix)
        {
            // Adds nothing when the field, the widget, its text property or any non-blank text is
            // missing; whitespace-only text counts as absent.
            var f = screen.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var widget = f == null ? null : f.GetValue(screen) as Component;
            if (widget == null) return;
            var t = widget.GetType().GetProperty("text");
            var val = t == null ? null : t.GetValue(widget, null) as string;
            if (string.IsNullOrEmpty(val)) return;
            val = val.Trim();
            if (val.Length == 0) return;

            if (prefix != null) sb.Append(prefix);
            sb.Append(val);
            sb.Append(". ");
        }

        /// <summary>
        /// Reads World.instance.gameWon. Returns null on any reflection failure so BuildSummary
        /// falls back to its other source.
        /// </summary>
        static bool? ReadWorldGameWon()
        {
            try
            {
                // Each missing link, from the type to the instance to the gameWon field, returns
                // null. A non-bool value fails the cast and is caught, also giving null.
                var worldType = TypeCache.Resolve("World"); if (worldType == null) return null;
                var inst = worldType.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                if (inst == null) return null;
                var f = inst.GetType().GetField("gameWon", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) return null;
                return (bool)f.GetValue(inst);
            }
            catch { return null; }
        }

        /// <summary>
        /// Name of the difficulty the running game uses: the game's localised string when
        /// available, otherwise a plain English name. Null when it can't be read.
        /// </summary>
        static string ReadCommittedDifficulty()
        {
            try
            {
                var gmType = TypeCache.Resolve("CGameManager");
                if (gmType == null) return null;

                // game is read as a static field first, then as a static property, so either form
                // on CGameManager is found.
                object g = gmType.GetField("game", BindingFlags.Static | BindingFlags.Public)?.GetValue(null)
                           ?? gmType.GetProperty("game", BindingFlags.Static | BindingFlags.Public)?.GetValue(null, null);
                if (g == null) return null;

                // Difficulty likewise tries a public instance property before a field.
                object diffVal = g.GetType().GetProperty("Difficulty", BindingFlags.Instance | BindingFlags.Public)
                           ?.GetValue(g, null)
                           ?? g.GetType().GetField("Difficulty", BindingFlags.Instance | BindingFlags.Public)?.GetValue(g);
                if (diffVal == null) return null;

                // Convert.ToInt32 accepts an enum or any numeric type, giving the integer used by
                // both the localiser and the switch below.
                int d = Convert.ToInt32(diffVal);
                var localise = gmType.GetMethod("GetDifficultyLocalisedString", BindingFlags.Static | BindingFlags.Public);
                if (localise != null)
                {
                    try
                    {
                        // A null, empty or throwing localiser result falls through to the built-in
                        // names.
                        var localised = localise.Invoke(null, new object[] { d, false }) as string;
                        if (!string.IsNullOrEmpty(localised)) return localised;
                    }
                    catch { }
                }

                // Values 0 to 3 map to fixed English names. Any other value returns null, so
                // BuildSummary uses the screen's difficulty label instead.
                switch (d)
                {
                    case 0: return "Casual";
                    case 1: return "Normal";
                    case 2: return "Brutal";
                    case 3: return "Mega Brutal";
                    default: return null;
                }
            }
            catch { return null; }
        }

        static bool? ReadBool(MonoBehaviour screen, string fieldName)
        {
            var f = screen.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) return null;
            // A missing field gives null. A value that is null or not a bool fails the unboxing
            // cast and also gives null.
            try { return (bool)f.GetValue(screen); } catch { return null; }
        }
    }
}
