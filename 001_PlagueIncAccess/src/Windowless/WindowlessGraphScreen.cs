using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using PlagueIncAccess.Plugin.Binders;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// The graph screen read from the game's own history: the list shows one row per series with
    /// its latest value, and committing a series opens its detail, one row per recorded day.
    /// </summary>
    public sealed class WindowlessGraphScreen : WindowlessScreen
    {
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        // Longer histories are sampled evenly down to about this many detail rows; the last day
        // is always kept.
        private const int MaxPoints = 100;

        private sealed class Series
        {
            public readonly string Name;
            public readonly string Member;             // GameStats member that must exist
            public readonly Func<object, double> Read;
            public readonly Func<double, string> Format;

            public Series(string name, string member, Func<double, string> format, Func<object, double> read = null)
            {
                Name = name;
                Member = member;
                Format = format;
                Read = read ?? (s => Num(s, member));
            }
        }

        // Series are offered only when the history entries have the member, so a game build
        // without, say, totalHealthy just lists fewer series.
        private static readonly Series[] AllSeries =
        {
            new Series("Infected", "totalInfected", People),
            new Series("Dead", "totalDead", People),
            new Series("Healthy", "totalHealthy", People),
            // Progress against the requirement of the same day; a zero requirement reads as 0.
            new Series("Cure research", "cureProgress", Percent, s =>
            {
                double req = Num(s, "cureRequirements");
                return req > 0 ? Math.Min(100.0, 100.0 * Num(s, "cureProgress") / req) : 0.0;
            }),
            new Series("Infectivity", "infectiousness", Plain),
            new Series("Severity", "severity", Plain),
            new Series("Lethality", "lethality", Plain),
        };

        private Series _open;        // series shown in detail; null on the series list
        private Series _returnTo;    // series just closed, focused by the next rebuild
        private string _preferred;
        private int _days, _firstDay, _lastDay, _step = 1;

        public override string Title { get { return _open == null ? "Graphs" : _open.Name + " graph"; } }

        public bool InDetail { get { return _open != null; } }

        /// <summary>Label of the series row just left, after a rebuild that came back from its detail.</summary>
        public string PreferredFocusLabel { get { return _preferred; } }

        public void ResetToSeriesList()
        {
            _open = null;
            _returnTo = null;
            _preferred = null;
        }

        public bool TryCloseDetail()
        {
            if (_open == null) return false;
            _returnTo = _open;
            _open = null;
            return true;
        }

        public string Summary()
        {
            if (_days == 0) return "Graphs. No data recorded yet.";
            if (_open == null)
                return "Graphs. " + Count + " series, " + _days
                       + (_days == 1 ? " day" : " days") + " recorded, up to day " + _lastDay
                       + ". Enter opens a series, Space summarises it.";
            return _open.Name + ". " + Count + (Count == 1 ? " point" : " points") + " from day " + _firstDay
                   + " to day " + _lastDay + (_step > 1 ? ", every " + _step + " days" : "")
                   + ". Backspace returns to the series list.";
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            _preferred = null;
            Series back = _returnTo;
            _returnTo = null;

            IList history = History();
            _days = history == null ? 0 : history.Count;
            if (_days == 0) return;
            object first = history[0], last = history[_days - 1];
            _firstDay = (int)Num(first, "turn");
            _lastDay = (int)Num(last, "turn");

            if (_open != null)
            {
                BuildPoints(rows, history, _open);
                return;
            }

            _step = 1;
            foreach (Series s in AllSeries)
            {
                if (!Has(first, s.Member)) continue;
                Series captured = s;
                string label = s.Name + ", " + s.Format(s.Read(last)) + " on day " + _lastDay;
                if (s == back) _preferred = label;
                rows.Add(new ModelRow
                {
                    Label = label,
                    Tag = captured,
                    Detail = () => Overview(captured),
                    Commit = () => { _open = captured; },
                });
            }
        }

        private void BuildPoints(List<ModelRow> rows, IList history, Series s)
        {
            int n = history.Count;
            _step = Math.Max(1, (n + MaxPoints - 1) / MaxPoints);
            double prevValue = 0;
            int prevDay = 0;
            for (int i = 0; i < n; i += _step)
            {
                // The last entry is always listed, even when the step jumps past it.
                if (i + _step >= n) i = n - 1;
                object stats = history[i];
                int day = (int)Num(stats, "turn");
                double value = s.Read(stats);
                string text = s.Format(value);
                string change = i == 0 ? "First recorded day." : Change(s, value - prevValue, prevDay);
                rows.Add(new ModelRow
                {
                    Label = "Day " + day + ": " + text,
                    Detail = () => change,
                });
                prevValue = value;
                prevDay = day;
            }
        }

        private static string Change(Series s, double delta, int sinceDay)
        {
            if (delta == 0) return "Unchanged since day " + sinceDay + ".";
            return (delta > 0 ? "Up " : "Down ") + s.Format(Math.Abs(delta)) + " since day " + sinceDay + ".";
        }

        /// <summary>First and latest value, and the peak with its day.</summary>
        private static string Overview(Series s)
        {
            IList history = History();
            if (history == null || history.Count == 0) return s.Name + ". No data.";
            object first = history[0], last = history[history.Count - 1];
            object peak = first;
            foreach (object h in history) if (s.Read(h) > s.Read(peak)) peak = h;
            return s.Name + ". Day " + (int)Num(first, "turn") + ": " + s.Format(s.Read(first))
                   + ". Day " + (int)Num(last, "turn") + ": " + s.Format(s.Read(last))
                   + ". Peak " + s.Format(s.Read(peak)) + " on day " + (int)Num(peak, "turn") + ".";
        }

        /// <summary>
        /// The local player's GameStats list: IGame.gameHistory, keyed by disease when it is a
        /// dictionary, else the game's GetHistory(disease). Null when no game is running.
        /// </summary>
        private static IList History()
        {
            try
            {
                Type gm = TypeCache.Resolve("CGameManager");
                object game = StaticGet(gm, "game");
                if (game == null) return null;
                object disease = Get(StaticGet(gm, "localPlayerInfo"), "disease");

                object hist = Get(game, "gameHistory");
                IDictionary byDisease = hist as IDictionary;
                if (byDisease != null)
                {
                    hist = null;
                    if (disease != null && byDisease.Contains(disease)) hist = byDisease[disease];
                    // A single-player history has one entry, whatever its key.
                    else if (byDisease.Count == 1) foreach (object v in byDisease.Values) hist = v;
                }
                IList list = hist as IList;
                if (list != null || disease == null) return list;

                foreach (MethodInfo m in game.GetType().GetMethods(BF))
                {
                    if (m.Name == "GetHistory" && m.GetParameters().Length == 1
                        && m.GetParameters()[0].ParameterType.IsInstanceOfType(disease))
                        return m.Invoke(game, new object[] { disease }) as IList;
                }
            }
            catch { }
            return null;
        }

        private static object StaticGet(Type t, string member)
        {
            if (t == null) return null;
            try
            {
                PropertyInfo p = t.GetProperty(member, SF);
                if (p != null) return p.GetValue(null, null);
                FieldInfo f = t.GetField(member, SF);
                return f != null ? f.GetValue(null) : null;
            }
            catch { return null; }
        }

        // Base types are walked, because DeclaredOnly lookups are the only way to see a private
        // member declared on IGame from its subclass.
        private static MemberInfo Find(Type type, string member)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(member, BF | BindingFlags.DeclaredOnly);
                if (p != null && p.CanRead) return p;
                FieldInfo f = t.GetField(member, BF | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        private static bool Has(object o, string member)
        {
            return o != null && Find(o.GetType(), member) != null;
        }

        private static object Get(object o, string member)
        {
            if (o == null) return null;
            try
            {
                MemberInfo m = Find(o.GetType(), member);
                if (m is PropertyInfo) return ((PropertyInfo)m).GetValue(o, null);
                if (m is FieldInfo) return ((FieldInfo)m).GetValue(o);
            }
            catch { }
            return null;
        }

        private static double Num(object o, string member)
        {
            try
            {
                object v = Get(o, member);
                return v == null ? 0.0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch { return 0.0; }
        }

        private static string People(double n)
        {
            // 1,250,000 reads as "1.3 million"; below a thousand the exact figure is spoken.
            if (n >= 1e9) return (n / 1e9).ToString("0.0", CultureInfo.InvariantCulture) + " billion";
            if (n >= 1e6) return (n / 1e6).ToString("0.0", CultureInfo.InvariantCulture) + " million";
            if (n >= 1e3) return (n / 1e3).ToString("0", CultureInfo.InvariantCulture) + " thousand";
            return n.ToString("0", CultureInfo.InvariantCulture);
        }

        private static string Percent(double v)
        {
            return v.ToString("0.#", CultureInfo.InvariantCulture) + " percent";
        }

        private static string Plain(double v)
        {
            return v.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
