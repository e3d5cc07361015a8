using System;
using System.Collections;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess
{
    /// <summary>
    /// The game never calls AccessibilityMgr.OnDayChanged or OnDnaChanged, so this component polls
    /// the day and the player's DNA while a game is in progress and feeds both hooks. They do their
    /// own de-duplication, so the same value may be passed on every poll.
    /// </summary>
    public sealed class GameStatePoller : MonoBehaviour
    {
        private const int PollFrames = 30;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.Static;
        private const BindingFlags IF = BindingFlags.Public | BindingFlags.Instance;

        private int _tick;
        private bool _failureLogged;

        private void Update()
        {
            if (++_tick < PollFrames) return;
            _tick = 0;
            try { Poll(); }
            catch (Exception ex)
            {
                // Logged once: a failure here would otherwise repeat twice a second.
                if (!_failureLogged) { _failureLogged = true; AccessibilityUtils.LogFatalError(ex); }
            }
        }

        private static void Poll()
        {
            if (!GameInProgress()) return;
            // Read the way HudInfoHotkeys does for F6 and F2: World.instance.DiseaseTurn, and
            // evoPoints (or evo_points) of the first entry of World.diseases.
            object world = TypeCache.Resolve("World")?.GetField("instance", SF)?.GetValue(null);
            if (world == null) return;
            MonoBehaviour hud = TypeCache.Resolve("CHUDScreen")?.GetField("instance", SF)?.GetValue(null) as MonoBehaviour;

            PropertyInfo turn = world.GetType().GetProperty("DiseaseTurn", IF);
            int day = turn != null ? Convert.ToInt32(turn.GetValue(world, null)) : 0;
            // Day 0 is the start-country pick; OnDayChanged would speak it as a 30-day milestone.
            if (day >= 1) AccessibilityMgr.OnDayChanged(hud, day);

            IList diseases = world.GetType().GetField("diseases", IF)?.GetValue(world) as IList;
            object disease = diseases != null && diseases.Count > 0 ? diseases[0] : null;
            PropertyInfo evo = disease == null ? null
                : disease.GetType().GetProperty("evoPoints", IF) ?? disease.GetType().GetProperty("evo_points", IF);
            if (evo != null) AccessibilityMgr.OnDnaChanged(hud, Convert.ToInt32(evo.GetValue(disease, null)));
        }

        /// <summary>
        /// CGameManager.game is set and its CurrentGameState is InProgress. When that state cannot
        /// be read, a set game counts as in progress.
        /// </summary>
        private static bool GameInProgress()
        {
            Type gm = TypeCache.Resolve("CGameManager");
            object game = gm?.GetField("game", SF)?.GetValue(null);
            if (game == null || (game is UnityEngine.Object && (UnityEngine.Object)game == null)) return false;
            Type gt = game.GetType();
            object state = gt.GetProperty("CurrentGameState", IF)?.GetValue(game, null)
                           ?? gt.GetField("CurrentGameState", IF)?.GetValue(game);
            return state == null || state.ToString() == "InProgress";
        }
    }
}
