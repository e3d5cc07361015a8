/*
 * Builds a filterable spoken list of the game's countries for a screen with no game window. It
 * reads the World singleton's countries by reflection, keeps those matching the chosen category,
 * sorts them, and emits one row per matched country with a name, an optional suffix, a continent
 * group and a dossier built when read. Categories come from a fixed table. Live() hides the
 * targeting one unless an ability is armed, and CurrentCategory() finds the chosen category again
 * in that list before each use. Country fields are read through small reflection helpers that turn
 * a missing member or an exception into 0, false, null or "(unknown)", so a changed game type
 * yields empty or zeroed text instead of a crash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// A named filter over country objects: Match decides membership, and Annotate, when not null,
    /// gives the text appended after the country's name in its row.
    /// </summary>
    public sealed class ScannerCategory
    {
        public readonly string Name;
        public readonly Func<object, bool> Match;
        public readonly Func<object, string> Annotate;   // optional per-row suffix

        public ScannerCategory(string name, Func<object, bool> match, Func<object, string> annotate = null)
        {
            Name     = name;
            Match    = match;
            Annotate = annotate;
        }
    }

    public sealed class WindowlessCountryScanner : WindowlessScreen
    {
        /// <summary>
        /// Public and non-public instance members, used for every reflective read of country and
        /// world members so private game state is reachable.
        /// </summary>
        private static readonly BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Order here is the cycling order. Pct returns the game's fraction times 100, so an
        /// infectedPercent of 0.123 shows as "12.3% infected" through the 0.# format. Wiped out
        /// also needs a positive originalPopulation, so a country with no readable population is
        /// not listed. Because Flag gives false for a missing member, a country without a readable
        /// borderStatus falls under Borders closed. Largest population matches everything; only its
        /// sort differs.
        /// </summary>
        private static readonly ScannerCategory[] Categories =
        {
            new ScannerCategory("All countries",        c => true,                                                               (o) => ((float)Pct(o, "infectedPercent") > 0f ? string.Format("{0:0.#}% infected", Pct(o, "infectedPercent")) : "clean")),
            new ScannerCategory("Valid targets",        c => AbilityTargeting.IsValidTarget(c),                                   (o) => ((float)Pct(o, "infectedPercent") > 0f ? string.Format("{0:0.#}% infected", Pct(o, "infectedPercent")) : "clean")),
            new ScannerCategory("Infected",             c => Pct(c, "infectedPercent") > 0f,                                       (o) => string.Format("{0:0.#}% infected", Pct(o, "infectedPercent"))),
            new ScannerCategory("Uninfected",           c => Pct(c, "infectedPercent") <= 0f,                                      (o) => string.Format("{0:n0} people", Num(o, "currentPopulation"))),
            new ScannerCategory("Wiped out",            c => Pct(c, "healthyPercent") <= 0f && Num(c, "originalPopulation") > 0L,  (o) => string.Format("{0:n0} dead", Num(o, "totalDead"))),
            new ScannerCategory("Borders closed",       c => !Flag(c, "borderStatus"),                                             null),
            new ScannerCategory("Ports closed",         c => Flag(c, "hasPorts") && !Flag(c, "portStatus"),                        null),
            new ScannerCategory("Airports closed",      c => Flag(c, "hasAirports") && !Flag(c, "airportStatus"),                  null),
            new ScannerCategory("Open sea or air links",c => (Flag(c, "hasPorts") && Flag(c, "portStatus")) || (Flag(c, "hasAirports") && Flag(c, "airportStatus")), (o) => RouteSummaryShort(o)),
            new ScannerCategory("Largest population",   c => true,                                                                (o) => string.Format("{0:n0} people", Num(o, "currentPopulation"))),
        };

        /// <summary>
        /// Index into the list from Live(), not into Categories, so the same number names a
        /// different category when the targeting entry is hidden or shown.
        /// </summary>
        private int _category;
        // The category the player last chose, so its position can be found again after Live() changes.
        private ScannerCategory _selected;
        public override string Title { get { return "Countries"; } }

        // ---- filtered category list ---------------------------------------

        // True while an ability is armed.
        private static bool TargetingLive()
        {
            // Any exception from the targeting state is read as not armed, which keeps Valid
            // targets hidden.
            try { return AbilityTargeting.IsArmed; } catch { return false; }
        }

        // The "Valid targets" category is only meaningful while an
        // ability is armed. Outside that, IsValidTarget returns false
        // for every country, so the screen would read as a misleading
        // "no countries match". Hiding the category until targeting is
        // live keeps the cycle honest.
        private static bool IsTargetCategory(ScannerCategory c)
        {
            // Matched by name, so this string must stay equal to the entry's Name in Categories
            // and to the checks in EmptyMessage and BuildRows' sort choice.
            return c != null && c.Name == "Valid targets";
        }

        /// <summary>
        /// Rebuilt on every call, so the armed state is read again each time; with nothing armed it
        /// holds nine entries, otherwise all ten.
        /// </summary>
        private List<ScannerCategory> Live()
        {
            List<ScannerCategory> l = new List<ScannerCategory>(Categories.Length);
            bool live = TargetingLive();
            foreach (ScannerCategory c in Categories)
            {
                if (IsTargetCategory(c) && !live) continue;
                l.Add(c);
            }
            return l;
        }

        /// <summary>
        /// Brings _category back in line with _selected before returning. If the chosen category is
        /// still in the live list, its new index wins; if not, or if nothing was chosen, the old
        /// index is clamped. Example: with targeting live and Valid targets chosen at index 1,
        /// disarming drops it, IndexOf gives -1, and index 1 now reads Infected.
        /// </summary>
        private ScannerCategory CurrentCategory()
        {
            List<ScannerCategory> list = Live();
            if (list.Count == 0) return Categories[0];
            int idx = _selected == null ? -1 : list.IndexOf(_selected);
            if (idx >= 0) _category = idx;
            if (_category < 0) _category = 0;
            if (_category >= list.Count) _category = list.Count - 1;
            return list[_category];
        }

        public string CategoryName { get { return CurrentCategory().Name; } }

        /// <summary>
        /// Moves one step without wrapping: at either end it returns false and leaves the category
        /// unchanged. The CurrentCategory() call first lines _category up with the live list, so
        /// the step starts from the category actually shown. Storing the new entry in _selected
        /// lets later calls find it again after Valid targets appears or disappears.
        /// </summary>
        public bool CycleCategory(bool forward)
        {
            CurrentCategory();
            List<ScannerCategory> list = Live();
            int n = list.Count;
            int next = _category + (forward ? 1 : -1);
            if (next < 0 || next >= n) return false;
            _category = next;
            _selected = list[next];
            // Refresh is called only after a successful move.
            Refresh();
            return true;
        }

        /// <summary>
        /// Spoken heading such as "Infected. 1 country." or "Infected. 12 countries."; the ending
        /// after "countr" is picked from Count, and a zero count gives the EmptyMessage wording
        /// instead.
        /// </summary>
        public string CategoryHeader()
        {
            if (Count == 0) return EmptyMessage();
            return string.Format("{0}. {1} countr{2}.", CategoryName, Count, Count == 1 ? "y" : "ies");
        }

        // Empty-pool wording. The "Valid targets" category is allowed to
        // come up empty when no ability is armed yet, and that needs its own
        // line instead of the generic "no countries match" boilerplate.
        public string EmptyMessage()
        {
            if (CategoryName == "Valid targets")
            {
                if (!AbilityTargeting.IsArmed)
                    return "Valid targets. No active ability is armed. Press 1 to 5 to arm one, then come back here.";
                // Armed but the game returned nothing for the current mode.
                string armed = AbilityTargeting.ArmedName;
                return "Valid targets. The game highlights no specific targets for " + armed
                     + ", so any country may work. Press Left arrow for All countries.";
            }
            return CategoryName + ": no countries. Left or Right arrow changes category.";
        }

        /// <summary>
        /// Fills rows for the current category. When the world or its countries can't be read, it
        /// returns without adding anything, so the screen reads as empty. A Match that throws
        /// counts as no match, and null entries are skipped.
        /// </summary>
        protected override void BuildRows(List<ModelRow> rows)
        {
            IEnumerable countries = GetCountries();
            if (countries == null) return;
            ScannerCategory cat = CurrentCategory();

            // Materialise matching countries first so the sort has data to
            // work with. Largest-population wants numeric sort; everything
            // else alphabetical.
            List<object> matched = new List<object>();
            foreach (object c in countries)
            {
                if (c == null) continue;
                bool keep;
                try { keep = cat.Match(c); } catch { keep = false; }
                if (keep) matched.Add(c);
            }

            // Pair each match with its localized display name once so the
            // localization lookup is not repeated on every comparator call.
            // Cache names first; sort the cache.
            List<KeyValuePair<object, string>> withName = new List<KeyValuePair<object, string>>(matched.Count);
            foreach (object o in matched)
                withName.Add(new KeyValuePair<object, string>(o, DisplayNameOf(o)));

            // Sorted by descending currentPopulation because b is compared with a; List.Sort is
            // not stable, so countries with equal population may come out in any order.
            if (cat.Name == "Largest population")
                withName.Sort((a, b) => Num(b.Key, "currentPopulation").CompareTo(Num(a.Key, "currentPopulation")));
            else
                // Continent first, so each continent's rows are together for Tab to jump between.
                withName.Sort((a, b) =>
                {
                    // ContinentFor gets the cached name, so the continent lookup needs no second
                    // localisation call; ties within a continent fall back to a case-insensitive
                    // name order in the current culture.
                    int r = CountryContinentMap.ContinentRank(ContinentFor(a.Key, a.Value)).CompareTo(CountryContinentMap.ContinentRank(ContinentFor(b.Key, b.Value)));
                    return r != 0 ? r : string.Compare(a.Value, b.Value, StringComparison.CurrentCultureIgnoreCase);
                });

            foreach (KeyValuePair<object, string> kv in withName)
            {
                // Copied to a local so the Detail closure keeps this row's country.
                object captured = kv.Key;
                string display = kv.Value;

                // The suffix is taken once while building, so it shows values from the last
                // rebuild, whereas Detail calls Dossier each time it is read and so shows current
                // values.
                string suffix = Annotation(captured);
                if (!string.IsNullOrEmpty(suffix))
                    display = display + ", " + suffix;

                // Group carries the same continent value the sort used, so group boundaries match
                // row order.
                rows.Add(new ModelRow
                {
                    Label  = display,
                    Group  = ContinentFor(captured, kv.Value),
                    Tag    = captured,
                    Detail = () => Dossier(captured),
                });
            }
        }

        /// <summary>
        /// The current category's note on a country ("12% infected", "clean"), read when asked so
        /// it follows the days. A throwing Annotate gives null, and the row is just its name.
        /// </summary>
        internal string Annotation(object country)
        {
            // Uses the category current at call time, so a call after a category change annotates
            // for the new category.
            ScannerCategory cat = CurrentCategory();
            try { return cat.Annotate != null ? cat.Annotate(country) : null; } catch { return null; }
        }

        /// <summary>
        /// Resolves the World type by name, then its static instance, trying a public property
        /// before a public field. It then reads countries as a field or property of any visibility.
        /// A result that is not IEnumerable, a missing member or any exception gives null.
        /// </summary>
        private static IEnumerable GetCountries()
        {
            try
            {
                Type worldType = PlagueIncAccess.Plugin.Binders.TypeCache.Resolve("World");
                object world = worldType?.GetProperty("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null, null)
                               ?? worldType?.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                if (world == null) return null;
                object countries = world.GetType().GetField("countries", BF)?.GetValue(world)
                                   ?? world.GetType().GetProperty("countries", BF)?.GetValue(world, null);
                return countries as IEnumerable;
            }
            catch { return null; }
        }

        /// <summary>
        /// Full spoken description of one country, read from live values on each call. Example: an
        /// infectedPercent fraction of 0.125 with deadPercent 0 gives "12.5% infected, 0% dead.".
        /// Ports and airports are mentioned only when the country has them, and the sentence from
        /// RouteSummary ends it.
        /// </summary>
        public static string Dossier(object c)
        {
            if (c == null) return null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(DisplayNameOf(c)).Append(". ");
            sb.Append(string.Format("{0:0.#}% infected, ", Pct(c, "infectedPercent")));
            sb.Append(string.Format("{0:0.#}% dead. ", Pct(c, "deadPercent")));
            sb.Append(string.Format("Population {0:n0}. ", Num(c, "currentPopulation")));
            sb.Append("Borders ").Append(Flag(c, "borderStatus") ? "open" : "closed");
            if (Flag(c, "hasPorts")) sb.Append(", ports ").Append(Flag(c, "portStatus") ? "open" : "closed");
            if (Flag(c, "hasAirports")) sb.Append(", airports ").Append(Flag(c, "airportStatus") ? "open" : "closed");
            sb.Append(". ");
            if (Flag(c, "nuked")) sb.Append("This country has been nuked. ");
            sb.Append(RouteSummary(c));
            return sb.ToString();
        }

        // Compact transport summary used in the Detail string. Lists
        // each transport kind that's present along with up to four
        // named neighbours so the player can see where the country
        // connects without opening the world map.
        public static string RouteSummary(object c)
        {
            // Counts are the sizes of the route fields; a field that is missing or not an
            // ICollection counts as zero, so a country can read as isolated when its routes can't
            // be read.
            int land = CountOf(c, "landRoutes");
            int sea = CountOf(c, "seaRoutes");
            int air = CountOf(c, "airRoutes");
            List<string> neighbours = NeighbourNames(c, 4);

            List<string> bits = new List<string>();
            if (land > 0) bits.Add(string.Format("{0} land route{1}", land, land == 1 ? "" : "s"));
            if (sea > 0) bits.Add(string.Format("{0} sea route{1}", sea, sea == 1 ? "" : "s"));
            if (air > 0) bits.Add(string.Format("{0} air route{1}", air, air == 1 ? "" : "s"));

            // Neighbours are mentioned only when at least one route exists.
            if (bits.Count == 0) return "No outbound routes; this country is isolated.";

            string sentence = "Routes: " + string.Join(", ", bits.ToArray()) + ".";
            if (neighbours.Count > 0)
                sentence += " Land neighbours: " + string.Join(", ", neighbours.ToArray()) + ".";
            return sentence;
        }

        // Short form for the category-list annotation: just the
        // sea and air route counts, e.g. "1 sea, 1 air".
        private static string RouteSummaryShort(object c)
        {
            // Returns null when neither count is positive, which leaves the row with the bare
            // name.
            int sea = CountOf(c, "seaRoutes");
            int air = CountOf(c, "airRoutes");
            if (sea > 0 && air > 0) return string.Format("{0} sea, {1} air", sea, air);
            if (sea > 0) return string.Format("{0} sea", sea);
            if (air > 0) return string.Format("{0} air", air);
            return null;
        }

        // First N neighbouring-country names. Bounded so a single
        // dossier line stays readable.
        private static List<string> NeighbourNames(object c, int max)
        {
            List<string> result = new List<string>();
            try
            {
                // Only a field named neighbours is tried. Entries that name as "(unknown)" are
                // left out and do not count toward max. An exception midway keeps the names
                // gathered so far.
                IEnumerable list = c.GetType().GetField("neighbours", BF)?.GetValue(c) as IEnumerable;
                if (list == null) return result;
                foreach (object n in list)
                {
                    if (n == null) continue;
                    string nm = DisplayNameOf(n);
                    if (!string.IsNullOrEmpty(nm) && nm != "(unknown)") result.Add(nm);
                    if (result.Count >= max) break;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Prefers the continent mapped from the displayed name. Only when that is empty or "Other"
        /// does it read the object's own continent property, and if that is empty too the mapped
        /// value is returned, which may be "Other" or empty.
        /// </summary>
        private static string ContinentFor(object c, string displayName)
        {
            string inferred = CountryContinentMap.ContinentOf(displayName);
            if (!string.IsNullOrEmpty(inferred) && inferred != "Other") return inferred;
            string declared = StrOf(c, "continent");
            return string.IsNullOrEmpty(declared) ? inferred : declared;
        }

        // Reads `name` and resolves it through AccessibilityMgr's
        // localisation lookup, falling back to the raw key.
        internal static string DisplayNameOf(object c)
        {
            try
            {
                // NameOf already turns a missing name into "(unknown)", which is then passed to
                // the localisation lookup as a key; the empty check here catches a name that is an
                // empty string.
                string key = NameOf(c);
                if (string.IsNullOrEmpty(key)) return "(unknown)";
                string loc = AccessibilityMgr.LocaliseGameKey(key);
                // A null or empty localisation result falls back to the raw key.
                return string.IsNullOrEmpty(loc) ? key : loc;
            }
            catch { return "(unknown)"; }
        }

        /// <summary>
        /// Tries a name field, then a name property, and accepts only a string value.
        /// </summary>
        internal static string NameOf(object c)
        {
            try { return (c.GetType().GetField("name", BF)?.GetValue(c) as string)
                         ?? (c.GetType().GetProperty("name", BF)?.GetValue(c, null) as string)
                         ?? "(unknown)"; }
            catch { return "(unknown)"; }
        }
        /// <summary>
        /// Reads a property only, not a field; a non-string value gives null.
        /// </summary>
        private static string StrOf(object c, string member)
        {
            try { return c.GetType().GetProperty(member, BF)?.GetValue(c, null) as string; } catch { return null; }
        }
        /// <summary>
        /// Scales the stored value by 100, so game fractions become percentages; missing, null or
        /// unconvertible values give 0.
        /// </summary>
        private static float Pct(object c, string prop)
        {
            try { object v = c.GetType().GetProperty(prop, BF)?.GetValue(c, null); return v == null ? 0f : Convert.ToSingle(v) * 100f; } catch { return 0f; }
        }
        /// <summary>
        /// Missing or null gives 0; a value Convert.ToInt64 rejects also gives 0 through the catch.
        /// </summary>
        private static long Num(object c, string prop)
        {
            try { object v = c.GetType().GetProperty(prop, BF)?.GetValue(c, null); return v == null ? 0L : Convert.ToInt64(v); } catch { return 0L; }
        }
        /// <summary>
        /// True only for a boolean property that is true; any other type, a missing property or an
        /// exception gives false.
        /// </summary>
        private static bool Flag(object c, string prop)
        {
            try { object v = c.GetType().GetProperty(prop, BF)?.GetValue(c, null); return v is bool && (bool)v; } catch { return false; }
        }
        /// <summary>
        /// Reads a field, unlike the property-based helpers above, and gives its element count when
        /// it is an ICollection.
        /// </summary>
        private static int CountOf(object c, string field)
        {
            try { ICollection col = c.GetType().GetField(field, BF)?.GetValue(c) as ICollection; return col == null ? 0 : col.Count; } catch { return 0; }
        }
    }
}
