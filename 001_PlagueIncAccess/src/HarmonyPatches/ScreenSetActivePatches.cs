// ScreenSetActivePatches.cs
// Harmony postfix patches for screen show/hide on the game's screen classes.
//
// Every listed screen type that declares its own SetActive(bool) is patched.
// The base declarations on IGameScreen and CGameOverlay are patched as well,
// so screens that inherit SetActive are covered too.
//
// WHAT IT DOES:
//   On SetActive(true): calls AccessibilityMgr.OnScreenSetActive(instance, true)
//   On SetActive(false): calls AccessibilityMgr.OnScreenSetActive(instance, false)
//   Wrapped in catch-all try/catch → LogFatalError.
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using HarmonyLib;
using UnityEngine;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.HarmonyPatches
{
    [HarmonyPatch]
    public static class ScreenSetActivePatches
    {
        /// <summary>
        /// CConfirmOverlay and CChatOverlay are also listed here, so they may be reported both here
        /// and by the semantic overlay hooks. PanelLifecycle reuses this list to decide which types
        /// get OnEnable and OnDisable hooks.
        /// </summary>
        internal static readonly string[] s_screenTypeNames = new string[] {
            // ---- CGameScreen family ------------------------------------
            "CMainStartSubScreen","CMainMenuScreen","CMainNewSubScreen","CMainLoadSubScreen",
            "CMainOptionsSubScreen","CMainHelpSubScreen","CMainHowToPlaySubScreen",
            "CMainAchievementsSubScreen","CMainCreditsSubScreen","CMainCustomSubScreen",
            "CMainScoresSubScreen","CMainStatsSubScreen","CMainAboutSubScreen",
            "CMainPrivacySubScreen","CMainReportSubScreen","CMainSpeedSubScreen",
            "CMainOfficialSubScreen","CMainMultiSubScreen","CGSScreen","CGSDiseaseSubScreen",
            "CGSDifficultySubScreen","CGSGeneSubScreen","CGSNameSubScreen","CGSOutbreakSubScreen",
            "CGSOutbreakLoadoutSubScreen","CGSDiseaseXSubScreen","CGSOutbreakRewardsSubScreen",
            "CGSOutbreakRewardsListSubScreen","CPauseMPSubScreen","MultiplayerGameModeScreen",
            "MultiplayerLobbyScreen","LobbyPlagueEditorUI","CMultiplayerScreen",
            "CMultiplayerLoadingSubScreen","CWorldScreen","CCountrySelect","CCountrySelectCure",
            "CWorldScreenCure","CWorldScreenApe","CWorldScreenMP","CCountryScreen",
            "CCountryScreenCure","CCountryScreenApe","CCountryScreenMP","CCountryGraphSubScreen",
            "CDiseaseScreen","CDiseaseStatsSubScreen","CTechTreeSubScreen","CDiseaseNecroaSubScreen",
            "CDiseaseVampireSubScreen","CDiseaseSimianSubScreen","CDiseaseXenolithSubScreen",
            "CDiseaseNeuraxSubScreen","CDiseaseBodySubScreen","CDiseaseControlSubScreen",
            "CDiseaseGraphSubScreen","CDiseaseCureCountrySubScreen","CDiseaseTechOverviewSubScreen",
            "CHUDScreen","CHUDAbilitySubScreen","CHUDGemSubScreen","CHUDNecroaSubScreen",
            "CHUDContextSubScreen","CHUDCureContextSubScreen","CHUDSimianContextSubScreen",
            "CHUDXenolithContextSubScreen","CHUDAbilitiesHelpSubScreen","CHUDGemsHelpSubScreen",
            "CPauseScreen","CPauseMainSubScreen","CPauseSaveSubScreen","CEndGameScreen",
            "CResultScreen","CSplashScreen","CSplashLoadingScreen","CEvolutionHistorySubScreen",
            "CMPEvolutionHistorySubScreen","CScenarioReportSubScreen","CMiniMapControllerSubScreen",
            "CGraphScreen","CLoadSaveSubScreen","CHUDPopupSubScreen","CHUDMPPopupSubScreen",
            "CUpgradeSubScreen","CMainSubScreen",
            // ---- BaseGameScreen family ---------------------------------
            "BaseGraphScreen","BaseMapScreen","ButtonChooseScreen","ButtonChooseSubScreen",
            "MultiplayerEndScreen","MultiplayerHowToPlaySubScreen","MultiplayerPrototypeScreen",
            "StatsLeaderboardsSelectScreen","SinglePlayerGraphScreen","MultiPlayerGraphScreen",
            // ---- BaseScreen subclasses ----------------------------------
            "LobbyPlagueEditorBaseItem","LobbyPlagueEditorDiseaseDetailsUI",
            "LobbyPlagueEditorDiseaseItem","LobbyPlagueEditorGeneDetailsUI",
            "LobbyPlagueEditorGeneItem","LobbyPlagueEditorMenuItem",
            "LobbyPlayerPlagueDetailsUI","CPopupOverlay","CConfirmOverlay","CGameOverlay",
            "TutorialPopupOverlay","MerchandiseScreen","CChatOverlay","CConfirmImageOverlay",
            "CConfirmLocalisationOverlay","MultiplayerData_Overlay","MultiplayerEventsPopup",
            "XenolithDLCPopup","DynamicPopupItem"
        };

        /// <summary>
        /// Resolve TargetMethods via plain System.Reflection: each listed
        /// type's own SetActive(bool), then the base declarations.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            // The count only covers the listed types. The base declarations below are logged
            // separately.
            int found = 0;
            foreach (var name in s_screenTypeNames) {
                var t = FindGameType(name);
                if (t == null) continue;
                var m = t.GetMethod("SetActive", BindingFlags.Public | BindingFlags.Instance,
                                     null, new Type[]{ typeof(bool) }, null);
                // A type that inherits SetActive is skipped so the same method body is not patched
                // twice. Calls on it are caught by the base declaration patched further down.
                if (m == null || m.DeclaringType != t) continue;  // inherited → handled by IGameScreen/CGameOverlay
                found++;
                yield return m;
            }

            // This log line runs only when Harmony enumerates to the end, because the method is an
            // iterator. Example: 80 matched out of 110 names prints "matched 80/110 screens."
            PIALog.Info(string.Format("Harmony ScreenSetActivePatches: matched {0}/{1} screens.",
                found, s_screenTypeNames.Length));

            // Also instrument the base declarations themselves so any screen
            // without its own concrete SetActive still triggers the event.
            foreach (var baseName in new[] { "IGameScreen", "CGameOverlay" }) {
                // IGameScreen is looked up as a type that declares SetActive itself. An interface
                // method has no body to patch, so it only matters if IGameScreen is a class.
                var bt = FindGameType(baseName);
                if (bt == null) continue;
                // A base that is also in the screen list was already yielded by the loop above.
                if (Array.IndexOf(s_screenTypeNames, baseName) >= 0) continue;
                var bm = bt.GetMethod("SetActive", BindingFlags.Public | BindingFlags.Instance,
                                       null, new Type[]{ typeof(bool) }, null);
                // The DeclaringType check keeps this from patching an inherited method under the
                // base's name.
                if (bm == null || bm.DeclaringType != bt) continue;
                PIALog.Info("Harmony ScreenSetActivePatches: also patching base " + baseName + ".SetActive(bool) for inherited screens.");
                yield return bm;
            }
        }

        /// <summary>
        /// Postfix: maps SetActive's bool argument to AccessibilityMgr.OnScreenSetActive.
        /// Parameter list: __instance (the screen MonoBehaviour) + __args (the bool arg).
        /// </summary>
        static void Postfix(MonoBehaviour __instance, object[] __args)
        {
            try {
                // A missing or non-bool argument counts as inactive, so a malformed call is
                // announced as a hide and never as a show.
                bool active = __args != null && __args.Length > 0
                              && __args[0] is bool b && b;
                AccessibilityMgr.OnScreenSetActive(__instance, active);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Search every loaded assembly for a type by leaf name.
        /// </summary>
        internal static Type FindGameType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (var t in types)
                    if (t != null && t.Name == name) return t;
            }
            return null;
        }
    }
}
