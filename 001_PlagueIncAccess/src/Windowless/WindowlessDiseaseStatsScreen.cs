/*
 * Builds the spoken rows of a disease statistics screen by reading a disease object entirely
 * through reflection, by member name, with no compile-time reference to the game's types.
 * BuildRows resolves the disease once (the Disease property, else ResolveDisease) and reads the
 * cure and noticed flags once. It then hands the disease to one Add method per row. Most Add
 * methods read their figures at build time and capture them in a Detail delegate, so label and
 * detail agree; AddApes reads colonies and labs only when its detail is asked for. Summary follows
 * the same resolution and flag rules to give one short announcement line. Every read goes through
 * Get and its typed wrappers, which turn a missing member or a failed conversion into null, zero
 * or false rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Plugin.Binders;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// Screen reader access to the Disease Statistics screen.
    ///
    /// Each panel reads as its own group.
    ///
    /// The same class serves a plague game and a cure game. In a cure game infection and
    /// death switch to the figures the research team has been told, and the Run group names
    /// the strain the cure scenario is built around. The cure flag is read on every build.
    ///
    /// Every figure is recomputed on each build; nothing here is captured at construction.
    /// </summary>
    public sealed class WindowlessDiseaseStatsScreen : WindowlessScreen
    {
        // ---- plumbing ----

        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Static counterpart of BF, used for the CGameManager fields, properties and methods that
        /// are looked up by name.
        /// </summary>
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        // ---- groups ----

        private const string GRun = "Run";
        /// <summary>
        /// Group names carried by rows. The Disease group also receives the DNA row, which
        /// BuildRows adds after the cure row, so a group's rows need not be adjacent in build
        /// order.
        /// </summary>
        private const string GDisease = "Disease";
        private const string GOutbreak = "Outbreak";
        private const string GCure = "Cure";

        // stable tags so rows can be found again between builds
        private static readonly string TagRun = "diseasestats.run";
        /// <summary>
        /// TagTraits is shared by the trait row and the cure game's estimated death rate row; a
        /// single build adds only one of the two, so the tag stays unique per build.
        /// </summary>
        private static readonly string TagOrigin = "diseasestats.origin";
        private static readonly string TagTraits = "diseasestats.traits";
        private static readonly string TagTransmit = "diseasestats.transmission";
        private static readonly string TagInfected = "diseasestats.infected";
        private static readonly string TagDead = "diseasestats.dead";
        private static readonly string TagHealthy = "diseasestats.healthy";
        private static readonly string TagCountries = "diseasestats.countries";
        private static readonly string TagCure = "diseasestats.cure";
        private static readonly string TagDna = "diseasestats.dna";
        private static readonly string TagZombies = "diseasestats.zombies";
        private static readonly string TagApes = "diseasestats.apes";

        /// <summary>
        /// The disease under report. Null means read the one in play.
        /// </summary>
        public object Disease { get; set; }

        public override string Title { get { return "Disease statistics"; } }

        // ---- rows ----

        protected override void BuildRows(List<ModelRow> rows)
        {
            // An explicitly set Disease wins; otherwise the disease in play is resolved again on
            // every build. If neither gives a disease, no rows are added at all.
            object d = Disease ?? ResolveDisease();
            if (d == null) return;

            // Flag reads false for a missing or non-bool member, so a disease object without
            // isCure is treated as a plague game.
            bool cure = Flag(d, "isCure");
            // Before the disease has been noticed the figures are unknown rather than zero,
            // so they are reported as missing instead of announced as 0.
            bool blind = cure && !Flag(d, "diseaseNoticed");

            // The order of these calls is the order rows are added: Run rows, then the disease
            // figures, outbreak counts, cure progress, DNA, and the optional zombie and ape rows.
            AddRun(rows, d, cure);
            AddOrigin(rows, d, cure);

            if (cure)
            {
                // In a cure game the estimated death rate takes the trait row's place and tag, and
                // the transmission row is not added.
                AddCureLethality(rows, d, blind);
            }
            else
            {
                AddTraits(rows, d);
                AddTransmission(rows, d);
            }

            // Infected and dead receive both flags: cure switches them to the intel counters, and
            // blind replaces the figures with a no data row.
            AddInfected(rows, d, cure, blind);
            AddDead(rows, d, cure, blind);

            // Healthy has no cure-side source here, so it is added only in a plague game.
            if (!cure) AddHealthy(rows, d);

            AddCountries(rows, d);
            // Cure progress is added in both game kinds and in every build, even at zero progress.
            AddCureProgress(rows, d);

            // The cure flag only removes the genetic complexity sentence from the DNA detail; the
            // DNA label is the same in both games.
            AddDna(rows, d, cure);

            // Both of these add nothing while their counts are zero, so an ordinary game ends at
            // the DNA row.
            AddZombies(rows, d);
            AddApes(rows, d);
        }

        // ---- Run ----

        private static void AddRun(List<ModelRow> rows, object d, bool cure)
        {
            // Name, difficulty, day and scenario are read once here and captured by the Detail
            // delegate below, so label and detail always describe the same moment.
            string type = PlagueTypeName(d, cure);
            string diff = DifficultyName(d);
            // A zero or missing turnNumber leaves the day out of both texts. Example: a Normal
            // plague game on turn 42 has a label ending ", Normal, day 42".
            int day = (int)Num(d, "turnNumber");
            // The scenario appears only in the detail, passed through Prettify; a missing or
            // non-string member leaves that sentence out.
            string scenario = Str(d, "scenario");

            var head = new StringBuilder(cure ? "Cure, " : "Plague, ");
            head.Append(type);
            if (!string.IsNullOrEmpty(diff)) head.Append(", ").Append(diff);
            if (day > 0) head.Append(", day ").Append(day.ToString(CultureInfo.InvariantCulture));

            rows.Add(new ModelRow
            {
                Label = head.ToString(),
                Group = GRun,
                Tag = TagRun,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    sb.Append(cure ? "You are running the cure effort against " : "You are playing ")
                      .Append(type).Append(".");
                    if (!string.IsNullOrEmpty(diff)) sb.Append(" Difficulty ").Append(diff).Append(".");
                    if (day > 0) sb.Append(" It is day ").Append(day.ToString(CultureInfo.InvariantCulture)).Append(".");
                    if (!string.IsNullOrEmpty(scenario))
                        sb.Append(" Scenario ").Append(Prettify(scenario)).Append(".");
                    return sb.ToString();
                }
            });
        }

        // Nexus and start date share one row.
        private static void AddOrigin(List<ModelRow> rows, object d, bool cure)
        {
            // Either part may come back null. In a cure game the date stays null until a discovery
            // turn is recorded, and the nexus reads "unknown" until intel exists there.
            string where = NexusName(d, cure);
            string when = StartDateText(d, cure);

            var head = new List<string>();
            if (!string.IsNullOrEmpty(where)) head.Add(where);
            if (!string.IsNullOrEmpty(when)) head.Add(when);
            // With neither part known, the row is skipped rather than announced as an empty
            // origin.
            if (head.Count == 0) return;

            rows.Add(new ModelRow
            {
                Label = "Origin, " + string.Join(", ", head.ToArray()),
                Group = GRun,
                Tag = TagOrigin,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    // The cure flag picks the opening wording; the place and date clauses are
                    // added only for the parts that are known.
                    if (cure) sb.Append("The disease was first identified");
                    else sb.Append("The outbreak began");
                    if (!string.IsNullOrEmpty(where)) sb.Append(" in ").Append(where);
                    if (!string.IsNullOrEmpty(when)) sb.Append(" on ").Append(when);
                    sb.Append(".");
                    return sb.ToString();
                }
            });
        }

        // The detail adds each trait's ceiling, so the player knows how much headroom is left.
        private static void AddTraits(List<ModelRow> rows, object d)
        {
            // Current values and their ceilings are read once. A ceiling of zero or less,
            // including a missing member, drops the "of" clause for that trait only.
            float inf = Real(d, "globalInfectiousness");
            float sev = Real(d, "globalSeverity");
            float let = Real(d, "globalLethality");
            float infMax = Real(d, "globalInfectiousnessMax");
            float sevMax = Real(d, "globalSeverityMax");
            float letMax = Real(d, "globalLethalityMax");

            rows.Add(new ModelRow
            {
                Label = "Infectivity " + Figure(inf) + ", severity " + Figure(sev) + ", lethality " + Figure(let),
                Group = GDisease,
                Tag = TagTraits,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    sb.Append("Infectivity ").Append(Figure(inf));
                    // Example: infectivity 12.5 with ceiling 40 reads "Infectivity 12.5 of 40.0",
                    // because Figure keeps one decimal below 100.
                    if (infMax > 0f) sb.Append(" of ").Append(Figure(infMax));
                    sb.Append(". Severity ").Append(Figure(sev));
                    if (sevMax > 0f) sb.Append(" of ").Append(Figure(sevMax));
                    sb.Append(". Lethality ").Append(Figure(let));
                    if (letMax > 0f) sb.Append(" of ").Append(Figure(letMax));
                    sb.Append(". Infectivity spreads the plague, severity drives DNA and public awareness, ")
                      .Append("lethality kills. The second figure is the ceiling your evolutions have bought.");
                    return sb.ToString();
                }
            });
        }

        private static void AddTransmission(List<ModelRow> rows, object d)
        {
            float land = Real(d, "globalLandRate");
            float sea = Real(d, "globalSeaRate");
            float air = Real(d, "globalAirRate");
            // The row is skipped only when all three rates are zero or negative. One positive rate
            // is enough for all three to be reported, zeros included.
            if (land <= 0f && sea <= 0f && air <= 0f) return;

            rows.Add(new ModelRow
            {
                Label = "Transmission, land " + Figure(land) + ", sea " + Figure(sea) + ", air " + Figure(air),
                Group = GDisease,
                Tag = TagTransmit,
                Detail = delegate()
                {
                    return "Land " + Figure(land) + ", sea " + Figure(sea) + ", air " + Figure(air)
                        + ". These are how fast the plague crosses borders, ports and airports.";
                }
            });
        }

        // During a cure game the same slot holds the plague's estimated death rate, shown
        // as a percentage, and the label changes to match.
        private static void AddCureLethality(List<ModelRow> rows, object d, bool blind)
        {
            // Before the disease is noticed, this row keeps its group and tag but carries no
            // figure.
            if (blind)
            {
                rows.Add(new ModelRow
                {
                    Label = "Estimated death rate, no data",
                    Group = GDisease,
                    Tag = TagTraits,
                    Detail = delegate() { return "The disease has not been noticed yet, so no estimate exists."; }
                });
                return;
            }

            // estimatedDeathRate is scaled from a 0..1 fraction and formatted with Figure rather
            // than Percent. Example: 0.125 becomes 12.5 and reads "12.5 percent".
            float pct = Real(d, "estimatedDeathRate") * 100f;
            rows.Add(new ModelRow
            {
                Label = "Estimated death rate, " + Figure(pct) + " percent",
                Group = GDisease,
                Tag = TagTraits,
                Detail = delegate()
                {
                    return "Of everyone infected, an estimated " + Figure(pct) + " percent will die. "
                         + "This is the figure the game shows in the slot labelled genetic complexity during a cure game.";
                }
            });
        }

        // Disease reports plain totals; the cure report uses the research team's intel
        // figures. The daily average only exists on the plague side, the weekly figure on
        // the cure side.
        private static void AddInfected(List<ModelRow> rows, object d, bool cure, bool blind)
        {
            // The placeholder row returns early, so no infection member is read while blind.
            if (blind)
            {
                rows.Add(new ModelRow
                {
                    Label = "Infected, no data",
                    Group = GOutbreak,
                    Tag = TagInfected,
                    Detail = delegate()
                    {
                        return "The disease has not been noticed yet, so infection figures are unavailable.";
                    }
                });
                return;
            }

            // In a cure game both figures come from the intel counters: today is the current intel
            // total minus the previous one. A plague game uses the plain total and
            // infectedThisTurn.
            long total = cure ? Num(d, "totalInfectedIntelGUI") : Num(d, "totalInfected");
            long today = cure
                ? Num(d, "totalInfectedIntelGUI") - Num(d, "lastTotalInfectedIntelGUI")
                : Num(d, "infectedThisTurn");
            // A drop in the intel total between turns would give a negative difference; it is
            // clamped to zero so it never reads as negative new infections.
            if (today < 0) today = 0;
            // The world percentage is read from a 0..1 ratio in both game kinds and spoken through
            // Percent.
            float pct = Ratio(d, "globalInfectedPercent");
            // The average and the weekly figure are both read in either mode. The detail picks one
            // by mode and omits it unless it is positive.
            double avg = Dbl(d, "averageInfected");
            float weekly = Real(d, "infectedWeekly");

            rows.Add(new ModelRow
            {
                Label = "Infected, " + Pop(total) + ", " + Percent(pct) + " of the world",
                Group = GOutbreak,
                Tag = TagInfected,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    // Exact prints every digit with separators, so the detail gives "1,234,567"
                    // where the label says "1.2 million".
                    sb.Append(Exact(total)).Append(" people are infected, ").Append(Percent(pct)).Append(" of the world. ");
                    sb.Append(Exact(today)).Append(today == 1 ? " new infection today. " : " new infections today. ");
                    if (cure)
                    {
                        if (weekly > 0f) sb.Append("Weekly infection ").Append(Figure(weekly)).Append(" percent.");
                    }
                    else if (avg > 0d)
                    {
                        // The daily average is truncated, not rounded: 12.9 reads as 12.
                        sb.Append(Exact((long)avg)).Append(" per day on average.");
                    }
                    // TrimEnd removes the trailing space left when no third sentence follows.
                    return sb.ToString().TrimEnd();
                }
            });
        }

        private static void AddDead(List<ModelRow> rows, object d, bool cure, bool blind)
        {
            if (blind)
            {
                rows.Add(new ModelRow
                {
                    Label = "Dead, no data",
                    Group = GOutbreak,
                    Tag = TagDead,
                    Detail = delegate()
                    {
                        return "The disease has not been noticed yet, so death figures are unavailable.";
                    }
                });
                return;
            }

            long total = cure ? Num(d, "totalDeadIntelGUI") : Num(d, "totalDead");
            // Same shape as AddInfected: in a cure game, today is the difference between the
            // current and previous intel death totals.
            long today = cure
                ? Num(d, "totalDeadIntelGUI") - Num(d, "lastTotalDeadIntelGUI")
                : Num(d, "deadThisTurn");
            // A falling intel total is clamped to zero, as for infections.
            if (today < 0) today = 0;
            float pct = Ratio(d, "globalDeadPercent");
            double avg = Dbl(d, "averageDead");
            float weekly = Real(d, "deadWeekly");

            rows.Add(new ModelRow
            {
                Label = "Dead, " + Pop(total) + ", " + Percent(pct) + " of the world",
                Group = GOutbreak,
                Tag = TagDead,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    sb.Append(Exact(total)).Append(" people have died, ").Append(Percent(pct)).Append(" of the world. ");
                    sb.Append(Exact(today)).Append(today == 1 ? " death today. " : " deaths today. ");
                    if (cure)
                    {
                        if (weekly > 0f) sb.Append("Weekly deaths ").Append(Figure(weekly)).Append(" percent.");
                    }
                    else if (avg > 0d)
                    {
                        // The average death count is truncated to a whole number before Exact
                        // formats it.
                        sb.Append(Exact((long)avg)).Append(" per day on average.");
                    }
                    return sb.ToString().TrimEnd();
                }
            });
        }

        private static void AddHealthy(List<ModelRow> rows, object d)
        {
            long healthy = Num(d, "totalHealthy");
            float pct = Ratio(d, "globalHealthyPercent");
            // Skipped when both the count and the ratio are zero or less, which also covers a
            // disease object that lacks both members.
            if (healthy <= 0 && pct <= 0f) return;

            rows.Add(new ModelRow
            {
                Label = "Healthy, " + Pop(healthy) + ", " + Percent(pct) + " of the world",
                Group = GOutbreak,
                Tag = TagHealthy,
                Detail = delegate()
                {
                    return Exact(healthy) + " people are still healthy, " + Percent(pct) + " of the world.";
                }
            });
        }

        private static void AddCountries(List<ModelRow> rows, object d)
        {
            // The total is the sum of the infected and uninfected counts, not a member of its own.
            // Example: 30 infected and 15 uninfected reads "Countries infected, 30 of 45". When
            // both counts are zero, the row is skipped.
            int infected = (int)Num(d, "infectedCountryCount");
            int clean = (int)Num(d, "uninfectedCountryCount");
            int total = infected + clean;
            if (total <= 0) return;

            rows.Add(new ModelRow
            {
                Label = "Countries infected, " + infected.ToString(CultureInfo.InvariantCulture) + " of " + total.ToString(CultureInfo.InvariantCulture),
                Group = GOutbreak,
                Tag = TagCountries,
                Detail = delegate()
                {
                    // Only the clean count changes its verb for one; the infected count uses the
                    // plural wording in every case.
                    return infected.ToString(CultureInfo.InvariantCulture) + " countries have the plague, "
                         + clean.ToString(CultureInfo.InvariantCulture) + (clean == 1 ? " is still clean." : " are still clean.");
                }
            });
        }

        private static void AddCureProgress(List<ModelRow> rows, object d)
        {
            // Completion is a 0..1 ratio spoken through Percent; research, requirement and daily
            // figures are raw point values spoken through Figure.
            float done = Ratio(d, "cureCompletePercent");
            float research = Real(d, "globalCureResearch");
            float need = Real(d, "cureRequirements");
            float perDay = Real(d, "globalCureResearchThisTurn");
            // When cureFlag is true, the completion text replaces the percentage in both the label
            // and the detail.
            bool complete = Flag(d, "cureFlag");

            rows.Add(new ModelRow
            {
                Label = complete ? "Cure, complete" : "Cure, " + Percent(done) + " researched",
                Group = GCure,
                Tag = TagCure,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    if (complete) sb.Append("The cure is finished. ");
                    else sb.Append("The cure is ").Append(Percent(done)).Append(" complete. ");
                    // Research points are mentioned only when a positive requirement is known, and
                    // the daily increase only when it is positive.
                    if (need > 0f)
                        sb.Append(Figure(research)).Append(" of ").Append(Figure(need)).Append(" research points. ");
                    if (perDay > 0f) sb.Append(Figure(perDay)).Append(" points added today.");
                    return sb.ToString().TrimEnd();
                }
            });
        }

        // Genetic complexity is derived from severity and DNA, and is named by one of three bands.
        private static void AddDna(List<ModelRow> rows, object d, bool cure)
        {
            int unspent = (int)Num(d, "evoPoints");
            int spent = (int)Num(d, "evoPointsSpent");
            float sev = Real(d, "globalSeverity");
            // Unspent points count double in this sum. Example: severity 10, 20 unspent and 400
            // spent gives floor(10 × 440) = 4400, which is at most 6000 and so reads simple.
            long complexity = (long)Math.Floor(sev * (unspent * 2 + spent));
            // over 18000 complex, over 6000 standard, otherwise simple
            string band = complexity > 18000 ? "complex" : (complexity > 6000 ? "standard" : "simple");

            rows.Add(new ModelRow
            {
                Label = "DNA, " + unspent.ToString(CultureInfo.InvariantCulture) + " unspent, "
                    + spent.ToString(CultureInfo.InvariantCulture) + " spent",
                Group = GDisease,
                Tag = TagDna,
                Detail = delegate()
                {
                    var sb = new StringBuilder();
                    sb.Append("You have ").Append(unspent.ToString(CultureInfo.InvariantCulture))
                      .Append(unspent == 1 ? " DNA point to spend, and have spent " : " DNA points to spend, and have spent ")
                      .Append(spent.ToString(CultureInfo.InvariantCulture)).Append(". ");
                    // Complexity is computed in both modes but spoken only in a plague game.
                    if (!cure) sb.Append("Genetic complexity ").Append(band).Append(", ")
                      .Append(complexity.ToString(CultureInfo.InvariantCulture)).Append(".");
                    return sb.ToString().TrimEnd();
                }
            });
        }

        // Only shown once there are zombies.
        private static void AddZombies(List<ModelRow> rows, object d)
        {
            long zombies = Num(d, "totalZombie");
            if (zombies <= 0) return;

            // The ratio and today's count are read only after a positive zombie total is found; a
            // negative daily count is spoken as zero.
            float pct = Ratio(d, "globalZombiePercent");
            long today = Num(d, "zombiesThisTurn");

            rows.Add(new ModelRow
            {
                Label = "Zombies, " + Pop(zombies) + ", " + Percent(pct) + " of the world",
                Group = GOutbreak,
                Tag = TagZombies,
                Detail = delegate()
                {
                    return Exact(zombies) + " zombies, " + Percent(pct) + " of the world. "
                        + Exact(today < 0 ? 0 : today) + " raised today.";
                }
            });
        }

        // Only shown once there are apes.
        private static void AddApes(List<ModelRow> rows, object d)
        {
            // Ape totals are read as floats and truncated to whole numbers before they are spoken.
            float healthy = Real(d, "apeTotalHealthy");
            float infected = Real(d, "apeTotalInfected");
            float dead = Real(d, "apeTotalDead");
            // Any positive total adds the row. The label names infected and healthy apes; dead
            // apes appear only in the detail.
            if (healthy <= 0 && infected <= 0 && dead <= 0) return;

            rows.Add(new ModelRow
            {
                Label = "Apes, " + Pop((long)infected) + " infected, " + Pop((long)healthy) + " healthy",
                Group = GOutbreak,
                Tag = TagApes,
                Detail = delegate()
                {
                    return Exact((long)infected) + " infected apes, " + Exact((long)healthy)
                         + " healthy, " + Exact((long)dead) + " dead. Colonies "
                         + ((int)Num(d, "apeTotalColonies")).ToString(CultureInfo.InvariantCulture)
                         + ", labs " + ((int)Num(d, "apeTotalLabs")).ToString(CultureInfo.InvariantCulture) + ".";
                }
            });
        }

        // ---- announcement ----

        public string Summary()
        {
            // Any exception during the reads is logged and answered with the same text as a
            // missing disease, so the caller always gets a string.
            try
            {
                object d = Disease ?? ResolveDisease();
                if (d == null) return "Disease statistics unavailable.";

                // Same cure and blind rules as BuildRows, so the summary and the rows agree on
                // when figures are withheld.
                bool cure = Flag(d, "isCure");
                bool blind = cure && !Flag(d, "diseaseNoticed");

                var sb = new StringBuilder();
                sb.Append(PlagueTypeName(d, cure));
                int day = (int)Num(d, "turnNumber");
                if (day > 0) sb.Append(", day ").Append(day.ToString(CultureInfo.InvariantCulture));
                sb.Append(". ");

                if (blind)
                {
                    sb.Append("No data yet.");
                }
                else
                {
                    // Totals use the intel counters in a cure game, matching the Infected and Dead
                    // rows.
                    long inf = cure ? Num(d, "totalInfectedIntelGUI") : Num(d, "totalInfected");
                    long dead = cure ? Num(d, "totalDeadIntelGUI") : Num(d, "totalDead");
                    sb.Append(Pop(inf)).Append(" infected, ").Append(Pop(dead)).Append(" dead. ");
                    sb.Append("Cure ").Append(Percent(Ratio(d, "cureCompletePercent"))).Append(".");
                }

                // Unspent DNA is mentioned even while blind, and only when above zero.
                int dna = (int)Num(d, "evoPoints");
                if (dna > 0) sb.Append(" ").Append(dna.ToString(CultureInfo.InvariantCulture))
                    .Append(dna == 1 ? " DNA unspent." : " DNA unspent.");

                if (Count > 0) sb.Append(" ").Append(Count).Append(Count == 1 ? " layer." : " layers.");
                return sb.ToString();
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                return "Disease statistics unavailable.";
            }
        }

        // ---- resolution ----

        /// <summary>
        /// The disease currently in play: CGameManager.GetMyDisease when the game is running,
        /// otherwise the disease of the local player.
        /// </summary>
        internal static object ResolveDisease()
        {
            // Returns null when CGameManager cannot be resolved or neither route yields a disease;
            // an exception is logged before returning null.
            try
            {
                Type gm = TypeCache.Resolve("CGameManager");
                if (gm == null) return null;

                // game is tried as a static field first, then as a static property, so either
                // declaration is found.
                object game = gm.GetField("game", SF)?.GetValue(null)
                           ?? gm.GetProperty("game", SF)?.GetValue(null, null);
                if (game != null)
                {
                    // An exception from GetMyDisease is swallowed here, so the local player route
                    // below is still tried.
                    try
                    {
                        var m = game.GetType().GetMethod("GetMyDisease", BF);
                        object d = m?.Invoke(game, null);
                        if (d != null) return d;
                    }
                    catch { }
                }

                // The fallback reads the disease from the static localPlayerInfo, again trying the
                // field before the property; Get, used elsewhere, tries the property first.
                object local = gm.GetField("localPlayerInfo", SF)?.GetValue(null)
                            ?? gm.GetProperty("localPlayerInfo", SF)?.GetValue(null, null);
                if (local == null) return null;
                return local.GetType().GetField("disease", BF)?.GetValue(local)
                    ?? local.GetType().GetProperty("disease", BF)?.GetValue(local, null);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                return null;
            }
        }

        // During a cure game the cure scenario picks the name; otherwise the game's own
        // GetDiseaseNameLoc names the disease, with the raw disease type as fallback.
        private static string PlagueTypeName(object d, bool cure)
        {
            try
            {
                Type gm = TypeCache.Resolve("CGameManager");
                if (gm != null)
                {
                    if (cure)
                    {
                        // The cure scenario's overload is found only by an exact match on the
                        // scenario's runtime type.
                        object scenario = Get(d, "cureScenario");
                        if (scenario != null)
                        {
                            var m = gm.GetMethod("GetDiseaseNameLoc", SF, null,
                                new Type[] { scenario.GetType() }, null);
                            string s = m?.Invoke(null, new object[] { scenario }) as string;
                            if (!string.IsNullOrEmpty(s)) return s;
                        }
                    }

                    var dm = gm.GetMethod("GetDiseaseNameLoc", SF, null,
                        new Type[] { d.GetType() }, null);
                    // When no overload takes the disease's exact runtime type, the first static
                    // GetDiseaseNameLoc with a single parameter that accepts the disease, such as
                    // one declared on a base type, is used instead.
                    if (dm == null)
                    {
                        foreach (MethodInfo c in gm.GetMethods(SF))
                        {
                            if (c.Name != "GetDiseaseNameLoc") continue;
                            ParameterInfo[] ps = c.GetParameters();
                            if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(d)) { dm = c; break; }
                        }
                    }
                    string n = dm?.Invoke(null, new [] { d }) as string;
                    if (!string.IsNullOrEmpty(n)) return n;
                }
            }
            catch { }

            // Any failure above, including an exception inside the invoked method, falls through
            // to the diseaseType member.
            try
            {
                object t = Get(d, "diseaseType");
                if (t != null) return Prettify(t.ToString());
            }
            catch { }

            // Last resort when neither the game's naming method nor diseaseType gives a name.
            return cure ? "Cure" : "Plague";
        }

        // CGameManager.GetDifficultyLocalisedString takes the difficulty first; any further
        // parameters get their type's default. Falls back to the four names if the call fails.
        private static string DifficultyName(object d)
        {
            try
            {
                // The difficulty is read once and used both for the localised call and for the
                // fallback table.
                int diff = (int)Num(d, "difficulty");
                Type gm = TypeCache.Resolve("CGameManager");
                if (gm != null)
                {
                    var m = gm.GetMethod("GetDifficultyLocalisedString", SF);
                    if (m != null)
                    {
                        try
                        {
                            ParameterInfo[] ps = m.GetParameters();
                            // Every parameter after the first gets a default value. Example: a
                            // method taking (int, bool) is called with (difficulty, false). With
                            // no parameters, the assignment to args[0] throws and the fallback
                            // table below is used.
                            object[] args = new object[ps.Length];
                            args[0] = diff;
                            for (int i = 1; i < ps.Length; i++)
                                args[i] = ps[i].ParameterType.IsValueType
                                    ? Activator.CreateInstance(ps[i].ParameterType) : null;
                            string named = m.Invoke(null, args) as string;
                            if (!string.IsNullOrEmpty(named)) return named;
                        }
                        catch { }
                    }
                }

                // Reached when the method is missing, throws or returns empty. Values outside 0 to
                // 3 give null, so AddRun leaves the difficulty out.
                switch (diff)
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

        // During a cure game the nexus reads "unknown" until the local disease there has intel.
        private static string NexusName(object d, bool cure)
        {
            try
            {
                // A missing nexus gives null, so the origin row relies on the date alone.
                object n = Get(d, "nexus");
                if (n == null) return null;
                // In a cure game without intel, "unknown" is returned before the name is read.
                if (cure && !NexusIntel(n, d)) return "unknown";

                string raw = Str(n, "name");
                if (string.IsNullOrEmpty(raw)) return null;

                // The name is treated as a localisation key, and the raw name is kept when
                // localisation returns empty.
                string loc = AccessibilityMgr.LocaliseGameKey(raw);
                return string.IsNullOrEmpty(loc) ? raw : loc;
            }
            catch { return null; }
        }

        private static bool NexusIntel(object nexus, object d)
        {
            try
            {
                MethodInfo m = nexus.GetType().GetMethod("GetLocalDisease", BF);
                object intel = m?.Invoke(nexus, new[] { d });
                // A missing GetLocalDisease, a null result, a missing or non-bool hasIntel, or any
                // exception all count as having intel; only an explicit false hides the nexus.
                if (intel == null) return true;

                object v = intel.GetType().GetProperty("hasIntel", BF)?.GetValue(intel, null)
                        ?? intel.GetType().GetField("hasIntel", BF)?.GetValue(intel);
                return !(v is bool) || (bool)v;
            }
            catch { return true; }
        }

        // World.startDate is a tick count for the start of the game; on the cure screen the
        // date is moved on by the turn the disease was discovered.
        private static string StartDateText(object d, bool cure)
        {
            try
            {
                Type wt = TypeCache.Resolve("World");
                // Only a public static instance field is looked up here, a narrower search than
                // the SF flags used elsewhere.
                object world = wt?.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (world == null) return null;

                long start = Num(world, "startDate");
                // A zero or missing start date yields no date, and the origin row falls back to
                // the nexus alone.
                if (start <= 0) return null;

                // DateTime(long) reads the value as 100-nanosecond ticks.
                var date = new DateTime(start);
                if (cure)
                {
                    int turns = (int)Num(d, "cureDiseaseDiscoveredTurn");
                    if (turns <= 0) return null;
                    // Example: a discovery turn of 30 moves the date on by 30 days. A discovery
                    // turn of zero or less hides the date in a cure game.
                    date = date.AddDays(turns);
                }

                // The invariant culture gives the day, the full English month name and a
                // four-digit year whatever the player's system culture is.
                return date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
            }
            catch { return null; }
        }

        // ---- formatting ----

        // Only underscore-separated values are split into capitalised words.
        private static string Prettify(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            if (raw.IndexOf('_') < 0) return raw;
            // Example: "ABC_DEF" becomes "Abc Def". Each segment's first letter is upper-cased and
            // the rest lower-cased; empty segments are left as they are.
            string[] parts = raw.Split('_');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length == 0) continue;
                parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", parts);
        }

        // Ratios from the model are 0..1. Under 1 percent keeps one decimal, a zero figure
        // reads as "0 percent".
        private static string Percent(float ratio)
        {
            // Example: 0.0005 gives 0.05 and reads "less than 0.1 percent"; 0.004 reads "0.4
            // percent"; 0.456 reads "46 percent" after rounding. Negative ratios read as zero.
            float p = ratio * 100f;
            if (p <= 0f) return "0 percent";
            if (p < 0.1f) return "less than 0.1 percent";
            if (p < 1f) return p.ToString("0.0", CultureInfo.InvariantCulture) + " percent";
            return p.ToString("0", CultureInfo.InvariantCulture) + " percent";
        }

        // Large populations are rounded to a word rather than counted out digit by digit.
        private static string Pop(long n)
        {
            // Example: 2,500,000 reads "2.5 million" and 1,234 reads "1 thousand". Values under
            // 1000, negatives included, print as plain digits.
            if (n >= 1000000000L) return (n / 1e9).ToString("0.0", CultureInfo.InvariantCulture) + " billion";
            if (n >= 1000000L) return (n / 1e6).ToString("0.0", CultureInfo.InvariantCulture) + " million";
            if (n >= 1000L) return (n / 1000.0).ToString("0", CultureInfo.InvariantCulture) + " thousand";
            return n.ToString(CultureInfo.InvariantCulture);
        }

        private static string Exact(long n)
        {
            // n0 with the invariant culture groups digits with commas and prints no decimals:
            // 1234567 reads "1,234,567".
            return n.ToString("n0", CultureInfo.InvariantCulture);
        }

        // Under 100 one decimal place, otherwise none.
        private static string Figure(float v)
        {
            // Example: 12.34 reads "12.3" and 250.6 reads "251".
            if (v >= 100f) return v.ToString("0", CultureInfo.InvariantCulture);
            return v.ToString("0.0", CultureInfo.InvariantCulture);
        }

        // ---- reflection ----

        // Properties are tried first, fields are the fallback.
        private static object Get(object o, string member)
        {
            // A null object, a missing member or an exception gives null, which the typed readers
            // turn into their defaults. A write-only property falls back to a field of the same
            // name.
            if (o == null) return null;
            try
            {
                Type t = o.GetType();
                // BF covers public and non-public instance members only, so static members of the
                // disease are not found here.
                PropertyInfo p = t.GetProperty(member, BF);
                if (p != null && p.CanRead) return p.GetValue(o, null);
                return t.GetField(member, BF)?.GetValue(o);
            }
            catch { return null; }
        }

        private static float Ratio(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                if (v == null) return 0f;
                // Convert.ToSingle accepts int, long, double and other convertible values;
                // anything that cannot convert gives 0.
                return Convert.ToSingle(v, CultureInfo.InvariantCulture);
            }
            catch { return 0f; }
        }

        private static float Real(object o, string member)
        {
            // Delegates to Ratio, so both readers return identical values for the same member.
            return Ratio(o, member);
        }

        private static double Dbl(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                if (v == null) return 0;
                // Used for the daily averages, so large counts keep double precision until they
                // are truncated for speech.
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch { return 0; }
        }

        private static long Num(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                if (v == null) return 0;
                // Convert.ToInt64 rounds a fractional value to the nearest integer, with halves
                // going to the even neighbour. A value out of range throws and gives 0.
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            catch { return 0; }
        }

        private static bool Flag(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                // Only a real bool true counts; a nonzero number or the string "true" reads as
                // false.
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        private static string Str(object o, string member)
        {
            // A non-string value gives null rather than its ToString text.
            try { return Get(o, member) as string; }
            catch { return null; }
        }
    }
}
