using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Windowless
{
    public sealed class WindowlessDiseaseScreen : WindowlessScreen
    {
        const BindingFlags BF = BindingFlags.Public
                               | BindingFlags.NonPublic
                               | BindingFlags.Instance;

        readonly List<string> _tabs = new List<string>();
        int    _tabIndex;
        bool   _showEvolved;

        public System.Action<object> ExternalCommit;

        public override string Title
        {
            get
            {
                string tab = CurrentTab ?? "Disease";
                return tab + (_showEvolved ? ", evolved" : ", available");
            }
        }

        public string CurrentTab
        {
            get
            {
                return _tabIndex >= 0 && _tabIndex < _tabs.Count
                        ? _tabs[_tabIndex]
                        : null;
            }
        }

        static object Disease()
        {
            try
            {
                Type game = TypeCache.Resolve("CGameManager");
                object player = game?.GetProperty("localPlayerInfo",
                                            BindingFlags.Public | BindingFlags.Static)
                                   ?.GetValue(null, null);
                if (player == null)
                {
                    player = game?.GetField("localPlayerInfo",
                                            BindingFlags.Public | BindingFlags.Static)
                                   ?.GetValue(null);
                }
                if (player == null) return null;

                object disease = player.GetType()
                                        .GetField("disease", BF)
                                        ?.GetValue(player);
                if (disease == null)
                {
                    disease = player.GetType()
                                     .GetProperty("disease", BF)
                                     ?.GetValue(player, null);
                }
                return disease;
            }
            catch { return null; }
        }

        static IList Technologies(object disease)
        {
            try
            {
                return disease?.GetType()
                               .GetField("technologies", BF)
                               ?.GetValue(disease) as IList;
            }
            catch { return null; }
        }

        static bool Call1Bool(object disease, string method, object arg)
        {
            try
            {
                MethodInfo[] ms = disease.GetType().GetMethods(BF);
                foreach (MethodInfo m in ms)
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    // Overloads are picked by whether the argument fits the parameter type. Any
                    // failure reads as false.
                    if (!ps[0].ParameterType.IsInstanceOfType(arg)) continue;
                    return Convert.ToBoolean(m.Invoke(disease, new object[] { arg }));
                }
            }
            catch {}
            return false;
        }

        static int CostOf(object disease, object tech, bool evolved = false)
        {
            if (disease == null || tech == null) return 0;
            string method = evolved ? "GetDeEvolveCost" : "GetEvolveCost";
            try
            {
                MethodInfo[] ms = disease.GetType().GetMethods(BF);
                foreach (MethodInfo m in ms)
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    // The game's own cost method takes priority. The base cost plus modifier is
                    // used only when that method is missing or throws.
                    return Convert.ToInt32(m.Invoke(disease, new object[] { tech }));
                }
            }
            catch {}

            int baseCost = 0;
            try
            {
                baseCost = Convert.ToInt32(tech.GetType()
                                               .GetField("cost", BF)
                                               ?.GetValue(tech) ?? 0);
            }
            catch {}
            try
            {
                MethodInfo mod = disease.GetType()
                                         .GetMethod("GetTechCostMod", BF);
                if (mod != null)
                    baseCost += Convert.ToInt32(mod.Invoke(disease,
                                                  new object[] { tech }));
            }
            catch {}
            // A negative modifier can push the sum below zero, so the result is clamped; a base of
            // 5 with -8 yields 0.
            return baseCost < 0 ? 0 : baseCost;
        }

        static int Dna(object disease)
        {
            try
            {
                PropertyInfo p = disease.GetType()
                                         .GetProperty("evoPoints",
                                                      BindingFlags.Public
                                                    | BindingFlags.Instance);
                // -1 means the DNA count is unknown, and callers then skip affordability checks.
                return p != null ? Convert.ToInt32(p.GetValue(disease, null)) : -1;
            }
            catch { return -1; }
        }

        static string TechName(object tech)
        {
            try
            {
                string raw = tech.GetType()
                                  .GetField("name", BF)
                                  ?.GetValue(tech) as string;
                if (string.IsNullOrEmpty(raw)) return "Unknown";
                string loc = Accessibility.AccessibilityMgr
                              .LocaliseGameKey(raw);
                return string.IsNullOrEmpty(loc) ? raw : loc;
            }
            catch { return "Unknown"; }
        }

        static string TechDescription(object tech)
        {
            try
            {
                PropertyInfo desc = tech.GetType()
                                        .GetProperty("LocalisedDescription",
                                            BindingFlags.Public
                                          | BindingFlags.Instance);
                string text = desc?.GetValue(tech, null) as string;
                if (!string.IsNullOrEmpty(text)) return text;

                string key = tech.GetType().GetField("description", BF)
                                  ?.GetValue(tech) as string;
                if (string.IsNullOrEmpty(key)) return null;
                string loc = Accessibility.AccessibilityMgr
                              .LocaliseGameKey(key);
                return string.IsNullOrEmpty(loc) ? key : loc;
            }
            catch { return null; }
        }

        static string TabOf(object tech)
        {
            try
            {
                object grid = tech.GetType()
                                   .GetField("gridType", BF)
                                   ?.GetValue(tech);
                return grid == null ? null : Prettify(grid.ToString());
            }
            catch { return null; }
        }

        static string Prettify(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            s = s.Replace('_', ' ').Trim();
            if (s.Length == 1) return s.ToUpperInvariant();
            return char.ToUpperInvariant(s[0])
                   + s.Substring(1).ToLowerInvariant();
        }

        void EnsureTabs(object disease)
        {
            // The tab list is built once from the first disease seen and is never rebuilt, so
            // _tabIndex stays valid between refreshes.
            if (_tabs.Count > 0) return;
            IList techs = Technologies(disease);
            if (techs == null) return;
            foreach (object tech in techs)
            {
                if (tech == null) continue;
                string tab = TabOf(tech);
                if (!string.IsNullOrEmpty(tab) && !_tabs.Contains(tab))
                    _tabs.Add(tab);
            }

            var preferred = new List<string>
            {
                "Transmission", "Symptom", "Ability",
            };
            // Known categories come first in a fixed order, and any others follow alphabetically.
            // Unknown names rank at int.MaxValue so they sort after the known ones.
            _tabs.Sort((a, b) =>
            {
                int pa = preferred.IndexOf(a), pb = preferred.IndexOf(b);
                if (pa < 0) pa = int.MaxValue;
                if (pb < 0) pb = int.MaxValue;
                if (pa != pb) return pa.CompareTo(pb);
                return string.Compare(a, b, StringComparison.Ordinal);
            });
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            object disease = Disease();
            if (disease == null) return;
            EnsureTabs(disease);

            string tab = CurrentTab;
            IList techs = Technologies(disease);
            if (techs == null) return;

            int dna = Dna(disease);
            foreach (object tech in techs)
            {
                if (tech == null) continue;
                // A null tab means the categories have not loaded, so every tech is shown
                // unfiltered.
                if (tab != null && !string.Equals(TabOf(tech), tab,
                                                  StringComparison.Ordinal))
                    continue;

                bool evolved = Call1Bool(disease, "IsTechEvolved", tech);
                // Evolved and available techs are separate views. The available view also hides
                // techs the game does not offer yet.
                if (evolved != _showEvolved) continue;
                if (!_showEvolved && !Call1Bool(disease, "IsTechAvailable", tech))
                    continue;

                object capturedTech = tech;
                // In the evolved view, cost is the devolve cost, and a zero cost is left out of
                // the label.
                int cost    = CostOf(disease, tech, _showEvolved);
                string name = TechName(tech);

                string label;
                if (_showEvolved)
                {
                    label = cost > 0
                        ? name + ", devolve for " + cost + " DNA"
                        : name;
                }
                else
                {
                    label = name + ", " + cost + " DNA";
                    // Affordability is flagged only when DNA was readable; -1 disables the check.
                    if (dna >= 0 && dna < cost) label += ", cannot afford";
                }

                rows.Add(new ModelRow
                {
                    Label  = label,
                    Group  = tab,
                    Tag    = capturedTech,
                    Detail = () => BuildDetail(capturedTech, cost, evolved),
                    Commit = () =>
                    {
                        // A host-supplied commit handler replaces the built-in evolve and devolve
                        // logic completely.
                        if (ExternalCommit != null) ExternalCommit(capturedTech);
                        else Commit(capturedTech);
                    },
                });
            }
        }

        string BuildDetail(object tech, int cost, bool evolved)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(TechName(tech));
            if (!evolved)
            {
                sb.Append(", ");
                sb.Append(cost);
                sb.Append(" DNA");
            }
            else sb.Append(", already evolved");

            string desc = TechDescription(tech);
            if (!string.IsNullOrEmpty(desc))
            {
                sb.Append(". ");
                sb.Append(desc);
            }

            AppendEffect(sb, tech, "changeToInfectiousness", "infectiousness");
            AppendEffect(sb, tech, "changeToSeverity",       "severity");
            AppendEffect(sb, tech, "changeToLethality",      "lethality");
            return sb.ToString();
        }

        static void AppendEffect(System.Text.StringBuilder sb, object tech,
                                 string field, string label)
        {
            try
            {
                FieldInfo f = tech.GetType().GetField(field, BF);
                if (f == null) return;
                float v = Convert.ToSingle(f.GetValue(tech));
                // Near-zero changes are ignored so float noise is not read aloud as an effect.
                if (Math.Abs(v) < 0.0001f) return;
                sb.Append(v > 0f ? ". Increases " : ". Decreases ");
                sb.Append(label);
            }
            catch {}
        }

        void Commit(object tech)
        {
            object disease = Disease();
            if (disease == null)
            {
                Say("No disease in play.", interrupt: true);
                return;
            }

            string name     = TechName(tech);
            bool   evolved  = Call1Bool(disease, "IsTechEvolved", tech);

            if (!evolved)
            {
                // Only evolving is checked against DNA here. Devolving goes straight to the game.
                int cost = CostOf(disease, tech);
                int dna  = Dna(disease);
                if (dna >= 0 && dna < cost)
                {
                    Say(string.Format("Cannot evolve {0}. It needs {1} DNA and you have {2}.",
                                      name, cost, dna),
                        interrupt: true);
                    return;
                }
            }

            try
            {
                MethodInfo action = disease.GetType()
                                            .GetMethod(evolved ? "DeEvolveTech"
                                                               : "EvolveTech",
                                                       BF);
                if (action == null)
                {
                    Say("Evolution is not reachable.", interrupt: true);
                    return;
                }
                // The evolved state is read again afterwards, so what is spoken reflects what the
                // game really did.
                action.Invoke(disease, new object[] { tech, false });
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                Say(name + " failed.", interrupt: true);
                return;
            }

            bool nowEvolved = Call1Bool(disease, "IsTechEvolved", tech);
            int nowDna = Dna(disease);
            string tail = nowDna >= 0 ? string.Format(" {0} DNA left.", nowDna)
                                      : "";
            if (nowEvolved && !evolved)
                Say(name + " evolved." + tail, interrupt: true);
            else if (!nowEvolved && evolved)
                Say(name + " devolved." + tail, interrupt: true);
            else
                Say(name + " did not change.", interrupt: true);
        }

        public void CycleTab(bool forward)
        {
            if (_tabs.Count == 0)
            {
                object disease = Disease();
                if (disease != null) EnsureTabs(disease);
            }
            if (_tabs.Count == 0)
            {
                Say("No tech categories loaded yet.", interrupt: true);
                return;
            }
            // The index wraps in both directions: stepping back from 0 lands on the last tab.
            _tabIndex += forward ? 1 : -1;
            if (_tabIndex < 0) _tabIndex = _tabs.Count - 1;
            if (_tabIndex >= _tabs.Count) _tabIndex = 0;
            Refresh();
            AnnounceView();
        }

        public bool SetTabIndex(int index)
        {
            object disease = Disease();
            if (disease != null) EnsureTabs(disease);
            if (_tabs.Count == 0) return false;
            // Out-of-range indexes are refused without changing the view. Refresh runs only on an
            // actual change.
            if (index < 0 || index >= _tabs.Count) return false;
            if (_tabIndex != index)
            {
                _tabIndex = index;
                Refresh();
            }
            return true;
        }

        public IList<string> TabNames => _tabs;

        public void ToggleEvolvedView()
        {
            // Toggling keeps the current tab and switches only between evolved and available
            // techs.
            _showEvolved = !_showEvolved;
            Refresh();
            AnnounceView();
        }

        void AnnounceView()
        {
            int n = Count;
            if (n == 0)
            {
                Say(Title + ". Nothing here.", interrupt: true);
                return;
            }
            ModelRow cur = Current;
            // Plural "options" except for exactly one row; the current row's label is read
            // straight after.
            Say(string.Format("{0}. {1} option{2}. {3}",
                              Title,
                              n, n == 1 ? "" : "s",
                              cur != null ? cur.Label : ""),
                interrupt: true);
        }
    }
}
