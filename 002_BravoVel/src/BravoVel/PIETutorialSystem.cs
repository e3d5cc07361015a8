using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BravoVel.Tutorial;
using UnityEngine;

namespace BravoVel
{
    /// <summary>
    /// The game's tutorial driver. A module started by CheckModule shows its popups one after the
    /// other; OK (or a timeout) moves to the next popup, and game code calls UpdateTutorial when the
    /// player has done what an Action module asks. A finished module is saved as complete, its
    /// listeners are told, and a LinkType.Next module starts the module after it in the data file.
    /// </summary>
    public class PIETutorialSystem : TutorialSystem
    {
        private const string TutorialPath = "Data/Tutorials/TutorialXMLData.xml";
        private const string CureTutorialPath = "Data/Tutorials/CureTutorialXMLData.xml";

        [SerializeField] private TutorialPopupOverlay standardPopup;
        [SerializeField] private TutorialPopupOverlay majorPopup;
        [SerializeField] private TutorialPopupOverlay curePopup;

        private Module currentModule;
        private int popupIndex;
        private TutorialPopupOverlay shownPopup;
        private float dismissTime = -1f;
        private bool tutorialGameEnded;
        private bool updatePending;

        /// <summary>
        /// Set when a tutorial game ends; the game setup screens then run the difficulty and gene
        /// tutorials once and clear it. Kept in PlayerPrefs so it survives a restart.
        /// </summary>
        public bool JustPlayedTutorial
        {
            get { return PlayerPrefs.GetInt("JustPlayedTutorial", 0) == 1; }
            set { PlayerPrefs.SetInt("JustPlayedTutorial", value ? 1 : 0); }
        }

        /// <summary>Whether the last tutorial game was won.</summary>
        public bool DidWinTutorial
        {
            get { return PlayerPrefs.GetInt("DidWinTutorial", 0) == 1; }
            private set { PlayerPrefs.SetInt("DidWinTutorial", value ? 1 : 0); }
        }

        public bool CompletedDifficultyTutorial
        {
            get { return PlayerPrefs.GetInt("CompletedDifficultyTutorial", 0) == 1; }
            set { PlayerPrefs.SetInt("CompletedDifficultyTutorial", value ? 1 : 0); }
        }

        public bool CompletedGeneTutorial
        {
            get { return PlayerPrefs.GetInt("CompletedGeneTutorial", 0) == 1; }
            set { PlayerPrefs.SetInt("CompletedGeneTutorial", value ? 1 : 0); }
        }

        /// <summary>
        /// Replaces the base Awake (the most derived one is the one called), so the listener list is
        /// made here too. Instance is set at once so listeners can register from their own Awake.
        /// </summary>
        private void Awake()
        {
            tutorialInterfaces = new List<ITutorial>();
            Instance = this;
        }

        /// <summary>
        /// The data is read in Start, once every Awake has run and the resources are available.
        /// </summary>
        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Marks the end of a tutorial game for the setup screens, and closes a popup whose
        /// DismissTimeout has run out.
        /// </summary>
        private void Update()
        {
            if (!tutorialGameEnded && CGameManager.gameType == IGame.GameType.Tutorial && CGameManager.game != null
                && World.instance != null && World.instance.gameEnded)
            {
                // Whatever was showing is over with the game, and no section stays current, so the
                // setup screens' modules can start.
                tutorialGameEnded = true;
                dismissTime = -1f;
                HidePopup();
                currentModule = null;
                currentModuleName = string.Empty;
                currentModuleSectionName = string.Empty;
                DidWinTutorial = World.instance.gameWon;
                JustPlayedTutorial = true;
                CompletedDifficultyTutorial = false;
                CompletedGeneTutorial = false;
            }

            if (dismissTime >= 0f && Time.realtimeSinceStartup >= dismissTime)
            {
                dismissTime = -1f;
                StartCoroutine(UpdateTutorial());
            }
        }

        /// <summary>
        /// The base reads the data file without checking it exists; a game mode whose tutorial data
        /// is not shipped runs with no modules and tutorials off instead.
        /// </summary>
        protected override void Initialize()
        {
            string path = CGameManager.IsCureGame ? CureTutorialPath : TutorialPath;
            if (EncodedResources.instance == null || EncodedResources.Load(path) == null)
            {
                Debug.LogError("No tutorial data at " + path);
                modules = new Dictionary<string, Module>();
                TutorialState = 0;
                currentModuleName = string.Empty;
                currentModuleSectionName = string.Empty;
                return;
            }
            base.Initialize();
        }

        protected override void OnModuleUpdate(Module module)
        {
            // A module started over another one replaces it on screen.
            dismissTime = -1f;
            HidePopup();
            base.OnModuleUpdate(module);
            currentModule = module;
            popupIndex = 0;
            ShowPopup();
        }

        /// <summary>
        /// Moves the current module on by one popup, completing it after its last one. It waits a
        /// frame first, so the click or screen change that called it finishes before the next
        /// popup shows.
        /// </summary>
        public IEnumerator UpdateTutorial()
        {
            // Two calls in one frame (a click that is also the awaited action) move on once.
            if (updatePending)
            {
                yield break;
            }
            updatePending = true;
            yield return null;
            updatePending = false;
            if (currentModule == null || currentModule.Name != currentModuleName)
            {
                yield break;
            }

            dismissTime = -1f;
            HidePopup();
            popupIndex++;
            if (currentModule.Popup != null && popupIndex < currentModule.Popup.Count)
            {
                ShowPopup();
            }
            else
            {
                CompleteCurrentModule();
            }
        }

        /// <summary>
        /// Called when a game starts from the menu, after a load and on leaving a game. Any popup is
        /// closed, a chain left part way is rewound to its First module, and the data is read again
        /// for the coming game. Starting a tutorial game turns tutorials on with every module fresh.
        /// </summary>
        public override void ResetAndRewind()
        {
            StopAllCoroutines();
            updatePending = false;
            dismissTime = -1f;
            HidePopup();
            RewindChain();
            currentModule = null;
            popupIndex = 0;
            tutorialGameEnded = false;

            StandaloneTutorialMode = CGameManager.game == null
                && (CGameManager.gameType == IGame.GameType.Tutorial || CGameManager.gameType == IGame.GameType.CureTutorial);
            Initialize();
        }

        private void ShowPopup()
        {
            Popup popup = currentModule.Popup != null && popupIndex < currentModule.Popup.Count ? currentModule.Popup[popupIndex] : null;
            if (popup == null)
            {
                // A module without popups only waits for UpdateTutorial.
                return;
            }

            TutorialPopupOverlay overlay = GetOverlay(popup.PopupType);
            bool waitsForAction = currentModule.Type == ModuleType.Action && popupIndex == currentModule.Popup.Count - 1;
            if (overlay == null)
            {
                // Nothing can show the popup, so it counts as read; an Action module still waits.
                Debug.LogWarning("No overlay for tutorial popup " + currentModule.Name + " (" + popup.PopupType + ")");
                if (!waitsForAction)
                {
                    StartCoroutine(UpdateTutorial());
                }
                return;
            }

            Button button = popup.Buttons != null ? popup.Buttons.FirstOrDefault(b => b.ButtonType != ButtonType.Invalid) : null;
            ButtonType buttonType = waitsForAction ? ButtonType.Invalid : (button != null ? button.ButtonType : ButtonType.Ok);

            bool controller = CSteamControllerManager.instance != null && CSteamControllerManager.instance.controllerActive;
            string description = controller && !string.IsNullOrEmpty(popup.SCDescription) ? popup.SCDescription : popup.Description;

            overlay.SetTitle(CLocalisationManager.GetLocalisedText(popup.Title, currentModule.LocalisedDictionary));
            overlay.SetButtonState(buttonType != ButtonType.Invalid);
            if (buttonType != ButtonType.Invalid)
            {
                overlay.SetButtonTitle(CLocalisationManager.GetText(button != null && !string.IsNullOrEmpty(button.Description) ? button.Description : "OK"));
                overlay.RegisterClickCallbacks(buttonType == ButtonType.Skip ? (EventDelegate.Callback)OnSkipClicked : OnOkClicked);
            }
            else
            {
                // The last popup's OK must not run when this one is closed (the accessibility
                // layer's Enter clicks the button): the module waits for its action.
                overlay.RegisterClickCallbacks(() => { });
            }
            overlay.ButtonType = buttonType;
            overlay.SetActive(true);
            overlay.SetMessage(CLocalisationManager.GetLocalisedText(description, currentModule.LocalisedDictionary));
            if (waitsForAction)
            {
                overlay.PlayHighlight();
            }
            shownPopup = overlay;

            if (popup.DismissTimeout > 0)
            {
                dismissTime = Time.realtimeSinceStartup + popup.DismissTimeout;
            }
        }

        private TutorialPopupOverlay GetOverlay(PopupType type)
        {
            switch (type)
            {
                case PopupType.Major:
                    return majorPopup != null ? majorPopup : standardPopup;
                case PopupType.Cure:
                    return curePopup != null ? curePopup : standardPopup;
                default:
                    return standardPopup;
            }
        }

        private void HidePopup()
        {
            if (shownPopup != null)
            {
                Accessibility.AccessibilityMgr.OnTutorialPopupDismissed(shownPopup);
                shownPopup.SetActive(false);
                shownPopup = null;
            }
        }

        private void OnOkClicked()
        {
            StartCoroutine(UpdateTutorial());
        }

        private void OnSkipClicked()
        {
            HidePopup();
            currentModule = null;
            DisableTutorial();
        }

        /// <summary>
        /// Saves the module as done and tells the listeners; the section stays current, so modules
        /// checked without updateSection can follow. A linked module starts straight after.
        /// </summary>
        private void CompleteCurrentModule()
        {
            Module done = currentModule;
            currentModule = null;
            done.Complete = 1;
            PlayerPrefs.SetInt(done.Name, 1);
            currentModuleName = string.Empty;

            if (done.Achievement.HasValue)
            {
                CGameManager.AwardAchievement(done.Achievement.Value);
            }

            foreach (ITutorial listener in tutorialInterfaces.ToList())
            {
                listener.OnTutorialComplete(done);
            }

            // A listener may already have started another module.
            if (done.LinkType == LinkType.Next && string.IsNullOrEmpty(currentModuleName))
            {
                List<Module> ordered = modules.Values.ToList();
                int index = ordered.IndexOf(done);
                Module next = index >= 0 && index + 1 < ordered.Count ? ordered[index + 1] : null;
                if (next != null && PlayerPrefs.GetInt(next.Name, next.Complete) == 0)
                {
                    foreach (ITutorial listener in tutorialInterfaces.ToList())
                    {
                        listener.OnTutorialBegin(next);
                    }
                    OnModuleUpdate(next);
                    if (CureTutorialModulesPauseSimulation)
                    {
                        CGameManager.SetPaused(true, true);
                    }
                }
            }

            if (TutorialState == 1 && string.IsNullOrEmpty(currentModuleName))
            {
                Refresh();
            }
        }

        /// <summary>
        /// When a module is left unfinished, it and the Following modules before it back to the
        /// chain's First module are marked not done, so the whole chain plays again.
        /// </summary>
        private void RewindChain()
        {
            if (modules == null || string.IsNullOrEmpty(currentModuleName) || !modules.ContainsKey(currentModuleName))
            {
                return;
            }

            List<Module> ordered = modules.Values.ToList();
            for (int i = ordered.IndexOf(modules[currentModuleName]); i >= 0; i--)
            {
                ordered[i].Complete = 0;
                PlayerPrefs.SetInt(ordered[i].Name, 0);
                if (ordered[i].Order == ModuleOrder.First)
                {
                    break;
                }
            }
            currentModuleName = string.Empty;
        }
    }
}
