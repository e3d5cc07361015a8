/*
 * Builds a row-based, spoken view of a finished run: result rows read from the game's objects by
 * reflection, followed by the end-of-game actions as rows. Snapshot captures the local player's
 * disease into a Result once per disease object, and every row label and detail is formatted from
 * that capture rather than read live. Each action pairs a gate that decides whether it is offered
 * with a delegate that calls a handler on the game's result splash or statistics screen, which is
 * looked up again on each use. Commit checks the gate again before running, and for game-ending
 * actions it compares the game object before and after the call to report one that had no effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    // The results of a finished run: the victory or defeat splash, then the statistics page
    // with retry, the graphs, the replay controls, sharing and the way back to the menu.
    public sealed class WindowlessEndGameScreen : WindowlessScreen
    {
        /// <summary>
        /// Both flag sets include non-public members because the handlers, fields and properties
        /// used here are looked up by name on the game's own types. BF is for instance members and
        /// SF for static ones.
        /// </summary>
        const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// Row group names: the result rows use the first two, and each action row carries one of
        /// the other four.
        /// </summary>
        const string GResult = "Result";
        const string GStats = "Statistics";
        const string GActions = "Actions";
        const string GReplay = "Replay";
        const string GShare = "Share";
        const string GLeave = "Leave";

        /// <summary>
        /// Replay speeds as plain numbers. SetReplaySpeed converts them to the screen's nested
        /// ReplaySpeed enum, and SpeedNote compares the game's speed against them by threshold, so
        /// they must stay in rising order.
        /// </summary>
        const int SpeedPaused = 0;
        const int SpeedPlay = 4;
        const int SpeedFast = 8;
        const int SpeedSuperFast = 15;

        // What is known about the run, captured once per disease that ended.
        Result _result;

        /// <summary>
        /// Action rows in display order. The list is built once, and every BuildRows call turns
        /// each entry into a row and evaluates its gate again.
        /// </summary>
        readonly List<EndAction> _actions;

        public WindowlessEndGameScreen()
        {
            // Continue is the only action that calls a handler on the result splash; the others
            // call handlers on the statistics screen found by EndScreenObj. Retry and Main menu
            // are flagged as ending the game, so Commit checks afterwards that the game object was
            // replaced.
            _actions = new List<EndAction>
            {
                new EndAction(
                    "Continue to the statistics screen", GActions,
                    "Leaves the victory or defeat splash and opens the full statistics page, where retry, the replay and sharing live.",
                    ContinueGate,
                    () => InvokeOnResultScreen("GoToEndScreen")),

                new EndAction(
                    "Retry", GActions,
                    "Starts the same game type again with the same scenario, skipping straight past disease, genes and naming.",
                    RetryGate,
                    () => InvokeOnEndScreen("OnClickRetry"),
                    endsTheGame: true),

                new EndAction(
                    "Show the graphs, or the map", GActions,
                    "Swaps the world map for the population, disease and cure graphs, and swaps back again.",
                    GraphGate,
                    () => InvokeOnEndScreen("ToggleGraph")),

                new EndAction(
                    "Play the replay", GReplay,
                    "Runs the replay at normal speed.",
                    ReplayGate,
                    () => SetReplaySpeed(SpeedPlay, "OnClickPlayReplay", "Playing the replay"),
                    note: () => SpeedNote()),

                new EndAction(
                    "Pause the replay", GReplay,
                    "Stops the replay where it is.",
                    ReplayGate,
                    () => SetReplaySpeed(SpeedPaused, "OnClickPauseReplay", "Replay paused"),
                    note: () => SpeedNote()),

                new EndAction(
                    "Fast replay", GReplay,
                    "Runs the replay at double speed.",
                    ReplayGate,
                    () => SetReplaySpeed(SpeedFast, "OnClickFastReplay", "Fast replay"),
                    note: () => SpeedNote()),

                new EndAction(
                    "Super fast replay", GReplay,
                    "Runs the replay at the fastest speed.",
                    ReplayGate,
                    () => SetReplaySpeed(SpeedSuperFast, "OnClickSuperFastReplay", "Super fast replay"),
                    note: () => SpeedNote()),

                new EndAction(
                    "Restart the replay", GReplay,
                    "Rewinds the replay to day zero and plays it again.",
                    ReplayGate,
                    () => InvokeOnEndScreen("OnClickRestartReplay"),
                    note: () => "If nothing happens, wait a second and press Enter again: the game ignores a restart within one second of the last one."),

                new EndAction(
                    "Share to Facebook", GShare,
                    "Opens Facebook in your browser with a message about this run.",
                    ShareGate,
                    () => InvokeOnEndScreen("OnClickShareFacebook"),
                    note: ShareNote),

                new EndAction(
                    "Share to Twitter", GShare,
                    "Opens Twitter in your browser with a message about this run.",
                    ShareGate,
                    () => InvokeOnEndScreen("OnClickShareTwitter"),
                    note: ShareNote),

                new EndAction(
                    "Share by email", GShare,
                    "Opens your email program with a message about this run.",
                    ShareGate,
                    () => InvokeOnEndScreen("OnClickShareEmail"),
                    note: ShareNote),

                new EndAction(
                    "Main menu", GLeave,
                    "Ends the run and returns to the menu you started it from. Custom scenarios may ask you to rate them on the way out.",
                    ExitGate,
                    () => InvokeOnEndScreen("OnClickExit"),
                    endsTheGame: true),
            };
        }

        public override string Title
        {
            // The title names the outcome only when the win flag could be read; a missing capture,
            // an unknown outcome or any exception falls back to the neutral title.
            get
            {
                try
                {
                    Result r = Snapshot();
                    if (r == null || !r.WonKnown) return "Game results";
                    return r.Won ? "Victory, game results" : "Defeat, game results";
                }
                catch { return "Game results"; }
            }
        }

        public string Outcome()
        {
            // Builds one paragraph from the same snapshot as the rows, adding each part only when
            // it was recorded. A won run with a reason, 312 days and a score of 12345 gives
            // "Victory. The world was infected. Day 312. Total score, 12,345." followed by the
            // casualty sentence.
            try
            {
                Result r = Snapshot();
                if (r == null) return "The game has ended. The result could not be read.";

                StringBuilder sb = new StringBuilder();
                sb.Append(r.WonKnown ? (r.Won ? "Victory." : "Defeat.") : "Game over.");
                // Punctuate adds a full stop only when the reason lacks one, so scenario text
                // ending in ! or ? keeps its own mark.
                if (!string.IsNullOrEmpty(r.Why))
                {
                    sb.Append(' '); sb.Append(r.Why); Punctuate(sb);
                }
                // Num returns 0 both for a missing turn counter and for one that could not be
                // converted, so zero days is left out rather than spoken as day zero.
                if (r.Days > 0)
                    sb.Append(" Day ").Append(r.Days).Append('.');
                if (r.ScoreKnown)
                {
                    sb.Append(' ').Append(r.ScoreLabel).Append(' ')
                      .Append(r.Score.ToString("n0", CultureInfo.InvariantCulture)).Append('.');
                }
                // Skipped when both counts are zero, which also covers a capture where neither
                // counter could be read.
                if (r.HasCasualties)
                {
                    sb.Append(' ').Append(Pop(r.Dead)).Append(" dead, ").Append(Pop(r.Infected)).Append(" infected.");
                }
                return sb.ToString();
            }
            catch (Exception ex) { PIALog.Error("WindowlessEndGameScreen.Outcome", ex); return "The game has ended."; }
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            // The snapshot is taken once per build, so every result row in this pass describes the
            // same capture.
            Result r = Snapshot();

            BuildResultRows(rows, r);

            foreach (EndAction a0 in _actions)
            {
                // Copied into a local so each row's Detail and Commit closures keep their own
                // action.
                EndAction a = a0;
                // The gate is evaluated here only for the label. Describe and Commit evaluate it
                // again when used, so a row built while its gate was closed still works once the
                // gate opens.
                Gate g = Evaluate(a);
                // A closed gate appends its reason, for example "Retry, unavailable, retry is not
                // offered in multiplayer"; a gate with no reason gets the generic phrase.
                string label = g.Ok ? a.Label : (a.Label + ", unavailable, " + (g.Reason ?? "not available right now"));
                rows.Add(new ModelRow
                {
                    Label = label,
                    Group = a.Group,
                    Tag = a,
                    Detail = () => Describe(a),
                    Commit = () => Commit(a),
                });
            }
        }

        /// <summary>
        /// Adds the outcome row, then the statistic rows in a fixed order; the third counter and
        /// ape rows appear only when the capture set them. The detail closures hold on to r, so a
        /// later snapshot does not change rows already built.
        /// </summary>
        void BuildResultRows(List<ModelRow> rows, Result r)
        {
            // With no capture, a single explanatory row is added here, and BuildRows still adds
            // the action rows after it.
            if (r == null)
            {
                rows.Add(new ModelRow
                {
                    Label = "The game has ended. The result could not be read",
                    Group = GResult, Tag = TagOutcome,
                    Detail = () => "The run's data was not readable, so no statistics can be shown. The actions below still work.",
                });
                return;
            }

            // Trim removes the final full stop so the label matches the other row labels, for
            // example "Defeat. Your disease was cured".
            StringBuilder head = new StringBuilder();
            head.Append(r.WonKnown ? (r.Won ? "Victory" : "Defeat") : "Game over");
            if (!string.IsNullOrEmpty(r.Why)) { head.Append(". "); head.Append(r.Why); }
            rows.Add(new ModelRow
            {
                Label = Trim(head.ToString()), Group = GResult, Tag = TagOutcome,
                Detail = () => OutcomeDetail(r),
            });

            // ScoreLabel already ends in a comma, so the label reads "Total score, 12,345" or
            // "Total score, not recorded".
            rows.Add(new ModelRow
            {
                Label = r.ScoreKnown ? (r.ScoreLabel + " " + r.Score.ToString("n0", CultureInfo.InvariantCulture)) : (r.ScoreLabel + " not recorded"),
                Group = GStats, Tag = TagScore, Detail = () => ScoreDetail(r),
            });

            // Five marks with three lit gives "Rating, 3 of 5 biohazards". When the mode gives no
            // rating, RatingWhy supplies the reason, and the generic phrase is used when that is
            // null.
            rows.Add(new ModelRow
            {
                Label = r.RatingKnown ? ("Rating, " + r.Rating + " of " + r.RatingMax + " biohazards") : ("Rating, " + (r.RatingWhy ?? "not recorded for this mode")),
                Group = GStats, Tag = TagRating,
                Detail = () => r.RatingKnown
                    ? ("The end screen shows " + r.Rating + " of " + r.RatingMax + " biohazard marks lit. " +
                       (r.WonKnown && !r.Won ? "A lost run only ever lights the first mark." : "More marks need a higher score."))
                    : ("This game mode does not award biohazard marks." + (r.RatingWhy == null ? "" : " " + r.RatingWhy + ".")),
            });

            // Zero means the counter was not read, so it is reported as not recorded; a one-day
            // run gets the singular wording.
            rows.Add(new ModelRow
            {
                Label = r.Days > 0 ? ("Days, " + r.Days) : "Days, not recorded",
                Group = GStats, Tag = TagDays,
                Detail = () => r.Days > 0 ? ("The run lasted " + r.Days + (r.Days == 1 ? " day." : " days.")) : "The length of the run was not recorded.",
            });

            // Labels use the rounded Pop form and details use the exact grouped figure, so
            // 2,500,000 reads "2.5 million" in the label and "2,500,000" in the detail.
            rows.Add(new ModelRow
            {
                Label = "Infected, " + Pop(r.Infected), Group = GStats, Tag = TagInfected,
                Detail = () => "Total infected: " + Exact(r.Infected) + ".",
            });
            // The separate killed figure appears only when it is positive and differs from the
            // total dead.
            rows.Add(new ModelRow
            {
                Label = "Dead, " + Pop(r.Dead), Group = GStats, Tag = TagDead,
                Detail = () => "Total dead: " + Exact(r.Dead) + "." + (r.Killed > 0 && r.Killed != r.Dead ? (" Killed by your disease: " + Exact(r.Killed) + ".") : ""),
            });
            rows.Add(new ModelRow
            {
                Label = "Healthy, " + Pop(r.Healthy), Group = GStats, Tag = TagHealthy,
                Detail = () => "Still healthy: " + Exact(r.Healthy) + ".",
            });
            // ThirdCounterLabel is set only for cure and NECROA runs, so its presence decides
            // whether this row exists.
            if (r.ThirdCounterLabel != null)
            {
                rows.Add(new ModelRow
                {
                    Label = r.ThirdCounterLabel + ", " + Pop(r.ThirdCounter), Group = GStats, Tag = TagZombie,
                    Detail = () => r.ThirdCounterLabel + ": " + Exact(r.ThirdCounter) + ".",
                });
            }
            if (r.HasApes)
            {
                rows.Add(new ModelRow
                {
                    Label = "Apes, " + Pop(r.ApeInfected) + " infected", Group = GStats, Tag = TagApes,
                    Detail = () => "Apes: " + Exact(r.ApeHealthy) + " healthy, " + Exact(r.ApeInfected) + " infected, " + Exact(r.ApeDead) + " dead.",
                });
            }

            // The label, ratio and detail all come from CaptureCureBar, which gives the bar one of
            // three meanings.
            rows.Add(new ModelRow
            {
                Label = r.CureLabel + ", " + Percent(r.CureRatio), Group = GStats, Tag = TagCure,
                Detail = () => r.CureDetail,
            });
            // ComplexityValue is a band name for ordinary runs and a percentage for cure runs, as
            // set by CaptureComplexity.
            rows.Add(new ModelRow
            {
                Label = r.ComplexityLabel + ", " + r.ComplexityValue, Group = GStats, Tag = TagComplexity,
                Detail = () => r.ComplexityDetail,
            });
            rows.Add(new ModelRow
            {
                Label = "Run details", Group = GStats, Tag = TagRun,
                Detail = () => r.RunDetail,
            });
        }

        static string OutcomeDetail(Result r)
        {
            // Longer form of the outcome. The reason and the extra facts are each punctuated, and
            // a known defeat with no reason gets a sentence saying none is recorded.
            StringBuilder sb = new StringBuilder();
            sb.Append(r.WonKnown ? (r.Won ? "You won this run." : "You lost this run.") : "The game has ended; whether you won could not be read.");
            if (!string.IsNullOrEmpty(r.Why)) { sb.Append(' '); sb.Append(r.Why); Punctuate(sb); }
            if (!string.IsNullOrEmpty(r.WhyExtra)) { sb.Append(' '); sb.Append(r.WhyExtra); Punctuate(sb); }
            if (r.WonKnown && !r.Won && string.IsNullOrEmpty(r.Why))
            {
                sb.Append(" This game does not record a reason for a single player defeat, so only the figures above are known.");
            }
            return sb.ToString();
        }

        static string ScoreDetail(Result r)
        {
            // Restates the score as a sentence and appends the mode-specific explanation set by
            // CaptureScore.
            StringBuilder sb = new StringBuilder();
            if (r.ScoreKnown)
                sb.Append(r.ScoreLabel).Append(' ').Append(r.Score.ToString("n0", CultureInfo.InvariantCulture)).Append('.');
            else sb.Append("No score was recorded for this run.");
            if (!string.IsNullOrEmpty(r.ScoreExplain)) { sb.Append(' '); sb.Append(r.ScoreExplain); }
            return sb.ToString();
        }

        // --- Reading the run ---

        Result Snapshot()
        {
            // Returns the cached capture unless the local disease has changed. With no disease
            // readable, the last capture is returned, which may be null. Exceptions are logged,
            // and the cached value is returned then as well.
            try
            {
                object disease = MyDisease();
                if (disease == null) return _result;

                // Cached per disease: a retry builds a new one, which is captured afresh.
                if (_result != null && _result.SourceTarget == disease) return _result;
                // A different disease is captured only when nothing is cached yet or the world
                // reports gameEnded; otherwise the earlier capture stays in place.
                if (_result == null || Flag(WorldObj(), "gameEnded"))
                {
                    _result = Capture(disease);
                }
            }
            catch (Exception ex) { PIALog.Error("WindowlessEndGameScreen.Snapshot", ex); }
            return _result;
        }

        static Result Capture(object d)
        {
            // The disease is held through a WeakReference, so the cache does not keep it
            // reachable. Once the disease is collected, SourceTarget returns null and the next
            // Snapshot captures again.
            Result r = new Result { Source = new WeakReference(d) };

            object world = WorldObj();
            // The outcome is read first because the reason text, the extra facts and the rating
            // all depend on Won. An unreadable outcome leaves WonKnown false and Won false, so
            // those steps follow the not-won paths.
            bool? won = Won(world, d);
            r.WonKnown = won.HasValue;
            r.Won = won ?? false;
            r.Why = WhyText(world, d, r.Won);
            r.WhyExtra = WhyExtra(d, r.Won);

            // Each counter reads as 0 when the member is missing or cannot be converted.
            r.Days = (int)Num(d, "turnNumber");
            r.Infected = Num(d, "totalInfected");
            r.Dead = Num(d, "totalDead");
            r.Healthy = Num(d, "totalUninfected");
            r.Killed = Num(d, "totalKilled");
            r.HasCasualties = r.Infected > 0 || r.Dead > 0;

            // A third counter: recovered people in a cure run, zombies under Necroa.
            string dt = EnumName(Get(d, "diseaseType"));
            // A cure run is recognised by either its own flag or the CURE disease type; the third
            // counter, the cure bar and the complexity capture all branch on this.
            bool isCure = Flag(d, "isCure") || dt == "CURE";
            if (isCure)
            {
                r.ThirdCounterLabel = "Recovered";
                r.ThirdCounter = Num(d, "totalHealthyRecovered");
            }
            else if (dt == "NECROA")
            {
                r.ThirdCounterLabel = "Zombies";
                r.ThirdCounter = Num(d, "totalZombie");
            }

            // A Simian Flu run keeps its own ape tally next to the human one.
            if (dt == "SIMIAN_FLU")
            {
                r.HasApes = true;
                // The ape totals are read as floats and truncated toward zero by the cast.
                r.ApeHealthy = (long)Real(d, "apeTotalHealthy");
                r.ApeInfected = (long)Real(d, "apeTotalInfected");
                r.ApeDead = (long)Real(d, "apeTotalDead");
            }

            CaptureCureBar(r, d, isCure);
            CaptureComplexity(r, d, isCure);
            // The score is captured after the counters because speed runs reuse Days as their
            // score.
            CaptureScore(r, world, d);
            r.RunDetail = RunDetail(d, isCure);

            return r;
        }

        // The bar under the outcome: authority in a cure run, resonance disruption for
        // Xenolith, cure progress otherwise.
        static void CaptureCureBar(Result r, object d, bool isCure)
        {
            // Every branch clamps its ratio to the range 0 to 1, so Percent never gets a negative
            // or over-full value.
            if (isCure)
            {
                r.CureLabel = "Authority";
                r.CureRatio = Clamp01(Real(d, "authority"));
                r.CureDetail = "Authority left when the run ended: " + Percent(r.CureRatio) +
                               ". Authority reaching zero is how a Cure run is lost.";
            }
            else if (Flag(d, "isXenolithType"))
            {
                r.CureLabel = "Resonance disruption";
                r.CureRatio = Clamp01(Real(d, "xenolithDeployment"));
                r.CureDetail = "Resonance disruption reached " + Percent(r.CureRatio) + ".";
            }
            else
            {
                r.CureLabel = "Cure progress";
                r.CureRatio = Clamp01(Real(d, "cureCompletePercent"));
                // The completion test uses 0.999, so a ratio of 0.9995 counts as completed and
                // prints as 100 percent.
                r.CureDetail = "The cure reached " + Percent(r.CureRatio) + "." +
                               (r.CureRatio >= 0.999f ? " The cure was completed." : "");
            }
        }

        // Complexity is banded: over 18000 complex, over 6000 standard, else simple.
        static void CaptureComplexity(Result r, object d, bool isCure)
        {
            // Cure runs show the estimated death rate as a percentage instead of a band, and stop
            // here.
            if (isCure)
            {
                float rate = Clamp01(Real(d, "estimatedDeathRate"));
                r.ComplexityLabel = "Estimated death rate";
                r.ComplexityValue = Percent(rate);
                r.ComplexityDetail = "The estimated death rate of the outbreak was " + Percent(rate) + ".";
                return;
            }

            bool xeno = Flag(d, "isXenolithType");
            // Runs with isXenolithType set read globalLethality in place of globalSeverity, and
            // their label becomes XNA sequence.
            float severity = Real(d, xeno ? "globalLethality" : "globalSeverity");
            // Unspent points count double. Severity 3.0 with 1000 unspent and 2000 spent points
            // gives 4000, and floor(3.0 times 4000) is 12000, which lands in the Standard band.
            long evo = Num(d, "evoPoints") * 2 + Num(d, "evoPointsSpent");
            long c = (long)Math.Floor(severity * evo);
            string band = c > 18000 ? "Complex" : (c > 6000 ? "Standard" : "Simple");
            r.ComplexityLabel = xeno ? "XNA sequence" : "Genetic complexity";
            r.ComplexityValue = band;
            r.ComplexityDetail = r.ComplexityLabel + ": " + band + ". The game bands this from how severe your disease became and how much DNA it used; over eighteen thousand is complex, over six thousand is standard.";
        }

        static void CaptureScore(Result r, object world, object d)
        {
            // Chooses the score source and the rating from the game type. Outbreak games use the
            // mission's cached score and no rating, speed runs use days, scenario runs use the
            // game's own bands, and the rest use the classic thresholds. A rating is recorded only
            // when its inputs could be read.
            string kind = EnumName(GameTypeValue());
            bool won = r.Won;
            object scenario = CurrentScenario();

            if (kind == "Outbreak")
            {
                object mission = Get(world, "Mission");
                object cached = Invoke(mission, "GetCachedScore");
                // A null cached score leaves ScoreKnown false, so the row says not recorded.
                if (cached != null)
                {
                    r.Score = Convert.ToInt64(cached, CultureInfo.InvariantCulture);
                    r.ScoreKnown = true;
                }
                r.ScoreLabel = "Total score,";
                r.ScoreExplain = "Outbreak scores come from the mission objectives.";
                r.RatingWhy = "outbreak mode does not use biohazard marks";
                return;
            }

            if (kind == "SpeedRun")
            {
                r.Score = r.Days;
                // A speed run with no readable day count has no score.
                r.ScoreKnown = r.Days > 0;
                r.ScoreLabel = "Time in days,";
                r.ScoreExplain = "In a speed run the score IS the number of days: fewer is better.";
                // The disease type enum and the long score are passed through InvokeStatic, which
                // converts the score only when the matching parameter is another primitive type. A
                // lost speed run is rated zero.
                object five = InvokeStatic("CGameManager", "GetSpeedrunScore", Get(d, "diseaseType"), r.Score);
                if (five != null)
                {
                    r.RatingMax = 5;
                    r.Rating = won ? Convert.ToInt32(five, CultureInfo.InvariantCulture) : 0;
                    r.RatingKnown = true;
                }
                return;
            }

            // The scenario argument passed to the game's two-argument GetScore is only whether a
            // scenario is loaded.
            long? raw = GetScore(d, won, scenario != null);
            if (raw.HasValue)
            {
                r.Score = raw.Value;
                r.ScoreKnown = true;
            }
            r.ScoreLabel = "Total score,";

            if (scenario != null)
            {
                int[] bands = RatingBands(Str(d, "scenario"));
                r.ScoreExplain = "Scenario runs are scored against the scenario's own bands.";
                // Only a known score is rated. A lost scenario run lights no marks, and a won run
                // lights as many as CountBands finds.
                if (bands != null && r.ScoreKnown)
                {
                    r.RatingMax = bands.Length;
                    r.Rating = won ? CountBands(r.Score, bands) : 0;
                    r.RatingKnown = true;
                }
                return;
            }

            r.ScoreExplain = "Score rises with how fast, how far and how lethally the disease spread, and with the difficulty.";
            if (r.ScoreKnown)
            {
                r.RatingMax = ClassicScoreThresholds.Length;
                // A lost classic run lights at most one mark: a score of 30 gives 0 and a score of
                // 30000 gives 1.
                r.Rating = won ? CountBands(r.Score, ClassicScoreThresholds) : (r.Score < ClassicScoreThresholds[0] ? 0 : 1);
                r.RatingKnown = true;
            }
        }

        /// <summary>
        /// The first mark is lit whatever its threshold, and each later mark is lit when the score
        /// reaches it. With the classic thresholds, 6000 lights marks one to three and gives 3,
        /// while a score of 10 still gives 1. Each threshold is tested on its own, so the order of
        /// the array does not affect the count.
        /// </summary>
        static int CountBands(long score, int[] bands)
        {
            int lit = 0;
            for (int i = 0; i < bands.Length; i++)
                if (i == 0 || score >= bands[i]) lit++;
            return lit;
        }

        // Scenario rating bands, read from the game's own static arrays.
        static int[] RatingBands(string scenarioId)
        {
            // Any scenario id not matched below reads the shared band array. A missing field, or a
            // value that is not an int array, yields null and leaves the rating unknown.
            string field = "ScenarioRatingBands";

            if (scenarioId == "board_game")
                field = "BoardGameRatingBands";
            else if (scenarioId == "fake_news")
                field = "FakeNewsRatingBands";
            else if (scenarioId == "mad_cow_disease")
                field = "MadCowDiseaseRatingBands";
            try
            {
                Type t = TypeOf("CGameManager");
                return t?.GetField(field, SF)?.GetValue(null) as int[];
            }
            catch { return null; }
        }

        /// <summary>
        /// Calls the first instance method named GetScore with exactly two parameters, passing the
        /// outcome and the scenario flag; other overloads are skipped. A null return, a failed
        /// conversion or an exception all give null, not zero.
        /// </summary>
        static long? GetScore(object d, bool won, bool scenario)
        {
            try
            {
                foreach (MethodInfo c in d.GetType().GetMethods(BF))
                {
                    if (c.Name != "GetScore") continue;
                    ParameterInfo[] ps = c.GetParameters();
                    if (ps.Length != 2) continue;

                    object raw = c.Invoke(d, new object[] { won, scenario });
                    if (raw == null) return null;
                    return Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Adds each fact only when it is non-empty and joins them as sentences, for example
        /// "Difficulty: Brutal. Scenario: ...". With nothing found, a fixed sentence is returned
        /// instead.
        /// </summary>
        static string RunDetail(object d, bool isCure)
        {
            List<string> bits = new List<string>();

            string kind = GameTypeName();
            if (!string.IsNullOrEmpty(kind)) bits.Add("Game type: " + kind);

            string difficulty = CommittedDifficulty();
            if (!string.IsNullOrEmpty(difficulty)) bits.Add("Difficulty: " + difficulty);

            string plague = PlagueName(d, isCure);
            if (!string.IsNullOrEmpty(plague)) bits.Add("Plague: " + plague);

            string name = Str(d, "name");
            if (!string.IsNullOrEmpty(name)) bits.Add("Named: " + name);

            string scenario = ScenarioTitle();
            if (!string.IsNullOrEmpty(scenario)) bits.Add("Scenario: " + scenario);

            return bits.Count == 0 ? "No details were recorded for this run." : string.Join(". ", bits.ToArray()) + ".";
        }

        /// <summary>
        /// Returns null when the world or its gameWon value cannot be read, false when the game was
        /// not won, and true otherwise, except in the multiplayer case below.
        /// </summary>
        static bool? Won(object world, object disease)
        {
            if (world == null) return null;
            bool gameWon;
            try
            {
                object raw = Get(world, "gameWon");
                if (raw == null) return null;
                gameWon = Convert.ToBoolean(raw);
            }
            catch { return null; }
            if (!gameWon) return false;

            // In multiplayer the game was won by whoever the world names as winner.
            try
            {
                // TypeIs walks the base types, so a subclass of MPWorld also matches. A missing or
                // unreadable winner leaves the run counted as a win.
                if (TypeIs(world, "MPWorld"))
                {
                    object winner = Get(world, "winner");
                    if (winner != null && disease != null && !ReferenceEquals(winner, disease))
                        return false;
                }
            }
            catch { }

            return true;
        }

        static string WhyText(object world, object d, bool won)
        {
            // A scenario's own end text comes first.
            string text = Str(d, "winLossScreenText");
            // Sources are tried from most to least specific and the first one with text wins. A
            // null result means no reason is known, and the rows simply leave it out.
            if (IsValidScenarioText(text))
            {
                // Localise falls back to the key itself, so an untranslated key is still shown
                // after its tokens are filled.
                string custom = Localise(text);
                if (!string.IsNullOrEmpty(custom))
                    return FillTokens(custom, d);
            }

            // endMessageTitle is a parameter object whose text may or may not be a localisation
            // key; ParamString handles both cases.
            string message = ParamString(Get(d, "endMessageTitle"));
            if (!string.IsNullOrEmpty(message))
                return FillTokens(message, d);
            // Lost cure runs try the game's authority loss reasons before the generic defeat
            // types.
            if (!won && EnumName(Get(d, "diseaseType")) == "CURE")
            {
                string loss = AuthorityLossReason(d);
                if (!string.IsNullOrEmpty(loss)) return loss;
            }
            if (!won)
            {
                string defeat = EnumName(Get(d, "defeatType"));
                if (defeat == "DEAD") return "Your disease was wiped out";
                if (defeat == "CURED") return "Your disease was cured";
            }
            // The world's end result is the last resort and covers wins as well as losses; an
            // unknown or unreadable value gives null.
            string how = EnumName(Get(world, "gameEndResult"));
            switch (how)
            {
                case "Infected":
                    return "The world was infected";
                case "Dead":
                    return "The world's population was killed";
                case "Cured":
                    return "The disease was cured";
                case "Disconnected":
                    return "The game ended on a lost connection";
                case "Resigned":
                    return "A player resigned";
                case "Destroyed":
                    return "The disease was destroyed";
            }
            return null;
        }

        static string WhyExtra(object d, bool won)
        {
            // Collects facts that are separate from the reason text and joins them as sentences
            // without a final full stop, which OutcomeDetail adds. Losses check cure completion,
            // an empty host pool and the authority flag; wins check the infect-world flag and
            // whether anyone healthy remains. A failure keeps what was collected so far.
            List<string> parts = new List<string>();
            try
            {
                if (!won)
                {
                    float percent = Clamp01(Real(d, "cureCompletePercent"));
                    if (percent >= 0.999f) parts.Add("The cure was completed");
                    // No infected but some dead is reported as the disease having no hosts left.
                    if (Num(d, "totalInfected") <= 0 && Num(d, "totalDead") > 0)
                        parts.Add("Your disease had no hosts left");
                    if (Flag(d, "authorityFailFlag")) parts.Add("Your authority collapsed");
                }
                else
                {
                    if (Flag(d, "winInfectWorld")) parts.Add("Every host on Earth was infected");
                    // Needs both no healthy people and no infected left.
                    if (Num(d, "totalUninfected") <= 0 && !(Num(d, "totalInfected") > 0))
                        parts.Add("Nobody healthy was left");
                }
            }
            catch { }
            return parts.Count == 0 ? null : string.Join(". ", parts.ToArray());
        }

        // The first of the game's authority loss reasons, phrased for a defeat.
        static string AuthorityLossReason(object d)
        {
            try
            {
                // Looks up the overload that takes one int, calls it with 0, and uses only the
                // first entry of the returned list.
                MethodInfo m = d.GetType().GetMethod("GetAuthorityLossReasons", BF, null, new Type[] { typeof(int) }, null);
                IList list = m?.Invoke(d, new object[] { 0 }) as IList;
                if (list == null || list.Count == 0) return null;

                object first = list[0];
                if (first == null) return null;
                // Known loss types get fixed wording. Any other type falls back to the entry's own
                // description, and with no description there is no reason at all.
                string type = EnumName(Get(first, "type"));
                string phrase;
                switch (type)
                {
                    case "AUTH_LOSS_PANIC":
                        phrase = "Your authority collapsed, mostly from people panicking about the disease";
                        break;
                    case "AUTH_LOSS_DEATHS":
                        phrase = "Your authority collapsed, mostly from too many people dying";
                        break;
                    case "AUTH_LOSS_SPREAD":
                        phrase = "Your authority collapsed, mostly from too many countries being infected";
                        break;
                    case "AUTH_LOSS_COMPLIANCE":
                        phrase = "Your authority collapsed, mostly from non-compliance";
                        break;
                    default:
                        phrase = Str(first, "description");
                        if (string.IsNullOrEmpty(phrase)) return null;
                        phrase = "Your authority collapsed. Main cause: " + phrase;
                        break;
                }
                // A positive total is rounded to whole points, so 37.6 gives "costing 38 points of
                // authority".
                float total = Real(first, "total");
                if (total > 0)
                    phrase += ", costing " + total.ToString("0", CultureInfo.InvariantCulture) + " points of authority";
                return phrase;
            }
            catch { return null; }
        }

        // --- Gates ---

        static Gate ContinueGate()
        {
            // Offered only on the result splash; the reason tells apart being already past the
            // splash and the splash not being open.
            if (OnResultSplash()) return Gate.Yes();
            if (OnStatsScreen()) return Gate.No("you are already on the statistics screen");
            return Gate.No("the result screen is not open");
        }

        static Gate RetryGate()
        {
            // Checks run in order and the first failure gives the reason, so a multiplayer
            // tutorial reports multiplayer.
            if (StaticFlag("CGameManager", "IsMultiplayerGame"))
                return Gate.No("retry is not offered in multiplayer");
            if (StaticFlag("CGameManager", "IsOutbreakGame"))
                return Gate.No("retry is not offered in outbreak mode");
            if (TutorialHoldingButtons())
                return Gate.No("a tutorial step is holding the buttons, finish it first");
            if (EndScreenObj() == null)
                return Gate.No("the results screen has not loaded yet");
            return Gate.Yes();
        }

        static Gate ReplayGate()
        {
            if (!OnStatsScreen())
                return Gate.No("open the statistics screen first");

            // Replay stays available when the game object or HasReplayData cannot be read; only an
            // explicit false closes the gate.
            object game = GameObj();
            if (game == null) return Gate.Yes();

            try
            {
                object saved = Get(game, "HasReplayData");
                if (saved != null && !Convert.ToBoolean(saved))
                    return Gate.No("this run has no replay data saved");
            }
            catch { }
            return Gate.Yes();
        }

        static Gate GraphGate()
        {
            // The graph toggle needs only the statistics screen to be current.
            if (!OnStatsScreen())
                return Gate.No("open the statistics screen first");
            return Gate.Yes();
        }

        static Gate ShareGate()
        {
            if (!OnStatsScreen())
                return Gate.No("open the statistics screen first");
            if (TutorialActive())
                return Gate.No("a tutorial step is in progress");
            // Alive treats a destroyed Unity instance as absent, so a sharing singleton that was
            // torn down also closes the gate.
            if (!Alive(StaticField("CSocialShare", "instance")))
                return Gate.No("sharing is not available in this build");
            return Gate.Yes();
        }

        static Gate ExitGate()
        {
            // On the splash the exit is refused with a prompt to continue first. Elsewhere it
            // needs an end screen that EndScreenObj can find by any of its routes.
            if (OnResultSplash())
                return Gate.No("press Continue first, then use Main menu");
            if (EndScreenObj() == null)
                return Gate.No("the results screen has not loaded yet");
            return Gate.Yes();
        }

        static string SpeedNote()
        {
            // Maps the current speed onto the replay constants by threshold, so a value between
            // two constants, such as 10, reads as the lower one, fast. An unreadable speed gives
            // no note.
            int? speed = CurrentSpeed();
            if (!speed.HasValue) return null;
            if (speed.Value <= 0) return "The replay is paused.";
            if (speed.Value >= SpeedSuperFast) return "The replay is running super fast.";
            if (speed.Value >= SpeedFast) return "The replay is running fast.";
            return "The replay is running at normal speed.";
        }

        static string ShareNote()
        {
            return "The message the game shares is written by the game and names your plague, the game mode and how long the run took.";
        }

        // --- Processing ---

        static Gate Evaluate(EndAction a)
        {
            // An action without a gate is always available. A gate that throws is logged and
            // treated as open, so the row is offered and Commit still tries the action.
            if (a.Available == null) return Gate.Yes();
            try { return a.Available(); }
            catch (Exception ex)
            {
                PIALog.Error("WindowlessEndGame gate " + a.Label, ex);
                return Gate.Yes();
            }
        }

        static string Describe(EndAction a)
        {
            // The detail reads as the label, any unavailable reason, the fixed description and
            // then the live note. A note that throws or returns empty is left out.
            StringBuilder sb = new StringBuilder();
            sb.Append(a.Label).Append(". ");
            Gate g = Evaluate(a);
            if (!g.Ok) sb.Append("Unavailable: ").Append(g.Reason ?? "not available right now").Append(". ");
            if (!string.IsNullOrEmpty(a.What)) sb.Append(a.What);
            if (a.Note != null)
            {
                string note = null;
                try { note = a.Note(); } catch { }
                if (!string.IsNullOrEmpty(note)) { sb.Append(' '); sb.Append(note); }
            }
            return sb.ToString();
        }

        void Commit(EndAction a)
        {
            // The gate is checked again at the moment of use because the current screen may have
            // changed since the rows were built.
            Gate g = Evaluate(a);
            if (!g.Ok)
            {
                Say(a.Label + " is unavailable. " + (g.Reason ?? "It cannot be used right now") + ".", true);
                return;
            }
            if (a.Run == null)
            {
                Say(a.Label + " cannot be used from here.", true);
                return;
            }

            // For game-ending actions the game object is read before the call. If the same
            // instance is still there afterwards, the action is reported as having had no effect;
            // when none was readable before, nothing is said.
            object before = a.EndsTheGame ? GameObj() : null;
            try { a.Run(); }
            catch (Exception ex)
            {
                // A handler failure, including a missing method thrown by Invoke0, is logged and
                // spoken here instead of propagating.
                AccessibilityUtils.LogFatalError(ex);
                Say(a.Label + " failed.", true);
                return;
            }

            if (!a.EndsTheGame) return;
            object after = GameObj();
            if (ReferenceEquals(before, after) && before != null)
                Say(a.Label + " did not take effect.", true);
        }

        void InvokeOnEndScreen(string method)
        {
            // When no statistics screen can be found this announces it and returns; a missing
            // handler throws from Invoke0 and is caught by Commit.
            object screen = EndScreenObj();
            if (screen == null)
            {
                Say("The results screen is not ready yet.", true);
                return;
            }
            Invoke0(screen, method);
        }

        void InvokeOnResultScreen(string method)
        {
            // The splash has its own lookup through the current screen, the screen dictionary or
            // the scene.
            object screen = ResultScreenObj();
            if (screen == null)
            {
                Say("The result screen is not ready yet.", true);
                return;
            }
            Invoke0(screen, method);
        }

        // Sets the replay speed through the screen's own setter when it has one, else
        // falls back to the matching button handler.
        void SetReplaySpeed(int speed, string publicFallback, string spoken)
        {
            // Announced here when no screen is found, because this path does not throw back to
            // Commit.
            object screen = EndScreenObj();
            if (screen == null)
            {
                Say("The results screen is not ready yet.", true);
                return;
            }

            // The enum route needs both the nested ReplaySpeed enum and a SetReplaySpeed method.
            // Enum.ToObject wraps the number even when the enum has no member with that value.
            bool done = false;
            try
            {
                Type host = screen.GetType();
                Type enumType = host.GetNestedType("ReplaySpeed", BindingFlags.Public | BindingFlags.NonPublic);
                MethodInfo set = host.GetMethod("SetReplaySpeed", BF);
                if (enumType != null && enumType.IsEnum && set != null)
                {
                    set.Invoke(screen, new object[] { Enum.ToObject(enumType, speed) });
                    done = true;
                }
            }
            catch { done = false; }

            // The fallback calls the parameterless button handler; a failure there is logged and
            // spoken here rather than in Commit.
            if (!done)
            {
                try
                {
                    Invoke0(screen, publicFallback);
                    done = true;
                }
                catch (Exception ex)
                {
                    AccessibilityUtils.LogFatalError(ex);
                    Say("The replay speed could not be changed.", true);
                    return;
                }
            }

            // The change is confirmed against the game's speed. An unreadable speed counts as
            // success, and the spoken text is used.
            int? now = CurrentSpeed();
            if (now.HasValue && now.Value != speed)
                Say("The replay speed did not change.", true);
            else
                Say(spoken + ".", true);
        }

        // --- The game's own screens ---

        static void Invoke0(object target, string method)
        {
            // A null target is ignored silently, but a missing parameterless method throws
            // MissingMethodException so the caller learns the handler was not found.
            if (target == null) return;
            MethodInfo m = target.GetType().GetMethod(method, BF, null, Type.EmptyTypes, null);
            if (m == null) throw new MissingMethodException(target.GetType().Name + "." + method);
            m.Invoke(target, null);
        }

        /// <summary>
        /// Resolves a game type by name through TypeCache and turns any resolution failure into
        /// null.
        /// </summary>
        static Type TypeOf(string name)
        {
            try { return TypeCache.Resolve(name); }
            catch { return null; }
        }

        /// <summary>
        /// Every screen lookup below starts from this static instance of the UI manager.
        /// </summary>
        static object Cui()
        {
            try { return TypeOf("CUIManager")?.GetField("instance", SF)?.GetValue(null); }
            catch { return null; }
        }

        /// <summary>
        /// Asks the UI manager for its current screen; a destroyed Unity object counts as no
        /// screen.
        /// </summary>
        static object CurrentScreen()
        {
            try
            {
                object cui = Cui();
                if (cui == null) return null;
                MethodInfo m = cui.GetType().GetMethod("GetCurrentScreen", BF, null, Type.EmptyTypes, null);
                object screen = m?.Invoke(cui, null);
                return Alive(screen) ? screen : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Matches by simple type name, so a subclass with a different name is not recognised.
        /// </summary>
        static bool OnResultSplash()
        {
            object screen = CurrentScreen();
            return screen != null && screen.GetType().Name == "CResultScreen";
        }

        static bool OnStatsScreen()
        {
            object screen = CurrentScreen();
            return screen != null && screen.GetType().Name == "CEndGameScreen";
        }

        /// <summary>
        /// Finds the statistics screen even when it is not current. It tries the current screen,
        /// then the screen named for single or multiplayer, then any live entry in the manager's
        /// dictionary, then a scene search. The first three routes need the exact type name
        /// CEndGameScreen.
        /// </summary>
        static object EndScreenObj()
        {
            object screen = CurrentScreen();
            if (screen != null && screen.GetType().Name == "CEndGameScreen") return screen;

            object named = ScreenByName(StaticFlag("CGameManager", "IsMultiplayerGame")
                ? "MP_EndScreen" : "EndScreen");
            if (Alive(named) && named.GetType().Name == "CEndGameScreen") return named;

            object dict = ScreenByType("CEndGameScreen");
            if (dict != null) return dict;

            return FindInScene("CEndGameScreen");
        }

        static object ResultScreenObj()
        {
            object screen = CurrentScreen();
            if (screen != null && screen.GetType().Name == "CResultScreen") return screen;

            object dict = ScreenByType("CResultScreen");
            if (dict != null) return dict;

            return FindInScene("CResultScreen");
        }

        /// <summary>
        /// Calls the manager's GetScreen overload that takes one string; a missing or destroyed
        /// screen gives null.
        /// </summary>
        static object ScreenByName(string screenName)
        {
            try
            {
                object cui = Cui();
                if (cui == null) return null;

                MethodInfo m = cui.GetType().GetMethod("GetScreen", BF, null, new Type[] { typeof(string) }, null);
                object screen = m?.Invoke(cui, new object[] { screenName });
                return Alive(screen) ? screen : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Scans the manager's mGameScreens dictionary and returns the first live value whose type
        /// name matches, in the dictionary's enumeration order.
        /// </summary>
        static object ScreenByType(string typeName)
        {
            try
            {
                object cui = Cui();
                IDictionary dict = cui?.GetType().GetField("mGameScreens", BF)?.GetValue(cui) as IDictionary;
                if (dict == null) return null;
                foreach (DictionaryEntry e in dict)
                    if (Alive(e.Value) && e.Value.GetType().Name == typeName) return e.Value;
            }
            catch { }
            return null;
        }

        static object FindInScene(string typeName)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
                // FindObjectOfType takes the resolved Type, and the null test uses Unity's
                // overloaded equality.
                UnityEngine.Object o = UnityEngine.Object.FindObjectOfType(t);
                return o == null ? null : (object)o;
            }
            catch { return null; }
        }

        // --- Reading the run ---

        static Type GameOwnedType(string name)
        {
            // Looks first in the assembly that defines CGameManager, so a common name such as
            // World resolves to the game's own type, and falls back to TypeCache.
            try
            {
                Type game = TypeOf("CGameManager");
                Type t = game?.Assembly.GetType(name, false);
                if (t != null) return t;
            }
            catch { }
            return TypeOf(name);
        }

        static object WorldObj()
        {
            // Reads the world's static instance field; null when the type or field cannot be
            // found.
            try { return GameOwnedType("World")?.GetField("instance", SF)?.GetValue(null); }
            catch { return null; }
        }

        static object GameObj()
        {
            // This static game object is also the instance that Commit compares before and after a
            // game-ending action.
            try { return TypeOf("CGameManager")?.GetField("game", SF)?.GetValue(null); }
            catch { return null; }
        }

        // The disease of this machine's player: the network's local player first, then the
        // single player one.
        static object MyDisease()
        {
            try
            {
                object net = TypeOf("CNetworkManager")?.GetField("network", SF)?.GetValue(null);
                // A destroyed or absent network object falls through to the single player lookup,
                // and so does a network player with no disease.
                if (Alive(net))
                {
                    object info = Get(net, "LocalPlayerInfo");
                    object dis = Get(info, "disease");
                    if (dis != null) return dis;
                }
            }
            catch { }

            try
            {
                object info = TypeOf("CGameManager")?.GetField("localPlayerInfo", SF)?.GetValue(null);
                return Get(info, "disease");
            }
            catch { return null; }
        }

        static object CurrentScenario()
        {
            // Non-null only while a scenario is loaded; CaptureScore uses that to choose scenario
            // scoring.
            try { return Get(GameObj(), "CurrentLoadedScenario"); }
            catch { return null; }
        }

        static string ScenarioTitle()
        {
            // The title key is localised when possible and shown raw otherwise; an empty key or
            // the text "0" means no title.
            try
            {
                object info = Get(CurrentScenario(), "scenarioInformation");
                string key = Str(info, "scenTitle");
                if (!IsValidScenarioText(key)) return null;
                string localised = Localise(key);
                return string.IsNullOrEmpty(localised) ? key : localised;
            }
            catch { return null; }
        }

        static object GameTypeValue()
        {
            try { return TypeOf("CGameManager")?.GetField("gameType", SF)?.GetValue(null); }
            catch { return null; }
        }

        static string GameTypeName()
        {
            try
            {
                object value = GameTypeValue();
                if (value == null) return null;

                // A game type value with no entry in the name table skips to the prettified enum
                // name.
                IDictionary names = TypeOf("CGameManager")?.GetField("GameTypeNames", SF)?.GetValue(null) as IDictionary;
                if (names != null && names.Contains(value))
                {
                    string loc = names[value] as string;
                    // Localise returns the key when it has no translation, so the raw entry is
                    // used only when localisation comes back empty.
                    string localised = Localise(loc);
                    if (!string.IsNullOrEmpty(localised)) return localised;
                    if (!string.IsNullOrEmpty(loc)) return loc;
                }

                return Prettify(EnumName(value));
            }
            catch { return null; }
        }

        static string CommittedDifficulty()
        {
            // Reads Difficulty as an int and asks the game for its localised name. If that fails,
            // levels 0 to 3 get fixed English names and any other level gives null.
            try
            {
                object game = GameObj();
                object raw = Get(game, "Difficulty");
                if (raw == null) return null;
                int level = Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                object loc = InvokeStatic("CGameManager", "GetDifficultyLocalisedString", level, false);
                string text = loc as string;
                if (!string.IsNullOrEmpty(text)) return text;
                switch (level)
                {
                    case 0: return "Casual";
                    case 1: return "Normal";
                    case 2: return "Brutal";
                    case 3: return "Mega Brutal";
                }
            }
            catch { }
            return null;
        }

        static string PlagueName(object d, bool isCure)
        {
            // Cure runs are named from their cureScenario when it is present, otherwise from the
            // disease itself. With no name from the game, the disease type enum is prettified, and
            // a cure run with usingDiseaseX set gets " X" appended.
            try
            {
                object subject = isCure ? Get(d, "cureScenario") : d;
                if (subject == null) subject = d;
                string name = InvokeStatic("CGameManager", "GetDiseaseNameLoc", subject) as string;
                if (string.IsNullOrEmpty(name)) name = Prettify(EnumName(Get(d, "diseaseType")));
                if (string.IsNullOrEmpty(name)) return null;
                if (isCure && StaticFlag("CGameManager", "usingDiseaseX")) name += " X";
                return name;
            }
            catch { return null; }
        }

        static int? CurrentSpeed()
        {
            try
            {
                object game = GameObj();
                if (game == null) return null;
                // Uses the requested speed and falls back to the actual speed only when
                // WantedSpeed reads as null.
                object raw = Get(game, "WantedSpeed") ?? Get(game, "ActualSpeed");
                return raw == null ? (int?)null : Convert.ToInt32(raw, CultureInfo.InvariantCulture);
            }
            catch { return null; }
        }

        static bool TutorialActive()
        {
            // True only when IsModuleActive returns boolean true; a missing type or method, or any
            // failure, reads as inactive.
            try
            {
                object on = InvokeStatic("TutorialSystem", "IsModuleActive", "");
                return on != null && Convert.ToBoolean(on);
            }
            catch { return false; }
        }

        static bool TutorialHoldingButtons()
        {
            try
            {
                // Outside a tutorial game this returns false at once. Inside one, it returns true
                // if either listed module is active.
                if (!StaticFlag("CGameManager", "IsTutorialGame")) return false;

                string[] gates = { "31A", "29A" };
                foreach (string gate in gates)
                {
                    object on = InvokeStatic("TutorialSystem", "IsModuleActive", gate);
                    if (on != null && Convert.ToBoolean(on))
                        return true;
                }
            }
            catch { }
            return false;
        }

        // --- Unity/.NET plumbing ---

        static object Get(object o, string member)
        {
            // Looks for a readable property first and then a field of the same name, public or
            // not. A null object, a missing member and a throwing getter all give null, so callers
            // cannot tell absence from a null value.
            if (o == null) return null;
            try
            {
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(member, BF);
                if (p != null && p.CanRead) return p.GetValue(o, null);
                FieldInfo f = t.GetField(member, BF);
                return f?.GetValue(o);
            }
            catch { return null; }
        }

        /// <summary>
        /// Converts any convertible member to long; a missing member and a failed conversion both
        /// give 0.
        /// </summary>
        static long Num(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                return v == null ? 0L : Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            catch { return 0L; }
        }

        /// <summary>
        /// A missing member or failed conversion gives 0, so an unread ratio shows as 0 percent.
        /// </summary>
        static float Real(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture);
            }
            catch { return 0f; }
        }

        /// <summary>
        /// True only for a boxed bool true; a missing member or any other type, such as an int 1,
        /// reads as false.
        /// </summary>
        static bool Flag(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                return v is bool b && b;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the member only when it is already a string; no conversion is attempted.
        /// </summary>
        static string Str(object o, string member)
        {
            try { return Get(o, member) as string; }
            catch { return null; }
        }

        /// <summary>
        /// Unlike Invoke0, a missing method or a failure here gives null instead of throwing.
        /// </summary>
        static object Invoke(object target, string method)
        {
            try
            {
                if (target == null) return null;
                MethodInfo m = target.GetType().GetMethod(method, BF, null, Type.EmptyTypes, null);
                return m?.Invoke(target, null);
            }
            catch { return null; }
        }

        /// <summary>
        /// Tries each static overload with the right parameter count, in reflection order, and
        /// calls the first one whose arguments all fit. A null fits only a reference-type
        /// parameter, and an argument already of the parameter's type passes unchanged. Otherwise a
        /// convertible argument is converted only to a primitive parameter type, such as a long 250
        /// to an int. No match, or any exception, gives null.
        /// </summary>
        static object InvokeStatic(string typeName, string method, params object[] args)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;

                foreach (MethodInfo m in t.GetMethods(SF))
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;

                    // Arguments are converted only to a primitive parameter type.
                    object[] converted = new object[args.Length];
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        Type pt = ps[i].ParameterType;
                        object arg = args[i];
                        if (arg == null) { ok = !pt.IsValueType; continue; }
                        if (pt.IsInstanceOfType(arg)) { converted[i] = arg; continue; }
                        if (pt.IsPrimitive && arg is IConvertible)
                        {
                            try { converted[i] = Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture); }
                            catch { ok = false; }
                        }
                        else ok = false;
                    }
                    // The call is inside the try, so an exception thrown by the game's method is
                    // also swallowed and returned as null.
                    if (ok) return m.Invoke(null, converted);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reads a static property first and then a static field of the named type.
        /// </summary>
        static object StaticField(string typeName, string member)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
                PropertyInfo p = t.GetProperty(member, SF);
                if (p != null && p.CanRead) return p.GetValue(null, null);
                FieldInfo f = t.GetField(member, SF);
                return f?.GetValue(null);
            }
            catch { return null; }
        }

        static bool StaticFlag(string typeName, string member)
        {
            try
            {
                object v = StaticField(typeName, member);
                // True only for a boxed bool true, as with Flag.
                return v is bool b && b;
            }
            catch { return false; }
        }

        static bool TypeIs(object o, string typeName)
        {
            // Compares simple names along the whole base-type chain, up to object.
            if (o == null) return false;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                if (t.Name == typeName) return true;
            return false;
        }

        static bool Alive(object o)
        {
            if (o == null) return false;
            // Unity objects use their overloaded null test, which reports destroyed objects as
            // null; any other non-null object counts as alive.
            if (o is UnityEngine.Object u) return u != null;
            return true;
        }

        // --- Localisation ---

        static string EnumName(object boxedEnum)
        {
            // Only a boxed enum gives a name, so an int or string value reads as null and fails
            // every comparison with enum names.
            try { return boxedEnum == null ? null : (boxedEnum.GetType().IsEnum ? boxedEnum.ToString() : null); }
            catch { return null; }
        }

        static string Localise(string key)
        {
            // Falls back to the key when localisation returns empty or throws, so callers get null
            // only for an empty key.
            if (string.IsNullOrEmpty(key)) return null;
            try
            {
                string loc = Accessibility.AccessibilityMgr.LocaliseGameKey(key);
                return string.IsNullOrEmpty(loc) ? key : loc;
            }
            catch { return key; }
        }

        static string ParamString(object ps)
        {
            try
            {
                // Reads the parameter's text and localises it only when its useLocalisation flag
                // is true.
                if (ps == null) return null;
                string text = Str(ps, "text");
                if (!IsValidScenarioText(text)) return null;
                return Flag(ps, "useLocalisation") ? Localise(text) : text;
            }
            catch { return null; }
        }

        static bool IsValidScenarioText(string s)
        {
            // Rejects null, empty and the literal text "0".
            return !string.IsNullOrEmpty(s) && s != "0";
        }

        static string FillTokens(string text, object d)
        {
            // Replaces the listed placeholders with the plague name and the day count, turns
            // escaped and real newlines into sentence breaks, and trims the final full stop. With
            // the name Alpha and 40 days, "%name held out %days days" becomes "Alpha held out 40
            // days". A missing name becomes "your plague".
            if (string.IsNullOrEmpty(text)) return text;
            try
            {
                string name = Str(d, "name") ?? "your plague";
                string days = Num(d, "turnNumber").ToString(CultureInfo.InvariantCulture);
                text = text.Replace("%name", name).Replace("%plague", name)
                           .Replace("%days", days).Replace("%s", name).Replace("%@", name);
                text = text.Replace("\\n", ". ").Replace("\n", ". ");
                return Trim(text);
            }
            catch { return text; }
        }

        static string Prettify(string raw)
        {
            // Only names with underscores change. Each part is capitalised and the rest
            // lower-cased, so SIMIAN_FLU becomes Simian Flu, while NECROA comes back unchanged. An
            // empty part from a doubled underscore stays, which leaves two spaces.
            if (string.IsNullOrEmpty(raw)) return raw;
            if (raw.IndexOf('_') < 0) return raw;
            string[] words = raw.Split('_');
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length == 0) continue;
                words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", words);
        }

        static string Trim(string s)
        {
            // Removes surrounding whitespace and then any trailing full stops and spaces, so
            // "Cured. " becomes "Cured".
            if (string.IsNullOrEmpty(s)) return s;
            return s.Trim().TrimEnd('.', ' ');
        }

        static void Punctuate(StringBuilder sb)
        {
            // An empty builder is left alone, so no sentence starts with a bare full stop.
            if (sb.Length == 0) return;
            char last = sb[sb.Length - 1];
            if (last != '.' && last != '!' && last != '?') sb.Append('.');
        }

        static string Percent(float ratio)
        {
            // Takes a ratio from 0 to 1. Zero or less reads 0 percent, and anything under 0.1
            // percent reads "less than 0.1 percent". Under 1 percent keeps one decimal, and larger
            // values round to whole numbers: 0.004 gives 0.4 percent and 0.456 gives 46 percent.
            float p = ratio * 100f;
            if (p <= 0f) return "0 percent";
            if (p < 0.1f) return "less than 0.1 percent";
            if (p < 1f) return p.ToString("0.0", CultureInfo.InvariantCulture) + " percent";
            return p.ToString("0", CultureInfo.InvariantCulture) + " percent";
        }

        static string Pop(long n)
        {
            // Billions and millions keep one decimal and thousands are whole: 7,800,000,000 gives
            // 7.8 billion, 2,500,000 gives 2.5 million and 1,234 gives 1 thousand. Anything under
            // 1,000, negatives included, is printed as is.
            if (n >= 1000000000L) return (n / 1000000000.0).ToString("0.0", CultureInfo.InvariantCulture) + " billion";
            if (n >= 1000000L) return (n / 1000000.0).ToString("0.0", CultureInfo.InvariantCulture) + " million";
            if (n >= 1000L) return (n / 1000.0).ToString("0", CultureInfo.InvariantCulture) + " thousand";
            return n.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Full figure with invariant comma grouping, so 1234567 gives 1,234,567.
        /// </summary>
        static string Exact(long n) => n.ToString("n0", CultureInfo.InvariantCulture);

        static float Clamp01(float v)
        {
            // Limits a ratio to the range 0 to 1, so 1.2 becomes 1 and -0.1 becomes 0.
            if (v < 0f) return 0f;
            if (v > 1f) return 1f;
            return v;
        }

        /// <summary>
        /// Each result row gets one of these tags; action rows carry their EndAction instead. The
        /// third counter row uses the zombie tag for recovered counts as well.
        /// </summary>
        static readonly string TagOutcome = "endgame.outcome";
        static readonly string TagScore = "endgame.score";
        static readonly string TagRating = "endgame.rating";
        static readonly string TagDays = "endgame.days";
        static readonly string TagInfected = "endgame.infected";
        static readonly string TagDead = "endgame.dead";
        static readonly string TagHealthy = "endgame.healthy";
        static readonly string TagZombie = "endgame.zombie";
        static readonly string TagApes = "endgame.apes";
        static readonly string TagCure = "endgame.cure";
        static readonly string TagComplexity = "endgame.complexity";
        static readonly string TagRun = "endgame.run";

        /// <summary>
        /// Five thresholds, so a classic rating is out of five. CountBands lights the first mark
        /// without comparing it for a won run, while a lost run is compared against it.
        /// </summary>
        static readonly int[] ClassicScoreThresholds = { 40, 2500, 5000, 30000, 100000 };

        /// <summary>
        /// Result of an availability check. Reason is null when Ok; otherwise it is spoken after
        /// "unavailable".
        /// </summary>
        struct Gate
        {
            public bool Ok;
            public string Reason;
            public static Gate Yes() => new Gate { Ok = true, Reason = null };
            public static Gate No(string why) => new Gate { Ok = false, Reason = why };
        }

        /// <summary>
        /// One action row. Available decides whether it may run, Run performs it, Note adds live
        /// text to its detail, and EndsTheGame turns on the before-and-after check in Commit.
        /// </summary>
        sealed class EndAction
        {
            public string Label;
            public string What;
            public Func<Gate> Available;
            public Func<string> Note;
            public Action Run;
            public string Group;
            public bool EndsTheGame;

            public EndAction(string label, string group, string what, Func<Gate> available,
                             Action run, bool endsTheGame = false, Func<string> note = null)
            {
                Label = label;
                Group = group;
                What = what;
                Available = available;
                Run = run;
                EndsTheGame = endsTheGame;
                Note = note;
            }
        }

        /// <summary>
        /// A copy of one run's figures and wording, filled by Capture and its helpers; the field
        /// defaults apply wherever a helper sets nothing.
        /// </summary>
        sealed class Result
        {
            public WeakReference Source;
            public bool WonKnown;
            public bool Won;
            public string Why;
            public string WhyExtra;

            public string ScoreLabel = "Final score,";
            public bool ScoreKnown;
            public long Score;
            public string ScoreExplain;

            public bool RatingKnown;
            public int Rating;
            public int RatingMax;
            public string RatingWhy;

            public int Days;
            public long Infected;
            public long Dead;
            public long Healthy;
            public long Killed;
            public bool HasCasualties;

            public string ThirdCounterLabel;
            public long ThirdCounter;

            public bool HasApes;
            public long ApeHealthy;
            public long ApeInfected;
            public long ApeDead;

            public string CureLabel = "Cure progress";
            public float CureRatio;
            public string CureDetail = "";

            public string ComplexityLabel = "Genetic complexity";
            public string ComplexityValue = "unknown";
            public string ComplexityDetail = "";

            public string RunDetail = "";

            public object SourceTarget
            {
                get
                {
                    // IsAlive is checked first, so a collected disease gives null and never
                    // matches the current disease in Snapshot.
                    try { return Source != null && Source.IsAlive ? Source.Target : null; }
                    catch { return null; }
                }
            }
        }
    }
}
