using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// Active abilities and their DNA cost, with remaining uses for limited ones.
    /// Committing a row fires the ability through its slot on the ability bar.
    /// </summary>
    public sealed class WindowlessAbilityScreen : WindowlessScreen
    {
        const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public override string Title { get { return "Active abilities"; } }

        static object Disease()
        {
            try
            {
                // Abilities hang off the local player's disease; both the property and the field
                // form of localPlayerInfo are tried because either may be the one present.
                var t = Plugin.Binders.TypeCache.Resolve("CGameManager");
                var info = t?.GetProperty("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null)
                           ?? t?.GetField("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (info == null) return null;
                return info.GetType().GetField("disease", BF)?.GetValue(info)
                    ?? info.GetType().GetProperty("disease", BF)?.GetValue(info, null);
            }
            catch { return null; }
        }

        static IEnumerable Abilities(object disease)
        {
            try { return disease?.GetType().GetField("activeAbilities", BF)?.GetValue(disease) as IEnumerable; }
            catch { return null; }
        }

        static string Str(object o, string field) { try { return o?.GetType().GetField(field, BF)?.GetValue(o) as string; } catch { return null; } }
        /// <summary>
        /// An absent field or null value reads as 0, so a missing flag counts as false and a
        /// missing count as zero.
        /// </summary>
        static int Int(object o, string field) { try { object v = o?.GetType().GetField(field, BF)?.GetValue(o); return v == null ? 0 : Convert.ToInt32(v); } catch { return 0; } }

        static string Localise(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            string v = AccessibilityMgr.LocaliseGameKey(key);
            // An unresolved key is spoken as the key itself rather than dropped.
            return string.IsNullOrEmpty(v) ? key : v;
        }

        static int Dna(object disease)
        {
            try
            {
                var p = disease?.GetType().GetProperty("evoPoints", BindingFlags.Public | BindingFlags.Instance);
                // A result of -1 means the points could not be read, and the affordability check
                // is skipped in that case.
                return p != null ? Convert.ToInt32(p.GetValue(disease, null)) : -1;
            }
            catch { return -1; }
        }

        static int CostOf(object disease, object ability, object abilityType)
        {
            try
            {
                foreach (var m in disease.GetType().GetMethods(BF))
                {
                    if (m.Name != "GetActiveAbilityCost") continue;
                    var ps = m.GetParameters();
                    if (ps.Length != 2) continue;
                    // The first two-parameter overload is used; if none exists or it throws, the
                    // ability's own aaCost field is the fallback.
                    return Convert.ToInt32(m.Invoke(disease, new object[] { ability, abilityType }));
                }
            }
            catch { }
            return Int(ability, "aaCost");
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            var disease = Disease();
            if (disease == null) return;
            var list = Abilities(disease);
            if (list == null) return;

            int dna = Dna(disease);
            foreach (var a in list)
            {
                if (a == null) continue;
                // Held in its own local so each row's closures keep their own ability.
                object captured = a;
                string name = Localise(Str(a, "aaTitle")) ?? "Ability";
                object type = AbilityTypeOf(a);
                int cost = CostOf(disease, a, type);

                var sb = new System.Text.StringBuilder();
                sb.Append(name);
                if (cost > 0) { sb.Append(", "); sb.Append(cost); sb.Append(" DNA"); }

                bool limited = Int(a, "aaLimited") != 0;
                if (limited)
                {
                    int left = Int(a, "aaLimitedUsesAvailable");
                    int max = Int(a, "aaLimitedMaxCount");
                    sb.Append(", "); sb.Append(left);
                    if (max > 0) { sb.Append(" of "); sb.Append(max); }
                    sb.Append(left == 1 ? " use left" : " uses left");
                    // A limited ability with left at 0 reads, for example, "0 of 3 uses left, none
                    // remaining".
                    if (left <= 0) sb.Append(", none remaining");
                }

                // Only a known balance lower than the cost is flagged; an unreadable balance (-1)
                // or a free ability is never marked unaffordable.
                if (cost > 0 && dna >= 0 && dna < cost) sb.Append(", cannot afford");

                string key = Str(a, "aaKeyPc");
                if (!string.IsNullOrEmpty(key)) { sb.Append(", key "); sb.Append(key); }

                rows.Add(new ModelRow
                {
                    Label  = sb.ToString(),
                    Tag    = captured,
                    Detail = () =>
                    {
                        var d = Disease();
                        var parts = new List<string> { name };
                        // The cost is read again when detail is asked for, since it may have
                        // changed since the list was built; the built-time cost is used if the
                        // disease is gone.
                        int c = d != null ? CostOf(d, captured, AbilityTypeOf(captured)) : cost;
                        if (c > 0) parts.Add(c + " DNA");
                        string desc = Localise(Str(captured, "aaDescription"));
                        if (!string.IsNullOrEmpty(desc)) parts.Add(desc);
                        return string.Join(". ", parts.ToArray());
                    },
                    Commit = () => Fire(captured, name),
                });
            }
        }

        // The ability's upgrade type, needed for the two-arg DNA cost.
        static object AbilityTypeOf(object ability)
        {
            try
            {
                object button; int slot = SlotOf(ability, out button);
                // Without a bar slot there is no type, and CostOf then passes null as the second
                // argument.
                if (slot < 0 || button == null) return null;
                return button.GetType().GetField("abilityType", BF)?.GetValue(button);
            }
            catch { return null; }
        }

        // Find which of the ability buttons this model entry belongs to, since
        // firing takes a slot index, not the object.
        static int SlotOf(object ability, out object button)
        {
            button = null;
            try
            {
                var hudType = Plugin.Binders.TypeCache.Resolve("CHUDScreen");
                if (hudType == null) return -1;
                var hud = UnityEngine.Object.FindObjectOfType(hudType);
                if (hud == null) return -1;

                object sub = null;
                foreach (var f in hudType.GetFields(BF))
                    if (f.FieldType != null && f.FieldType.Name == "CHUDAbilitySubScreen") { sub = f.GetValue(hud); if (sub != null) break; }
                if (sub == null) return -1;

                var buttons = sub.GetType().GetField("abilityButtons", BF)?.GetValue(sub) as IList;
                if (buttons == null) return -1;
                for (int i = 0; i < buttons.Count; i++)
                {
                    var b = buttons[i];
                    if (b == null) continue;
                    var held = b.GetType().GetField("ability", BF)?.GetValue(b);
                    // Matching is by reference, so the bar must hold the very object that is in
                    // the disease's list.
                    if (held == ability) { button = b; return i; }
                }
            }
            catch { }
            return -1;
        }

        void Fire(object ability, string name)
        {
            object button; int slot = SlotOf(ability, out button);
            if (slot < 0)
            {
                // A slot of -1 covers every failure in SlotOf, including a missing HUD, so the
                // message treats all of them as the bar not being ready.
                Say(name + " is not ready yet. Wait for the ability bar to appear.", true);
                return;
            }
            try { AccessibilityMgr.FireAbility(slot); }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); Say(name + " failed to fire.", true); }
        }
    }
}
