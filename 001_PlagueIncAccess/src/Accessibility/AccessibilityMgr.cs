/*
 * Drives the accessibility layer for the game's screens. Initialize builds the logger, config,
 * speech core, a persistent host object, Harmony patches and a registry of screen binders keyed by
 * type name. Screen shows and hides from hooks all go through OnScreenSetActive. It resolves a
 * binder by climbing the screen's type chain and binds it into one shared slot: s_activeBinder
 * with s_activeInstance. It also keeps a snapshotted background screen and a stack of overlay
 * bindings. The other hooks read game objects by reflection and turn them into speech through
 * s_core.Output and entries in Notifications. The per-frame methods (PollRebindIfStale,
 * DrainDelayedActions, PollUnityExplorerVisibility) and nearly every hook return early until
 * Initialize has set s_core.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using HarmonyLib;
using PlagueIncAccess;
using PlagueIncAccess.Config;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.ScreenReader;
using PlagueIncAccess.Speech;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Accessibility
{
    /// <summary>
    /// Loader-side logic for the accessibility mod. Hooks screen activation, binds each
    /// known screen to its accessible binder and speaks game events.
    /// </summary>
    public static class AccessibilityMgr
    {
        /// <summary>
        /// The speech and input core created in Initialize. It stays null before Initialize or when
        /// Initialize fails before constructing it, and nearly every public entry point checks it
        /// and returns early.
        /// </summary>
        static PlagueIncAccess.AccessibilityCore s_core;
        /// <summary>
        /// The GameObject that carries AccessibilityHost, AccessibleInputMgr and GameStatePoller.
        /// It is marked DontDestroyOnLoad, so the per-frame calls continue across scene loads.
        /// </summary>
        static GameObject s_host;
        /// <summary>
        /// Set at the very start of Initialize, before any work is done. A second call therefore
        /// returns at once, even when the first call threw partway.
        /// </summary>
        static bool s_initialized;

        /// <summary>
        /// False until the first screen that has a registered binder is shown, and never reset
        /// after that. While it is false, unknown screens only read their visible labels and are
        /// not reported as unbound, and OnSemanticOverlayShown ignores overlays.
        /// </summary>
        static bool s_gameReady;
        /// <summary>
        /// Name of the most recent screen type that OnScreenSetActive processed as shown.
        /// </summary>
        static string s_lastScreenName;
        /// <summary>
        /// Binder registry keyed by the binder's TargetTypeName, compared ordinally. Lookups use
        /// simple type names only, never namespaces, so two game types with the same simple name
        /// share one entry.
        /// </summary>
        static readonly Dictionary<string, PlagueIncAccess.Plugin.Binders.IScreenBinder> s_binders =
            new Dictionary<string, IScreenBinder>(StringComparer.Ordinal);

        /// <summary>
        /// Parent / host screens that have no <see cref="IScreenBinder"/> of their own. Their
        /// activation must not trigger the "not fully accessible" announcement because their
        /// children do have binders.
        /// </summary>
        static readonly HashSet<string> s_silentParentScreens = new HashSet<string>(StringComparer.Ordinal)
        {
            "CMainMenuScreen",
            "CGSScreen",
            "CPauseScreen",
            // HUD sub-screens whose child controls are already handled.
            "CHUDAbilitySubScreen",
            "CHUDContextSubScreen",
            "CHUDCureContextSubScreen",
            "CHUDSimianContextSubScreen",
            "CHUDXenolithContextSubScreen",
            "CHUDNecroaSubScreen",
            "CHUDGemSubScreen",
            "CHUDAbilitiesHelpSubScreen",
            "CHUDGemsHelpSubScreen",
            // Disease Details sub-screen containers.
            "CDiseaseBodySubScreen",
            "CDiseaseControlSubScreen",
            "CDiseaseGraphSubScreen",
            "CDiseaseTechOverviewSubScreen",
            "CDiseaseCureCountrySubScreen",
            "CCountryGraphSubScreen",
            "CMiniMapControllerSubScreen",
            "CMultiplayerScreen",
            "CGraphScreen",
            // History sub-screens.
            "CEvolutionHistorySubScreen",
            "CMPEvolutionHistorySubScreen",
            // Tech tree host.
            "CTechTreeSubScreen",
            // Upgrade panel host.
            "CUpgradeSubScreen",
            // Tutorial popups are read and dismissed through OnTutorialPopupShown, the others
            // through OnPopupMessage.
            "TutorialPopupOverlay",
            "CPopupOverlay",
        };

        /// <summary>
        /// Screens that are shown on top of a background screen. When one of these closes,
        /// the snapshotted background binder is re-bound.
        /// </summary>
        static readonly HashSet<string> s_overlayScreens = new HashSet<string>(StringComparer.Ordinal)
        {
            "CPauseMainSubScreen",
            "CPauseMPSubScreen",
            "CCountryScreen",
            "CCountryScreenCure",
            "CCountryScreenApe",
            "CCountryScreenMP",
            "CCountryGraphSubScreen",
            "CDiseaseScreen",
            "CTechTreeSubScreen",
            "CUpgradeSubScreen",
        };

        /// <summary>Screens whose binder is snapshotted so it can be re-bound when an overlay closes.</summary>
        static readonly HashSet<string> s_backgroundScreens = new HashSet<string>(StringComparer.Ordinal)
        {
            "CWorldScreen",
            "CWorldScreenCure",
            "CWorldScreenApe",
            "CWorldScreenMP",
            "CCountrySelect",
            "CCountrySelectCure",
            "CHUDScreen",
        };
        /// <summary>
        /// The binder that currently owns input, paired with s_activeInstance. Overlay binders
        /// pushed onto s_overlayBinderStack never replace it, so it keeps pointing at the screen
        /// beneath an overlay.
        /// </summary>
        static PlagueIncAccess.Plugin.Binders.IScreenBinder s_activeBinder;
        /// <summary>
        /// Screen instance that s_activeBinder was bound to. Reference equality against it decides
        /// whether a hide is for the active screen and whether a show is a duplicate.
        /// </summary>
        static MonoBehaviour s_activeInstance;
        /// <summary>
        /// Binder of the last screen in s_backgroundScreens that was bound. It is rebound when an
        /// overlay from s_overlayScreens closes, and by ForceRebindActiveScreen.
        /// </summary>
        static PlagueIncAccess.Plugin.Binders.IScreenBinder s_backgroundBinder;
        /// <summary>
        /// Instance matching s_backgroundBinder. It is checked with Unity's destroyed-object test
        /// and isActiveAndEnabled before any rebind.
        /// </summary>
        static MonoBehaviour s_backgroundInstance;
        /// <summary>
        /// F-key HUD helper built in Initialize. DumpScreenTreeNow does nothing while it is null.
        /// </summary>
        static PlagueIncAccess.Plugin.HudInfoHotkeys s_hudHotkeys;
        /// <summary>
        /// Input manager component added to the host object. Its Init receives a logging callback.
        /// </summary>
        static PlagueIncAccess.Plugin.AccessibleInputMgr s_inputMgr;
        /// <summary>
        /// Instance returned by UnityExplorer's CreateInstance. It is set back to null when
        /// bootstrapping throws.
        /// </summary>
        static object s_unityExplorer;
        /// <summary>
        /// UnityExplorer's static ShowMenu property, cached by CacheUnityExplorerVisibilityProbe.
        /// While it is null, PollUnityExplorerVisibility does nothing.
        /// </summary>
        internal static System.Reflection.PropertyInfo s_ueShowMenuProp;
        /// <summary>
        /// Last ShowMenu value that was announced. It starts false, so a first poll that reads
        /// false says nothing.
        /// </summary>
        internal static bool s_ueLastShownState;
        /// <summary>
        /// The Harmony instance, held as object and driven only through reflection. It stays null
        /// when the Harmony assembly cannot be resolved or bootstrapping fails, and every
        /// reflective patch helper then returns without patching.
        /// </summary>
        public static object s_harmony;

        // Rate-limit for PollRebindIfStale.
        static float s_lastStaleRebindAt;
        // Dedupe of identical OnScreenSetActive(screen, state) calls within 50 ms.
        static UnityEngine.MonoBehaviour s_lastSetActiveScreen;
        /// <summary>
        /// The state of the last call that passed the 50 ms dedupe. A show and a hide of the same
        /// screen are never merged, because the state must match too.
        /// </summary>
        static bool s_lastSetActiveState;
        /// <summary>
        /// Starts at MinValue, so the very first call can never fall inside the 50 ms window.
        /// </summary>
        static System.DateTime s_lastSetActiveAt = System.DateTime.MinValue;

        /// <summary>
        /// Overlay stack: each overlay bind pushes onto this stack, and OnScreenSetActive(false)
        /// pops the matching overlay.
        /// </summary>
        static readonly List<KeyValuePair<IScreenBinder, MonoBehaviour>> s_overlayBinderStack =
            new List<KeyValuePair<IScreenBinder, MonoBehaviour>>();

        /// <summary>
        /// Overlays announced on the semantic path. With the experimental overlay stack on,
        /// OnScreenSetActive skips these so one transition does not announce twice.
        /// </summary>
        static readonly HashSet<string> s_semanticOverlayTypes = new HashSet<string>(StringComparer.Ordinal)
        {
            "CConfirmOverlay",
            "CChatOverlay",
        };

        /// <summary>
        /// Screen types that have already been given the long "not fully accessible" message. Later
        /// activations of the same type speak only the humanised name.
        /// </summary>
        static readonly HashSet<string> s_unboundAnnounced
            = new HashSet<string>(StringComparer.Ordinal);

        // Tracks the HUD's current day and DNA so the day hook only speaks on
        // milestone days (1, every 30) and the DNA hook only on positive deltas.
        static int s_lastDay = int.MinValue;
        /// <summary>
        /// Last DNA value seen by OnDnaChanged. int.MinValue marks "no baseline yet", so the first
        /// value after launch, or after entering CMainStartSubScreen, is recorded without being
        /// spoken.
        /// </summary>
        static int s_lastDna = int.MinValue;

        /// <summary>
        /// Accessible popup currently shown for a tutorial overlay. It is hidden before being
        /// replaced, and cleared when the tutorial is dismissed.
        /// </summary>
        static PlagueIncAccess.Menu.TutorialPopupUI s_tutorialUi;
        /// <summary>
        /// Tutorial overlay whose DoClick is invoked by DismissTutorialPopup. Null means there is
        /// nothing to dismiss.
        /// </summary>
        static MonoBehaviour s_tutorialOverlay;

        /// <summary>
        /// Notification ring buffer. Always populated regardless of the speech toggles.
        /// </summary>
        public static readonly NotificationBuffer Notifications = new NotificationBuffer();

        /// <summary>
        /// Deferred actions, drained once per frame; each entry is fired once then removed.
        /// </summary>
        static readonly List<System.ValueTuple<float, System.Action>> s_delayedActions
            = new List<System.ValueTuple<float, System.Action>>();

        /// <summary>
        /// Candidate method names on an overlay that read as the dismiss action.
        /// Tried in order; first match wins.
        /// </summary>
        static readonly string[] s_dismissMethodNames = new[] {
            "OnMessageAction",
            "OnMessageClose",
            "APressed",
            "OnClickContinue",
            "OnClickConfirm",
            "OnClickOK",
            "OnClickYes",
            "OnClickClose",
            "OnClickDismiss",
            "Continue",
            "Confirm",
            "Dismiss",
            "Close",
            "Hide",
        };

        /// <summary>
        /// Last tech object reported as previewed.
        /// </summary>
        static object s_lastPreviewedTech;

        /// <summary>
        /// Maps an ability's key to its spoken description, built when the ability is registered.
        /// </summary>
        static readonly Dictionary<string, string> s_abilityByKey
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Last tech announced by the upgrade panel, so repeated panel updates don't re-speak.</summary>
        static object s_lastUpgradeTech;

        /// <summary>
        /// Reads CGameManager.IsMultiplayerGame as a public static property first, then as a public
        /// static field. A missing type or member, or any exception, gives false.
        /// </summary>
        static bool IsMultiplayerGameNow()
        {
            // The try also covers Convert.ToBoolean, so a value that cannot convert to bool falls
            // through to false instead of throwing to the caller.
            try
            {
                Type gmType = FindType("CGameManager");
                PropertyInfo prop = gmType?.GetProperty("IsMultiplayerGame", BindingFlags.Static | BindingFlags.Public);
                if (prop != null) return Convert.ToBoolean(prop.GetValue(null, null));
                FieldInfo field = gmType?.GetField("IsMultiplayerGame", BindingFlags.Static | BindingFlags.Public);
                if (field != null) return Convert.ToBoolean(field.GetValue(null));
            }
            catch { /* ignore */ }
            return false;
        }

        /// <summary>
        /// Asks HudInfoHotkeys to dump the screen tree. This is a no-op before Initialize, because
        /// s_hudHotkeys is still null then.
        /// </summary>
        public static void DumpScreenTreeNow()
        {
            try { s_hudHotkeys?.DumpScreenTree(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Runs once. It sets up the file log, then the log sinks, localisation and config, then
        /// the speech backends and core, then the host components and hotkeys, then Harmony
        /// patches, and finally registers binders. Each later step depends on objects from the
        /// earlier ones.
        /// </summary>
        public static void Initialize()
        {
            if (s_initialized) return;
            // The flag is set before any work. A hook that calls Initialize again during setup, or
            // after a failed setup, returns immediately and does not rebuild the core.
            s_initialized = true;

            // Bootstrap the file logger first. The debug dir is the first of the CWD and the
            // loader assembly's directory (plus up to 3 parents) that contains pia-debug.txt,
            // falling back to one that contains the game exe.
            try
            {
                string fileDir = null;
                string exeDir  = null;
                try
                {
                    // Candidate directories in priority order: the current directory first, then
                    // the loader assembly's directory and up to three parents. The loop adds at
                    // most four entries and stops early at the filesystem root.
                    var paths = new List<string>();
                    try { paths.Add(System.IO.Directory.GetCurrentDirectory()); } catch { /* ignore */ }
                    try
                    {
                        string asmLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        string dir    = System.IO.Path.GetDirectoryName(asmLoc);
                        // Example: an assembly in A/B/C/D/E adds A/B/C/D/E, A/B/C/D, A/B/C and
                        // A/B/C, no, A/B, then stops after four entries.
                        for (int i = 0; i < 4 && !string.IsNullOrEmpty(dir); i++)
                        {
                            paths.Add(dir);
                            dir = System.IO.Path.GetDirectoryName(dir);
                        }
                    }
                    catch { /* ignore */ }

                    // Each directory is checked for both marker files. The first directory holding
                    // pia-debug.txt and the first holding the game executable are remembered
                    // separately.
                    foreach (var dir in paths)
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(dir)) continue;
                            // Only the first match is kept. The current directory therefore wins
                            // over the assembly directory when both hold the marker file.
                            if (fileDir == null && System.IO.File.Exists(System.IO.Path.Combine(dir, "pia-debug.txt")))
                                fileDir = dir;
                            if (exeDir  == null && System.IO.File.Exists(System.IO.Path.Combine(dir, "PlagueIncEvolved.exe")))
                                exeDir  = dir;
                        }
                        catch { /* ignore */ }
                    }
                }
                catch { /* ignore */ }
                // A directory with the debug marker is preferred over the executable directory.
                // When neither is found, PIALog.Init receives null.
                PIALog.Init(fileDir ?? exeDir);
            }
            catch { /* ignore */ }
            PIALog.Info("=== PIE access 1.9.68 loading ===");
            PIALog.Info("CWD: " + System.IO.Directory.GetCurrentDirectory());

            try
            {
                // Route the library's log sinks to PIALog.
                AccessibilityUtils.DebugSink = (string m) => PIALog.Info(m);
                AccessibilityUtils.ErrorSink = (string m) => PIALog.Error(m);
                AccessibilityUtils.EnableLogs(true);

                // Localisation is initialised before the config and the core, which may need
                // localised strings.
                Loc.Init();
                // Config is read from the folder PIALog settled on, so it sits next to the log
                // file.
                AccessibilityConfig config = AccessibilityConfig.Load(PIALog.Folder);
                PIALog.Info("Config loaded. Building screen-reader backend chain...");

                // Backend priority: NVDA, then Tolk, then SAPI5, then log-only null.
                IScreenReaderBackend[] backends = new IScreenReaderBackend[]
                {
                    new NvdaBackend(),
                    new TolkBackend(trySapi: false),
                    new SapiBackend(),
                    new NullBackend(),
                };
                // The array order is the priority order handed to the core. NullBackend is last,
                // so it serves as the fallback when no real speech backend initialises.
                PIALog.Info("Backends constructed (" + backends.Length + "). Selecting one that initialises...");

                // The log line after this reports, through Reader.Name, which backend the core
                // ended up using.
                s_core = new AccessibilityCore(config, backends);
                PIALog.Info("AccessibilityCore ready. Speech backend: " + s_core.Reader.Name);

                // Host a MonoBehaviour so we get Update()/OnDestroy() lifetime calls.
                s_host = new GameObject("PIE access");
                // Keeps the host alive across scene loads. Its components supply the Update calls
                // that drive polling and delayed actions.
                GameObject.DontDestroyOnLoad(s_host);
                s_host.AddComponent<AccessibilityHost>();

                // The input manager is added as a component of the same host, so it shares the
                // host's lifetime.
                s_inputMgr = s_host.AddComponent<PlagueIncAccess.Plugin.AccessibleInputMgr>();

                s_host.AddComponent<PlagueIncAccess.GameStatePoller>();
                // Init is called after AddComponent, so the component already exists and is
                // attached when it receives its logging callback.
                s_inputMgr.Init(m => PIALog.Info(m));
                PIALog.Info("Host MonoBehaviour + AccessibleInputMgr attached.");

                // Created after s_core exists, because the hotkeys need the core for speech.
                s_hudHotkeys = new HudInfoHotkeys(s_core, null);
                PIALog.Info("HudInfoHotkeys F2-F7 wired.");

                // Each input action is dispatched inside a try, so an exception from one action is
                // logged rather than thrown back into whatever raised OnAction.
                s_core.Input.OnAction += action =>
                {
                    try { s_core.DispatchAction(action); }
                    catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
                };

                // Harmony is bootstrapped after the core exists. A patched hook that fires
                // straight away therefore finds s_core set, even though binders are registered
                // only afterwards.
                TryBootstrapHarmony();

                PIALog.Info("UnityExplorer bootstrap skipped (RELEASE_MODE).");

                // After this, s_binders holds one binder per distinct target type name.
                RegisterBinders();
                PIALog.Info(s_binders.Count + " binders registered.");

                PIALog.Info("=== Init complete ===");
                // Reads the flag from s_core.Config, so it is only meaningful once the core has
                // been built.
                if (OverlayStackEnabled)
                {
                    PIALog.Info("EXPERIMENTAL overlay stack is ON (config.json → ExperimentalOverlayStack).");
                    try { s_core.Output("Experimental overlay mode is on.", SpeechPriority.UI, interrupt: false); }
                    catch { /* ignore */ }
                }
            }
            catch (Exception err)
            {
                // A failure anywhere in the block skips all later steps. s_core may then be null,
                // or set but without binders, and the flag still prevents a retry.
                PIALog.Error("FATAL Initialize", err);
                AccessibilityUtils.LogFatalError(err);
            }
        }

        /// <summary>
        /// Builds one instance of every binder and indexes it by its target type name. Several
        /// screens share GenericButtonBinder instances, each created with its own screen name and
        /// spoken title.
        /// </summary>
        static void RegisterBinders()
        {
            IScreenBinder[] binders = new IScreenBinder[]
            {
                new MainMenuBinder(),
                new DiseaseSelectBinder(),
                new DifficultyBinder(),
                new WorldMapBinder(),
                new CountrySelectBinder(),
                new CountryScreenBinder(),
                new DiseaseScreenBinder(),
                new HUDScreenBinder(),
                new EndGameScreenBinder(),
                new PauseMainBinder(),

                // Multiplayer pause sub-page · CPauseMPSubScreen
                new GenericButtonBinder("CPauseMPSubScreen", "Multiplayer Pause Menu"),

                new OptionsBinder(),
                new SettingsOverlayBinder(),
                new HelpBinder(),
                new HowToPlayBinder(),

                // Multiplayer game-mode picker + lobby
                new MultiplayerGameModeBinder(),
                new MultiplayerLobbyBinder(),

                // Plague editor + lifetime stats, which are reached from the main menu.
                new PlagueEditorBinder(),
                new DiseaseStatsBinder(),
                new AchievementsBinder(),
                new CreditsBinder(),
                new ScoresBinder(),
                new StatsBinder(),
                new NewGameBinder(),
                new LoadGameBinder(),
                new CustomScenariosBinder(),
                new GeneScreenBinder(),
                new NameScreenBinder(),
                new OutbreakLoadoutBinder(),
                new OutbreakBinder(),
                new PauseSaveBinder(),

                // Main menu sub-screens
                new GenericButtonBinder("CMainMultiSubScreen", "Multiplayer"),
                new LicensesBinder("CMainPrivacySubScreen"),
                new GenericButtonBinder("CScenarioReportSubScreen", "Scenario Report"),
                new GenericButtonBinder("CGSOutbreakRewardsSubScreen", "Outbreak Rewards"),
                new GenericButtonBinder("CGSOutbreakRewardsListSubScreen", "Outbreak Rewards List"),
                new GenericButtonBinder("CGSDiseaseXSubScreen", "Disease X"),
                new GenericButtonBinder("CMainAboutSubScreen", "About"),
                new GenericButtonBinder("CMainReportSubScreen", "Report a Problem"),
                new GenericButtonBinder("CMainSpeedSubScreen", "Speed Run"),

                // Multiplayer result + chrome
                new MultiplayerResultBinder(),
                new GenericButtonBinder("MultiplayerEndScreen", "Multiplayer Game Over"),
                new GenericButtonBinder("MultiplayerHowToPlaySubScreen", "Multiplayer How To Play"),
                new GenericButtonBinder("MultiplayerPrototypeScreen", "Multiplayer Prototype"),
                new GenericButtonBinder("SinglePlayerGraphScreen", "Single-player Graph"),
                new GenericButtonBinder("MultiPlayerGraphScreen", "Multiplayer Graph"),
                new GenericButtonBinder("StatsLeaderboardsSelectScreen", "Leaderboards Select"),
                new GenericButtonBinder("MerchandiseScreen", "Merchandise"),

                // Multiplayer chat overlay
                new GenericButtonBinder("CChatOverlay", "Multiplayer Chat", asOverlay: true),

                // Confirm / picker overlays
                new GenericButtonBinder("CConfirmImageOverlay", "Confirmation"),
                new GenericButtonBinder("CConfirmLocalisationOverlay", "Language Confirmation"),
                new GenericButtonBinder("XenolithDLCPopup", "Xenolith DLC"),
                new GenericButtonBinder("DynamicPopupItem", "Dynamic News"),

                // Multiplayer data / events transient overlays
                new GenericButtonBinder("MultiplayerData_Overlay", "Multiplayer Data Sync"),
                new GenericButtonBinder("MultiplayerEventsPopup", "Multiplayer Events Popup"),

                // Lobby chrome
                new GenericButtonBinder("LobbyPlagueEditorMenuItem", "Plague Editor Menu Item"),
                new GenericButtonBinder("LobbyPlayerPlagueDetailsUI", "Plague Details"),

                // Game-wide confirm overlay.
                new ConfirmOverlayBinder(),
                // Outbreak end / win / lose screen.
                new ResultScreenBinder(),
                // Disease ability sub-screen.
                new AbilitySubScreenBinder(),
                // Official scenario picker.
                new OfficialScenariosBinder(),
                // Game stats charts.
                new GraphScreenBinder("CGraphScreen", "Graphs"),
                new GraphScreenBinder("SinglePlayerGraphScreen", "Graphs"),
                new GraphScreenBinder("MultiPlayerGraphScreen", "Multiplayer graphs"),

                // The game's cheat options overlay.
                new CheatOverlayBinder(),
                new LicensesBinder("CMainSubScreen"),
            };
            // Insertion order decides conflicts: a later binder with the same target name replaces
            // an earlier one. For example, SinglePlayerGraphScreen and MultiPlayerGraphScreen end
            // up on GraphScreenBinder, not on the GenericButtonBinder registered earlier for them.
            foreach (IScreenBinder b in binders)
            {
                // A binder with no target type name cannot be matched by type lookup, so it is
                // left out of the registry.
                if (string.IsNullOrEmpty(b.TargetTypeName)) continue;
                s_binders[b.TargetTypeName] = b;
            }
        }

        /// <summary>Called when a screen becomes active.</summary>
        public static void OnUiShown(MonoBehaviour screen)
        {
            // Shows and hides both go through OnScreenSetActive, so they share its deferral,
            // dedupe and binding rules.
            OnScreenSetActive(screen, true);
        }

        public static void OnUiHidden(MonoBehaviour screen)
        {
            // A hide only changes state when the screen is on the overlay stack or is the active
            // instance. Other hides are ignored there.
            OnScreenSetActive(screen, false);
        }

        // -------------------------------------------------------------------- UnityExplorer

        /// <summary>
        /// Tries to bootstrap a host-installed UnityExplorer standalone UI via
        /// UnityExplorer.ExplorerStandalone.CreateInstance(). UnityCrashPrevention.Init is
        /// neutralised with a returns-false prefix before UE runs.
        /// </summary>
        static void TryBootstrapUnityExplorer()
        {
            // Any exception is unwound into the logged chain below, and s_unityExplorer is reset.
            // Nothing escapes to the caller.
            try
            {
                // Tries the assembly-qualified name first, then scans all loaded assemblies for a
                // type with the simple name. This covers a build loaded under a different assembly
                // name.
                var explorerType =
                    Type.GetType("UnityExplorer.ExplorerStandalone, UnityExplorer.STANDALONE.Mono", throwOnError: false)
                    ?? FindLoadedType("ExplorerStandalone");
                if (explorerType == null)
                {
                    PIALog.Info("UnityExplorer not installed — skipping (drop UnityExplorer.STANDALONE.Mono.dll + UniverseLib.Mono.dll in Managed/ to enable).");
                    return;
                }

                // Only the public static parameterless CreateInstance overload is accepted. Any
                // other shape is logged and skipped.
                var factory = explorerType.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (factory == null)
                {
                    PIALog.Warn("UnityExplorer: CreateInstance() (no-arg) method not found — incompatible build?");
                    return;
                }

                // Both neutralising patches are applied before CreateInstance runs, so they are in
                // place when the explorer starts. Without a Harmony instance, both log and return
                // without patching.
                NeutraliseUnityCrashPrevention();
                NeutraliseExtraUnityExplorerSixArgCalls();

                // Static factory call. An exception thrown inside it reaches the catch wrapped as
                // the inner exception of a TargetInvocationException.
                s_unityExplorer = factory.Invoke(null, null);
                PIALog.Info("UnityExplorer bootstrap OK.");
                // The toggle rebind and the visibility probe read the explorer's static config and
                // UI manager, so they run only after the instance exists.
                TryRebindUnityExplorerToggle();
                CacheUnityExplorerVisibilityProbe();

                // Bridge UE's OnLog event to PIA's file log.
                try
                {
                    // The handler delegate is created with the event's own delegate type.
                    // CreateDelegate throws when UnityExplorerLogBridge's (string, object)
                    // signature does not fit that type, and the bridge is then logged as skipped.
                    var onLogEvent = explorerType.GetEvent("OnLog", BindingFlags.Public | BindingFlags.Static);
                    if (onLogEvent != null && onLogEvent.EventHandlerType != null)
                    {
                        var bridge = typeof(AccessibilityMgr).GetMethod("UnityExplorerLogBridge",
                            BindingFlags.Static | BindingFlags.NonPublic);
                        var del = Delegate.CreateDelegate(onLogEvent.EventHandlerType, bridge);
                        onLogEvent.AddEventHandler(null, del);
                        PIALog.Info("UnityExplorer log bridge wired — UE messages now appear in PIE-access.log.");
                    }
                }
                catch (Exception ex) { PIALog.Info("UnityExplorer log bridge skipped: " + ex.Message); }
            }
            catch (Exception e)
            {
                // Walks up to ten nested inner exceptions, logging each exception's type, message
                // and first stack line. Reflection wraps the real failure in
                // TargetInvocationException, and this walk exposes it.
                var inner = e;
                int depth = 0;
                while (inner != null && depth < 10)
                {
                    PIALog.Error($"UnityExplorer bootstrap failed [depth {depth}, {inner.GetType().Name}]: {inner.Message}");
                    if (!string.IsNullOrEmpty(inner.StackTrace))
                    {
                        var firstFrame = inner.StackTrace.Split('\n')[0];
                        PIALog.Error($"  Stack[{depth}]: {firstFrame}");
                    }
                    inner = inner.InnerException;
                    depth++;
                }
                // Cleared so nothing treats a half-created explorer as present.
                s_unityExplorer = null;
            }
        }

        /// <summary>
        /// Bridges UnityExplorer's OnLog event to PIA's logger.
        /// </summary>
        static void UnityExplorerLogBridge(string message, object logType)
        {
            // Only the message is logged. The log-type argument exists to fit the event's delegate
            // signature.
            try { PIALog.Info("[UE] " + message); } catch { /* ignore */ }
        }

        /// <summary>
        /// Harmony prefix that returns false so the original method body never runs.
        /// The finalizer counterpart swallows any exception of the patched method.
        /// </summary>
        public static bool UnityCrashPreventionSkipPrefix() => false;
        /// <summary>
        /// Harmony finalizer: returning null tells Harmony the exception is handled, so the patched
        /// method returns normally instead of throwing.
        /// </summary>
        public static Exception SwallowExceptionFinalizer(Exception __exception) => null;

        /// <summary>
        /// Patches UnityExplorer's UnityCrashPrevention.Init with the skip prefix so it no-ops.
        /// </summary>
        static void NeutraliseUnityCrashPrevention()
        {
            // Every lookup is reflective. Each missing piece (Harmony instance, crash type, Init
            // method, HarmonyMethod type or constructor, Patch overload) logs a reason and returns
            // without patching.
            try
            {
                if (s_harmony == null)
                {
                    PIALog.Info("UE pre-patch skipped: HarmonyX not bootstrapped.");
                    return;
                }
                // Same two-step lookup as the explorer type: the assembly-qualified name first,
                // then a scan by simple name.
                var crashType = Type.GetType("UnityExplorer.Runtime.UnityCrashPrevention, UnityExplorer.STANDALONE.Mono", throwOnError: false)
                                ?? FindLoadedType("UnityCrashPrevention");
                if (crashType == null)
                {
                    PIALog.Info("UE pre-patch skipped: UnityCrashPrevention type not found.");
                    return;
                }
                // Init is searched among static methods with any visibility.
                var init = crashType.GetMethod("Init", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (init == null)
                {
                    PIALog.Info("UE pre-patch skipped: UnityCrashPrevention.Init method not found.");
                    return;
                }
                // HarmonyMethod is resolved by name from the 0Harmony assembly, so this code needs
                // no compile-time reference to its type.
                var hmType = Type.GetType("HarmonyLib.HarmonyMethod, 0Harmony", throwOnError: false);
                if (hmType == null)
                {
                    PIALog.Info("UE pre-patch skipped: HarmonyMethod type not resolvable.");
                    return;
                }
                var pre = typeof(AccessibilityMgr).GetMethod("UnityCrashPreventionSkipPrefix", BindingFlags.Static | BindingFlags.Public);
                var hmCtor = hmType.GetConstructor(new[] { typeof(System.Reflection.MethodInfo) });
                if (hmCtor == null)
                {
                    PIALog.Info("UE pre-patch skipped: HarmonyMethod(MethodInfo) ctor not found.");
                    return;
                }
                // Wraps UnityCrashPreventionSkipPrefix in a HarmonyMethod. A prefix that returns
                // false makes Harmony skip the original body.
                var prefixHM = hmCtor.Invoke(new object[] { pre });
                System.Reflection.MethodInfo patchMethod = null;
                // Selects the first public Patch overload whose first parameter accepts a
                // MethodBase and whose second is HarmonyMethod. That second slot is the prefix.
                foreach (var m in s_harmony.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != "Patch") continue;
                    var ps = m.GetParameters();
                    if (ps.Length < 2) continue;
                    if (!typeof(System.Reflection.MethodBase).IsAssignableFrom(ps[0].ParameterType)) continue;
                    if (ps[1].ParameterType != hmType) continue;
                    patchMethod = m; break;
                }
                if (patchMethod == null)
                {
                    PIALog.Info("UE pre-patch skipped: Harmony.Patch(MethodBase, HarmonyMethod, ...) not found.");
                    return;
                }
                // Arguments past the prefix are null, so no postfix, transpiler or finalizer is
                // attached by this call.
                var pps = patchMethod.GetParameters();
                var ppArgs = new object[pps.Length];
                ppArgs[0] = init; ppArgs[1] = prefixHM;
                for (int i = 2; i < pps.Length; i++) ppArgs[i] = null;
                patchMethod.Invoke(s_harmony, ppArgs);
                PIALog.Info("UE pre-patch OK: UnityCrashPrevention.Init now no-ops.");
            }
            catch (Exception ex) { PIALog.Error("UE pre-patch failed", ex); }
        }

        /// <summary>
        /// Skips the TimeScaleWidget constructor and wraps UIManager.Update with the
        /// swallow finalizer so an exception there doesn't abort UE's update chain.
        /// </summary>
        static void NeutraliseExtraUnityExplorerSixArgCalls()
        {
            try
            {
                // Without Harmony neither target can be patched, so the method returns before
                // looking anything up.
                if (s_harmony == null) return;
                // With ctor true, the first constructor found (public or non-public) is skipped
                // entirely. The method-name argument is not used on that path.
                PatchUETargetWithSkipPrefix("UnityExplorer.UI.Widgets.TimeScaleWidget", true, null);
                // Update keeps running, but any exception it throws is swallowed by the finalizer.
                PatchUETargetWithSwallowFinalizer("UnityExplorer.UI.UIManager", "Update");
            }
            catch (Exception ex) { PIALog.Error("Extra UE neutralise", ex); }
        }

        /// <summary>
        /// Patches either the first instance constructor (when ctor is true) or the named method of
        /// a UnityExplorer type with the return-false prefix. Each failure is logged, never thrown.
        /// </summary>
        static void PatchUETargetWithSkipPrefix(string typeName, bool ctor, string methodName)
        {
            try
            {
                // The fallback scan uses the text after the last dot. For example,
                // "UnityExplorer.UI.Widgets.TimeScaleWidget" becomes "TimeScaleWidget".
                var t = Type.GetType(typeName + ", UnityExplorer.STANDALONE.Mono", throwOnError: false)
                        ?? FindLoadedType(typeName.Substring(typeName.LastIndexOf('.') + 1));
                if (t == null) { PIALog.Info("UE extra patch: type not found, " + typeName); return; }
                // When ctor is false, the method is searched across static and instance members of
                // any visibility. GetMethod throws when the name is overloaded, and that lands in
                // the catch.
                var target = (System.Reflection.MethodBase)(ctor
                    ? t.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault()
                    : (System.Reflection.MethodBase)t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance));
                if (target == null) { PIALog.Info("UE extra patch: " + (ctor ? "ctor" : methodName) + " not found on " + typeName); return; }
                var pre = typeof(AccessibilityMgr).GetMethod("UnityCrashPreventionSkipPrefix", BindingFlags.Static | BindingFlags.Public);
                InvokeHarmonyPatch(target, prefix: pre, finalizer: null);
                PIALog.Info("UE extra patch OK: " + typeName + " " + (ctor ? "ctor" : methodName) + " → skip-prefix.");
            }
            catch (Exception ex) { PIALog.Error("UE extra patch (skip)", ex); }
        }

        /// <summary>
        /// Attaches SwallowExceptionFinalizer to the named method, resolved the same way as in
        /// PatchUETargetWithSkipPrefix.
        /// </summary>
        static void PatchUETargetWithSwallowFinalizer(string typeName, string methodName)
        {
            try
            {
                var t = Type.GetType(typeName + ", UnityExplorer.STANDALONE.Mono", throwOnError: false)
                        ?? FindLoadedType(typeName.Substring(typeName.LastIndexOf('.') + 1));
                if (t == null) { PIALog.Info("UE extra patch: type not found, " + typeName); return; }
                var target = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                if (target == null) { PIALog.Info("UE extra patch: " + methodName + " not on " + typeName); return; }
                var fin = typeof(AccessibilityMgr).GetMethod("SwallowExceptionFinalizer", BindingFlags.Static | BindingFlags.Public);
                InvokeHarmonyPatch(target, prefix: null, finalizer: fin);
                PIALog.Info("UE extra patch OK: " + typeName + "." + methodName + " → swallow-finalizer.");
            }
            catch (Exception ex) { PIALog.Error("UE extra patch (swallow)", ex); }
        }

        /// <summary>
        /// Dynamically invoke Harmony.Patch(method, prefix, ..., finalizer) through reflection.
        /// </summary>
        static void InvokeHarmonyPatch(System.Reflection.MethodBase target,
            System.Reflection.MethodInfo prefix, System.Reflection.MethodInfo finalizer)
        {
            try
            {
                // Quietly does nothing without Harmony or a target, and also when neither a prefix
                // nor a finalizer is supplied.
                if (s_harmony == null || target == null) return;
                if (prefix == null && finalizer == null) return;
                var hmType = Type.GetType("HarmonyLib.HarmonyMethod, 0Harmony", throwOnError: false);
                if (hmType == null) return;
                var hmCtor = hmType.GetConstructor(new[] { typeof(System.Reflection.MethodInfo) });
                // Only the supplied pieces are wrapped in HarmonyMethod. A missing prefix is
                // passed as null.
                var prefixHM = prefix != null ? hmCtor.Invoke(new object[] { prefix }) : null;
                var finalizerHM = finalizer != null ? hmCtor.Invoke(new object[] { finalizer }) : null;
                System.Reflection.MethodInfo patchMethod = null;
                // Uses the same overload selection as NeutraliseUnityCrashPrevention: first
                // parameter a MethodBase, second a HarmonyMethod.
                foreach (var m in s_harmony.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != "Patch") continue;
                    var ps = m.GetParameters();
                    if (ps.Length < 2) continue;
                    if (!typeof(System.Reflection.MethodBase).IsAssignableFrom(ps[0].ParameterType)) continue;
                    if (ps[1].ParameterType != hmType) continue;
                    patchMethod = m; break;
                }
                if (patchMethod == null) { PIALog.Info("UE extra patch: Patch(...) overload not found"); return; }
                var pps = patchMethod.GetParameters();
                var ppArgs = new object[pps.Length];
                // The target and the prefix fill the first two slots. Every later parameter starts
                // as null.
                ppArgs[0] = target; ppArgs[1] = prefixHM;
                for (int i = 2; i < pps.Length; i++) ppArgs[i] = null;
                // The finalizer goes into the fifth slot, following Harmony's (original, prefix,
                // postfix, transpiler, finalizer) parameter order. An overload with fewer than
                // five parameters drops the finalizer without a log line.
                if (finalizerHM != null && pps.Length >= 5) ppArgs[4] = finalizerHM;
                patchMethod.Invoke(s_harmony, ppArgs);
            }
            catch (Exception ex) { PIALog.Error("InvokeHarmonyPatch", ex); }
        }

        /// <summary>
        /// Per-frame poll of UnityExplorer.UIManager.ShowMenu. Announces only when the
        /// cached state changes.
        /// </summary>
        public static void PollUnityExplorerVisibility()
        {
            // Needs the probe from CacheUnityExplorerVisibilityProbe and a core to speak through.
            // Without either, every poll returns at once.
            if (s_ueShowMenuProp == null || s_core == null) return;
            try
            {
                object val = s_ueShowMenuProp.GetValue(null, null);
                // A non-bool value, or a null one, is ignored rather than announced.
                if (!(val is bool shown)) return;
                // Only transitions are spoken. The state is stored before speaking, so a failed
                // Output call does not cause the same announcement on every frame.
                if (shown == s_ueLastShownState) return;
                s_ueLastShownState = shown;
                s_core.Output(
                    shown ? "Unity Explorer overlay shown." : "Unity Explorer overlay hidden.",
                    SpeechPriority.UI, interrupt: true);
                PIALog.Info("UE overlay state changed: shown=" + shown);
            }
            catch { /* UE build mismatch, silently skip */ }
        }

        /// <summary>
        /// Caches the ShowMenu property so the visibility poll knows which property to read.
        /// </summary>
        static void CacheUnityExplorerVisibilityProbe()
        {
            try
            {
                var ueUIManager = Type.GetType("UnityExplorer.UI.UIManager, UnityExplorer.STANDALONE.Mono", throwOnError: false)
                                  ?? FindLoadedType("UIManager");
                if (ueUIManager == null) { PIALog.Info("UE visibility probe: UIManager type not found."); return; }

                // Only a public static property is cached. This is the shape
                // PollUnityExplorerVisibility reads.
                s_ueShowMenuProp = ueUIManager.GetProperty("ShowMenu", BindingFlags.Public | BindingFlags.Static);
                if (s_ueShowMenuProp == null)
                {
                    var f = ueUIManager.GetField("ShowMenu", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    // When ShowMenu exists only as a field, it is logged and the method returns
                    // with s_ueShowMenuProp still null, so visibility is never polled.
                    if (f != null) { PIALog.Info("UE visibility probe: ShowMenu is a field, not property — falling back."); return; }
                    PIALog.Info("UE visibility probe: ShowMenu accessor not found.");
                    return;
                }
                PIALog.Info("UE visibility probe wired — overlay open/close will be announced.");
            }
            catch (Exception ex)
            {
                PIALog.Info("UE visibility probe failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebinds UnityExplorer's master toggle to the ` key by setting the Value of the
        /// ConfigManager's master-toggle ConfigElement.
        /// </summary>
        static void TryRebindUnityExplorerToggle()
        {
            try
            {
                var cfgType = Type.GetType(
                    "UnityExplorer.Config.ConfigManager, UnityExplorer.STANDALONE.Mono",
                    throwOnError: false)
                              ?? FindLoadedType("ConfigManager");
                if (cfgType == null)
                {
                    PIALog.Info("UE config rebind skipped: ConfigManager type not found.");
                    return;
                }

                System.Reflection.FieldInfo masterToggle = null;
                // Takes the first public static field whose lower-cased name contains both
                // "master" and "toggle". For example, Master_Toggle matches.
                foreach (var f in cfgType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var n = f.Name.ToLowerInvariant();
                    if (n.Contains("master") && n.Contains("toggle")) { masterToggle = f; break; }
                }
                if (masterToggle == null)
                {
                    PIALog.Info("UE config rebind skipped: Master_Toggle field not found.");
                    return;
                }

                // The field holds a config element object, not the key itself. It is null when the
                // explorer's config has not been set up yet.
                var elem = masterToggle.GetValue(null);
                if (elem == null)
                {
                    PIALog.Info("UE config rebind skipped: ConfigElement is null (init not run?).");
                    return;
                }

                // Only a writable public Value property is used. The key is written through it
                // rather than to the field.
                var valueProp = elem.GetType().GetProperty("Value");
                if (valueProp == null || !valueProp.CanWrite)
                {
                    PIALog.Info("UE config rebind skipped: Value property not writable.");
                    return;
                }

                // SetValue throws when the element's value type is not KeyCode. That lands in the
                // catch and is logged.
                valueProp.SetValue(elem, UnityEngine.KeyCode.BackQuote, null);
                PIALog.Info("UnityExplorer master-toggle bound to BackQuote (the ` key).");
            }
            catch (Exception ex)
            {
                PIALog.Error("UE config rebind failed", ex);
            }
        }

        /// <summary>
        /// Walks all loaded assemblies and returns the first Type with the given simple name.
        /// </summary>
        static Type FindLoadedType(string simpleName)
        {
            // Linear scan over every loaded assembly in AppDomain order, returning the first type
            // whose simple name matches. Unlike FindType, results are not cached.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException refEx) { types = refEx.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (var t in types)
                {
                    if (t == null) continue;
                    if (t.Name == simpleName) return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Soft dependency on HarmonyX. If 0Harmony.dll is loaded, apply every
        /// [HarmonyPatch]-annotated class in this assembly, one class at a time so a single
        /// failing class doesn't stop the others. Falls back to PatchAll when the per-class
        /// API isn't available.
        /// </summary>
        static void TryBootstrapHarmony()
        {
            try
            {
                // Harmony is found by name in 0Harmony. When it is absent, the method logs and
                // returns, and s_harmony stays null.
                var harmonyType = Type.GetType("HarmonyLib.Harmony, 0Harmony", throwOnError: false);
                if (harmonyType == null)
                {
                    PIALog.Info("HarmonyX not loaded — runtime patches unavailable. Static IL hooks still active.");
                    return;
                }

                var ctor = harmonyType.GetConstructor(new[] { typeof(string) });
                // The instance is created with an id string through the single-string constructor.
                // A missing constructor leaves s_harmony null and ends the bootstrap.
                s_harmony = ctor?.Invoke(new object[] { "plague-inc-access" });
                if (s_harmony == null)
                {
                    PIALog.Info("Harmony ctor returned null.");
                    return;
                }

                int appliedCount = 0;
                int skippedCount = 0;
                try
                {
                    // Prefers CreateClassProcessor(Type) plus the processor's Patch(), so classes
                    // can be patched one at a time.
                    var createProc = harmonyType.GetMethod(
                            "CreateClassProcessor",
                            new[] { typeof(Type) });
                    var procType  = createProc?.ReturnType;
                    var procPatch = procType?.GetMethod("Patch");

                    // When either method is missing, PatchAll on this assembly is used instead.
                    // appliedCount becomes -1, so the summary line reports -1 patches.
                    if (createProc == null || procPatch == null)
                    {
                        var patchAll = harmonyType.GetMethod(
                            "PatchAll",
                            new[] { typeof(System.Reflection.Assembly) });
                        patchAll?.Invoke(s_harmony, new object[] { typeof(AccessibilityMgr).Assembly });
                        appliedCount = -1; // signal "fast path"
                    }
                    else
                    {
                        var asm = typeof(AccessibilityMgr).Assembly;
                        // Enumerates every type in this assembly. GetTypes throwing here is caught
                        // by the outer enumeration catch, which ends the per-class loop.
                        foreach (var t in asm.GetTypes())
                        {
                            try
                            {
                                bool hasHarmonyPatch = false;
                                // The class-level attribute is matched by the type name
                                // "HarmonyPatch", without inherited attributes. Classes without it
                                // are not patched.
                                foreach (var a in t.GetCustomAttributes(inherit: false))
                                {
                                    if (a == null) continue;
                                    if (a.GetType().Name == "HarmonyPatch") { hasHarmonyPatch = true; break; }
                                }
                                if (!hasHarmonyPatch) continue;

                                // Creates and runs one class processor per annotated class. A
                                // throwing class increments skippedCount and the loop moves on.
                                object proc = createProc.Invoke(s_harmony, new object[] { t });
                                procPatch.Invoke(proc, null);
                                appliedCount++;
                            }
                            catch (Exception perClassEx)
                            {
                                skippedCount++;
                                // Reflection wraps the patcher's exception, so the inner message
                                // is logged when there is one.
                                var inner = perClassEx.InnerException ?? perClassEx;
                                PIALog.Info(
                                    "Harmony patch '" + t.Name + "' skipped: "
                                    + inner.Message);
                            }
                        }
                    }
                }
                catch (Exception enumEx)
                {
                    PIALog.Error("Harmony per-class enumeration failed", enumEx);
                }

                // Example: five classes patched and one skipped gives "HarmonyX bootstrap OK. 5
                // patches applied, 1 skipped."
                PIALog.Info($"HarmonyX bootstrap OK. {appliedCount} patches applied"
                    + (skippedCount > 0 ? $", {skippedCount} skipped." : "."));

                try
                {
                    // The probe runs after patching and has its own try, so a probe failure does
                    // not undo the bootstrap.
                    PlagueIncAccess.HarmonyPatches.HarmonyProbe.RunProbe();
                }
                catch (Exception pEx) { PIALog.Error("Harmony probe", pEx); }
            }
            catch (Exception err)
            {
                var inner = err;
                int depth = 0;
                while (inner != null && depth < 10)
                {
                    PIALog.Error($"HarmonyX bootstrap failed [depth {depth}, {inner.GetType().Name}]: {inner.Message}");
                    if (!string.IsNullOrEmpty(inner.StackTrace)) PIALog.Error($"  Stack[{depth}]: " + inner.StackTrace.Split('\n')[0]);
                    inner = inner.InnerException; depth++;
                }
                // Any failure outside the per-class loop clears s_harmony. The later reflective
                // patch helpers then skip their work.
                s_harmony = null;
            }
        }

        /// <summary>
        /// True only while the core, the active binder and the active instance all exist, and the
        /// instance is neither destroyed nor inactive. PollRebindIfStale and the deferred
        /// sub-screen bind both test this.
        /// </summary>
        public static bool HasHealthyActiveScreen()
        {
            try
            {
                // Unity's bool conversion reports destroyed objects as false, which a plain null
                // check would miss.
                if (s_core == null || s_activeBinder == null || s_activeInstance == null) return false;
                // The bound instance must still be alive and active in the hierarchy.
                return (bool)s_activeInstance && s_activeInstance.isActiveAndEnabled;
            }
            catch { return false; }
        }

        /// <summary>
        /// Re-binds the snapshotted background screen if it is still alive, otherwise scans
        /// the scene and binds the first active instance of a registered screen.
        /// </summary>
        public static void ForceRebindActiveScreen()
        {
            // Tries two recovery routes in order: first the snapshotted background screen, then a
            // scene sweep matched against registered binders. It stops after the first successful
            // bind.
            if (s_core == null) return;
            try
            {
                // Prefer the background screen we snapshotted when the overlay opened.
                if (s_backgroundBinder != null && s_backgroundInstance != null)
                {
                    bool backgroundAlive = false;
                    // Uses Unity's destroyed-object check plus isActiveAndEnabled. Any exception
                    // here counts as "not alive".
                    try { backgroundAlive = (bool)s_backgroundInstance && s_backgroundInstance.isActiveAndEnabled; }
                    catch { }
                    if (backgroundAlive)
                    {
                        // The current binder is unbound first. When the background is already the
                        // active binder, it is unbound and then bound again, which rebuilds it.
                        try { s_activeBinder?.Unbind(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                        // The fields are set before Bind. A Bind that throws still leaves the
                        // background recorded as active, so HasHealthyActiveScreen keeps reporting
                        // it as healthy while it stays alive.
                        s_activeBinder   = s_backgroundBinder;
                        s_activeInstance = s_backgroundInstance;
                        PIALog.Info("ForceRebindActiveScreen: re-bound background " + s_backgroundInstance.GetType().Name);

                        try { s_backgroundBinder.Bind(s_core, s_backgroundInstance); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        return;
                    }
                }

                // The registry is copied first, so binds during the loop cannot change the
                // collection being enumerated. The first match in dictionary enumeration order
                // wins when several registered screens are active.
                var entries = new List<KeyValuePair<string, IScreenBinder>>(s_binders.Count);
                foreach (KeyValuePair<string, IScreenBinder> kv in s_binders) entries.Add(kv);
                PIALog.Info("ForceRebindActiveScreen: scanning " + entries.Count + " registered binders.");

                // One scene scan, indexed by type name, then matched against each binder.
                var typeIndex = new Dictionary<string, MonoBehaviour>(StringComparer.Ordinal);
                try
                {
                    // One scene-wide sweep. The index keeps the first active MonoBehaviour found
                    // for each exact runtime type name. No base-type climb happens here, unlike
                    // the lookup in OnScreenSetActive.
                    MonoBehaviour[] mbs = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
                    if (mbs != null)
                    {
                        foreach (MonoBehaviour mb in mbs)
                        {
                            if (mb == null) continue;
                            bool active;
                            try { active = mb.isActiveAndEnabled; }
                            catch { continue; }
                            if (!active) continue;
                            string typeName = mb.GetType().Name;
                            if (!typeIndex.ContainsKey(typeName)) typeIndex[typeName] = mb;
                        }
                    }
                }
                catch (Exception sweepEx) { AccessibilityUtils.LogFatalError(sweepEx); }

                foreach (KeyValuePair<string, IScreenBinder> kv in entries)
                {
                    string name = kv.Key;
                    IScreenBinder binder = kv.Value;
                    if (string.IsNullOrEmpty(name) || binder == null) continue;
                    // Overlay binders cannot re-attach themselves.
                    if (name == "CConfirmOverlay" || name == "CChatOverlay" || IsOverlayBinder(binder))
                    {
                        continue;
                    }
                    MonoBehaviour mb;
                    // A registered screen with no active instance in the sweep is skipped.
                    if (!typeIndex.TryGetValue(name, out mb)) continue;
                    if (mb == null) continue;

                    // A single-element array keeps the per-instance bind inside its own try and
                    // liveness check.
                    UnityEngine.Object[] matches = new UnityEngine.Object[1] { mb };
                    foreach (UnityEngine.Object o in matches)
                    {
                        try
                        {
                            if (o == null) continue;
                            MonoBehaviour inst = o as MonoBehaviour;
                            if (inst == null) continue;

                            bool active;
                            try { active = inst.isActiveAndEnabled; }
                            catch { continue; }
                            if (!active) continue;

                            // Unbinds whatever was active, even when it is the same binder, before
                            // binding the found instance.
                            try { s_activeBinder?.Unbind(); }
                            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                            s_activeBinder   = binder;
                            s_activeInstance = inst;
                            string binderName = binder.GetType().Name;
                            PIALog.Info("ForceRebindActiveScreen: re-bound " + name + " via " + binderName);
                            try { binder.Bind(s_core, inst); }
                            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                            return;
                        }
                        catch (Exception innerEx) { PIALog.Warn("ForceRebindActiveScreen: inner '" + name + "': " + innerEx.Message); }
                    }
                }
                // Nothing is bound on this path. PollRebindIfStale will try again after its
                // one-second throttle.
                PIALog.Info("ForceRebindActiveScreen: no known active screen found");
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Called from AccessibilityHost.Update(). Forces a binder re-walk, at most once per
        /// second, when there is no healthy active screen.
        /// </summary>
        public static void PollRebindIfStale()
        {
            // Does nothing before Initialize or while the core is disabled.
            if (s_core == null || !s_core.Enabled) return;
            try
            {
                // A live active screen means there is nothing to recover.
                if (HasHealthyActiveScreen()) return;
                // The game has already acted on a key that went down this frame, and the key is routed
                // after this poll: a screen bound now would act on it a second time.
                if (UnityEngine.Input.anyKeyDown) return;
                // Unscaled time keeps the throttle running while the game is paused with timeScale
                // 0.
                float now = Time.unscaledTime;
                // Example: last rebind attempt at 10.2 s. A poll at 10.9 s returns; a poll at 11.3
                // s stamps 11.3 and rebinds. The stamp advances only when an attempt is actually
                // made.
                if (now - s_lastStaleRebindAt < 1f) return;
                s_lastStaleRebindAt = now;
                ForceRebindActiveScreen();
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Manually reset the AccessibilityCore's input gate.
        /// </summary>
        public static void ResetInputGateNow()
        {
            // Forwards to the core. This is a no-op before Initialize.
            try { s_core?.ResetInputGate(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>True while a confirm dialog is bound and showing.</summary>
        static bool DialogOpen() => s_activeBinder is ConfirmOverlayBinder && s_activeInstance != null && s_activeInstance.gameObject.activeInHierarchy;

        /// <summary>
        /// True if the binder reports it is an overlay binder (one that reads a transient modal
        /// on top of the background screen).
        /// </summary>
        static bool IsOverlayBinder(IScreenBinder binder)
        {
            // A binder counts as an overlay only when it implements IOverlayBinder and reports
            // BindsAsOverlay as true. Such binders go onto the overlay stack and never replace
            // s_activeBinder.
            IOverlayBinder ob = binder as IOverlayBinder;
            return ob != null && ob.BindsAsOverlay;
        }

        /// <summary>
        /// Config-gated experimental overlay stack.
        /// </summary>
        internal static bool OverlayStackEnabled =>
            s_core != null && s_core.Config != null && s_core.Config.ExperimentalOverlayStack;

        /// <summary>
        /// Overlay-stack entry point for confirm and chat style overlays. It runs only with the
        /// experimental flag on and after the first bound screen has been seen.
        /// </summary>
        public static void OnSemanticOverlayShown(MonoBehaviour overlay)
        {
            if (s_core == null || overlay == null || !OverlayStackEnabled || !s_gameReady) return;
            try
            {
                string screenName = overlay.GetType().Name;
                // Climb the inheritance chain so subclassed overlays find their binder.
                IScreenBinder binder = null;
                // Stops at MonoBehaviour. The first registered name found while walking from the
                // overlay's own type up to its bases wins.
                for (Type t = overlay.GetType(); t != null && binder == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    s_binders.TryGetValue(t.Name, out binder);
                }
                // Overlays without a binder are left alone. They produce no speech and no stack
                // entry.
                if (binder == null)
                {
                    return;
                }
                // The same overlay instance already on the stack means the show is a repeat, so it
                // is ignored.
                foreach (KeyValuePair<IScreenBinder, MonoBehaviour> entry in s_overlayBinderStack)
                    if (entry.Value == overlay) return;
                // Walks from top to bottom, unbinding and removing every entry that uses this
                // binder. A binder instance is shared by every overlay of its type, so it is only
                // ever bound to one overlay at a time.
                int d = s_overlayBinderStack.Count - 1;
                while (d >= 0)
                {
                    if (s_overlayBinderStack[d].Key != binder) { d--; continue; }
                    try { s_overlayBinderStack[d].Key.Unbind(); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    s_overlayBinderStack.RemoveAt(d);
                    d--;
                }
                PIALog.Info("Semantic overlay SHOW " + screenName + " via " + binder.GetType().Name);
                // Flushes all queued speech below Critical, so the overlay's reading is not
                // delayed behind earlier speech.
                try { s_core.Speech.FlushBelow(PlagueIncAccess.Speech.SpeechPriority.Critical); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                // Push before Bind so a re-entrant call sees the binder already on the stack.
                s_overlayBinderStack.Add(new KeyValuePair<IScreenBinder, MonoBehaviour>(binder, overlay));
                // When Bind throws, the entry pushed for this overlay is removed again, so the
                // stack never holds an overlay whose binder failed.
                try { binder.Bind(s_core, overlay); }
                catch (Exception ex)
                {
                    AccessibilityUtils.LogFatalError(ex);
                    s_overlayBinderStack.RemoveAll(kv => kv.Value == overlay);
                }
                // Clear leaked axis state so a held arrow key doesn't leak into the new modal.
                try { UnityEngine.Input.ResetInputAxes(); } catch { }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Pops the topmost stack entry for this overlay and unbinds it. Entries above or below it
        /// stay in place, and s_activeBinder is not touched.
        /// </summary>
        public static void OnSemanticOverlayHidden(MonoBehaviour overlay)
        {
            // Unlike the show path, this does not wait for s_gameReady, so a hide always clears a
            // matching entry.
            if (s_core == null || overlay == null || !OverlayStackEnabled) return;
            try
            {
                // Only the first match from the top is removed, then the method returns.
                int i = s_overlayBinderStack.Count - 1;
                while (i >= 0)
                {
                    if (s_overlayBinderStack[i].Value != overlay) { i--; continue; }
                    IScreenBinder entry = s_overlayBinderStack[i].Key;
                    s_overlayBinderStack.RemoveAt(i);
                    PIALog.Info("Semantic overlay HIDE " + overlay.GetType().Name
                        + ": popping " + entry.GetType().Name);
                    try { entry.Unbind(); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    return;
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Removes every stack entry whose overlay is null, destroyed, or inactive in the
        /// hierarchy, and unbinds its binder. Live entries are kept in their order.
        /// </summary>
        internal static void SweepZombieOverlays()
        {
            if (s_overlayBinderStack.Count == 0) return;
            int i = s_overlayBinderStack.Count - 1;
            while (i >= 0)
            {
                MonoBehaviour overlay = s_overlayBinderStack[i].Value;
                bool dead;
                // Any exception while checking an overlay counts as dead, so a broken entry is
                // removed rather than left on the stack.
                try { dead = overlay == null || !overlay || !overlay.gameObject.activeInHierarchy; }
                catch { dead = true; }
                if (!dead) { i--; continue; }
                IScreenBinder entry = s_overlayBinderStack[i].Key;
                s_overlayBinderStack.RemoveAt(i);
                PIALog.Warn("SweepZombieOverlays: popping dead overlay via " + entry.GetType().Name);
                try { entry.Unbind(); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                i--;
            }
        }
        /// <summary>
        /// Entry point for a sub-screen request from the game's UI manager. It resolves a binder
        /// now, then defers the actual bind through the delayed-action queue.
        /// </summary>
        public static void OnSubScreenRequested(MonoBehaviour subScreen)
        {
            // Lazily initialises, so this hook also works as the first call into the manager.
            if (!s_initialized) Initialize();
            if (s_core == null) return;
            if (subScreen == null) return;
            try
            {
                string typeName = subScreen.GetType().Name;
                // Climbs the sub-screen's type chain. Without a match, binding is left to the
                // regular SetActive hooks.
                IScreenBinder binder = ResolveBinderForInstance(subScreen);

                if (binder == null)
                {
                    PIALog.Info("OnSubScreenRequested " + typeName + ": no binder registered; leaving it to the lifecycle path.");
                    return;
                }

                // Bind on the next frame, and only if the sub-screen actually became visible.
                PIALog.Info("OnSubScreenRequested " + typeName + " via " + binder.GetType().Name + " (semantic hook; binding next frame)");
                // A zero delay queues the bind for the first DrainDelayedActions call whose
                // unscaled time is at or after now.
                RunAfterDelay(0f, () =>
                {
                    try
                    {
                        if (subScreen == null) return;
                        bool visible;
                        // Checks only the sub-screen's own activeSelf flag. When a parent is still
                        // inactive, OnScreenSetActive defers the bind again until the screen is
                        // active in the hierarchy.
                        try { visible = subScreen.gameObject.activeSelf; }
                        catch { return; }
                        if (!visible)
                        {
                            PIALog.Info("OnSubScreenRequested " + typeName + ": still inactive a frame later; skipping (the game changed its mind).");
                            return;
                        }

                        // The previous binding is captured so the log afterwards can tell whether
                        // OnScreenSetActive actually changed it.
                        IScreenBinder oldBinder = s_activeBinder;
                        MonoBehaviour oldInstance = s_activeInstance;
                        // A healthy binder for a different screen wins over this queued request.
                        if (HasHealthyActiveScreen() && !ReferenceEquals(s_activeInstance, subScreen))
                        {
                            string activeName = "unknown";
                            try { activeName = s_activeInstance.GetType().Name; } catch { }
                            PIALog.Info("SEMANTIC SUPERSEDED " + typeName + ": '" + activeName + "' is bound and healthy a frame later; not stealing focus.");
                            return;
                        }
                        // Goes through the full lifecycle path, so the dedupe, dialog and overlay
                        // rules all apply to this request too.
                        OnScreenSetActive(subScreen, true);
                        if (!ReferenceEquals(s_activeInstance, oldInstance) || !ReferenceEquals(s_activeBinder, oldBinder))
                        {
                            PIALog.Info("SEMANTIC BIND " + typeName + " via " + (s_activeBinder != null ? s_activeBinder.GetType().Name : "?") + " (CUIManager.SetSubScreen)");
                        }
                        else
                        {
                            PIALog.Info("SEMANTIC NO-OP " + typeName + ": already bound by the SetActive lifecycle path.");
                        }
                    }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Resolve the binder for a screen instance, climbing its inheritance chain.</summary>
        static IScreenBinder ResolveBinderForInstance(MonoBehaviour screen)
        {
            // Walks from the runtime type towards MonoBehaviour and returns the first registered
            // binder. For example, a subclass of CConfirmOverlay resolves to ConfirmOverlayBinder.
            // A null screen, or any exception, gives null.
            try
            {
                if (screen == null) return null;
                IScreenBinder binder = null;
                for (Type t = screen.GetType(); t != null && binder == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    s_binders.TryGetValue(t.Name, out binder);
                }
                return binder;
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); return null; }
        }

        /// <summary>
        /// Central router for screen shows and hides. A hide pops an overlay-stack entry or clears
        /// the active binding. A show resolves a binder and then either speaks labels, reports an
        /// unbound screen, pushes an overlay, or replaces the active binding.
        /// </summary>
        public static void OnScreenSetActive(MonoBehaviour screen, bool active)
        {
            // Lazy initialisation, so a hook that fires before the loader calls Initialize still
            // gets a core.
            if (!s_initialized) Initialize();
            if (s_core == null) return;
            if (screen == null) return;
            // Screens call this before their own base.SetActive(true); a show is bound once the
            // screen is active, so rows that check activeInHierarchy are there.
            if (active && !screen.gameObject.activeInHierarchy)
            {
                // Re-enters on the next frame only if the screen then exists and is active in the
                // hierarchy. A screen that never becomes active is dropped without speech.
                AccessibilityHost.RunNextFrame(() => { if (screen != null && screen.gameObject.activeInHierarchy) OnScreenSetActive(screen, true); });
                return;
            }
            // A dialog that the screen opened meanwhile (before the deferred bind, or before its own
            // SetActive is reported after its base's) keeps the focus; closing it binds the screen again.
            if (active && DialogOpen() && !(ResolveBinderForInstance(screen) is ConfirmOverlayBinder)) return;
            // From here on every exception is logged and swallowed, so a bad screen cannot break
            // the hook that called in.
            try
            {
                // Dedupe: one call per (screen, state) within 50 ms.
                DateTime now = DateTime.UtcNow;
                // Example: a show of screen X at 0 ms passes, a second show at 30 ms is dropped,
                // and a show at 60 ms is processed again. A hide of X at 30 ms also passes,
                // because the state differs.
                if (s_lastSetActiveScreen == screen && s_lastSetActiveState == active && (now - s_lastSetActiveAt).TotalMilliseconds < 50)
                {
                    return;
                }
                // Stamped before the later filters. A call that is then ignored still counts for
                // dedupe within the next 50 ms.
                s_lastSetActiveScreen = screen;
                s_lastSetActiveState = active;
                s_lastSetActiveAt = now;

                string typeName = screen.GetType().Name;
                // With the overlay stack on, confirm and chat overlays are handled only by
                // OnSemanticOverlayShown and OnSemanticOverlayHidden.
                if (OverlayStackEnabled && s_semanticOverlayTypes.Contains(typeName)) return;
                // Hides are logged only for the active instance, which keeps hides of unrelated
                // screens out of the log.
                bool keepTraceMaybe = active || ReferenceEquals(s_activeInstance, screen);
                if (keepTraceMaybe) PIALog.Info(string.Format("OnScreenSetActive {0} active={1}", typeName, active));

                if (!active)
                {
                    // An overlay on the overlay stack closing just pops itself.
                    int d = s_overlayBinderStack.Count - 1;
                    // A hide of a stacked overlay pops the topmost matching entry and returns. The
                    // active binder beneath it is left bound.
                    while (d >= 0)
                    {
                        if (s_overlayBinderStack[d].Value != screen) { d--; continue; }
                        IScreenBinder entry = s_overlayBinderStack[d].Key;
                        s_overlayBinderStack.RemoveAt(d);
                        PIALog.Info("OnScreenSetActive overlay closed " + typeName + ": popping " + entry.GetType().Name);
                        try { entry.Unbind(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        return;
                    }

                    // Deactivating the active screen: unbind and clear the active binder.
                    if (ReferenceEquals(s_activeInstance, screen))
                    {
                        // A hide of the active screen unbinds it and clears both slots. Nothing is
                        // bound again unless the background restore below applies.
                        PIALog.Info("OnScreenSetActive deactivate " + typeName + ": unbinding and clearing AccessibleScreen");
                        try { s_activeBinder?.Unbind(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        s_activeBinder = null;
                        s_activeInstance = null;

                        // Tells the core a screen change is under way before any possible rebind.
                        try { s_core?.TransitioningScreens(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                        // If this was an overlay, rebind the background so the player is still interactable.
                        if (s_overlayScreens.Contains(typeName)
                            && s_backgroundBinder != null
                            && s_backgroundInstance != null)
                        {
                            try
                            {
                                // The background is restored only while it is alive and active.
                                // Otherwise nothing is bound until PollRebindIfStale's scan finds
                                // a screen.
                                if (s_backgroundInstance && s_backgroundInstance.isActiveAndEnabled)
                                {
                                    PIALog.Info("Rebinding background " + s_backgroundInstance.GetType().Name + " after overlay " + typeName + " closed");
                                    s_activeBinder = s_backgroundBinder;
                                    s_activeInstance = s_backgroundInstance;
                                    s_backgroundBinder.Bind(s_core, s_backgroundInstance);
                                }
                            }
                            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        }
                    }
                    // Hides of screens that are neither stacked nor active change nothing.
                    return;
                }

                if (typeName != s_lastScreenName)
                    s_lastScreenName = typeName;

                // Try the screen's own type first, then walk up the inheritance chain.
                IScreenBinder binder = null;
                // Same climb as ResolveBinderForInstance: the screen's own type name first, then
                // each base type up to MonoBehaviour.
                for (Type t = screen.GetType(); t != null && binder == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    s_binders.TryGetValue(t.Name, out binder);
                }
                if (binder == null)
                {
                    // Splash / loading screens: read their visible labels.
                    string midName = typeName;
                    // Splash screens are read through their visible labels under the "splash" key.
                    // Nothing is said when no label text is found.
                    if (midName == "CSplashLoadingScreen" || midName == "CSplashScreen")
                    {
                        string midText = ReadVisibleLabels(screen.transform);
                        if (!string.IsNullOrEmpty(midText)) s_core.Output(midText, SpeechPriority.UI, key: "splash", interrupt: false);
                        return;
                    }
                    if (midName == "CMultiplayerLoadingSubScreen")
                    {
                        string midText = ReadVisibleLabels(screen.transform);
                        // The multiplayer loading screen always speaks, adding its label text when
                        // there is any.
                        s_core.Output(string.IsNullOrEmpty(midText) ? "Multiplayer loading." : "Multiplayer loading. " + midText, SpeechPriority.UI, key: "mploading", interrupt: false);
                        return;
                    }

                    // Parent hosts whose children bind on their own.
                    if (s_silentParentScreens.Contains(typeName))
                    {
                        return;
                    }

                    // Until the first bound screen arrives, unknown screens only read their labels.
                    if (!s_gameReady)
                    {
                        // Before the first bound screen, unknown screens read their labels under
                        // the same "splash" key and are not logged as unbound.
                        string preReadyText = ReadVisibleLabels(screen.transform);
                        if (!string.IsNullOrEmpty(preReadyText)) s_core.Output(preReadyText, SpeechPriority.UI, key: "splash", interrupt: false);
                        return;
                    }

                    // From this point the screen is a genuinely unbound type seen after startup.
                    // It is logged on every activation.
                    PIALog.Warn("UNBOUND SCREEN: " + typeName + " activated with no binder.");

                    // Base/housekeeping types are never announced.
                    bool silent = typeName == "IGameScreen" || typeName == "IGameSubScreen"
                                  || typeName == "CGameOverlay";
                    // These base types produce no speech at all.
                    if (silent) { return; }

                    // The first encounter of a screen type asks the player to report it.
                    if (s_unboundAnnounced.Add(typeName))
                    {
                        // HashSet.Add returns true only the first time a type name is seen, so the
                        // long message with the report request plays once per type per session.
                        s_core.Output(HumanizeScreenName(typeName) + ". This screen is not fully accessible yet. Press Backspace or Escape to leave it, and please report it.", SpeechPriority.UI, interrupt: true);
                    }
                    else
                    {
                        // Later activations speak only the humanised name, so the player still
                        // hears where they are.
                        s_core.Output(HumanizeScreenName(typeName) + ".", SpeechPriority.UI, interrupt: true);
                    }
                    return;
                }

                if (!s_gameReady)
                {
                    // The first bound screen ends the startup phase for the rest of the session.
                    s_gameReady = true;
                }

                // The same binder on the same instance is already active, so rebinding would only
                // repeat its announcement.
                if (ReferenceEquals(s_activeBinder, binder) && ReferenceEquals(s_activeInstance, screen))
                {
                    return;
                }

                // Snapshot background screens so closing an overlay can restore them.
                if (s_backgroundScreens.Contains(typeName))
                {
                    // The background snapshot is taken before any further checks. It is what an
                    // overlay close and ForceRebindActiveScreen restore.
                    s_backgroundBinder = binder;
                    s_backgroundInstance = screen;
                    PIALog.Info("Snapshotted background: " + typeName);
                }

                // Entering the start sub-screen drops the previous session's news and counters.
                if (typeName == "CMainStartSubScreen")
                {
                    // The news buffer is cleared under its own lock, and the day and DNA baselines
                    // are reset, so the next game starts with an empty feed and a silent first DNA
                    // value.
                    lock (s_newsBuffer) { s_newsBuffer.Clear(); }
                    s_lastDay = int.MinValue;
                    s_lastDna = int.MinValue;
                }

                // Overlays live on top of the previous screen and go onto the overlay stack.
                if (IsOverlayBinder(binder))
                {
                    // An identical binder and instance already on the stack means this show is a
                    // repeat, so it is ignored.
                    foreach (KeyValuePair<IScreenBinder, MonoBehaviour> snapshot in s_overlayBinderStack)
                        if (snapshot.Key == binder && snapshot.Value == screen) return;

                    PIALog.Info("OnScreenSetActive overlay bind " + typeName + " via " + binder.GetType().Name);
                    // Pending non-critical speech is flushed, so the overlay's reading comes
                    // first.
                    try { s_core.Speech.FlushBelow(PlagueIncAccess.Speech.SpeechPriority.Critical); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    // Pushed before Bind and removed again if Bind throws. The active binder is
                    // never touched on this path, so the screen beneath stays recorded as
                    // s_activeBinder.
                    s_overlayBinderStack.Add(new KeyValuePair<IScreenBinder, MonoBehaviour>(binder, screen));
                    try { binder.Bind(s_core, screen); }
                    catch (Exception ex)
                    {
                        AccessibilityUtils.LogFatalError(ex);
                        s_overlayBinderStack.RemoveAll(kv => kv.Key == binder && kv.Value == screen);
                    }
                    // Held-axis state is cleared, so an arrow still held from the screen beneath
                    // does not move the overlay's focus.
                    try { UnityEngine.Input.ResetInputAxes(); } catch { }
                    return;
                }

                // The chat overlay activates repeatedly outside multiplayer games; ignore it there.
                if (typeName == "CChatOverlay" &&
                    !IsMultiplayerGameNow())
                {
                    // Outside multiplayer the chat overlay gets no binding at all, neither overlay
                    // nor active.
                    PIALog.Info("OnScreenSetActive: ignoring CChatOverlay — not a multiplayer game, so this is the boot-time activation storm, not real chat.");
                    return;
                }

                // Non-overlay: drain speech before the new Bind.
                try { s_core.Speech.FlushBelow(PlagueIncAccess.Speech.SpeechPriority.Critical); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                // Drop all overlay bindings before the new screen takes focus.
                if (s_overlayBinderStack.Count > 0)
                {
                    // A non-overlay screen takes focus, so every stacked overlay is unbound from
                    // the top down and the stack is emptied.
                    PIALog.Info("Screen switch: draining " + s_overlayBinderStack.Count + " stale overlay binder(s)");
                    for (int k = s_overlayBinderStack.Count - 1; k >= 0; k--)
                    {
                        try { s_overlayBinderStack[k].Key.Unbind(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    }
                    s_overlayBinderStack.Clear();
                }

                // The previous active binder is unbound before the new one is recorded and bound.
                try { s_activeBinder?.Unbind(); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                // Recorded before Bind. If Bind throws, the failed binder stays recorded as active
                // alongside the fallback screen built below.
                s_activeBinder = binder;
                s_activeInstance = screen;
                PIALog.Info("OnScreenSetActive bind " + typeName + " via " + binder.GetType().Name);

                // Clear held-key axis state so it doesn't leak into the new screen.
                try { UnityEngine.Input.ResetInputAxes(); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                // Also drop UIInput.selection.
                try
                {
                    // Looks for a global-namespace type called UIInput in each loaded assembly,
                    // stopping at the first assembly that has it.
                    Type uiInputType = null;
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        try { uiInputType = asm.GetType("UIInput"); } catch { continue; }
                        if (uiInputType != null) break;
                    }
                    var selField = uiInputType?.GetField("selection", BindingFlags.Static | BindingFlags.Public);
                    // Nulls the static selection field, so no text field from the previous screen
                    // stays focused.
                    selField?.SetValue(null, null);
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

                // On failure a one-item fallback screen is installed with the default key map. The
                // player gets a spoken explanation and a working Backspace instead of silence.
                try { binder.Bind(s_core, screen); }
                catch (Exception ex)
                {
                    AccessibilityUtils.LogFatalError(ex);
                    PIALog.Error("Binder " + binder.GetType().Name + ".Bind threw for " + typeName, ex);
                    try
                    {
                        AccessibleScreen safe = new AccessibleScreen("Screen unavailable: " + typeName, s_core.Speech, s_core.Input);
                        DefaultKeyMap.Apply(safe, screen);
                        safe.AddItem(new PlagueIncAccess.Menu.AccessibleItem(
                            "This screen's binder failed to load. Press Backspace to go back.",
                            ItemRole.StaticText));
                        s_core.SetActiveScreen(safe);
                    }
                    catch (Exception inner) { AccessibilityUtils.LogFatalError(inner); }
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        // ---------------------------------------------------------------- HUD event hooks

        /// <summary>
        /// Game-day tick. Speaks only day 1 and every 30th day, and never the same day twice.
        /// </summary>
        public static void OnDayChanged(MonoBehaviour hudScreen, int day)
        {
            // Works only after Initialize. A repeated report of the current day returns before
            // anything is spoken.
            if (s_core == null) return;
            if (day == s_lastDay) return;
            s_lastDay = day;
            // Example: day 29 is silent, day 30 is spoken, day 31 is silent, and day 60 is spoken.
            // Day 0 also passes the modulo test.
            if (day == 1 || day % 30 == 0)
            {
                try { s_core.Output("Day " + day, SpeechPriority.Ambient, key: "day"); }
                catch { /* ignore */ }
            }
        }

        /// <summary>
        /// DNA change. Speaks only when the value goes up.
        /// </summary>
        public static void OnDnaChanged(MonoBehaviour hudScreen, int dna)
        {
            // Needs the core even though the baseline logic does not use it.
            if (s_core == null) return;
            // The baseline is updated on every call, including silent ones. A drop from spending
            // DNA becomes the new baseline without being announced.
            int prev = s_lastDna;
            s_lastDna = dna;
            // Only the first value after launch, or after the start sub-screen reset, is used
            // purely as a baseline.
            if (prev == int.MinValue) return;     // first call post-launch
            if (dna <= prev) return;
            // Example: previous 10, new 14 gives "Plus 4 DNA, total 14".
            int delta = dna - prev;
            try { s_core.Output("Plus " + delta + " DNA, total " + dna, SpeechPriority.Gameplay, key: "dna"); }
            catch { /* ignore */ }
        }
        /// <summary>
        /// Speaks the selected disease name and its locked state.
        /// </summary>
        public static void OnDiseaseSelected(MonoBehaviour screen, MonoBehaviour button)
        {
            if (s_core == null || button == null) return;
            try
            {
                // Falls back to the button's type name when no active label with text is found in
                // its subtree.
                string label = ReadLabel(button) ?? button.GetType().Name;
                // A locked or missing "locked" field is read as false, so the suffix only appears
                // when the field exists and is true.
                string tag = ReadBoolField(button, "locked") ? ", locked" : "";
                s_core.Output(label + ", selected" + tag + ".", SpeechPriority.UI, key: "select", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Speaks the chosen difficulty.
        /// </summary>
        public static void OnDifficultySelected(MonoBehaviour screen, MonoBehaviour button)
        {
            if (s_core == null || button == null) return;
            try
            {
                // Reads the first active label under the button, falling back to the generic word
                // "Difficulty".
                string label = ReadLabel(button) ?? "Difficulty";
                s_core.Output(label + ", selected.", SpeechPriority.UI, key: "select", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Raised once the world map's country list has been populated.
        /// </summary>
        public static event System.Action<MonoBehaviour> OnWorldCountryListReady;

        /// <summary>
        /// Fires once the world-map country list is populated; notifies listeners and
        /// refreshes an active world map binder.
        /// </summary>
        public static void OnCountryListReady(MonoBehaviour worldScreen)
        {
            // Both the core and the world screen must exist, or nothing is raised.
            if (s_core == null || worldScreen == null) return;
            try
            {
                PIALog.Info("OnCountryListReady fired");
                // Subscribers are notified before the refresh, and an exception from a subscriber
                // reaches the outer catch and skips the refresh.
                OnWorldCountryListReady?.Invoke(worldScreen);
                // Only an active WorldMapBinder is refreshed. Its own exceptions are swallowed
                // here.
                var wm = s_activeBinder as WorldMapBinder;
                if (wm != null) { try { wm.Refresh(); } catch { /* ignore */ } }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Fires when a country is clicked on the world map; speaks the country's name.
        /// </summary>
        public static void OnCountryClicked(MonoBehaviour hud, MonoBehaviour countryView)
        {
            if (s_core == null || countryView == null) return;
            try
            {
                var cvType = countryView.GetType();
                // Reads the view's public "country" field and then that object's public "name"
                // field. A missing link at either step leaves the name null and nothing is spoken.
                var countryField = cvType.GetField("country", BindingFlags.Instance | BindingFlags.Public);
                object country = countryField?.GetValue(countryView);
                string name = country == null ? null : country.GetType().GetField("name", BindingFlags.Instance | BindingFlags.Public)?.GetValue(country) as string;
                if (!string.IsNullOrEmpty(name))
                    s_core.Output("Selected " + name + ".", SpeechPriority.UI, key: "country-click", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        public static void OnCountryPanelChanged(MonoBehaviour screen, object country, object disease)
        {
            if (s_core == null || country == null) return;
            try
            {
                // Only the country's public name is read, and "Country" is used when it is missing
                // or empty.
                string name = country.GetType().GetField("name", BindingFlags.Instance | BindingFlags.Public)?.GetValue(country) as string;
                if (string.IsNullOrEmpty(name)) name = "Country";
                s_core.Output(name + ".", SpeechPriority.UI, key: "country-panel", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Fires when a tutorial popup is shown. Builds an accessible popup from its title and
        /// body so the player can read and dismiss it.
        /// </summary>
        public static void OnTutorialPopupShown(MonoBehaviour overlay, string messageText)
        {
            if (s_core == null || overlay == null) return;
            try
            {
                // Stored so DismissTutorialPopup, reached through the popup's button, can click
                // the game overlay.
                s_tutorialOverlay = overlay;

                // Both fields are expected to hold text components. Their "text" property is read
                // by ReadStringFieldOnComponent.
                string title = ReadStringFieldOnComponent(overlay, "popupTitle");
                string buttonLabel = ReadStringFieldOnComponent(overlay, "okButtonTitle");

                // Joins title and message with ". ", so an empty part does not leave a stray
                // separator.
                string body = JoinNonEmpty(title, messageText);
                if (string.IsNullOrEmpty(body)) body = "Tutorial popup.";

                // Clean up any prior tutorial UI in case the popup was shown twice.
                if (s_tutorialUi != null)
                {
                    // A popup shown twice replaces the earlier accessible popup instead of
                    // stacking a second one.
                    s_core.HideUI(s_tutorialUi);
                }

                // The button label falls back to "OK", and activating it calls
                // DismissTutorialPopup.
                s_tutorialUi = new TutorialPopupUI(
                    body,
                    buttonLabel ?? "OK",
                    DismissTutorialPopup);
                s_core.ShowUI(s_tutorialUi);
                PIALog.Info("OnTutorialPopupShown: " + body);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        public static void OnTutorialHighlight(string moduleName, bool isActive)
        {
            if (s_core == null) return;
            // Only speak when the module becomes active.
            if (!isActive) return;
            if (string.IsNullOrEmpty(moduleName)) return;
            // Uses the "tutorial-highlight" key, so successive highlights share one speech key.
            try { s_core.Output("Tutorial highlight: " + HumaniseModule(moduleName) + ".", SpeechPriority.Gameplay, key: "tutorial-highlight"); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>
        /// Example: "module_cure_bar" becomes "cure bar". A name without the prefix keeps all its
        /// text, with underscores still turned into spaces.
        /// </summary>
        private static string HumaniseModule(string moduleName)
        {
            // Strip the `module_` prefix and turn `_` separators into spaces.
            string u = moduleName;
            if (u.StartsWith("module_")) u = u.Substring("module_".Length);
            u = u.Replace('_', ' ');
            return u;
        }

        public static void OnTutorialPopupDismissed(MonoBehaviour overlay)
        {
            // Teardown runs whether or not a popup was tracked, so a dismiss that arrives without
            // a matching show still clears state.
            if (s_core == null) return;
            try
            {
                // Unconditional teardown.
                if (s_tutorialUi != null)
                {
                    s_core.HideUI(s_tutorialUi);
                    s_tutorialUi = null;
                }
                s_tutorialOverlay = null;
                PIALog.Info("OnTutorialPopupDismissed");
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Invoked by the tutorial popup's button. It clicks the game overlay through its public
        /// parameterless DoClick, and the dismiss hook then tears down the accessible popup.
        /// </summary>
        static void DismissTutorialPopup()
        {
            // Dismiss through the overlay's own DoClick.
            try
            {
                MonoBehaviour overlay = s_tutorialOverlay;
                // Nothing to click when no tutorial overlay is tracked.
                if (overlay == null) return;
                var doClick = overlay.GetType().GetMethod("DoClick", BindingFlags.Instance | BindingFlags.Public);
                if (doClick != null) doClick.Invoke(overlay, null);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Reads a field of any visibility on the component, expects it to hold a Component, and
        /// returns that component's "text" property as a string. Any miss or exception gives null.
        /// </summary>
        static string ReadStringFieldOnComponent(MonoBehaviour owner, string fieldName)
        {
            if (owner == null) return null;
            try
            {
                var ownerType = owner.GetType();
                var f = ownerType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) return null;
                // A field holding something other than a Component gives null, not an exception.
                var comp = f.GetValue(owner) as Component;
                if (comp == null) return null;
                // Read 'text' via reflection so any text component works.
                var prop = comp.GetType().GetProperty("text");
                return prop?.GetValue(comp, null) as string;
            }
            catch { return null; }
        }

        /// <summary>Called when a popup message is shown: speaks it, stores it in the
        /// notification buffer and dismisses it after a short delay.</summary>
        public static void OnPopupMessage(MonoBehaviour overlay, string title, string body)
        {
            if (s_core == null) return;
            try
            {
                // An empty title and body together mean there is nothing to speak or store.
                string combined = JoinNonEmpty(title, body);
                if (string.IsNullOrEmpty(combined)) return;
                PIALog.Info("OnPopupMessage: " + combined);
                // Warning popups also go to the Warnings buffer.
                BufferKind bufKind = ResolvePopupKind();
                // The buffer always receives the text, whatever the speech settings. Warnings go
                // to their own buffer kind.
                Notifications.Add(bufKind, combined);
                s_core.Output("Popup. " + combined, SpeechPriority.Gameplay, key: "popup");

                // The dismiss path is chosen now but run 2.5 seconds of unscaled time later.
                // Errors from a dismiss that runs after the overlay is gone are swallowed.
                var dismiss = ResolveDismissAction(overlay);
                if (dismiss != null)
                {
                    RunAfterDelay(2.5f, () =>
                    {
                        try { dismiss(); }
                        catch { /* ignore */ }
                    });
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Reads CHUDScreen.instance.activePopup.popupType through reflection and
        /// maps "Warning" to BufferKind.Warnings, anything else to BufferKind.Popups.</summary>
        static BufferKind ResolvePopupKind()
        {
            // Follows CHUDScreen.instance, then activePopup, then popupType. Any missing link,
            // null value or exception falls back to Popups.
            try
            {
                var hudType = FindType("CHUDScreen");
                if (hudType == null) return BufferKind.Popups;
                var instField = hudType.GetField("instance", BindingFlags.Static | BindingFlags.Public);
                var inst = instField?.GetValue(null);
                if (inst == null) return BufferKind.Popups;
                var popupField = hudType.GetField("activePopup", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var popup = popupField?.GetValue(inst);
                if (popup == null) return BufferKind.Popups;
                var typeField = popup.GetType().GetField("popupType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var popupType = typeField == null ? null : typeField.GetValue(popup);
                if (popupType == null) return BufferKind.Popups;
                // The enum or value is compared by its ToString text, ignoring case.
                if (string.Equals(popupType.ToString(), "Warning", StringComparison.OrdinalIgnoreCase))
                    return BufferKind.Warnings;
                return BufferKind.Popups;
            }
            catch { return BufferKind.Popups; }
        }

        /// <summary>Called when a multiplayer event arrives; stores its text in the MP buffer.</summary>
        public static void OnMpEventReceived(object popupMessage)
        {
            if (s_core == null || popupMessage == null) return;
            try
            {
                // Title and body are extracted by reflection. An empty result stores nothing.
                string text = ExtractPopupMessageText(popupMessage);
                if (string.IsNullOrEmpty(text)) return;
                // Multiplayer events are only buffered, never spoken here.
                Notifications.Add(BufferKind.MP, text);
                PIALog.Info("OnMpEventReceived: " + text);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }


        /// <summary>
        /// Called for an in-game chat message; adds it to the MP buffer and speaks it.
        /// </summary>
        public static void OnChatMessageReceived(object chatEntry)
        {
            if (s_core == null || chatEntry == null) return;
            try
            {
                var t = chatEntry.GetType();
                // The text is read from a "message" field or property. An entry with no readable
                // text is dropped.
                string text = ReadAnyString(chatEntry, t, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, "message");
                if (string.IsNullOrEmpty(text)) return;
                string sender = "System";
                var senderField = t.GetField("player", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var senderProp = t.GetProperty("player", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // A "player" field wins over a "player" property. "System" is kept as the sender
                // when neither exists or the value is null.
                object senderObj = senderField != null ? senderField.GetValue(chatEntry) : senderProp != null ? senderProp.GetValue(chatEntry, null) : null;
                if (senderObj != null)
                {
                    // The sender's "name" is tried before "playerName". The first non-empty value
                    // wins.
                    var possibleName = ReadAnyString(senderObj, senderObj.GetType(),
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                        "name", "playerName");
                    if (!string.IsNullOrEmpty(possibleName)) sender = possibleName;
                }
                // Example: sender "Alex" and text "hi" give "Chat. Alex: hi" in both the buffer
                // and speech.
                string phrase = sender + ": " + text;
                Notifications.Add(BufferKind.MP, "Chat. " + phrase);
                s_core.Output("Chat. " + phrase, SpeechPriority.UI);
                PIALog.Info("OnChatMessageReceived: " + phrase);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Reads the title + body strings off a popup message via reflection and
        /// returns them joined, or null.</summary>
        static string ExtractPopupMessageText(object popupMessage)
        {
            // Tries several common title and body names. When nothing is found, the object's
            // ToString is returned rather than null.
            if (popupMessage == null) return null;
            try
            {
                var t = popupMessage.GetType();
                // Names are tried in the order given, and the first non-empty value wins.
                string title = ReadAnyString(popupMessage, t, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, "title", "titleString", "titleText");
                string body  = ReadAnyString(popupMessage, t, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, "body", "bodyString", "bodyText", "description");
                if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(body))
                {
                    // Last resort: ToString() rather than silence.
                    return popupMessage.ToString();
                }
                if (string.IsNullOrEmpty(title)) return body;
                if (string.IsNullOrEmpty(body))  return title;
                // Example: title "A" and body "B" give "A. B". A single present part is returned
                // alone.
                return title + ". " + body;
            }
            catch { return null; }
        }

        /// <summary>Tries each named string field/property until one returns non-empty text.</summary>
        static string ReadAnyString(object instance, Type t, BindingFlags bf, params string[] names)
        {
            // For each name, a field is read before a property. A null value or an exception moves
            // on to the next name.
            foreach (var n in names)
            {
                try
                {
                    object v = t.GetField(n, bf)?.GetValue(instance);
                    if (v == null) v = t.GetProperty(n, bf)?.GetValue(instance, null);
                    if (v == null) continue;
                    // Non-string values such as enums or numbers are converted with ToString.
                    string s = v as string ?? v.ToString();
                    if (!string.IsNullOrEmpty(s)) return s;
                }
                catch { /* keep trying */ }
            }
            return null;
        }

        /// <summary>Called when a disease's tech is evolved or devolved; adds a line to the
        /// tech buffer.</summary>
        public static void OnDiseaseTechChanged(object disease, object tech, bool devolve)
        {
            // Only buffers the change. Speech for evolving and devolving is produced by
            // OnTechEvolved.
            if (s_core == null || tech == null) return;
            try
            {
                string verb = devolve ? "Devolved" : "Evolved";
                // A tech without a readable name is recorded as "tech".
                string name = ReadStringField(tech, "name") ?? "tech";
                string line = verb + " " + name + ".";
                Notifications.Add(BufferKind.Tech, line);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Called when the game rolls a random mutation.</summary>
        public static void OnRandomMutation(object tech)
        {
            if (s_core == null || tech == null) return;
            try
            {
                // An unnamed tech is recorded as "Unknown mutated.".
                string name = ReadStringField(tech, "name") ?? "Unknown";
                string line = name + " mutated.";
                Notifications.Add(BufferKind.Mutations, line);
                // Speech depends on the config flag, but the buffer entry above is always added.
                if (s_core.Config.AnnounceMutations)
                {
                    // The key includes the tech name, so different mutations get distinct speech
                    // keys.
                    s_core.Output("Mutation: " + line, SpeechPriority.Gameplay, key: "mutation:" + name);
                }
                PIALog.Info("OnRandomMutation: " + line);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Queues a delegate to fire at least <paramref name="seconds"/> seconds in the future
        /// (unscaled time).
        /// </summary>
        public static void RunAfterDelay(float seconds, Action a)
        {
            // A null action is ignored and nothing is queued.
            if (a == null) return;
            lock (s_delayedActions)
            {
                // The due time is unscaled, so delays also run out while the game is paused. The
                // lock guards the list against concurrent access while DrainDelayedActions removes
                // entries.
                s_delayedActions.Add((Time.unscaledTime + seconds, a));
            }
        }

        /// <summary>
        /// Runs the binder self-test over every registered binder. Returns the test's result,
        /// or -1 on failure.
        /// </summary>
        public static int RunBinderSelfTest(bool speakSummary)
        {
            try
            {
                var binders = new List<KeyValuePair<string, IScreenBinder>>(s_binders.Count);
                foreach (var kv in s_binders) binders.Add(kv);

                // The registry is copied into a list, and FindType is passed so the test resolves
                // game types through the same cache.
                return BinderSelfTest.Run(binders, FindType, s_core, speakSummary);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); return -1; }
        }

        /// <summary>
        /// Exposes only the active binder. Overlay binders on the stack are not reflected here.
        /// </summary>
        internal static IScreenBinder CurrentBinder => s_activeBinder;

        /// <summary>
        /// Runs every queued action whose due time has passed.
        /// </summary>
        internal static void DrainDelayedActions()
        {
            float now = Time.unscaledTime;
            List<Action> batch = null;
            lock (s_delayedActions)
            {
                // Iterates backwards so RemoveAt does not shift unvisited entries. The batch
                // therefore runs in reverse queue order: of two actions due on the same drain, the
                // later-queued one runs first.
                for (int i = s_delayedActions.Count - 1; i >= 0; i--)
                {
                    if (s_delayedActions[i].Item1 <= now)
                    {
                        if (batch == null) batch = new List<Action>();
                        batch.Add(s_delayedActions[i].Item2);
                        s_delayedActions.RemoveAt(i);
                    }
                }
            }
            // Actions run outside the lock, one try each. A throwing action is logged and the rest
            // still run.
            if (batch != null)
            {
                // An action that queues another zero-delay action adds to the list, not to this
                // batch, so the new action runs on a later drain.
                foreach (Action act in batch)
                {
                    try { act(); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                }
            }
        }

        /// <summary>
        /// The game-wide "Are you sure?" dialog. Speaks the prompt critically and, unless a
        /// dedicated binder owns the overlay, arms the notification key to dismiss it.
        /// </summary>
        public static void OnConfirmDialog(MonoBehaviour overlay, string title, string body, string buttonA, string buttonB)
        {
            // Speaks the dialog at Critical priority and either leaves Enter to a registered
            // binder or arms a dismiss action on the core's notification key.
            if (s_core == null) return;
            try
            {
                string line = JoinNonEmpty(title, body);
                string buttons = JoinNonEmpty(buttonA, buttonB);
                if (!string.IsNullOrEmpty(buttons)) buttons = "Choices: " + buttons + ".";
                // Example: title "Quit", empty body, buttons "Yes" and "No" give "Confirmation.
                // Quit. Choices: Yes. No.". With no title or body, the line starts "Confirmation
                // dialog. ".
                string announce = string.IsNullOrEmpty(line) ? "Confirmation dialog. " + buttons : "Confirmation. " + line + ". " + buttons;
                PIALog.Info("OnConfirmDialog: " + announce);
                s_core.Output(announce, SpeechPriority.Critical, interrupt: true);
                // A dedicated binder keeps Enter for its own choice list.
                bool hasDedicatedBinder = false;
                // Any binder found on the overlay's type chain counts as dedicated, and no dismiss
                // is armed in that case.
                try { hasDedicatedBinder = ResolveBinderForInstance(overlay) != null; }
                catch { /* ignore */ }
                if (hasDedicatedBinder)
                {
                    PIALog.Info("OnConfirmDialog: a dedicated binder owns this overlay; leaving Enter to the choice list instead of arming dismiss.");
                }
                else
                {
                    var dismiss = ResolveDismissAction(overlay);
                    // Arms the dismiss only when one of the four resolution strategies finds a
                    // path.
                    if (dismiss != null) s_core.SetNotification(dismiss);
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Picks the "dismiss this popup" callback for an overlay: a known dismiss
        /// method per overlay family, then the family's close button, then generic method
        /// names, then a dismiss-like button child.</summary>
        static Action ResolveDismissAction(MonoBehaviour overlay)
        {
            // Tries four strategies in order and returns a closure for the first that applies. It
            // returns null when none does.
            if (overlay == null) return null;
            try
            {
                var ovType = overlay.GetType();
                var ovName = ovType.Name;

                // Known dismiss method per overlay family.
                MethodInfo preferred = null;
                // Walks the type chain for a known overlay family. The family's method is then
                // looked up on the runtime type, with no parameters, and the first hit ends the
                // walk. For example, a CConfirmOverlay gets APressed.
                for (var t = ovType; t != null && preferred == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    string famName = t.Name;
                    string wanted = null;
                    switch (famName)
                    {
                        case "CPopupOverlay":   wanted = "OnMessageAction"; break;
                        case "CConfirmOverlay": wanted = "APressed"; break;
                        case "CHUDPopupSubScreen": wanted = "OnMessageClose"; break;
                        case "CHUDMPPopupSubScreen": wanted = "OnMessageClose"; break;
                    }
                    if (wanted != null)
                    {
                        preferred = ovType.GetMethod(wanted, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                        if (preferred != null) break;
                    }
                }
                if (preferred != null)
                {
                    // The method is captured in a local copy, so the returned closure calls
                    // exactly the method found here.
                    var captured = preferred;
                    PIALog.Info("Dismiss action: " + ovName + "." + captured.Name + "()");
                    return () =>
                    {
                        try { captured.Invoke(overlay, null); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    };
                }

                // Send OnClick to the family's close button, as a real tap would.
                var closeComp = ResolveDismissButtonField(overlay, ovType);
                // The family's button field is used next. Its GameObject gets OnClick through
                // SendMessage, as a real tap would.
                if (closeComp != null)
                {
                    var closeGo = closeComp.gameObject;
                    PIALog.Info("Dismiss action: SendMessage(OnClick) -> " + closeGo.name);
                    return () =>
                    {
                        // DontRequireReceiver means a button with no OnClick handler is silently
                        // ignored rather than logged by Unity.
                        try { closeGo.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    };
                }

                // Generic dismiss method names.
                foreach (var methodName in s_dismissMethodNames)
                {
                    // Generic names are tried in the order of s_dismissMethodNames. Only
                    // parameterless instance methods match.
                    MethodInfo mi = ovType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                    if (mi != null)
                    {
                        var captured = mi;
                        PIALog.Info("Dismiss action (generic): " + ovName + "." + mi.Name + "()");
                        return () =>
                        {
                            try { captured.Invoke(overlay, null); }
                            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                        };
                    }
                }

                // Last resort: a dismiss-like button child.
                var btnGo = FindDismissButton(overlay.transform);
                // The last resort is a dismiss-labelled button in the subtree, or else the first
                // button found.
                if (btnGo != null)
                {
                    PIALog.Info("Dismiss action (button child): " + btnGo.name);
                    return () =>
                    {
                        try { btnGo.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    };
                }

                PIALog.Warn("ResolveDismissAction: no dismiss path found for " + ovName);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            return null;
        }

        /// <summary>
        /// Returns the component stored in the family's close or confirm button field. Families
        /// without such a field, or a value that is not a Component, give null.
        /// </summary>
        static Component ResolveDismissButtonField(MonoBehaviour overlay, Type t)
        {
            string fieldName = null;
            // The first family found while climbing the type chain decides the field name. The
            // walk stops there.
            for (var fam = t; fam != null && fam != typeof(MonoBehaviour); fam = fam.BaseType)
            {
                switch (fam.Name)
                {
                    case "CPopupOverlay": fieldName = "close"; break;
                    case "CConfirmOverlay": fieldName = "buttonA"; break;
                    case "CHUDPopupSubScreen": fieldName = "close"; break;
                    case "CHUDMPPopupSubScreen": fieldName = "close"; break;
                }
                if (fieldName != null) break;
            }
            if (fieldName == null) return null;
            try
            {
                // The field is read from the runtime type. GetField on a derived type does not
                // return private fields declared on a base class.
                FieldInfo f = t.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return f?.GetValue(overlay) as Component;
            }
            catch { return null; }
        }

        /// <summary>Searches the overlay subtree for a button whose text reads like a dismiss
        /// ("OK", "Continue", "Yes", "Close", etc.); falls back to the first button found.</summary>
        static GameObject FindDismissButton(Transform root)
        {
            // Depth-first search that skips every inactive subtree. A dismiss-labelled button
            // wins; otherwise the first button of any label seen is returned.
            if (root == null) return null;
            GameObject defaultBtn = null;
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var cur = stack.Pop();
                // Children of an inactive node are never pushed, so hidden buttons cannot be
                // chosen.
                if (!cur.gameObject.activeInHierarchy) continue;

                foreach (var comp in cur.GetComponents<Component>())
                {
                    if (comp == null) continue;
                    var ctn = comp.GetType().Name;
                    // Only UIButton and UIImageButton components count as buttons.
                    if (ctn != "UIButton" && ctn != "UIImageButton") continue;
                    if (defaultBtn == null) defaultBtn = cur.gameObject;

                    // The label is the first active label found under the button. Matching trims
                    // it and ignores case, so " OK " matches "ok".
                    string label = ReadLabel(comp as MonoBehaviour);
                    if (string.IsNullOrEmpty(label)) continue;
                    string norm = label.Trim().ToLowerInvariant();
                    if (norm == "ok" || norm == "continue" || norm == "yes" || norm == "confirm"
                        || norm == "close" || norm == "dismiss" ||
                        norm == "got it")
                    {
                        return cur.gameObject;
                    }
                }

                // Children are pushed in order, so the last child is visited first.
                for (int i = 0; i < cur.childCount; i++) stack.Push(cur.GetChild(i));
            }
            return defaultBtn;
        }

        /// <summary>Called when a tech is evolved or devolved: speaks it with its cost, stores
        /// it in the tech buffer and refreshes the active binder on the next frame.</summary>
        public static void OnTechEvolved(MonoBehaviour screen, MonoBehaviour hex, object tech, bool devolve, int cost)
        {
            if (s_core == null) return;
            try
            {
                string verb = devolve ? "Devolved" : "Evolved";
                string name = ReadStringField(tech, "name") ?? "tech";
                // The spoken line always includes the cost, even 0. Example: "Evolved X. Cost 5
                // DNA.".
                s_core.Output(verb + " " + name + ". Cost " + cost + " DNA.", SpeechPriority.Critical, key: "evolve", interrupt: true);
                // The buffer line drops the cost when it is 0 or less. Example: "Evolved X." for a
                // free tech.
                string line = cost > 0 ? verb + " " + name + ". " + cost + " DNA." : verb + " " + name + ".";
                Notifications.Add(BufferKind.Tech, line);
                try
                {
                    // The binder is captured now, so the deferred refresh targets the binder that
                    // was active at evolve time even if focus has moved by then.
                    var binderToRefresh = s_activeBinder;
                    RunAfterDelay(0f, () =>
                    {
                        try { binderToRefresh?.Refresh(); }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    });
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>Announces an unlocked achievement with its localised title and description.</summary>
        public static void OnAchievementUnlocked(int achievement)
        {
            if (s_core == null) return;
            try
            {
                // Title and description come from CGameManager.GetAchievementTitle /
                // GetAchievementDescription, then go through the localisation table.
                var gmType = FindType("CGameManager");
                if (gmType == null) return;
                var enumType = FindType("EAchievement");
                // Without the EAchievement type, the boxed int is passed instead. A method that
                // needs the enum then throws inside its own try, and the title falls back to the
                // number.
                object enumVal = enumType != null ? Enum.ToObject(enumType, achievement) : achievement;

                MethodInfo titleM = null, descM = null;
                // Only one-parameter public static overloads are kept. When several match, the
                // last one enumerated wins.
                foreach (var m in gmType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    var pp = m.GetParameters();
                    if (pp.Length != 1) continue;
                    if (m.Name == "GetAchievementTitle") titleM = m;
                    else if (m.Name == "GetAchievementDescription") descM = m;
                }
                string rawTitle = null, rawDesc = null;
                try { rawTitle = titleM?.Invoke(null, new object[] { enumVal }) as string; } catch { /* ignore */ }
                try { rawDesc = descM?.Invoke(null, new object[] { enumVal }) as string; } catch { /* ignore */ }

                // Prefers the localised text, then the raw key, then the enum name. The
                // description falls back to an empty string.
                string title = ResolveLocalisedText(FindType("CLocalisationManager"), rawTitle) ?? rawTitle ?? enumVal.ToString();
                string desc = ResolveLocalisedText(FindType("CLocalisationManager"), rawDesc) ?? rawDesc ?? "";
                string line = string.IsNullOrEmpty(desc)
                    ? "Achievement unlocked. " + title + "."
                    : "Achievement unlocked. " + title + ". " + desc;
                s_core.Output(line, SpeechPriority.Critical, key: "ach-unlocked", interrupt: true);
                PIALog.Info("Achievement unlocked: " + title);
                // The buffer entry omits the "Achievement unlocked" prefix that the spoken line
                // has.
                Notifications.Add(BufferKind.Achievements, title + (string.IsNullOrEmpty(desc) ? "" : ". " + desc));
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Records the tech the player is currently previewing.
        /// </summary>
        public static void OnTechPreviewed(MonoBehaviour screen, object tech)
        {
            if (s_core == null || tech == null) return;
            // Only records the tech. Nothing is spoken.
            s_lastPreviewedTech = tech;
        }

        /// <summary>Speaks an available ability with its DNA cost.</summary>
        public static void OnAbilityAvailable(MonoBehaviour screen, int abilityType, object ability)
        {
            if (s_core == null) return;
            try
            {
                // The ability's own name wins, then the fallback from AbilityName.
                string name = ReadStringField(ability, "name") ?? AbilityName(abilityType);
                int cost = ReadIntField(ability, "cost");
                // A missing or zero cost is left out. Example: cost 4 gives "Ability available: X,
                // costs 4 DNA.".
                string costLine = cost > 0 ? string.Format(", costs {0} DNA", cost) : "";
                s_core.Output("Ability available: " + name + costLine + ".", SpeechPriority.Gameplay, key: "ability-available");
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>The player armed an ability; speaks how to deploy it. Skipped while
        /// AbilityTargeting suppresses the start hook.</summary>
        public static void OnAbilityStarted(MonoBehaviour screen, MonoBehaviour button)
        {
            if (s_core == null || button == null) return;
            // While targeting suppresses the hook, arming stays silent, so the targeting flow's
            // own speech is not repeated.
            if (AbilityTargeting.SuppressStartHook) return;
            try
            {
                string label = AbilityTargeting.NameOfButton(button) ?? ReadLabel(button) ?? "Ability";
                // Marks the arming as announced before speaking.
                AbilityTargeting.MarkAnnounced();
                s_core.Output(label + " armed. Arrow to a country and press Enter to deploy. Backspace cancels.",
                    SpeechPriority.Critical, key: "ability-start", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Announces that an ability was actually deployed.</summary>
        public static void OnAbilityUsed(MonoBehaviour screen, int abilityType)
        {
            if (s_core == null) return;
            try
            {
                // Only the numeric ability type is available here, so the name comes from
                // AbilityName.
                string name = AbilityName(abilityType);
                s_core.Output(name + " used.", SpeechPriority.Critical, key: "ability-used", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Stores the spoken description (name, cost, cooldown, description) of an
        /// ability under its key.</summary>
        public static void OnAbilityRegistered(MonoBehaviour button, int abilityType, object ability,
                                               float cooldown, string key)
        {
            // No core is needed. Registration can fill the table before or without speech.
            if (string.IsNullOrEmpty(key)) return;
            try
            {
                string name = ReadStringField(ability, "name") ?? AbilityName(abilityType);
                int cost = ReadIntField(ability, "cost");
                string description = ReadStringField(ability, "description");

                var sb = new System.Text.StringBuilder();
                sb.Append(name);
                if (cost > 0) { sb.Append(", "); sb.Append(cost); sb.Append(" DNA"); }
                // Cooldowns of half a second or less are left out, and longer ones are truncated.
                // Example: name "X", cost 3, cooldown 12.9 and description "D" give "X, 3 DNA, 12
                // second cooldown. D".
                if (cooldown > 0.5f) { sb.Append(", "); sb.Append((int)cooldown); sb.Append(" second cooldown"); }
                if (!string.IsNullOrEmpty(description)) { sb.Append(". "); sb.Append(description); }

                // A repeated key overwrites its earlier description. Key comparison ignores case.
                s_abilityByKey[key] = sb.ToString();
                PIALog.Info("Ability key '" + key + "' = " + name);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
        /// <summary>Announces that a gem ability was used.</summary>
        public static void OnGemUsed(MonoBehaviour screen)
        {
            if (s_core == null) return;
            try
            {
                s_core.Output("Gem ability used.", SpeechPriority.Critical, key: "gem-used", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Direct speech surface for diagnostics and manual hotkeys.
        /// </summary>
        internal static void Say(string text, bool interrupt = false)
        {
            // Uses UI priority. All errors, including a missing core, are swallowed.
            try { s_core?.Output(text, SpeechPriority.UI, interrupt: interrupt); }
            catch { /* ignore */ }
        }

        public static void FireAbilityCancel()
        {
            // Exceptions from the cancel are logged, never thrown to the caller.
            try { AbilityTargeting.Cancel(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Fires a HUD ability by 0-based slot: finds the HUD's ability sub-screen and arms
        /// ActionAbility(START, slot), falling back to StartAbility(button).
        /// </summary>
        public static void FireAbility(int slot)
        {
            // Resolves the HUD, its ability sub-screen and button list, validates the slot, and
            // then hands AbilityTargeting an arming delegate.
            if (s_core == null) return;
            try
            {
                // Without a HUD type loaded, the game is assumed not to be in gameplay.
                var hudType = FindType("CHUDScreen");
                if (hudType == null)
                {
                    s_core.Output("Abilities only available in gameplay.", SpeechPriority.UI, interrupt: true);
                    return;
                }
                // FindObjectOfType only returns active objects, so an inactive HUD counts as
                // missing.
                var hudInst = UnityEngine.Object.FindObjectOfType(hudType);
                if (hudInst == null) { s_core.Output("No active HUD. Are you in a game?", SpeechPriority.UI, interrupt: true); return; }

                // Find the CHUDAbilitySubScreen sub-screen instance
                object abilitySub = null;
                // Takes the first HUD field whose type is named CHUDAbilitySubScreen and holds a
                // non-null value.
                foreach (var f in hudType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType == null) continue;
                    if (f.FieldType.Name == "CHUDAbilitySubScreen")
                    {
                        abilitySub = f.GetValue(hudInst);
                        if (abilitySub != null) break;
                    }
                }
                if (abilitySub == null) { s_core.Output("Ability bar not yet available. Try again in a moment.", SpeechPriority.UI, interrupt: true); return; }

                var abilitySubType = abilitySub.GetType();
                var btnListField = abilitySubType.GetField("abilityButtons", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var buttonsList = btnListField?.GetValue(abilitySub) as System.Collections.IList;
                // A missing list is treated as zero abilities.
                int count = buttonsList?.Count ?? 0;

                // The slot is zero-based but spoken one-based. Example: slot 3 with two buttons
                // gives "No ability in slot 4. You have 2 abilities."
                if (slot < 0 || slot >= count)
                {
                    if (count == 0)
                    {
                        s_core.Output("No abilities available yet. Evolve an active ability first.", SpeechPriority.UI, interrupt: true);
                    }
                    else
                    {
                        s_core.Output(string.Format("No ability in slot {0}. You have {1} abilit{2}.", slot + 1, count, count == 1 ? "y" : "ies"), SpeechPriority.UI, interrupt: true);
                    }
                    return;
                }

                MethodInfo actionAbility = null;
                // Looks for ActionAbility with two parameters where the second is an int slot.
                foreach (var m in abilitySubType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (m.Name != "ActionAbility") continue;
                    var pps = m.GetParameters();
                    if (pps.Length != 2) continue;
                    if (pps[1].ParameterType != typeof(int)) continue;
                    actionAbility = m;
                    break;
                }

                // Without ActionAbility, arming falls back to calling StartAbility with the button
                // directly.
                if (actionAbility == null) { AbilityTargeting.TryArm(slot, abilitySub, buttonsList, () => TryStartAbilityDirect(abilitySub, buttonsList, slot)); return; }

                // ActionAbility's first argument is an enum; use its START value (or value 1).
                var actionType = actionAbility.GetParameters()[0].ParameterType;
                object startValue = null;
                // The first parameter's value is resolved by enum name "START", then by an enum
                // member whose numeric value is 1, then by casting 1.
                try { startValue = Enum.Parse(actionType, "START"); }
                catch { foreach (var v in Enum.GetValues(actionType)) { if (Convert.ToInt32(v) == 1) { startValue = v; break; } } }
                if (startValue == null) { startValue = Enum.ToObject(actionType, 1); }

                // AbilityTargeting decides when to call the delegate. The delegate's bool reports
                // whether dispatch succeeded, and a failed ActionAbility call retries through
                // StartAbility.
                AbilityTargeting.TryArm(slot, abilitySub, buttonsList, () =>
                {
                    try
                    {
                        actionAbility.Invoke(abilitySub, new object[] { startValue, slot });
                        PIALog.Info("FireAbility: invoked ActionAbility(START, " + slot + ")");
                        return true;
                    }
                    catch (Exception invEx)
                    {
                        PIALog.Warn("FireAbility: ActionAbility invoke failed (" + invEx.Message
                            + ") — trying StartAbility fallback.");
                        return TryStartAbilityDirect(abilitySub, buttonsList, slot);
                    }
                });
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                // The core is known to exist here, because the method returns at its first check
                // without it.
                s_core.Output("Ability trigger failed.", SpeechPriority.UI, interrupt: true);
            }
        }

        /// <summary>Fallback that fires one ability button via StartAbility(button).
        /// Returns true on successful dispatch.</summary>
        static bool TryStartAbilityDirect(object abilitySub, System.Collections.IList buttonsList, int slot)
        {
            // Returns false for a missing sub-screen, list or button, or an out-of-range slot.
            try
            {
                if (abilitySub == null || buttonsList == null) return false;
                if (slot < 0 || slot >= buttonsList.Count) return false;
                var button = buttonsList[slot];
                if (button == null) return false;
                var t = abilitySub.GetType();
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (m.Name != "StartAbility") continue;
                    var pps = m.GetParameters();
                    if (pps.Length != 1) continue;
                    // Takes the first single-parameter StartAbility whose parameter type accepts
                    // the button. Other overloads are skipped.
                    if (!pps[0].ParameterType.IsInstanceOfType(button)) continue;
                    m.Invoke(abilitySub, new object[] { button });
                    PIALog.Info("FireAbility: StartAbility fallback fired for slot " + slot);
                    return true;
                }
            }
            catch (Exception ex) { PIALog.Warn("TryStartAbilityDirect: " + ex.Message); }
            return false;
        }

        /// <summary>Opens an accessible list of the HUD's gem abilities; Enter starts the gem's
        /// ability, Back re-binds the active screen.</summary>
        public static void OpenGemList()
        {
            // Builds a temporary accessible screen listing the HUD's gem buttons and installs it
            // in the core. s_activeBinder is left unchanged.
            if (s_core == null) return;
            try
            {
                var gemType = FindType("CHUDGemSubScreen");
                MonoBehaviour gemInst = gemType != null
                    ? UnityEngine.Object.FindObjectOfType(gemType) as MonoBehaviour : null;
                // FindObjectOfType skips inactive objects. An inactive or missing gem sub-screen
                // is reported as absent for this mode.
                if (gemInst == null || !gemInst.isActiveAndEnabled)
                {
                    s_core.Output("No gem abilities in this game mode.", SpeechPriority.UI, interrupt: true);
                    return;
                }
                var listField = gemType.GetField("gemButtons", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var list = listField?.GetValue(gemInst) as System.Collections.IList;
                if (list == null || list.Count == 0)
                {
                    s_core.Output("No gems loaded yet.", SpeechPriority.UI, interrupt: true);
                    return;
                }

                var screen = new AccessibleScreen("Gems", s_core.Speech, s_core.Input);
                DefaultKeyMap.Apply(screen, gemInst);

                // Back calls ForceRebindActiveScreen, which restores the background snapshot or
                // scans for a live screen.
                screen.BackAction = () =>
                {
                    try { ForceRebindActiveScreen(); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                };

                for (int i = 0; i < list.Count; i++)
                {
                    var g = list[i];
                    if (g == null) continue;
                    var gemType2 = g.GetType();
                    // The gem's "gemType" string gives the label, with underscores turned into
                    // spaces. Without it, the label is the position, such as "Gem 3".
                    string gemTypeName = gemType2.GetField("gemType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(g) as string;
                    string baseLabel = string.IsNullOrEmpty(gemTypeName) ? ("Gem " + (i + 1)) : gemTypeName.Replace('_', ' ');
                    bool btnEnabled = true;
                    try
                    {
                        var btnField  = gemType2.GetField("button", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(g) as Component;
                        var enabledProp = btnField?.GetType().GetProperty("isEnabled");
                        // A button without an isEnabled property is treated as available.
                        if (enabledProp != null) btnEnabled = Convert.ToBoolean(enabledProp.GetValue(btnField, null));
                    }
                    catch { /* ignore */ }
                    // Example: a disabled second gem of type "X_Y" reads "2. X Y, not available".
                    string label = (i + 1) + ". " + baseLabel + (btnEnabled ? "" : ", not available");

                    // Per-iteration copies, so each item's action targets its own gem.
                    object captured = g;
                    MonoBehaviour capturedInst = gemInst;
                    Type capturedType = gemType;
                    screen.AddItem(new AccessibleItem(label, ItemRole.Button, () =>
                    {
                        try
                        {
                            // Prefers a StartAbility overload taking the gem's exact type.
                            // Otherwise any StartAbility is used, and an ambiguous name throws
                            // into the catch.
                            var sa = capturedType.GetMethod("StartAbility", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { captured.GetType() }, null)
                                  ?? capturedType.GetMethod("StartAbility", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            sa?.Invoke(capturedInst, new object[] { captured });
                        }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    }));
                }

                // The accessible gem list becomes the core's active screen. The count spoken is
                // the number of items added, and null entries are skipped.
                s_core.SetActiveScreen(screen);
                s_core.Output("Gems. " + screen.ItemCount + " loaded. Enter starts targeting; then arrow to a country and press Enter to deploy. Backspace returns.", SpeechPriority.UI, interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Maps an ability type value to a playable name.</summary>
        static string AbilityName(int abilityType)
        {
            // Types outside the listed cases are spoken as "Ability" followed by the number.
            switch (abilityType)
            {
                case 0: return "Bio Hazard";
                case 1: return "Cure Sabotage";
                case 2: return "Cure Investment";
                case 23: return "Drone Strike";
                default: return "Ability " + abilityType;
            }
        }

        /// <summary>Speaks the upgrade panel's tech (name, cost, locked state, description),
        /// once per tech.</summary>
        public static void OnUpgradePanel(MonoBehaviour panel, MonoBehaviour hex, object tech, object disease)
        {
            // Speaks the tech once per panel appearance, with locked state and unlock hint.
            if (s_core == null || tech == null) return;
            // Repeats are compared by reference. The field is set before the try, so a tech whose
            // read fails is not retried until a different tech appears.
            if (tech == s_lastUpgradeTech) return;
            s_lastUpgradeTech = tech;
            try
            {
                string name = ReadStringField(tech, "name") ?? "Tech";
                int cost = ReadIntField(tech, "cost");
                string desc = ReadStringField(tech, "description");
                // The locked flag comes from the hex, not the tech. A missing hex or field counts
                // as unlocked.
                bool locked = ReadBoolField(hex, "padlocked");
                var sb = new System.Text.StringBuilder();
                sb.Append(name);
                if (cost > 0) { sb.Append(", "); sb.Append(cost); sb.Append(" DNA"); }
                if (locked) sb.Append(", locked");
                if (!string.IsNullOrEmpty(desc)) { sb.Append(". "); sb.Append(desc); }
                // Locked panels also read the panel's own label (unlock hint).
                string popupText = ReadLabel(panel) ?? "";
                // The panel's first active label is appended only for locked techs, and only when
                // its text is not already in the sentence. Example: "X, 10 DNA, locked. Desc.
                // Hint".
                if (locked && !string.IsNullOrEmpty(popupText) && !sb.ToString().Contains(popupText))
                { sb.Append(". "); sb.Append(popupText); }
                s_core.Output(sb.ToString(), SpeechPriority.UI, key: "upgrade-panel", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Speaks the world-map context country once per change.
        /// </summary>
        static object s_lastContextCountry;

        public static void OnCountryContext(MonoBehaviour screen, object country)
        {
            if (s_core == null) return;
            // Null counts as a state too. Moving from a country to no country says "World
            // context." once.
            if (country == s_lastContextCountry) return;
            s_lastContextCountry = country;
            try
            {
                if (country == null) { s_core.Output("World context.", SpeechPriority.UI, key: "country-context", interrupt: true); return; }
                // Uses the country's name field directly, without localisation, and "Country" when
                // it is missing.
                string name = ReadStringField(country, "name") ?? "Country";
                s_core.Output(name + ".", SpeechPriority.UI, key: "country-context", interrupt: true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// A news item received during this session, kept in a bounded buffer so a binder
        /// can render the recent news on demand.
        /// </summary>
        public sealed class NewsEntry
        {
            /// <summary>
            /// Resolved text of the news item, or "News update" when it could not be resolved.
            /// </summary>
            public string Text;
            /// <summary>
            /// Game day at receipt, or 0 when no day had been seen yet.
            /// </summary>
            public int Day;
            /// <summary>
            /// Receipt time in UTC.
            /// </summary>
            public DateTime WallClock;
        }

        /// <summary>
        /// Upper bound on retained news entries. Older entries are dropped first.
        /// </summary>
        const int NEWS_BUFFER_MAX = 200;
        /// <summary>
        /// Newest entries are at the front. Every access takes a lock on the list itself.
        /// </summary>
        static readonly LinkedList<NewsEntry> s_newsBuffer = new LinkedList<NewsEntry>();

        /// <summary>
        /// Returns a copy made under the lock, newest first, so callers can enumerate it without
        /// holding the lock.
        /// </summary>
        public static IReadOnlyCollection<NewsEntry> GetRecentNews()
        {
            lock (s_newsBuffer)
            {
                return new List<NewsEntry>(s_newsBuffer);
            }
        }

        public static void OnNewsItem(object newsItem)
        {
            if (s_core == null || newsItem == null) return;
            try
            {
                // A news item whose text cannot be resolved is still recorded, as "News update".
                string text = ResolveNewsText(newsItem) ?? "News update";
                lock (s_newsBuffer)
                {
                    // Added at the front, with day 0 standing in for "no day seen yet".
                    s_newsBuffer.AddFirst(new NewsEntry
                    {
                        Text = text,
                        Day = s_lastDay == int.MinValue ? 0 : s_lastDay,
                        WallClock = DateTime.UtcNow,
                    });
                    // Trims from the back, so the oldest entries go first once the buffer passes
                    // 200.
                    while (s_newsBuffer.Count > NEWS_BUFFER_MAX)
                        s_newsBuffer.RemoveLast();
                }
                // The buffer line gets a "Day N: " prefix when the day is known.
                Notifications.Add(BufferKind.News, (s_lastDay == int.MinValue ? "" : "Day " + s_lastDay + ": ") + text);
                // The ticker is only spoken when enabled in config; the buffer always collects it.
                if (s_core.Config.AnnounceNewsTicker)
                {
                    s_core.Output("News: " + text + ".", SpeechPriority.Ambient, key: "news-ticker");
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Resolves a news item to readable text through
        /// CLocalisationManager.GetParameterisedText, preferring the non-array overload.
        /// </summary>
        static string ResolveNewsText(object newsItem)
        {
            // Tries the game's localisation through reflection. On any failure it logs a reason
            // and returns null.
            string reason = null;
            try
            {
                var newsType = newsItem.GetType();

                // Reads the item's "news" field, and the "disease" and "country" properties used
                // as parameters. Missing properties give null parameters.
                var newsField = newsType.GetField("news", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object nsObj = newsField?.GetValue(newsItem);
                if (nsObj == null)
                {
                    reason = "news field null";
                }
                else
                {
                    var diseaseProp = newsType.GetProperty("disease", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    object diseaseObj = diseaseProp?.GetValue(newsItem, null);
                    var countryProp = newsType.GetProperty("country", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    object countryObj = countryProp?.GetValue(newsItem, null);

                    var locType = FindType("CLocalisationManager");
                    if (locType == null)
                    {
                        reason = "CLocalisationManager not found";
                    }
                    else
                    {
                        // First pass: a three-parameter overload whose second parameter is not an
                        // array. This one takes the disease and country directly.
                        MethodInfo pickM = null;
                        foreach (var m in locType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (m.Name != "GetParameterisedText") continue;
                            var pp = m.GetParameters();
                            if (pp.Length != 3) continue;
                            if (pp[1].ParameterType.IsArray) continue;
                            pickM = m;
                            break;
                        }
                        if (pickM == null)
                        {
                            // Second pass: takes the first three-parameter overload and assumes
                            // its last two parameters are arrays. Each value is wrapped in a
                            // one-element array, or an empty one when null.
                            foreach (var m in locType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                            {
                                if (m.Name != "GetParameterisedText") continue;
                                var pp = m.GetParameters();
                                if (pp.Length != 3) continue;
                                pickM = m;
                                var disArr = Array.CreateInstance(pp[1].ParameterType.GetElementType(), diseaseObj != null ? 1 : 0);
                                if (diseaseObj != null) disArr.SetValue(diseaseObj, 0);
                                var couArr  = Array.CreateInstance(pp[2].ParameterType.GetElementType(), countryObj != null ? 1 : 0);
                                if (countryObj  != null) couArr.SetValue(countryObj, 0);
                                string sres = pickM.Invoke(null, new object[] { nsObj, disArr, couArr }) as string;
                                return PostProcess(sres, diseaseObj, countryObj, locType);
                            }
                            reason = "no GetParameterisedText overload found";
                        }
                        else
                        {
                            string res = pickM.Invoke(null, new object[] { nsObj, diseaseObj, countryObj }) as string;
                            return PostProcess(res, diseaseObj, countryObj, locType);
                        }
                    }
                }
            }
            catch (Exception ex) { reason = "exception: " + ex.Message; }

            // Reached on every failure path. The caller then uses its fallback text.
            PIALog.Info("ResolveNewsText failed: " + (reason ?? "<unknown>"));
            return null;
        }

        /// <summary>
        /// Fills the placeholders that remain in the localised text. A null or empty input gives
        /// null.
        /// </summary>
        static string PostProcess(string text, object disease, object country, Type locType)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // %C becomes the country's name, localised when possible. Example: "Riots in %C" with
            // a country whose localised name is "X" gives "Riots in X".
            if (country != null && text.Contains("%C"))
            {
                string cname = country.GetType().GetField("name", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(country) as string;
                if (!string.IsNullOrEmpty(cname))
                {
                    string localised = ResolveLocalisedText(locType, cname) ?? cname;
                    text = text.Replace("%C", localised);
                }
            }
            // %D becomes the disease's raw name field, without localisation.
            if (disease != null && text.Contains("%D"))
            {
                string dname = disease.GetType().GetField("name", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(disease) as string;
                if (!string.IsNullOrEmpty(dname)) text = text.Replace("%D", dname);
            }

            // Remove the leftover %E marker.
            if (text.Contains("%E")) text = text.Replace("%E", "");
            return text;
        }

        /// <summary>
        /// Session cache for LocaliseGameKey.
        /// </summary>
        static readonly Dictionary<string, string> s_locCache = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Resolves a raw game localisation key to its player-facing string, with a session
        /// cache. Returns null when nothing resolves.
        /// </summary>
        public static string LocaliseGameKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // Failed lookups are cached as null too, so a key that missed once returns null for
            // the rest of the session without another lookup.
            if (s_locCache.TryGetValue(key, out string cached)) return cached;
            string result = null;
            // Any exception during lookup gives null, and that null is cached.
            try { result = ResolveLocalisedText(FindType("CLocalisationManager"), key); }
            catch { result = null; }
            s_locCache[key] = result;
            return result;
        }

        /// <summary>
        /// Uses the first public static GetText whose first parameter is a string. Extra parameters
        /// receive default values: zero or false for value types, null otherwise.
        /// </summary>
        static string ResolveLocalisedText(Type locType, string key)
        {
            try
            {
                // A null type throws here and lands in the catch, which gives null.
                foreach (var m in locType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "GetText") continue;
                    var pp = m.GetParameters();
                    if (pp.Length >= 1 && pp[0].ParameterType == typeof(string))
                    {
                        var args = new object[pp.Length];
                        args[0] = key;
                        for (int i = 1; i < pp.Length; i++)
                        {
                            args[i] = pp[i].ParameterType.IsValueType ? Activator.CreateInstance(pp[i].ParameterType) : null;
                        }
                        return m.Invoke(null, args) as string;
                    }
                }
            }
            catch { /* ignore */ }
            return null;
        }

        /// <summary>
        /// Cached type lookup by simple name.
        /// </summary>
        static readonly Dictionary<string, Type> s_findTypeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

        static Type FindType(string name)
        {
            // Misses are cached as null too, so a type that is missing at the first lookup stays
            // missing for the session.
            if (s_findTypeCache.TryGetValue(name, out Type cached)) return cached;
            Type result = FindTypeUncached(name);
            s_findTypeCache[name] = result;
            return result;
        }

        /// <summary>
        /// Same scan as FindLoadedType. It returns the first match in assembly order, and partially
        /// loadable assemblies still contribute their loaded types.
        /// </summary>
        static Type FindTypeUncached(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException rtle) { types = rtle.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (var t in types) if (t != null && t.Name == name) return t;
            }
            return null;
        }

        /// <summary>
        /// Pops the DNA bubble and every bonus bubble on CInterfaceManager by invoking each
        /// bubble's OnMouseDown. Returns the number of bubbles popped.
        /// </summary>
        public static int PopAllDnaBubbles()
        {
            // Pops the user's DNA bubble and every bonus bubble on the interface manager's
            // singleton, and returns how many OnMouseDown calls succeeded.
            try
            {
                Type imt = FindType("CInterfaceManager");
                if (imt == null) return 0;
                var instField = imt.GetField("instance", BindingFlags.Static | BindingFlags.Public);
                object inst = instField?.GetValue(null);
                if (inst == null) return 0;

                int popped = 0;

                // DNA: mpUserBubble field on CInterfaceManager
                var bubbleField = imt.GetField("mpUserBubble", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object bubble = bubbleField?.GetValue(inst);
                // The user bubble counts as popped when it exists and its OnMouseDown ran without
                // throwing.
                if (TryPopBubble(bubble)) popped++;

                // Bonus bubbles: mpBonuses list
                var bonusField = imt.GetField("mpBonuses", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object bl = bonusField?.GetValue(inst);
                if (bl is System.Collections.IList list)
                {
                    // Snapshot before popping so the iteration is stable
                    var snapshot = new List<object>();
                    // The list is copied first, because popping can remove items from the live
                    // list while it is being walked.
                    foreach (var item in list) snapshot.Add(item);
                    foreach (var item in snapshot)
                    {
                        if (TryPopBubble(item)) popped++;
                    }
                }

                return popped;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Auto-collect flag. While it is on, OnBonusIconSpawned schedules pops instead of
        /// announcing bubbles.
        /// </summary>
        static bool s_autoPopBubbles;

        /// <summary>True when bonus bubbles are collected automatically instead of announced.</summary>
        public static bool AutoPopEnabled => s_autoPopBubbles;

        /// <summary>Toggles automatic collection of bonus bubbles. Turning it on pops the
        /// bubbles already on screen and speaks the current DNA.</summary>
        public static void ToggleAutoPopBubbles()
        {
            // Flipped before the try, so the mode changes even if the speech below fails.
            s_autoPopBubbles = !s_autoPopBubbles;
            try
            {
                if (s_autoPopBubbles)
                {
                    // Turning the mode on clears bonus bubbles already on screen. The user DNA
                    // bubble is not popped here.
                    int popped = PopBonusBubbles();
                    int dna = ReadPlayerDnaPoints();
                    // A DNA value of -1 means it could not be read, and the count is then left out
                    // of the message.
                    string dnaSuffix = dna >= 0 ? ". " + dna + " DNA" : "";
                    s_core?.Speech?.Speak("Auto-collect bubbles on" + dnaSuffix,
                        SpeechPriority.UI, interrupt: true);
                }
                else
                {
                    s_core?.Speech?.Speak("Auto-collect bubbles off. Press F1 to pop.",
                        SpeechPriority.UI, interrupt: true);
                }
                PIALog.Info("Auto-pop bubbles -> " + s_autoPopBubbles);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Pops every bubble in CInterfaceManager.mpBonuses via OnMouseDown.
        /// Returns the number of bubbles popped.
        /// </summary>
        public static int PopBonusBubbles()
        {
            try
            {
                // Only the bonus list is popped here, unlike PopAllDnaBubbles, which also pops the
                // user bubble.
                Type imt = FindType("CInterfaceManager");
                var instField = imt?.GetField("instance", BindingFlags.Static | BindingFlags.Public);
                object inst = instField?.GetValue(null);
                if (inst == null) return 0;
                int popped = 0;

                var bonusField = imt.GetField("mpBonuses", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object bl = bonusField?.GetValue(inst);
                if (bl is System.Collections.IList list)
                {
                    var snapshot = new List<object>();
                    foreach (var item in list) snapshot.Add(item);
                    foreach (var item in snapshot)
                    {
                        if (TryPopBubble(item)) popped++;
                    }
                }
                return popped;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return 0;
            }
        }

        /// <summary>
        /// True while an auto-collect pass is queued. Further spawns in that window join the queued
        /// pass instead of scheduling another.
        /// </summary>
        static bool s_autoPopPending;
        static DateTime s_lastBubbleAnnounceAt = DateTime.MinValue;
        /// <summary>
        /// Ids of bubbles already announced. A lock guards it, and it is cleared once it passes
        /// 4096 entries.
        /// </summary>
        static readonly HashSet<int> s_announcedBubbleIds = new HashSet<int>();

        static void AutoCollectBubbles()
        {
            // The flag is cleared before popping, so a bubble that spawns during the pass
            // schedules a fresh one.
            s_autoPopPending = false;
            try { PopBonusBubbles(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        static int ReadPlayerDnaPoints()
        {
            try
            {
                object disease = TryGetLocalPlayerDisease();
                if (disease == null) return -1;
                // Reads evoPoints, then evo_points, from the local player's disease. It returns -1
                // when there is no disease, no such property, or any exception.
                var prop = disease.GetType().GetProperty("evoPoints", BindingFlags.Public | BindingFlags.Instance)
                       ?? disease.GetType().GetProperty("evo_points", BindingFlags.Public | BindingFlags.Instance);
                return prop != null ? Convert.ToInt32(prop.GetValue(disease, null)) : -1;
            }
            catch { return -1; }
        }

        /// <summary>Invokes OnMouseDown on a bubble object via reflection.</summary>
        static bool TryPopBubble(object bubble)
        {
            if (bubble == null) return false;
            try
            {
                // Clicks the bubble by invoking its OnMouseDown, whatever its visibility. A
                // missing method or a throw reports false.
                var mi = bubble.GetType().GetMethod("OnMouseDown",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (mi == null) return false;
                mi.Invoke(bubble, null);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Called when the game spawns a bonus icon. In auto-collect mode schedules a pop;
        /// otherwise speaks the bubble's type and country once per bubble id, for the local
        /// player's disease only.
        /// </summary>
        public static void OnBonusIconSpawned(MonoBehaviour world, object bonusIcon)
        {
            if (s_core == null || bonusIcon == null) return;
            try
            {
                // In auto mode the first spawn queues a pop 0.1 s of unscaled time later. Example:
                // three bubbles spawning within that window are all collected by one
                // PopBonusBubbles call.
                if (s_autoPopBubbles)
                {
                    if (!s_autoPopPending)
                    {
                        s_autoPopPending = true;
                        RunAfterDelay(0.1f, AutoCollectBubbles);
                    }
                    return;
                }

                var cfg = s_core.Config;
                // A missing config does not block announcements. Only an explicit false setting
                // does.
                if (cfg != null && !cfg.AnnounceBubbles) return;

                var t = bonusIcon.GetType();
                // Zero means "no id", and such bubbles bypass the dedupe below.
                int id = 0;
                try
                {
                    object vid = t.GetField("id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(bonusIcon);
                    if (vid != null) id = Convert.ToInt32(vid);
                }
                catch { /* no id — announce without dedupe */ }

                if (id != 0)
                {
                    lock (s_announcedBubbleIds)
                    {
                        if (s_announcedBubbleIds.Contains(id)) return;
                        // The id is recorded before the type and ownership checks, so a skipped
                        // bubble is not considered again. Once the set passes 4096 ids it is
                        // emptied, and an old id could then be spoken again.
                        s_announcedBubbleIds.Add(id);
                        // Bound memory over a long session.
                        if (s_announcedBubbleIds.Count > 4096) s_announcedBubbleIds.Clear();
                    }
                }

                // Skip bubbles that belong to another player's disease.
                object disease = t.GetField("disease", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(bonusIcon);
                var localDisease = TryGetLocalPlayerDisease();
                // A bubble is skipped only when both diseases are known and differ. A missing
                // value on either side lets it through.
                if (localDisease != null && disease != null && !ReferenceEquals(disease, localDisease))
                {
                    return;
                }

                // The bubble type is compared by its enum name text.
                string typeName = SafeEnumName(t.GetField("type", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(bonusIcon));
                object country = t.GetField("country", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(bonusIcon);
                string countryName = ResolveCountryName(country);
                if (string.IsNullOrEmpty(countryName)) countryName = "an unknown country";

                string phrase = FormatBubblePhrase(typeName, countryName);
                // Types that FormatBubblePhrase maps to null stay silent and are not buffered.
                if (phrase == null) return;

                DateTime now = DateTime.UtcNow;
                s_lastBubbleAnnounceAt = now;

                // The key combines country and type, so different bubble kinds or places get
                // different speech keys.
                var key = "bubble:" + countryName + ":" + typeName;
                // Nuke warnings use Critical priority. All other bubbles use Gameplay.
                var pri = typeName == "NUKE" ? SpeechPriority.Critical : SpeechPriority.Gameplay;
                s_core.Output(phrase, pri, key: key);
                Notifications.Add(BufferKind.Bubbles, phrase);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        static string FormatBubblePhrase(string typeName, string country)
        {
            // Maps a bubble type name to a sentence about the given country. Any type not listed
            // returns null.
            switch (typeName)
            {
                case "DNA":                    return "DNA bubble in " + country + ", press F1 to pop";
                case "INFECT":                 return "Infection bubble in " + country;
                case "DEATH":                  return "Death bubble in " + country;
                case "NEURAX":                 return "Neurax worm egg in " + country;
                case "NECROA":                 return "Necroa zombie outbreak in " + country;
                case "APE_COLONY":             return "Ape colony in " + country;
                case "CASTLE":                 return "Shadow plague castle in " + country;
                case "CRYSTAL":                return "Power crystal in " + country;
                case "CURE":                   return "Cure intel bubble in " + country;
                case "DEADBUBBLE_FOR_CURE":    return "Body recovered for cure research in " + country;
                case "DISEASE_ORIGIN_COUNTRY": return "Origin bubble appeared in " + country;
                case "NEXUS_FOUND":            return "Nexus found in " + country;
                case "NEXUS_DNA":              return "Nexus DNA bubble in " + country;
                case "NUKE":                   return "Nuke launch warning, target " + country;
                // Tutorial and closure bubbles are not announced.
                case "TUTORIAL":               return null;
                case "AIRPORT_CLOSED":         return null;
                case "PORT_CLOSED":            return null;
                case "BORDER_CLOSED":          return null;
                default:                       return null; // unknown type — silent
            }
        }

        /// <summary>Reaches the live disease through CGameManager.game.GetMyDisease().</summary>
        static object TryGetLocalPlayerDisease()
        {
            // Follows CGameManager.game and calls its parameterless GetMyDisease. Any missing link
            // or exception gives null.
            try
            {
                var gmType = FindType("CGameManager");
                if (gmType == null) return null;
                var gameField = gmType.GetField("game", BindingFlags.Static | BindingFlags.Public);
                object game = gameField?.GetValue(null);
                if (game == null) return null;
                var mi = game.GetType().GetMethod("GetMyDisease",
                    BindingFlags.Instance | BindingFlags.Public);
                return mi?.Invoke(game, null);
            }
            catch { return null; }
        }

        /// <summary>Resolves a country instance to its localised display name, falling back to
        /// its canonical name.</summary>
        static string ResolveCountryName(object country)
        {
            // Returns the localised name when GetText yields one, else the canonical public name
            // field. A null country, an empty name or an exception gives null.
            if (country == null) return null;
            try
            {
                string canonical = country.GetType().GetField("name", BindingFlags.Instance | BindingFlags.Public)?.GetValue(country) as string;
                if (string.IsNullOrEmpty(canonical)) return null;
                var locType = FindType("CLocalisationManager");
                if (locType == null) return canonical;
                string localised = ResolveLocalisedText(locType, canonical);
                return string.IsNullOrEmpty(localised) ? canonical : localised;
            }
            catch { return null; }
        }

        /// <summary>Safe enum-to-string.</summary>
        static string SafeEnumName(object enumVal)
        {
            // Null in, null out. A throwing ToString also gives null.
            if (enumVal == null) return null;
            try { return enumVal.ToString(); } catch { return null; }
        }

        /// <summary>Called when a screen switches tab; refreshes the active binder so it reads
        /// the new tab.</summary>
        public static void OnTabSwitched(MonoBehaviour screen)
        {
            // Needs the core, like the other hooks.
            if (s_core == null) return;
            try
            {
                // Only the active binder is refreshed. Overlay binders on the stack are not.
                s_activeBinder?.Refresh();
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Safe int field reader. Returns 0 on any miss.</summary>
        static int ReadIntField(object obj, string name)
        {
            // A null object, a missing field, a null value or a failed conversion all give 0.
            // Convert.ToInt32 rounds floating values to the nearest even integer.
            if (obj == null) return 0;
            try
            {
                var f = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) return 0;
                return Convert.ToInt32(f.GetValue(obj));
            }
            catch { return 0; }
        }

        /// <summary>Safe string field reader. Returns null on any miss.</summary>
        static string ReadStringField(object obj, string name)
        {
            // Returns null for a null object, a missing field, a non-string value or any
            // exception.
            if (obj == null) return null;
            try
            {
                var f = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                return f?.GetValue(obj) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// Speaks a focused game item's label when no binder is bound to its screen.
        /// </summary>
        public static void OnFocusGameItem(MonoBehaviour screen, MonoBehaviour focused)
        {
            if (s_core == null || focused == null) return;
            try
            {
                // Defer to the binder when one is bound to this screen.
                if (s_activeBinder != null && ReferenceEquals(s_activeInstance, screen)) { return; }
                string label = ReadLabel(focused) ?? focused.GetType().Name;
                // The item speaks ", locked" only when it has a true "locked" field.
                string state = ReadBoolField(focused, "locked") ? ", locked" : "";
                s_core.Output(label + state + ".", SpeechPriority.UI, key: "focus-item");
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>Joins the non-empty parts with ". ".</summary>
        static string JoinNonEmpty(params string[] parts)
        {
            // Example: ("A", "", "B") gives "A. B". With every part empty the result is an empty
            // string, not null.
            var sb = new System.Text.StringBuilder();
            foreach (var p in parts)
            {
                if (string.IsNullOrEmpty(p)) continue;
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(p);
            }
            return sb.ToString();
        }

        /// <summary>Walks a MonoBehaviour's transform tree looking for the first active
        /// UILabel with text and returns that text trimmed.</summary>
        static string ReadLabel(MonoBehaviour mb)
        {
            // A null argument throws on its transform and is caught, which gives null.
            try
            {
                var stack = new Stack<Transform>();
                stack.Push(mb.transform);
                while (stack.Count > 0)
                {
                    var cur = stack.Pop();
                    // Inactive subtrees are skipped entirely. The first active UILabel with text
                    // in depth-first order wins, and children are visited last-to-first.
                    if (!cur.gameObject.activeInHierarchy) continue;

                    foreach (var comp in cur.GetComponents<Component>())
                    {
                        if (comp == null || comp.GetType().Name != "UILabel") continue;
                        var prop = comp.GetType().GetProperty("text")?.GetValue(comp, null) as string;
                        if (!string.IsNullOrEmpty(prop)) return prop.Trim();
                    }

                    for (int i = 0; i < cur.childCount; i++) stack.Push(cur.GetChild(i));
                }
            }
            catch { /* ignore */ }
            return null;
        }

        /// <summary>
        /// Returns the field's value converted to bool. A missing field, a null object or a failed
        /// conversion gives false.
        /// </summary>
        static bool ReadBoolField(MonoBehaviour mb, string name)
        {
            try
            {
                var f = mb.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) return false;
                return Convert.ToBoolean(f.GetValue(mb));
            }
            catch { return false; }
        }

        public static void Output(string text, bool interrupt = false)
        {
            if (s_core == null) return;
            // An interrupting call is spoken at Critical priority, and any other call at UI
            // priority.
            try { s_core.Output(text, interrupt ? SpeechPriority.Critical : SpeechPriority.UI, interrupt: interrupt); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Exposes the core for other components. It is null until Initialize has built it.
        /// </summary>
        public static AccessibilityCore Core => s_core;

        /// <summary>
        /// Converts a screen type name to human-readable speech, e.g.
        /// 'CPauseScreen' → 'Pause'.
        /// </summary>
        static string HumanizeScreenName(string name)
        {
            // Example: "CPauseScreen" becomes "Pause", and "CHUDScreen" becomes "HUD". Any leading
            // C is removed, then a trailing SubScreen or Screen.
            if (string.IsNullOrEmpty(name)) return name;
            string s = name;
            // Strip leading C
            if (s.StartsWith("C")) s = s.Substring(1);
            // Strip trailing SubScreen / Screen
            if (s.EndsWith("SubScreen")) s = s.Substring(0, s.Length - "SubScreen".Length);
            else if (s.EndsWith("Screen")) s = s.Substring(0, s.Length - "Screen".Length);
            // Insert spaces before capitals
            var sb = new System.Text.StringBuilder(s.Length + 4);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A space goes in only where an uppercase letter follows a non-uppercase one, so
                // runs of capitals such as HUD stay together.
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Walks a screen's visible subtree and joins the text of every active UILabel.
        /// Used for splash / loading screens that lack a binder.
        /// </summary>
        static string ReadVisibleLabels(Transform root)
        {
            // Collects every active UILabel in the subtree, not just the first. An unreadable
            // label is skipped and the rest are still read.
            if (root == null) return null;
            var sb = new System.Text.StringBuilder();
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var cur = stack.Pop();
                if (!cur.gameObject.activeInHierarchy) continue;

                foreach (var comp in cur.GetComponents<Component>())
                {
                    if (comp == null || comp.GetType().Name != "UILabel") continue;
                    try
                    {
                        var prop = comp.GetType().GetProperty("text")?.GetValue(comp, null) as string;
                        if (string.IsNullOrEmpty(prop)) continue;
                        prop = prop.Trim();
                        // Trimmed texts shorter than two characters are dropped, so single glyphs
                        // are not read aloud.
                        if (prop.Length < 2) continue; // skip single glyphs
                        if (sb.Length > 0) sb.Append(". ");
                        sb.Append(prop);
                    }
                    catch { /* ignore; this label was unreadable */ }
                }

                for (int i = 0; i < cur.childCount; i++) stack.Push(cur.GetChild(i));
            }
            // Null when no usable label is found, so callers can test with IsNullOrEmpty and stay
            // silent.
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
