using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Plugin;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// The start-country picker: one row per country of World.instance.countries, grouped by
    /// continent. Committing a country picks it the way a map click does (OnCountryClick), and
    /// committing the picked country again confirms it (CountrySelected), like popping the start
    /// bubble.
    /// </summary>
    public sealed class WindowlessStartCountryScreen : WindowlessScreen
    {
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private MonoBehaviour _gameScreen;
        // The country picked by the last commit and waiting for confirmation.
        private object _picked;

        public override string Title { get { return "Starting country"; } }

        public void UseScreen(MonoBehaviour gameScreen)
        {
            // A different CCountrySelect instance means a new selection round, so the pending
            // pick is dropped.
            if (!ReferenceEquals(gameScreen, _gameScreen)) _picked = null;
            _gameScreen = gameScreen;
        }

        public string Header()
        {
            StringBuilder sb = new StringBuilder("Select starting country. ");
            if (Count == 0) sb.Append("The country list is not ready yet.");
            else sb.Append(Count).Append(Count == 1 ? " country" : " countries").Append(", grouped by continent. Tab moves between continents.");
            object fixedCountry = CountryOfView(Get(_gameScreen, "mpSelectedCountry"));
            if (fixedCountry != null) sb.Append(" Start country already set: ").Append(WindowlessCountryScanner.DisplayNameOf(fixedCountry)).Append(".");
            sb.Append(" Enter picks a country, Enter again on it starts the infection there. Space describes it.");
            return sb.ToString();
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            object world = World();
            IEnumerable countries = Get(world, "countries") as IEnumerable;
            if (countries == null) return;
            IEnumerable nexus = Get(world, "nexusCountries") as IEnumerable;

            List<KeyValuePair<object, string>> list = new List<KeyValuePair<object, string>>();
            foreach (object c in countries)
            {
                if (c == null) continue;
                // The game ignores countries without a starting population (SetContextCountry
                // returns early), so they are not offered. An unreadable population keeps the row.
                object pop = Get(c, "originalPopulation");
                if (pop != null && ToLong(pop) <= 0) continue;
                list.Add(new KeyValuePair<object, string>(c, WindowlessCountryScanner.DisplayNameOf(c)));
            }
            // Continent order first, so each group is contiguous, then alphabetical.
            list.Sort((a, b) =>
            {
                int r = CountryContinentMap.ContinentRank(CountryContinentMap.ContinentOf(a.Value))
                        .CompareTo(CountryContinentMap.ContinentRank(CountryContinentMap.ContinentOf(b.Value)));
                return r != 0 ? r : string.Compare(a.Value, b.Value, StringComparison.CurrentCultureIgnoreCase);
            });

            foreach (KeyValuePair<object, string> kv in list)
            {
                object captured = kv.Key;
                string name = kv.Value;
                rows.Add(new ModelRow
                {
                    Label = Contains(nexus, captured) ? name + ", chosen start" : name,
                    Group = CountryContinentMap.ContinentOf(name),
                    Tag = captured,
                    Detail = () => Describe(captured, name),
                    Commit = () => Choose(captured, name),
                });
            }
        }

        /// <summary>
        /// Population, climate and wealth, ports and airports, and the start DNA bonus. Members the
        /// country does not have are left out.
        /// </summary>
        private static string Describe(object c, string name)
        {
            StringBuilder sb = new StringBuilder(name).Append(". ");
            object pop = Get(c, "originalPopulation");
            if (pop != null) sb.Append("Population ").Append(ToLong(pop).ToString("n0", CultureInfo.InvariantCulture)).Append(". ");
            List<string> traits = new List<string>();
            if (Flag(c, "wealthy")) traits.Add("wealthy"); else if (Flag(c, "poverty")) traits.Add("poor");
            if (Flag(c, "hot")) traits.Add("hot"); else if (Flag(c, "cold")) traits.Add("cold");
            if (Flag(c, "arid")) traits.Add("arid"); else if (Flag(c, "humid")) traits.Add("humid");
            if (Flag(c, "urban")) traits.Add("urban"); else if (Flag(c, "rural")) traits.Add("rural");
            if (traits.Count > 0)
            {
                string t = string.Join(", ", traits.ToArray());
                sb.Append(char.ToUpperInvariant(t[0])).Append(t.Substring(1)).Append(". ");
            }
            sb.Append(Flag(c, "hasPorts") ? "Has sea ports" : "No sea ports")
              .Append(Flag(c, "hasAirports") ? ", has airports. " : ", no airports. ");
            object bonus = Get(c, "startCountryEvoBonus");
            if (bonus != null && ToLong(bonus) > 0) sb.Append("Start bonus ").Append(ToLong(bonus)).Append(" DNA.");
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// First commit on a country picks it through CCountrySelect.OnCountryClick (the screen's
        /// SetContextCountry when that is missing); a commit on the picked country confirms it
        /// through CountrySelected.
        /// </summary>
        private void Choose(object country, string name)
        {
            try { ChooseCore(country, name); }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                Say(name + " could not be selected.", true);
            }
        }

        private void ChooseCore(object country, string name)
        {
            MonoBehaviour screen = _gameScreen;
            if (screen == null) { Say("The country screen is not available.", true); return; }
            if (Contains(Get(World(), "nexusCountries") as IEnumerable, country)) { Say(name + " is already a start country.", true); return; }
            Component view = FindView(Get(country, "id"));
            if (view == null) { Say(name + " cannot be selected on the map.", true); return; }
            Vector3 pos = view.transform.position;

            // A start country fixed by the game setup is already picked.
            object fixedCountry = CountryOfView(Get(screen, "mpSelectedCountry"));
            if (country == _picked || (fixedCountry != null && country == fixedCountry))
            {
                MethodInfo confirm = screen.GetType().GetMethod("CountrySelected", BF);
                if (confirm == null) { Say("Confirming is not available. Click the start bubble with the mouse.", true); return; }
                confirm.Invoke(screen, new object[] { view, pos });
                _picked = null;
                Say("Starting in " + name + ".", true);
                return;
            }

            // Map clicks are ignored until the intro popups close; AllowInteraction is what their
            // close runs, so it is run here when the flag is still down.
            object allowed = Get(screen, "mbAllowInteraction");
            if (allowed is bool && !(bool)allowed)
                screen.GetType().GetMethod("AllowInteraction", BF, null, Type.EmptyTypes, null)?.Invoke(screen, null);

            MethodInfo click = screen.GetType().GetMethod("OnCountryClick", BF);
            if (click != null && click.GetParameters().Length == 3) click.Invoke(screen, new object[] { view, pos, true });
            else screen.GetType().GetMethod("SetContextCountry", BF)?.Invoke(screen, new object[] { country });
            _picked = country;
            Say(name + " picked. Press Enter again to start here.", true);
        }

        private static Component FindView(object id)
        {
            Type cvType = TypeCache.Resolve("CountryView");
            if (cvType == null || id == null) return null;
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(cvType))
            {
                Component cv = o as Component;
                object cid = Get(cv, "countryID");
                if (cid != null && string.Equals(cid.ToString(), id.ToString(), StringComparison.Ordinal)) return cv;
            }
            return null;
        }

        // CountryView.GetCountry(), or its country field.
        private static object CountryOfView(object view)
        {
            if (view == null) return null;
            try
            {
                MethodInfo m = view.GetType().GetMethod("GetCountry", BF, null, Type.EmptyTypes, null);
                return m != null ? m.Invoke(view, null) : Get(view, "country");
            }
            catch { return null; }
        }

        private static object World()
        {
            Type t = TypeCache.Resolve("World");
            try { return t?.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null); }
            catch { return null; }
        }

        private static bool Contains(IEnumerable set, object item)
        {
            if (set == null) return false;
            foreach (object o in set) if (o == item) return true;
            return false;
        }

        /// <summary>
        /// A readable property first, then a field of the same name; null when neither exists.
        /// Base types are walked too, because the screen may be a subclass (CCountrySelectCure)
        /// and CCountrySelect's own fields are private.
        /// </summary>
        private static object Get(object o, string member)
        {
            if (o == null) return null;
            try
            {
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                {
                    PropertyInfo p = t.GetProperty(member, BF | BindingFlags.DeclaredOnly);
                    if (p != null && p.CanRead) return p.GetValue(o, null);
                    FieldInfo f = t.GetField(member, BF | BindingFlags.DeclaredOnly);
                    if (f != null) return f.GetValue(o);
                }
            }
            catch { }
            return null;
        }

        private static bool Flag(object o, string member)
        {
            object v = Get(o, member);
            return v is bool && (bool)v;
        }

        private static long ToLong(object v)
        {
            try { return Convert.ToInt64(v, CultureInfo.InvariantCulture); } catch { return 0L; }
        }
    }
}
