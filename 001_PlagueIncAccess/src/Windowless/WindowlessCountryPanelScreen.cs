/*
 * Builds a spoken, read-only detail view of one country object, reading every figure from member
 * names through reflection. BuildRows first decides whether outbreak figures may be shown, needing
 * an original population above zero and intel not denied in a cure game. It then calls the Add
 * methods in a fixed order, each adding one row or none. Most figures are read once per build and
 * captured in labels and Detail closures. Route destinations, medical capacity, continent and the
 * nuke source are read only when a detail is asked for. Summary gives a one-line account for other
 * callers, and members that are missing or fail to convert read as zero, false or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace PlagueIncAccess.Windowless {
    /// <summary>
    /// Windowless detail screen for one country: infection, deaths, population, transmission
    /// routes, border crossings, cure research, climate and wealth, and status, all read off
    /// the country's data.
    /// </summary>
    public sealed class WindowlessCountryPanelScreen : WindowlessScreen {
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>The GameCountry the panel describes.</summary>
        public object Country { get; set; }

        /// <summary>
        /// With no country set, the title falls back to a generic one.
        /// </summary>
        public override string Title {
            get {
                object c = Country;
                return c == null ? "Country details" : DisplayName(c) + ", country details";
            }
        }

        /// <summary>
        /// Groups are plain names and tags are fixed strings, so a row keeps the same tag whichever
        /// country is shown and however often rows are rebuilt.
        /// </summary>
        private const string GOutbreak = "Outbreak";
        private static readonly string TagInfection = "country.panel.infection";
        private static readonly string TagDeaths = "country.panel.deaths";
        private static readonly string TagPopulation = "country.panel.population";
        private const string GGeography = "Geography";
        private static readonly string TagRoutes = "country.panel.routes";
        private static readonly string TagBorders = "country.panel.borders";
        private const string GCure = "Cure";
        private static readonly string TagCure = "country.panel.cure";
        private const string GProfile = "Profile";
        private static readonly string TagProfile = "country.panel.profile";
        private const string GStatus = "Status";
        private static readonly string TagStatus = "country.panel.status";

        protected override void BuildRows(List<ModelRow> rows) {
            object c = Country;
            if (c == null) return;

            bool intelDenied = IntelDenied(c);
            // A country whose originalPopulation is missing or zero gets no outbreak rows at all,
            // not even the no-intelligence row.
            bool hasPopulation = Num(c, "originalPopulation") > 0;

            // When intel is denied, this one placeholder row replaces the infection, deaths and
            // population rows and takes the infection tag.
            if (hasPopulation && intelDenied) {
                rows.Add(new ModelRow {
                    Label = "No intelligence on this country",
                    Group = GOutbreak,
                    Tag = TagInfection,
                    Detail = () => "You have no intelligence here, so infection and death figures are unavailable. Gather intel to reveal them."
                });
            }
            else if (hasPopulation) {
                AddInfection(rows, c);
                AddDeaths(rows, c);
                AddPopulation(rows, c);
            }

            // Routes, crossings, cure, profile and status are built whether or not outbreak
            // figures were shown; cure, profile and status may add nothing.
            AddRoutes(rows, c);
            AddBorders(rows, c);
            AddCure(rows, c);
            AddProfile(rows, c);
            AddStatus(rows, c);
        }

        private static void AddInfection(List<ModelRow> rows, object c) {
            // Ratio members hold fractions. Example: infectedPercent 0.0123 and totalInfected
            // 1,234,567 give the label "Infection, 1 percent, 1.2 million infected".
            float pct = Ratio(c, "infectedPercent");
            long total = Num(c, "totalInfected");
            long zombies = Num(c, "totalZombie");
            float zpct = Ratio(c, "zombiePercent");

            StringBuilder label = new StringBuilder("Infection, ");
            // "none" needs both the count and the ratio to be zero or less; if either is positive,
            // both figures are spoken.
            if (total <= 0 && pct <= 0f) label.Append("none");
            else label.Append(Percent(pct)).Append(", ").Append(Pop(total)).Append(" infected");
            if (zombies > 0) label.Append(", ").Append(Pop(zombies)).Append(" zombies");

            rows.Add(new ModelRow {
                Label = label.ToString(),
                Group = GOutbreak,
                Tag = TagInfection,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    // The Detail uses the values captured above, so it repeats the figures as they
                    // were when rows were built.
                    if (total <= 0 && pct <= 0f) {
                        sb.Append("No infection here yet.");
                    } else {
                        sb.Append(Percent(pct)).Append(" of the population is infected, ")
                          .Append(Exact(total)).Append(" people.");
                    }
                    if (zombies > 0) {
                        sb.Append(" Zombies, ").Append(Percent(zpct)).Append(", ").Append(Exact(zombies)).Append(".");
                    }
                    return sb.ToString();
                }
            });
        }

        private static void AddDeaths(List<ModelRow> rows, object c) {
            float pct = Ratio(c, "deadPercent");
            long total = Num(c, "totalDead");
            // The deaths label follows the same rule as infection: "none" only when both figures
            // are zero or less.
            rows.Add(new ModelRow {
                Label = total <= 0 && pct <= 0f ? "Deaths, none" : "Deaths, " + Percent(pct) + ", " + Pop(total) + " dead",
                Group = GOutbreak,
                Tag = TagDeaths,
                Detail = () => total <= 0 && pct <= 0f
                    ? "Nobody has died here."
                    : Percent(pct) + " of the original population has died, " + Exact(total) + " people."
            });
        }

        private static void AddPopulation(List<ModelRow> rows, object c) {
            long cur = Num(c, "currentPopulation");
            long orig = Num(c, "originalPopulation");
            long healthy = Num(c, "totalHealthy");
            float hpct = Ratio(c, "healthyPercent");
            rows.Add(new ModelRow {
                Label = "Population, " + Pop(cur) + " alive of " + Pop(orig) + ", " + Pop(healthy) + " healthy",
                Group = GOutbreak,
                Tag = TagPopulation,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Exact(cur)).Append(" people are still alive, out of ").Append(Exact(orig))
                      .Append(" originally. ").Append(Exact(healthy)).Append(" are healthy, ")
                      .Append(Percent(hpct)).Append(".");
                    // The size word is read when the detail is requested and left out if
                    // countrySize is missing.
                    string size = SizeWord(c);
                    if (size != null) sb.Append(" This is a ").Append(size).Append(" country.");
                    return sb.ToString();
                }
            });
        }

        private static void AddRoutes(List<ModelRow> rows, object c) {
            // Counts come from each member as an ICollection; a missing member or a non-collection
            // counts as zero.
            int land = CountOf(c, "landRoutes");
            int sea = CountOf(c, "seaRoutes");
            int air = CountOf(c, "airRoutes");
            List<string> parts = new List<string>();
            if (land > 0) parts.Add(land + (land == 1 ? " land route" : " land routes"));
            if (sea > 0) parts.Add(sea + (sea == 1 ? " sea route" : " sea routes"));
            if (air > 0) parts.Add(air + (air == 1 ? " air route" : " air routes"));

            rows.Add(new ModelRow {
                Label = parts.Count == 0 ? "Transmission routes, none, isolated" : "Transmission routes, " + string.Join(", ", parts.ToArray()),
                Group = GGeography,
                Tag = TagRoutes,
                Detail = () => {
                    // The detail lists destinations sea first, then air, then land, while the
                    // label counts land, sea, air; each kind names at most four countries.
                    if (parts.Count == 0) return "This country has no outbound routes. Nothing spreads in or out of here by land, sea or air.";
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Join(", ", parts.ToArray())).Append(".");
                    AppendDestinations(sb, c, "seaRoutes", "By sea to");
                    AppendDestinations(sb, c, "airRoutes", "By air to");
                    AppendDestinations(sb, c, "landRoutes", "By land to");
                    return sb.ToString();
                }
            });
        }

        private static void AddBorders(List<ModelRow> rows, object c) {
            // Flag reads a missing member as false, so a missing status is spoken as "closed";
            // ports and airports are mentioned in the label only when the country has them.
            bool borders = Flag(c, "borderStatus");
            bool ports = Flag(c, "hasPorts");
            bool airports = Flag(c, "hasAirports");
            bool portsOpen = Flag(c, "portStatus");
            bool airOpen = Flag(c, "airportStatus");

            List<string> parts = new List<string>();
            parts.Add("borders " + (borders ? "open" : "closed"));
            if (ports) parts.Add("ports " + (portsOpen ? "open" : "closed"));
            if (airports) parts.Add("airports " + (airOpen ? "open" : "closed"));

            rows.Add(new ModelRow {
                Label = "Crossings, " + string.Join(", ", parts.ToArray()),
                Group = GGeography,
                Tag = TagBorders,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Land borders are ").Append(borders ? "open" : "closed").Append(". ");
                    if (ports) sb.Append("Sea ports are ").Append(portsOpen ? "open" : "closed").Append(". ");
                    else sb.Append("This country has no sea ports. ");
                    if (airports) sb.Append("Airports are ").Append(airOpen ? "open" : "closed").Append(".");
                    else sb.Append("This country has no airports.");
                    return sb.ToString();
                }
            });
        }

        /// <summary>
        /// No row is added when both lab figures are zero or less. Figure shows values of 10 or
        /// more as whole numbers, e.g. 12.6 as "13" and 2.34 as "2.3".
        /// </summary>
        private static void AddCure(List<ModelRow> rows, object c) {
            float capacity = Real(c, "labCapacity");
            float daily = Real(c, "labDailyResearch");
            if (capacity <= 0f && daily <= 0f) return;

            StringBuilder label = new StringBuilder("Cure research");
            if (capacity > 0f) label.Append(", lab capacity ").Append(Figure(capacity));
            if (daily > 0f) label.Append(", ").Append(Figure(daily)).Append(" per day");

            rows.Add(new ModelRow {
                Label = label.ToString(),
                Group = GCure,
                Tag = TagCure,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("This country contributes to the cure. ");
                    if (capacity > 0f) sb.Append("Lab capacity ").Append(Figure(capacity)).Append(". ");
                    if (daily > 0f) sb.Append("Daily research ").Append(Figure(daily)).Append(". ");
                    // Medical capacity is read when the detail is requested and left out unless it
                    // is above zero.
                    float medical = Real(c, "medicalCapacity");
                    if (medical > 0f) sb.Append("Medical capacity ").Append(Figure(medical)).Append(".");
                    return sb.ToString();
                }
            });
        }

        private static void AddProfile(List<ModelRow> rows, object c) {
            List<string> traits = new List<string>();
            // Each pair takes the first flag that is true, so a country flagged both hot and cold
            // is called hot; with no trait flags set, no row is added.
            if (Flag(c, "hot")) traits.Add("hot"); else if (Flag(c, "cold")) traits.Add("cold");
            if (Flag(c, "arid")) traits.Add("arid"); else if (Flag(c, "humid")) traits.Add("humid");
            if (Flag(c, "urban")) traits.Add("urban"); else if (Flag(c, "rural")) traits.Add("rural");
            if (Flag(c, "wealthy")) traits.Add("wealthy"); else if (Flag(c, "poverty")) traits.Add("poor");
            if (traits.Count == 0) return;

            rows.Add(new ModelRow {
                Label = "Climate and wealth, " + string.Join(", ", traits.ToArray()),
                Group = GProfile,
                Tag = TagProfile,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("This country is ").Append(JoinWithAnd(traits)).Append(".");
                    string continent = ContinentName(c);
                    if (continent != null) sb.Append(" It is in ").Append(continent).Append(".");
                    sb.Append(" These traits decide which transmissions and symptoms work well here.");
                    return sb.ToString();
                }
            });
        }

        private static void AddStatus(List<ModelRow> rows, object c) {
            // A row appears only when the country is nuked or destroyed, and both words appear if
            // both hold.
            bool nuked = Flag(c, "nuked");
            bool destroyed = Flag(c, "isDestroyed");
            if (!nuked && !destroyed) return;
            List<string> parts = new List<string>();
            if (destroyed) parts.Add("destroyed");
            if (nuked) parts.Add("nuked");
            rows.Add(new ModelRow {
                Label = "Status, " + string.Join(", ", parts.ToArray()),
                Group = GStatus,
                Tag = TagStatus,
                Detail = () => {
                    StringBuilder sb = new StringBuilder();
                    if (destroyed) sb.Append("This country is destroyed. Its entire population is dead or turned. ");
                    if (nuked) {
                        sb.Append("It has been hit by a nuclear strike");
                        string by = Str(c, "nukedBy");
                        if (!string.IsNullOrEmpty(by)) sb.Append(" from ").Append(by);
                        sb.Append(".");
                    }
                    // TrimEnd drops the trailing space left when the country is destroyed but not
                    // nuked.
                    return sb.ToString().TrimEnd();
                }
            });
        }

        /// <summary>
        /// Population is checked before intel, so an empty country reads "No population." in any
        /// game. Nuked takes precedence over destroyed here, unlike the status row, which names
        /// both.
        /// </summary>
        public string Summary() {
            try {
                object c = Country;
                if (c == null) return "No country selected.";
                StringBuilder sb = new StringBuilder();
                sb.Append(DisplayName(c));
                string continent = ContinentName(c);
                if (continent != null) sb.Append(", ").Append(continent);
                sb.Append(". ");
                if (Num(c, "originalPopulation") <= 0) {
                    sb.Append("No population.");
                }
                else if (IntelDenied(c)) {
                    sb.Append("No intelligence on this country.");
                }
                else {
                    sb.Append(Pop(Num(c, "currentPopulation"))).Append(" alive, ")
                      .Append(Percent(Ratio(c, "infectedPercent"))).Append(" infected, ")
                      .Append(Percent(Ratio(c, "deadPercent"))).Append(" dead.");
                }
                sb.Append(" Borders ").Append(Flag(c, "borderStatus") ? "open" : "closed").Append(".");
                if (Flag(c, "nuked")) sb.Append(" Nuked.");
                else if (Flag(c, "isDestroyed")) sb.Append(" Destroyed.");
                // Count is the base screen's count and is spoken as a number of layers when above
                // zero.
                if (Count > 0) sb.Append(" ").Append(Count).Append(Count == 1 ? " layer." : " layers.");
                return sb.ToString();
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
                return "Country details unavailable.";
            }
        }

        /// <summary>
        /// True in a cure game when the country reports that the local player's disease has no
        /// intel there.
        /// </summary>
        private static bool IntelDenied(object c) {
            // Every step must succeed for a denial: a missing game manager, a non-cure game, no
            // player info, no disease, no intel object or any exception gives false, so figures
            // are shown. Only a hasIntel read as false denies them.
            try {
                Type gm = PlagueIncAccess.Plugin.Binders.TypeCache.Resolve("CGameManager");
                if (gm == null) return false;

                object isCure = gm.GetProperty("IsCureGame", SF)?.GetValue(null, null);
                if (!(isCure is bool && (bool)isCure)) return false;

                object info = gm.GetProperty("localPlayerInfo", SF)?.GetValue(null, null);
                // localPlayerInfo is tried as a static property first, then as a static field.
                if (info == null) info = gm.GetField("localPlayerInfo", SF)?.GetValue(null);
                if (info == null) return false;

                object disease = info.GetType().GetField("disease", BF)?.GetValue(info);
                if (disease == null) disease = info.GetType().GetProperty("disease", BF)?.GetValue(info, null);
                if (disease == null) return false;

                MethodInfo method = c.GetType().GetMethod("GetLocalDisease", BF);
                object intel = method?.Invoke(c, new object[] { disease });
                if (intel == null) return false;

                object has = intel.GetType().GetProperty("hasIntel", BF)?.GetValue(intel, null);
                if (has == null) has = intel.GetType().GetField("hasIntel", BF)?.GetValue(intel);
                return has is bool && !(bool)has;
            }
            catch { return false; }
        }

        /// <summary>The country's display name, localised the way the world map shows it.</summary>
        private static string DisplayName(object c) {
            // The raw name is passed to the game's localisation as a key; an empty result keeps
            // the raw name, and no name or an exception gives "This country".
            try {
                string raw = WindowlessCountryScanner.NameOf(c);
                if (string.IsNullOrEmpty(raw)) return "This country";
                string localised = Accessibility.AccessibilityMgr.LocaliseGameKey(raw);
                return string.IsNullOrEmpty(localised) ? raw : localised;
            }
            catch { return "This country"; }
        }

        /// <summary>
        /// The country's continent, from its continent string, else from continentType; both go
        /// through the same prettifier.
        /// </summary>
        private static string ContinentName(object c) {
            // The continent string wins over continentType; an empty type string or NONE gives
            // null, so callers leave the continent out.
            try {
                string continent = Str(c, "continent");
                if (!string.IsNullOrEmpty(continent)) return Prettify(continent);
                object type = Get(c, "continentType");
                if (type == null) return null;
                string text = type.ToString();
                if (string.IsNullOrEmpty(text) || text == "NONE") return null;
                return Prettify(text);
            }
            catch { return null; }
        }

        /// <summary>GC_Medium → medium.</summary>
        private static string SizeWord(object c) {
            // The GC_ prefix is removed ignoring case and the rest lowercased; a value without the
            // prefix is only lowercased.
            try {
                object size = Get(c, "countrySize");
                if (size == null) return null;
                string text = size.ToString();
                if (string.IsNullOrEmpty(text)) return null;
                if (text.StartsWith("GC_", StringComparison.OrdinalIgnoreCase)) text = text.Substring(3);
                return text.ToLowerInvariant();
            }
            catch { return null; }
        }

        /// <summary>NORTH_AMERICA → North America.</summary>
        private static string Prettify(string raw) {
            // Text without underscores is returned as it is, so "EUROPE" stays in capitals while
            // "NORTH_AMERICA" becomes "North America".
            if (string.IsNullOrEmpty(raw)) return raw;
            if (raw.IndexOf('_') < 0) return raw;
            string[] parts = raw.Split('_');
            for (int i = 0; i < parts.Length; i++) {
                if (parts[i].Length == 0) continue;
                parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Names up to four countries a country can reach by one kind of route, from each
        /// route's destination.
        /// </summary>
        private static void AppendDestinations(StringBuilder sb, object c, string listField, string lead) {
            // Duplicate names and destinations whose name falls back to "This country" are
            // skipped. The loop stops once four distinct names are collected. An exception leaves
            // the builder as it was, because appending happens only at the end.
            try {
                IEnumerable list = Get(c, listField) as IEnumerable;
                if (list == null) return;
                List<string> names = new List<string>();
                foreach (object pair in list) {
                    if (pair == null) continue;
                    object dest = pair.GetType().GetField("destination", BF)?.GetValue(pair)
                               ?? pair.GetType().GetProperty("destination", BF)?.GetValue(pair, null);
                    if (dest == null) continue;
                    string name = DisplayName(dest);
                    if (!string.IsNullOrEmpty(name) && name != "This country" && !names.Contains(name)) names.Add(name);
                    if (names.Count >= 4) break;
                }
                if (names.Count == 0) return;
                sb.Append(" ").Append(lead).Append(" ").Append(JoinWithAnd(names)).Append(".");
            }
            catch { }
        }

        /// <summary>
        /// ["A", "B", "C"] gives "A, B and C", with no comma before "and"; a single item is
        /// returned alone.
        /// </summary>
        private static string JoinWithAnd(List<string> items) {
            if (items == null || items.Count == 0) return string.Empty;
            if (items.Count == 1) return items[0];
            List<string> rest = items.GetRange(0, items.Count - 1);
            return string.Join(", ", rest.ToArray()) + " and " + items[items.Count - 1];
        }

        /// <summary>
        /// Example: 0.0005 gives 0.05, spoken "less than 0.1 percent"; 0.004 gives "0.4 percent";
        /// 0.999 rounds to "100 percent". A zero or negative ratio gives "0 percent".
        /// </summary>
        private static string Percent(float ratio) {
            float pct = ratio * 100f;
            if (pct <= 0f) return "0 percent";
            if (pct < 0.1f) return "less than 0.1 percent";
            if (pct < 1f) return pct.ToString("0.0", CultureInfo.InvariantCulture) + " percent";
            return pct.ToString("0", CultureInfo.InvariantCulture) + " percent";
        }

        /// <summary>
        /// Example: 1,500,000,000 gives "1.5 billion" and 45,678 gives "46 thousand"; values under
        /// 1000, negatives included, are spoken in full.
        /// </summary>
        private static string Pop(long n) {
            if (n >= 1000000000L) return (n / 1000000000.0).ToString("0.0", CultureInfo.InvariantCulture) + " billion";
            if (n >= 1000000L) return (n / 1000000.0).ToString("0.0", CultureInfo.InvariantCulture) + " million";
            if (n >= 1000L) return (n / 1000.0).ToString("0", CultureInfo.InvariantCulture) + " thousand";
            return n.ToString(CultureInfo.InvariantCulture);
        }

        private static string Exact(long n) {
            // Invariant culture groups digits with commas, e.g. 1234567 as "1,234,567".
            return n.ToString("n0", CultureInfo.InvariantCulture);
        }

        private static string Figure(float v) {
            return v >= 10f ? v.ToString("0", CultureInfo.InvariantCulture) : v.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Properties are tried before fields here; a property with no getter falls through to a
        /// field of the same name.
        /// </summary>
        private static object Get(object o, string member) {
            if (o == null) return null;
            try {
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(member, BF);
                if (p != null && p.CanRead) return p.GetValue(o, null);
                FieldInfo f = t.GetField(member, BF);
                return f != null ? f.GetValue(o) : null;
            }
            catch { return null; }
        }

        private static float Ratio(object o, string member) {
            try {
                object v = Get(o, member);
                // Any value convertible to float is accepted; a null member gives 0 and a failed
                // conversion is caught and also gives 0.
                return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture);
            }
            catch { return 0f; }
        }

        private static float Real(object o, string member) {
            try {
                object v = Get(o, member);
                return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture);
            }
            catch { return 0f; }
        }

        private static long Num(object o, string member) {
            try {
                object v = Get(o, member);
                // A float value is rounded to the nearest whole number by Convert; null or a
                // failed conversion gives 0.
                return v == null ? 0L : Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            catch { return 0L; }
        }

        private static bool Flag(object o, string member) {
            try {
                object v = Get(o, member);
                // Only a boxed true counts; a missing member or a non-bool value reads as false.
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        private static string Str(object o, string member) {
            // A member that is not a string reads as null.
            try { return Get(o, member) as string; }
            catch { return null; }
        }

        private static int CountOf(object o, string member) {
            try {
                return (Get(o, member) as ICollection)?.Count ?? 0;
            }
            catch { return 0; }
        }
    }
}
