using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Accessibility
{
    public static class AbilityTargeting
    {
        const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private static bool s_announcedArmed;
        private static string s_announcedName;
        private static object s_hudCached;
        private static object s_cimCached;
        private static object s_modeCached;

        // True only while TryArm drives the native handler, so a programmatic invocation
        // does not echo as a player action.
        internal static bool SuppressStartHook { get; private set; }

        // Cache game type lookups by name to avoid repeated assembly scans
        private static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

        // Frame-scoped caches for expensive per-frame lookups.
        // These prevent repeated FindObjectOfType/FindObjectsOfType/Reflection calls within the same frame.
        private static int s_hudFrame = -1;              // frame on which s_hudCached was last fetched
        private static int s_cimFrame = -1;              // frame for CInterfaceManager
        private static int s_modeFrame = -1;             // frame for HudInterfaceMode
        private sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
        /// <summary>
        /// Keys are game country objects, compared by reference so that an overridden Equals or
        /// GetHashCode on the country type cannot merge or split entries.
        /// </summary>
        private static readonly Dictionary<object, UnityEngine.Component> s_views = new Dictionary<object, UnityEngine.Component>(new RefEq());
        private static int s_viewsFrame = -1;            // frame on which s_views was last rebuilt

        static Type FindType(string name)
        {
            Type cached;
            if (s_typeCache.TryGetValue(name, out cached)) return cached;
            Type found = null;
            // This is cached under `name`, so it only runs once per unique type name.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (Type t in types)
                    if (t != null && t.Name == name) { found = t; break; }
                if (found != null) break;
            }
            // A null result is cached too, so a missing type is not searched for again.
            s_typeCache[name] = found;
            return found;
        }

        // Scope to the single HUD script that owns the ability panel.
        // Calls FindObjectOfType only when s_hudFrame is stale, saving multiple scene-wide searches within one frame.
        internal static object GetHudScreen()
        {
            try
            {
                Type st = FindType("CHUDScreen");
                if (st == null) return null;
                // The type lookup runs before the frame check, so a missing CHUDScreen type
                // returns null without touching the cache.
                if (s_hudFrame == UnityEngine.Time.frameCount) return s_hudCached;
                s_hudFrame = UnityEngine.Time.frameCount;
                s_hudCached = UnityEngine.Object.FindObjectOfType(st);
                return s_hudCached;
            }
            catch { return null; }
        }

        // Locate the ability sub-screen from the screen that owns it.
        internal static object GetAbilitySub(object hud)
        {
            if (hud == null) return null;
            try
            {
                // FindObjectsOfType enumerates every loaded object, so ask
                // the matching owner for the child through its own field set.
                foreach (FieldInfo f in hud.GetType().GetFields(BF))
                {
                    if (f.FieldType == null || f.FieldType.Name != "CHUDAbilitySubScreen") continue;
                    object v = f.GetValue(hud);
                    if (v != null) return v;
                }
            }
            catch { }
            return null;
        }

        internal static object GetCurrentAbilityButton()
        {
            try
            {
                object sub = GetAbilitySub(GetHudScreen());
                if (sub == null) return null;
                FieldInfo fi = sub.GetType().GetField("currentAbility", BF);
                return fi != null ? fi.GetValue(sub) : null;
            }
            catch { return null; }
        }

        public static bool IsArmed
        {
            get
            {
                object btn = GetCurrentAbilityButton();
                return btn != null && !IsUnityNull(btn);
            }
        }

        // Unity overloads == so a destroyed-but-not-null object reads as null; mimic that.
        static bool IsUnityNull(object o)
        {
            UnityEngine.Object u = o as UnityEngine.Object;
            // A plain object that is not a Unity object is never treated as Unity-null.
            return u != null ? u == null : false;
        }

        public static string ArmedName
        {
            get { return NameOfButton(GetCurrentAbilityButton()) ?? "Ability"; }
        }

        internal static string NameOfButton(object btn)
        {
            if (btn == null) return null;
            try
            {
                FieldInfo fAb = btn.GetType().GetField("ability", BF);
                object ab = fAb != null ? fAb.GetValue(btn) : null;
                FieldInfo fTitle = ab != null ? ab.GetType().GetField("title", BF) : null;
                string title = fTitle != null ? fTitle.GetValue(ab) as string : null;
                if (!string.IsNullOrEmpty(title))
                {
                    // 'title' holds a localisation KEY like 'REINF_COMPANY'; names come back display-named.
                    string localised = AccessibilityMgr.LocaliseGameKey(title);
                    // If the localised text is empty, the raw key is spoken so the player still
                    // hears something.
                    return string.IsNullOrEmpty(localised) ? title : localised;
                }
                FieldInfo fType = btn.GetType().GetField("abilityType", BF);
                object type = fType != null ? fType.GetValue(btn) : null;
                // Fallback when there is no title: the enum name, with underscores read as spaces.
                if (type != null) return type.ToString().Replace('_', ' ');
            }
            catch { }
            return null;
        }

        // Evo point cost of activating an ability, via the game's own rule:
        // CGameManager.GetActiveAbilityCost(abilityType, disease) for the local player's disease.
        internal static int CostOfButton(object btn)
        {
            if (btn == null) return -1;
            try
            {
                FieldInfo fType = btn.GetType().GetField("abilityType", BF);
                object type = fType != null ? fType.GetValue(btn) : null;
                if (type == null) return -1;

                Type gmType = FindType("CGameManager");
                if (gmType == null) return -1;
                // The property is tried first and the static field is used as a fallback, so
                // either form of localPlayerInfo works.
                object localInfo = gmType.GetProperty("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null)
                                   ?? gmType.GetField("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                object disease = localInfo?.GetType().GetField("disease", BF)?.GetValue(localInfo)
                                 ?? localInfo?.GetType().GetProperty("disease", BF)?.GetValue(localInfo, null);
                if (disease == null) return -1;

                // The first public static overload with two parameters is used; its parameter
                // types are not checked, so a mismatch throws and the caller gets -1.
                foreach (MethodInfo m in gmType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "GetActiveAbilityCost") continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 2) continue;
                    // -1 means the cost is unknown, so callers leave the cost out of speech and
                    // skip the affordability check.
                    return Convert.ToInt32(m.Invoke(null, new object[] { type, disease }));
                }
            }
            catch { }
            return -1;
        }

        // The player's current evo points (DNA on hand).
        internal static int CurrentDna()
        {
            try
            {
                Type gmType = FindType("CGameManager");
                object localInfo = gmType?.GetProperty("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null)
                                   ?? (gmType != null ? gmType.GetField("localPlayerInfo", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) : null);
                object disease = localInfo?.GetType().GetField("disease", BF)?.GetValue(localInfo)
                                 ?? localInfo?.GetType().GetProperty("disease", BF)?.GetValue(localInfo, null);
                if (disease == null) return -1;
                PropertyInfo p = disease.GetType().GetProperty("evoPoints", BindingFlags.Public | BindingFlags.Instance);
                return p != null ? Convert.ToInt32(p.GetValue(disease, null)) : -1;
            }
            catch { return -1; }
        }

        // Rebuild the country -> view map once a frame.
        static void PrimeViews()
        {
            // Frame-scoped guard: avoid rebuilding the view map when it is already current for this frame.
            if (s_viewsFrame == UnityEngine.Time.frameCount) return;
            s_viewsFrame = UnityEngine.Time.frameCount;
            // The map is cleared before the lookup, so if CountryView cannot be found the map
            // stays empty for the rest of this frame rather than keeping last frame's views.
            s_views.Clear();
            try
            {
                Type cvt = FindType("CountryView");
                if (cvt == null) return;
                foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(cvt))
                {
                    UnityEngine.Component comp = o as UnityEngine.Component;
                    if (comp == null) continue;
                    object country = null;
                    try { country = comp.GetType().GetMethod("GetCountry", BindingFlags.Public | BindingFlags.Instance)?.Invoke(comp, null); } catch { }
                    // The first view found for a country wins; later duplicates for the same
                    // country are ignored.
                    if (country != null && !s_views.ContainsKey(country)) s_views[country] = comp;
                }
            }
            catch { }
        }

        // The current HUD interface mode once a frame (HUDScreen instance lookup is expensive).
        static object HudMode()
        {
            // Frame-scoped guard: reuse the HUD mode fetched earlier this frame.
            if (s_modeFrame == UnityEngine.Time.frameCount) return s_modeCached;
            s_modeFrame = UnityEngine.Time.frameCount;
            // Clearing first means a failed lookup leaves null cached for this frame, and no
            // second attempt is made until the next frame.
            s_modeCached = null;
            try
            {
                object hud = GetHudScreen();
                if (hud == null) return null;
                s_modeCached = hud.GetType().GetProperty("HudInterfaceMode", BindingFlags.Public | BindingFlags.Instance)?.GetValue(hud, null);
            }
            catch { s_modeCached = null; }
            return s_modeCached;
        }

        // Whether a country is a valid target for the armed ability: CInterfaceManager.IsValidHoverState(mode,
        // view, null) with mode = the HUD's current interface mode and view = the country's CountryView.
        public static bool IsValidTarget(object country)
        {
            if (country == null || !IsArmed) return false;
            try
            {
                object cim;
                // Cache CInterfaceManager singleton for the frame.
                if (s_cimFrame == UnityEngine.Time.frameCount)
                {
                    cim = s_cimCached;
                }
                else
                {
                    Type cimType = FindType("CInterfaceManager");
                    object cimProp = cimType?.GetProperty("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
                    // The property is read first; the static field is looked up only when the
                    // property is absent or returns null, and whichever result wins is cached for
                    // the frame even when it is null.
                    object cimField = cimProp != null ? null : cimType != null ? cimType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) : null;
                    cim = cimProp ?? cimField;
                    s_cimFrame = UnityEngine.Time.frameCount;
                    s_cimCached = cim;
                }
                if (cim == null) return false;
                MethodInfo valid = cim.GetType().GetMethod("IsValidHoverState", BindingFlags.Public | BindingFlags.Instance);
                if (valid == null) return false;
                object mode = HudMode();
                if (mode == null) return false;
                PrimeViews();
                UnityEngine.Component view;
                // A country with no CountryView in the scene counts as not targetable, because
                // IsValidHoverState needs a view rather than a country object.
                if (!s_views.TryGetValue(country, out view) || view == null) return false;
                // The third argument is passed as null on purpose; the hover check only needs the
                // mode and the view here.
                return (bool)valid.Invoke(cim, new object[] { mode, view, null });
            }
            catch { return false; }
        }

        // The number of countries the game is actually accepting for the armed ability.
        public static int ValidTargetCount()
        {
            if (!IsArmed) return 0;
            int n = 0;
            try
            {
                Type worldType = FindType("World");
                object world = worldType?.GetProperty("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null)
                               ?? (worldType != null ? worldType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) : null);
                object countries = world?.GetType().GetField("countries", BF)?.GetValue(world)
                                   ?? world?.GetType().GetProperty("countries", BF)?.GetValue(world, null);
                IEnumerable list = countries as IEnumerable;
                if (list == null) return 0;
                // Each check reuses the frame caches, so the views map is built only once per
                // frame for the whole loop.
                foreach (object c in list) if (IsValidTarget(c)) n++;
            }
            catch { }
            return n;
        }

        public static void Describe()
        {
            object btn = GetCurrentAbilityButton();
            if (btn == null || IsUnityNull(btn)) { AccessibilityMgr.Say("No ability armed. Press 1 to 5 to arm one.", true); return; }
            string name = NameOfButton(btn) ?? "Ability";
            int cost = CostOfButton(btn);
            // A cost of 0 or below, including unknown, is left out of the announcement.
            string costText = cost > 0 ? string.Format(", {0} DNA", cost) : "";
            AccessibilityMgr.Say("Armed: " + name + costText + ". " + TargetAdvice() + " Backspace cancels.", true);
        }

        // Helper for building player-facing text about valid targets for the armed ability.
        internal static string TargetAdvice()
        {
            int n = ValidTargetCount();
            // A count of 0 also covers the cases where the world or its country list cannot be
            // read.
            if (n <= 0)
                return "The game highlights no specific targets for this ability, so arrow to any country and press Enter to deploy.";
            return string.Format("{0} valid target{1}. ", n, n == 1 ? "" : "s")
                 + "Press Right arrow to the Valid targets list, then Enter to deploy.";
        }

        // Map cue for a country name while an ability is armed, e.g. "Deploy Infected Bite on Terra Nova".
        public static string DecorateCountry(string countryName)
        {
            if (string.IsNullOrEmpty(countryName)) return countryName;
            object btn = GetCurrentAbilityButton();
            if (btn == null || IsUnityNull(btn)) return countryName;
            string ability = NameOfButton(btn);
            return string.IsNullOrEmpty(ability) ? countryName : "Deploy " + ability + " on " + countryName;
        }

        // Record the current armed state as already spoken, so the reconcile does not repeat it.
        internal static void MarkAnnounced()
        {
            s_announcedArmed = IsArmed;
            s_announcedName = s_announcedArmed ? ArmedName : null;
        }

        // Catch arming or disarming that was not key initiated, for example clicking a tile in the panel.
        // Arming is already announced by TryArm, so only a disarm outside our key path is voiced.
        // Per loop cost is a reflection read and a string compare.
        public static bool Reconcile()
        {
            bool armed = IsArmed;
            string name = armed ? ArmedName : null;
            // Returns early when neither the armed flag nor the ability name has changed since the
            // last announcement; the name is compared ordinally.
            if (armed == s_announcedArmed && string.Equals(name, s_announcedName, StringComparison.Ordinal)) return false;
            bool wasArmed = s_announcedArmed;
            string was = s_announcedName;
            s_announcedArmed = armed;
            s_announcedName = name;
            // Only a change from armed to unarmed is spoken; arming, or switching to another
            // ability, just updates the record silently.
            if (wasArmed && !armed) { AccessibilityMgr.Say((was ?? "Ability") + " no longer armed.", false); return true; }
            return false;
        }

        public static void Cancel()
        {
            // The name is captured before Default is invoked, because afterwards the sub-screen no
            // longer holds the armed button.
            string name = IsArmed ? ArmedName : null;
            try // drop the ability straight back to the HUD
            {
                object hud = GetHudScreen();
                hud?.GetType().GetMethod("Default", BindingFlags.Public | BindingFlags.Instance)?.Invoke(hud, null);
            }
            catch { }
            // Recording the state here stops the next Reconcile from repeating the cancel as a
            // disarm.
            MarkAnnounced();
            AccessibilityMgr.Say(name == null ? "Nothing was armed." : name + " cancelled.", true);
        }

        public static bool TryArm(int slot, object abilitySub, IList buttons, Func<bool> invoke)
        {
            object btn = null;
            // An out-of-range slot leaves btn null, so the slot number is announced starting from
            // one.
            try { if (buttons != null && slot >= 0 && slot < buttons.Count) btn = buttons[slot]; } catch { }
            string name = NameOfButton(btn) ?? ("Ability " + (slot + 1));

            // Same ability already armed: let the game's own toggle drive it, which clears the ability and
            // returns the panel to the HUD. The click was a disarm, not an arm.
            object armed = GetCurrentAbilityButton();
            if (armed != null && !IsUnityNull(armed) && SameAbility(armed, btn))
            {
                SuppressStartHook = true;
                // The inner catch swallows any error from the toggle, so the disarm is still
                // announced and the flag is still reset.
                try { try { invoke(); } catch { } }
                finally { SuppressStartHook = false; }
                MarkAnnounced();
                AccessibilityMgr.Say(name + " disarmed.", true);
                return false;
            }

            // Cost gate: when the ability is affordable (or its cost is unknown) hand over to the game's own click,
            // with the start hook switched off so the call is not misread as a player deploy.
            int cost = CostOfButton(btn);
            int dna = CurrentDna();
            // The player is blocked only when both numbers are known: a cost of 0 or -1, or an
            // unreadable DNA count of -1, lets the game decide. For example, cost 30 and dna 12
            // refuses; cost -1 and dna 12 goes through.
            if (cost > 0 && dna >= 0 && dna < cost)
            {
                AccessibilityMgr.Say(string.Format("Cannot use {0}. It needs {1} DNA and you have {2}.", name, cost, dna), true);
                return false;
            }

            SuppressStartHook = true;
            bool accepted;
            // The flag is reset in finally, so an exception from the game's handler cannot leave
            // later player actions muted.
            try { accepted = invoke(); }
            catch { accepted = false; }
            finally { SuppressStartHook = false; }

            // Arming is read back from the sub-screen rather than taken from the return value.
            object now = GetCurrentAbilityButton();
            // Arming is read back here because the handler's return value can disagree with the
            // panel's actual state.
            bool isArmed = now != null && !IsUnityNull(now);
            MarkAnnounced();
            if (isArmed)
            {
                string armName = NameOfButton(now) ?? name;
                string costText = cost > 0 ? string.Format(", {0} DNA", cost) : "";
                AccessibilityMgr.Say(armName + " armed" + costText + ". " + TargetAdvice() + " Backspace cancels.", true);
                return true;
            }
            // Activation fell through without arming: say so rather than going silent
            if (!accepted)
                AccessibilityMgr.Say(name + " did not activate. It may be on cooldown or out of uses.", true);
            return false;
        }

        // Whether two ability buttons are the same button or share an ability type.
        static bool SameAbility(object a, object b)
        {
            if (a == null || b == null) return false;
            // Two distinct buttons are treated as the same ability when their abilityType values
            // are equal by Equals.
            if (ReferenceEquals(a, b)) return true;
            try
            {
                object ta = a.GetType().GetField("abilityType", BF)?.GetValue(a);
                object tb = b.GetType().GetField("abilityType", BF)?.GetValue(b);
                return ta != null && tb != null && ta.Equals(tb);
            }
            catch { return false; }
        }
    }
}
