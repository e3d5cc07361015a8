/*
 * Detaches the game's continue and world actions from a multiplayer lobby GameObject while that
 * lobby is alive, and reattaches them once it is gone. Arm records the lobby and keeps each
 * CActionMgrGuard that actually detached something. Arming for a different lobby first restores
 * the previous lobby's guards. ReleaseIfLobbyGone restores all of them once the lobby is null,
 * destroyed or inactive in the hierarchy; ScheduleRelease runs that check later instead of at
 * once. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;

namespace PlagueIncAccess.Plugin.Binders {
    internal static class MpLobbyEnterGuard {
        /// <summary>
        /// Action names detached from the lobby through CActionMgrGuard.
        /// </summary>
        private static readonly string[] GuardedActions = { "INPUT_CONTINUE", "INPUT_WORLD" };

        private static UnityEngine.GameObject s_lobbyGo;
        private static readonly List<CActionMgrGuard> s_guards = new List<CActionMgrGuard>();

        public static void Arm(UnityEngine.GameObject lobbyGo) {
            try {
                if (lobbyGo == null) return;
                if (!ReferenceEquals(s_lobbyGo, lobbyGo)) {
                    RestoreAll();
                    s_lobbyGo = lobbyGo;
                }
                CActionMgrGuard g = new CActionMgrGuard();
                g.Detach(GuardedActions, new[] { lobbyGo });
                // A guard that detached nothing is not kept. Repeated Arm calls on the same lobby
                // add further guards, and all of them are restored together.
                if (g.DetachedCount > 0) s_guards.Add(g);
            } catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        public static void ReleaseIfLobbyGone() {
            try {
                if (s_guards.Count == 0) return;
                bool alive = false;
                // Reading activeInHierarchy on a destroyed object can throw; alive then stays
                // false and the guards are restored.
                try { alive = s_lobbyGo != null && s_lobbyGo.activeInHierarchy; }
                catch { /* destroyed mid-read */ }
                if (alive) return;
                PIALog.Info("MpLobbyEnterGuard: lobby gone, restoring game shortcuts.");
                RestoreAll();
            } catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        public static void ScheduleRelease() {
            // Defers the lobby check through RunAfterDelay with 0.25, rather than checking
            // immediately.
            try { Accessibility.AccessibilityMgr.RunAfterDelay(0.25f, ReleaseIfLobbyGone); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        private static void RestoreAll() {
            // Restores in reverse order of arming. A failing guard is logged and the rest still
            // run, after which the list and the recorded lobby are cleared.
            for (int i = s_guards.Count - 1; i >= 0; i--) {
                try { s_guards[i].Restore(); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }
            s_guards.Clear();
            s_lobbyGo = null;
        }

        /// <summary>
        /// Reads a static field named "instance" on the type resolved as MultiplayerLobbyScreen.
        /// Returns null if the type, the field or the instance is missing, or if any step throws.
        /// </summary>
        public static UnityEngine.GameObject ResolveLobbyGameObject() {
            try {
                Type t = TypeCache.Resolve("MultiplayerLobbyScreen");
                FieldInfo f = t?.GetField("instance",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                UnityEngine.MonoBehaviour screen = f?.GetValue(null) as UnityEngine.MonoBehaviour;
                return screen != null ? screen.gameObject : null;
            } catch { return null; }
        }
    }
}
