using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BravoVel;
using BravoVel.Tutorial;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// What the game's first scene holds, made in code as blank placeholders: the data, sound,
    /// language and options objects, the game's boot (missions, the simulation library's
    /// callbacks, the tutorial, the network and the local player, saves and scores), the action
    /// map, the interface manager, and the interface root with every screen, sub-screen and overlay
    /// the code looks up by name. Their Awake runs as they appear, in the order the code needs;
    /// their Start runs in the first frame, when CUIManager shows the main menu.
    /// </summary>
    public static class FirstScene
    {
        /// <summary>A sub-screen of a screen: its GameObject name, class, category, whether the
        /// screen shows it first, and (for setup steps) its place in the order.</summary>
        sealed class Sub
        {
            public string Name; public Type Type; public string Category = ""; public bool Initial; public int Index;
            public Action<MonoBehaviour> Set;
        }

        sealed class Screen
        {
            public string Name; public Type Type; public Sub[] Subs = new Sub[0];
            public Action<MonoBehaviour> Set;
        }

        static Sub S<T>(string name, string category = "", bool initial = false, int index = 0, Action<T> set = null) where T : IGameSubScreen =>
            new Sub { Name = name, Type = typeof(T), Category = category, Initial = initial, Index = index, Set = set == null ? null : m => set((T)m) };

        static Screen Sc<T>(string name, params Sub[] subs) where T : IGameScreen =>
            new Screen { Name = name, Type = typeof(T), Subs = subs };

        static Screen Sc<T>(string name, Action<T> set, params Sub[] subs) where T : IGameScreen =>
            new Screen { Name = name, Type = typeof(T), Subs = subs, Set = m => set((T)m) };

        // The main menu's pages: the start page (category "Start", shown first) and the pages it opens.
        static Sub[] MainMenuPages() => new[]
        {
            S<CMainStartSubScreen>("Main_Sub_Main", "Start", initial: true),
            S<CMainNewSubScreen>("Main_Sub_NewGame"),
            S<CMainLoadSubScreen>("Menu_Sub_Load"),
            S<MultiplayerGameModeScreen>("Main_Sub_Multi", set: m => m.quickMatch.group = m.coop.group = m.howToPlay.group = 6), // the mode page, one of its three entries on
            S<MultiplayerLobbyScreen>("MultiplayerLobby"),
            S<MultiplayerPrototypeScreen>("Main_Sub_MultiPrototype"),
            S<MultiplayerHowToPlaySubScreen>("Main_Sub_HowToPlay_MP"),
            S<StatsLeaderboardsSelectScreen>("Main_Sub_Stats_Select", set: s =>
            {
                Tab(s.leaderboards, s.leaderboards.name, CLocalisationManager.GetText("FE_Leaderboards"), 4);
                Tab(s.stats, s.stats.name, CLocalisationManager.GetText("FE_Stats"), 4);
            }),
            S<CMainScoresSubScreen>("Main_Sub_Highscore", set: s =>
            {
                s.modeList.transform.SetParent(s.modeParent.transform, false);
                // The filters list text keys, shown in the player's language.
                foreach (UIDropdownPopupList l in new[] { s.modeList, s.plagueList, s.curePlagueList, s.scenarioList, s.rankList, s.difficultyList })
                {
                    l.autoTranslate = true;
                    l.titleLabelTranslate = l.titleLabel.gameObject.AddComponent<UILabelAutotranslate>();
                }
            }),
            S<CMainStatsSubScreen>("Main_Sub_Statistics", set: StatsToggles),
            S<CMainAchievementsSubScreen>("Main_Sub_Achievements"),
            S<CMainOptionsSubScreen>("Main_Sub_Options", set: OptionsToggles),
            S<CMainAboutSubScreen>("Main_Sub_About"),
            S<CMainHelpSubScreen>("Main_Sub_Help"),
            S<CMainHowToPlaySubScreen>("Main_Sub_HowToPlay", set: HowToPlayPage),
            S<CMainCreditsSubScreen>("Menu_Sub_Credits", set: c => // the page's label templates, whose copies the credits binder reads
                (c.h1Element.name, c.h2Element.name, c.textElement.name) = ("CreditsH1", "CreditsH2", "CreditsText")),
            S<CMainPrivacySubScreen>("Menu_Sub_Licenses", set: p => PageLines(p, "licences")),
            S<CMainPrivacySubScreen>("Menu_Sub_Privacy", set: p => PageLines(p, "privacy")),
            S<CMainReportSubScreen>("Menu_Sub_ReportBug", set: ReportPage),
            S<CMainSubScreen>("Menu_Sub_Merchandise"),
            S<CMainSpeedSubScreen>("Menu_Sub_Speedrun", set: s =>
            {
                // A challenge button is its own toggle and button (the code reads both off the copy).
                s.diseaseTemplate.gameObject.AddComponent<UIToggle>().group = 5;
                s.diseaseTemplate.uiButton = s.diseaseTemplate.gameObject.AddComponent<UIButton>();
            }),
            S<CMainOfficialSubScreen>("Menu_Sub_Official"),
            S<CMainCustomSubScreen>("Menu_Sub_Custom", set: c =>
            {
                c.pageSize = 1; // one scenario a page, so the two served ones make two pages
                c.scenarioDetails.scrollPanel.verticalScrollBar = c.scenarioDetails.scrollPanel.gameObject.AddComponent<UIScrollBar>();
            }),
            S<CScenarioReportSubScreen>("Menu_Sub_ScenarioReport"),
        };

        /// <summary>The lines of a help page's text (Data/Help/name.txt), comments left out.</summary>
        static IEnumerable<string> HelpLines(string name)
        {
            string file = Path.Combine(Resources.RootPath, "Data", "Help", name + ".txt");
            if (!File.Exists(file)) return new string[0];
            return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
        }

        /// <summary>A page's text as one label a line in its table, and its Back button's caption.</summary>
        static void PageLines(CMainPrivacySubScreen page, string name)
        {
            int i = 0;
            foreach (string line in HelpLines(name))
                Child("Line" + i++, page.privacyPolicyTable.transform).AddComponent<UILabel>().text = line;
            Child("Label", page.buttonBack.transform).AddComponent<UILabel>().text = "Back";
        }

        /// <summary>How to play: its text in the scroll panel, and a button per "[Title]" section
        /// that scrolls to it.</summary>
        static void HowToPlayPage(CMainHowToPlaySubScreen h)
        {
            var lines = HelpLines("howtoplay").ToList();
            var titles = lines.Where(l => l.StartsWith("[") && l.EndsWith("]")).ToList();
            int i = 0;
            foreach (string line in lines)
            {
                bool title = titles.Contains(line);
                string text = title ? line.Substring(1, line.Length - 2) : line;
                Child("Line" + i, h.dragPanel.transform).AddComponent<UILabel>().text = text;
                if (title)
                {
                    GameObject button = Child("Section" + h.buttons.Count, h.transform);
                    h.buttons.Add(button.AddComponent<UIButton>());
                    Child("Label", button.transform).AddComponent<UILabel>().text = text;
                    h.locations.Add(titles.Count > 1 ? (float)i / (lines.Count - 1) : 0f);
                }
                i++;
            }
        }

        // A new game's setup steps, in the order Continue goes through them.
        static Sub[] SetupSteps(bool cure, bool outbreak)
        {
            var steps = new List<Sub>();
            int i = 0;
            if (outbreak)
            {
                steps.Add(S<CGSOutbreakSubScreen>("Outbreak", index: i++));
                steps.Add(S<CGSOutbreakLoadoutSubScreen>("Loadout", index: i++));
            }
            if (!outbreak) // an outbreak's mission picks the disease
                steps.Add(S<CGSDiseaseSubScreen>("DiseaseSelection", index: i++, set: d =>
            {
                d.isCureScreen = cure;
                LastChild(d.buttonTemplate.diseaseName.transform); // a card reads as its name
            }));
            if (cure) steps.Add(S<CGSDiseaseXSubScreen>("DiseaseX", index: i++));
            steps.Add(S<CGSGeneSubScreen>("Genes", index: i++, set: g => g.isCureUIElement = cure));
            steps.Add(S<CGSDifficultySubScreen>("Difficulty", index: i++, set: d =>
            {
                d.isCureUI = cure;
                for (int k = 0; k < d.buttons.Length; k++)
                {
                    d.buttons[k].difficulty = k;
                    Child("nameLabel", d.buttons[k].transform).AddComponent<UILabel>().text = CGameManager.GetDifficultyLocalisedString(k, false);
                }
            }));
            if (!cure) steps.Add(S<CGSNameSubScreen>("Name", index: i++));
            if (outbreak)
            {
                steps.Add(S<CGSOutbreakRewardsSubScreen>("Rewards", "rewards", index: 100));
                steps.Add(S<CGSOutbreakRewardsListSubScreen>("RewardsList", "rewards", index: 101));
            }
            return steps.ToArray();
        }

        static Sub[] HudPages(bool cure) => new[]
        {
            cure ? S<CHUDCureContextSubScreen>("contextSubScreen", "context", initial: true) : S<CHUDContextSubScreen>("contextSubScreen", "context", initial: true),
            S<CHUDAbilitySubScreen>("abilitySubscreen", "ability"),
            S<CHUDAbilitiesHelpSubScreen>("abilityHelpSubScreen", "popup"),
            S<CHUDGemSubScreen>("gemSubscreen", "gem"),
            S<CHUDGemsHelpSubScreen>("gemHelpSubScreen", "popup"),
            S<CHUDPopupSubScreen>("popupSubScreen", "popup"),
            S<CHUDMPPopupSubScreen>("mpPopupSubscreen", "popup"),
        };

        // The HUD's screen buttons, Disease and World, each opening its screen; the tutorial waits for their clicks.
        static void HudButtons(CHUDScreen h)
        {
            foreach (string name in new[] { "DiseaseScreen", "WorldScreen" })
            {
                GameObject button = Child("Button_" + name, h.transform);
                button.AddComponent<UIButton>();
                ButtonChooseScreen choose = button.AddComponent<ButtonChooseScreen>();
                choose.screenName = name;
                choose.saveBreadcrumb = true;
            }
        }

        static Sub[] DiseasePages() => new[]
        {
            S<CDiseaseBodySubScreen>("Disease_Sub_Body", "body", initial: true),
            S<CDiseaseTechOverviewSubScreen>("Disease_Sub_Overview"),
            S<CTechTreeSubScreen>("Disease_Sub_Transmission", set: t => t.techType = Technology.ETechType.transmission),
            S<CTechTreeSubScreen>("Disease_Sub_Symptoms", set: t => t.techType = Technology.ETechType.symptom),
            S<CTechTreeSubScreen>("Disease_Sub_Abilities", set: t => t.techType = Technology.ETechType.ability),
            S<CUpgradeSubScreen>("diseaseUpgradeScreen", "upgrade"),
            S<CDiseaseGraphSubScreen>("Disease_Sub_Graph"),
            S<CDiseaseCureCountrySubScreen>("Disease_Sub_CureCountry"),
            S<CEvolutionHistorySubScreen>("Disease_Sub_History"),
            S<CMPEvolutionHistorySubScreen>("Disease_Sub_HistoryMP"),
        };

        // The options' category tabs, named as ChangeCatagory tells them apart, each panel holding its own rows and buttons.
        static void OptionsToggles(CMainOptionsSubScreen o)
        {
            Tab(o.toggleAccessability, "Toggle_Options_Accessability", null, 2);
            Tab(o.toggleAudio, "Toggle_Options_Audio", null, 2);
            Tab(o.toggleControls, "Toggle_Options_Controls", null, 2);
            Tab(o.toggleGameplay, "Toggle_Options_Gameplay", null, 2);
            Tab(o.toggleVideo, "Toggle_Options_Video", null, 2);
            o.controlsActionParent.transform.SetParent(o.catagoryControls.transform, false);
            o.controlsApplyButton.transform.SetParent(o.catagoryControls.transform, false);
            o.controlsResetButton.transform.SetParent(o.catagoryControls.transform, false);
            o.videoApplySettings.transform.SetParent(o.catagoryVideo.transform, false);
            // The Video selectors step through the names their handlers parse.
            o.videoWindowed.options = Enum.GetNames(typeof(EWindowedType));
            o.videoVSync.options = Enum.GetNames(typeof(EVSync));
            o.videoAnisotropic.options = Enum.GetNames(typeof(AnisotropicFiltering));
            o.videoDynamics.options = o.videoParticles.options = Enum.GetNames(typeof(EState));
        }

        // The bug report page: its categories and first texts, the subject label showing the category picked,
        // each input showing its value on the label the page watches, and its two toggles labelled.
        static void ReportPage(CMainReportSubScreen r)
        {
            r.catagories = new[] { "Bug", "Crash", "Other" };
            (r.defaultEmail, r.defaultCatagoryTag, r.defaultDescriptionTag) = ("Your e-mail", "Category", "Description");
            r.reportCatagoryList.titleLabel = r.reportSubject;
            r.reportCatagoryList.titleLabelTranslate = r.reportSubjectAuto = r.reportSubject.gameObject.AddComponent<UILabelAutotranslate>();
            r.reportCatagoryList.autoTranslate = true;
            (r.inputFrom.label = r.reportFrom).transform.SetParent(r.inputFrom.transform, false);
            (r.inputBody.label = r.reportBody).transform.SetParent(r.inputBody.transform, false);
            Child("Label", r.reportSystem.transform).AddComponent<UILabel>().text = "Send system information";
            Child("Label", r.reportNewsletter.transform).AddComponent<UILabel>().text = "Newsletter";
        }

        // The statistics tabs, named as SetCategory tells them apart.
        static void StatsToggles(CMainStatsSubScreen s)
        {
            Tab(s.toggleSP, "Toggle_Stats_SP", null, 3);
            Tab(s.toggleVS, "Toggle_Stats_VS", null, 3);
            Tab(s.toggleCoop, "Toggle_Stats_Coop", null, 3);
            Tab(s.toggleGlobal, "Toggle_Stats_Global", null, 3);
        }

        /// <summary>A tab toggle: its name, its group, and (where given) a label with its text.</summary>
        static void Tab(UIToggle toggle, string name, string label, int group)
        {
            toggle.name = name;
            toggle.group = group;
            if (label != null) Child("Label", toggle.transform).AddComponent<UILabel>().text = label;
        }

        // The disease screen's tabs: one toggle each, the first one on, showing the body or a tech tree.
        static void DiseaseTabs(CDiseaseScreen d)
        {
            string[] pages = { "Disease_Sub_Body", "Disease_Sub_Transmission", "Disease_Sub_Symptoms", "Disease_Sub_Abilities" };
            d.tabSubScreens = pages.Select(p => d.subScreens.Find(s => s.name == p)).ToArray();
            foreach (UIToggle toggle in d.diseaseToggles) toggle.group = 1;
            d.diseaseToggles[0].value = true;
        }

        // The disease, country and world screens' Back button to the HUD; the tutorial's "Back to the world" steps wait for its click.
        static void BackButton(IGameScreen s) => Child("Button_HUDScreen", s.transform).AddComponent<UIButton>().gameObject.AddComponent<ButtonChooseScreen>().screenName = "HUDScreen";

        // The country panel's rows for the government actions taken, a label each; SetActions hides those left over.
        static void ActionRows(CCountryScreen c)
        {
            for (int i = 0; i < 10; i++) Child("action" + i, c.actionsParent.transform).AddComponent<UILabel>();
        }

        // The pause menu's save page: Back, after the slots, reads as its label, and the load
        // page's buttons it inherits are not on it.
        static void PauseSavePage(CPauseSaveSubScreen s)
        {
            LastChild(s.buttonBack.transform);
            s.buttonBack.gameObject.AddComponent<UILabel>().text = "Back";
            foreach (UIButton b in new[] { s.loadGameButton, s.loadGameButtonCure, s.loadGameButtonOutbreak, s.deleteGameButton }) b.gameObject.SetActive(false);
        }

        static Screen[] Screens() => new[]
        {
            Sc<CMainMenuScreen>("MainMenuScreen", MainMenuPages()),
            Sc<CGSScreen>("GameSetupScreen", SetupSteps(cure: false, outbreak: false)),
            Sc<CGSScreen>("GameSetupScreen_Cure", SetupSteps(cure: true, outbreak: false)),
            Sc<CGSScreen>("GameSetupScreen_Outbreak", SetupSteps(cure: false, outbreak: true)),
            Sc<CCountrySelect>("CountrySelect", S<CHUDPopupSubScreen>("popupSubscreen", "popup"), S<CHUDMPPopupSubScreen>("mpPopupSubscreen", "popup")),
            Sc<CCountrySelectCure>("CountrySelect_Cure", S<CHUDPopupSubScreen>("popupSubscreen", "popup")),
            Sc<CHUDScreen>("HUDScreen", HudButtons, HudPages(cure: false)),
            Sc<CWorldScreen>("WorldScreen", BackButton),
            Sc<CWorldScreenCure>("WorldScreen_Cure"),
            Sc<CWorldScreenMP>("WorldScreenMP"),
            Sc<CCountryScreen>("CountryScreen", c => { ActionRows(c); BackButton(c); }, S<CCountryGraphSubScreen>("Country_Sub_Graph")),
            Sc<CCountryScreenCure>("CountryScreen_Cure", S<CCountryGraphSubScreen>("Country_Sub_Graph", set: g => g.isCure = true)),
            Sc<CCountryScreenMP>("CountryScreenMP", S<CCountryGraphSubScreen>("Country_Sub_Graph")),
            Sc<CDiseaseScreen>("DiseaseScreen", d => { DiseaseTabs(d); BackButton(d); }, DiseasePages()),
            Sc<CDiseaseScreen>("DiseaseScreen_Cure", DiseaseTabs, DiseasePages()),
            Sc<CDiseaseScreen>("DiseaseScreenMP", DiseaseTabs, DiseasePages()),
            Sc<CGraphScreen>("GraphScreen"),
            Sc<CGraphScreen>("GraphScreen_Cure", g => g.isCure = true),
            Sc<MultiPlayerGraphScreen>("GraphScreenMP"),
            Sc<IGameScreen>("PauseScreen", S<CPauseMainSubScreen>("Pause_Sub_Main", initial: true), S<CPauseSaveSubScreen>("Pause_Sub_Save", set: PauseSavePage), S<CMainLoadSubScreen>("Pause_Sub_Load"),
                S<CPauseMPSubScreen>("Pause_Sub_MP"), S<CMainOptionsSubScreen>("Pause_Sub_Options", set: OptionsToggles)),
            Sc<CResultScreen>("ResultScreen"),
            Sc<CEndGameScreen>("EndScreen"),
            Sc<MultiplayerEndScreen>("MP_EndScreen"),
        };

        // Overlays by the names the code asks CUIManager for.
        static readonly (string name, Type type)[] Overlays =
        {
            ("Red_Confirm_Overlay", typeof(CConfirmOverlay)),
            ("Red_Confirm_Overlay_Single", typeof(CConfirmOverlay)),
            ("Red_Confirm_Overlay_Cure", typeof(CConfirmOverlay)),
            ("Red_Confirm_Overlay_Single_Cure", typeof(CConfirmOverlay)),
            ("Red_Confirm_Overlay_Outbreak", typeof(CConfirmOverlay)),
            ("Confirm_Overlay", typeof(CConfirmOverlay)),
            ("Cure_DLC_Overlay", typeof(CConfirmOverlay)),
            ("Outbreak_Overlay", typeof(CConfirmOverlay)),
            ("Xenolith_Overlay", typeof(CConfirmOverlay)),
            ("Kickstarter_Overlay", typeof(CConfirmOverlay)),
            ("Mobile_Overlay", typeof(CConfirmOverlay)),
            ("Red_Confirm_Image_Overlay", typeof(CConfirmImageOverlay)),
            ("Red_Translation_Overlay", typeof(CConfirmLocalisationOverlay)),
            ("Red_Settings_Overlay", typeof(CSettingsOverlay)),
            ("Red_Settings_Overlay_Cure", typeof(CSettingsOverlay)),
            ("Popup_Overlay", typeof(CPopupOverlay)),
            ("Cheat_Overlay", typeof(CGSCheatOverlay)),
            ("Cheat_Overlay_Cure", typeof(CGSCheatOverlay)),
            ("Cheat_Overlay_Outbreak", typeof(CGSCheatOverlay)),
            ("MultiplayerData_Overlay", typeof(MultiplayerData_Overlay)),
            // The tutorial's popups, one of each kind, named like PIETutorialSystem's fields for them.
            ("standardPopup", typeof(TutorialPopupOverlay)),
            ("majorPopup", typeof(TutorialPopupOverlay)),
            ("curePopup", typeof(TutorialPopupOverlay)),
        };

        /// <summary>Where the scene holds more than a blank: arrays the code indexes, and templates
        /// the code copies and then reads a component of.</summary>
        static void SceneFacts()
        {
            Blanks.Counts["CGSDifficultySubScreen.buttons"] = 4;            // one per difficulty
            Blanks.Counts["CGSDifficultySubScreen.difficultyBullets"] = 4;
            Blanks.Counts["CGSDifficultySubScreen.difficultySprites"] = 4;
            Blanks.Counts["CDiseaseScreen.diseaseToggles"] = 4;               // one per tab
            Blanks.Counts["CCountrySelect.mpIcons"] = 4;                     // one per country trait
            Blanks.Counts["CHUDContextSubScreen.mpIcons"] = 4;
            Blanks.Counts["CGSGeneSubScreen.geneTypeButtons"] = 5;           // one per gene category
            Blanks.Counts["CGSGeneSubScreen.selectedGeneButtons"] = 5;
            Blanks.Counts["CGSGeneSubScreen.geneSelectButtons"] = 6;         // a category's genes
            foreach (string field in new[] { "stretch", "barTitle", "progressSlider", "progressBarObjects", "progressCompletion", "progressLevel" })
            {
                Blanks.Counts["CGSOutbreakRewardsSubScreen." + field] = 3;     // one per reward bar
                Blanks.Counts["CGSOutbreakRewardsListSubScreen." + field] = 3;
            }
            Blanks.Counts["CGSOutbreakSubScreen.modButtons"] = 6;          // a mission's shown modifiers, its biosecurity level first
            Blanks.Counts["CResultScreen.endingSprites"] = 2;                // won, lost
            Blanks.Counts["GraphRenderer.fixedXAxisLabels"] = 5;            // the day labels along a graph
            Blanks.FieldCarries["CMainOptionsSubScreen.controlsActionTemplate"] = new[] { typeof(ActionLabel) };
            Blanks.FieldCarries["UIScenarioDetails.tagLabelPrefab"] = new[] { typeof(UILabel) }; // a tag reads as its label
            Blanks.FieldCarries["MultiplayerEndScreen.techHistoryItemPrefab"] = new[] { typeof(MPEndscreenTechHex) }; // an evolution history item is a hex
            Blanks.FieldCarries["MultiplayerEndScreen.abilityHistoryItemPrefab"] = new[] { typeof(MPEndscreenTechHex) };
            Blanks.FieldCarries["CMainOfficialSubScreen.scenarioTemplate"] = new[] { typeof(UIButton), typeof(UIToggle) }; // a scenario in the list is a toggle button
            Blanks.Companions[typeof(UIToggle)] = new[] { typeof(UIImageButton) }; // the game's toggles are image buttons too
        }

        /// <summary>Makes the scene's objects; the frame loop then starts them.</summary>
        public static void Load(string resourcesFolder)
        {
            SceneFacts();
            Resources.RootPath = resourcesFolder;

            Make<EncodedResources>("EncodedResources", r => r.resources = ResourceTable(resourcesFolder));
            Make<CSoundManager>("SoundManager");
            // Options read the language as they wake, so the languages must be known first.
            CLocalisationManager.Initialise();
            Make<COptionsManager>("OptionsManager");
            Make<Analytics>("Analytics"); // reads the version from the options as it wakes

            // The game's boot.
            Make<Main>("Main");
            CNetworkManager network = CNetworkManager.CreateNetwork();
            CGameManager.localPlayerInfo = network.LocalPlayerInfo;
            CGameManager.saves = new ISaves();
            CGameManager.scores = new IScores();
            MissionController.Initialise();
            try { SPPluginManager.InitialisePluginCallbacks(); }
            catch (DllNotFoundException e) { Debug.LogError("The simulation library is missing: " + e.Message); }

            // The scene's other single objects that the code reaches through their instance.
            Make<CSteamControllerManager>("SteamControllerManager");
            Make<CSocialShare>("SocialShare");
            Make<DynamicMusic>("DynamicMusic");
            Make<MultiplayerRankings>("MultiplayerRankings", r => r.entriesPerPage = 100); // a rank table page, as long as the code's test page
            Make<PNGLoader>("PNGLoader");
            Make<RandomNameGenerator>("RandomNameGenerator");
            Make<Camera_Zoom>("WorldCamera", z => z.gameObject.AddComponent<Camera>());
            Make<CountryStateCamera>("CountryStateCamera");
            WorldMapController map = Make<WorldMapController>("WorldMap");
            foreach (string id in CountryIds(resourcesFolder)) // the map's country shapes, named by country id
                Blanks.Fill(Child(id, map.transform).AddComponent<CountryView>());
            Make<MiniMapController>("MiniMap");
            Make<LevelSelectColourSwapper>("LevelSelectColourSwapper");
            Make<DiseaseTrailParticles>("DiseaseTrailParticles");

            Make<CActionManager>("ActionManager");
            Make<CInterfaceManager>("InterfaceManager");
            GameObject ui = InterfaceRoot();
            Make<PIETutorialSystem>("TutorialSystem");
            ui.SetActive(true);
        }

        /// <summary>The country ids of the game data (Data/World/countryorder.txt), in order.</summary>
        static IEnumerable<string> CountryIds(string folder)
        {
            string file = Path.Combine(folder, "Data", "World", "countryorder.txt");
            if (!File.Exists(file)) return new string[0];
            return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
        }

        /// <summary>Every file under the data folder, under its path relative to it ("Data/World/countries.txt").</summary>
        static EncodedResources.Resource[] ResourceTable(string folder)
        {
            var table = new List<EncodedResources.Resource>();
            if (!Directory.Exists(folder))
            {
                Debug.LogError("No game data folder at " + folder);
                return table.ToArray();
            }
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string path = Path.GetRelativePath(folder, file).Replace('\\', '/');
                table.Add(new EncodedResources.Resource
                {
                    name = Path.GetFileNameWithoutExtension(file),
                    path = path,
                    asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) },
                });
            }
            return table.ToArray();
        }

        /// <summary>
        /// The interface root, still inactive: CUIManager with a camera, each screen with its
        /// sub-screens as children, and the overlays, their fields filled once all of them exist.
        /// </summary>
        static GameObject InterfaceRoot()
        {
            var root = new GameObject("UI Root");
            root.SetActive(false);
            GameObject camera = Child("Camera", root.transform);
            camera.AddComponent<Camera>();
            camera.AddComponent<UICamera>();

            var setters = new List<(MonoBehaviour, Action<MonoBehaviour>)>();
            var screens = new List<(IGameScreen, Screen, List<IGameSubScreen>)>();
            foreach (Screen sc in Screens())
            {
                var screen = (IGameScreen)Child(sc.Name, root.transform).AddComponent(sc.Type);
                screen.gameObject.AddComponent<UIPanel>();
                Blanks.SceneObjects.Add(screen);
                if (sc.Set != null) setters.Add((screen, sc.Set));
                var subs = new List<IGameSubScreen>();
                foreach (Sub s in sc.Subs)
                {
                    var sub = (IGameSubScreen)Child(s.Name, screen.transform).AddComponent(s.Type);
                    sub.gameObject.SetActive(false); // a sub-screen is first enabled when it is shown, after its Initialise
                    sub.gameObject.AddComponent<UIPanel>();
                    sub.category = s.Category;
                    if (sub is IGameSetupSubScreen step) step.screenIndex = s.Index;
                    Blanks.SceneObjects.Add(sub);
                    subs.Add(sub);
                    if (s.Set != null) setters.Add((sub, s.Set));
                }
                screens.Add((screen, sc, subs));
            }
            foreach ((string name, Type type) in Overlays)
            {
                var overlay = (CGameOverlay)Child(name, root.transform).AddComponent(type);
                overlay.gameObject.AddComponent<UIPanel>();
                Blanks.SceneObjects.Add(overlay);
            }
            SetPopupType("standardPopup", PopupType.Standard);
            SetPopupType("majorPopup", PopupType.Major);
            SetPopupType("curePopup", PopupType.Cure);

            foreach (MonoBehaviour m in Blanks.SceneObjects.ToArray()) Blanks.Fill(m);
            SettingsOverlayParts("Red_Settings_Overlay");
            SettingsOverlayParts("Red_Settings_Overlay_Cure");
            Disease.ECheatType[] diseaseCheats = { Disease.ECheatType.UNLIMITED, Disease.ECheatType.IMMUNE, Disease.ECheatType.TURBO,
                Disease.ECheatType.SHUFFLE, Disease.ECheatType.LUCKY_DIP, Disease.ECheatType.DOUBLE_STRAIN };
            CheatToggles("Cheat_Overlay", false, diseaseCheats);
            CheatToggles("Cheat_Overlay_Outbreak", false, diseaseCheats);
            CheatToggles("Cheat_Overlay_Cure", true, Disease.ECheatType.GOLDEN_HANDSHAKE, Disease.ECheatType.ADVANCE_PLANNING, Disease.ECheatType.FULL_SUPPORT,
                Disease.ECheatType.MAXIMUM_POWER, Disease.ECheatType.THE_AVENGERS, Disease.ECheatType.CURE_LUCKY_DIP, Disease.ECheatType.CURE_SHUFFLE);
            foreach ((IGameScreen screen, Screen sc, List<IGameSubScreen> subs) in screens)
            {
                screen.subScreens = subs;
                screen.initialSubScreens = subs.Where((s, i) => sc.Subs[i].Initial).ToList();
            }
            foreach ((MonoBehaviour m, Action<MonoBehaviour> set) in setters) set(m);

            var ui = root.AddComponent<CUIManager>();
            ui.NGUICamera = camera.GetComponent<Camera>();
            return root;
        }

        /// <summary>The settings overlay's parts under the names they go by: the two buttons, each holding its label, and the texts.</summary>
        static void SettingsOverlayParts(string overlayName)
        {
            var overlay = (CSettingsOverlay)Blanks.SceneObjects.Find(o => o.name == overlayName);
            overlay.buttonA.name = "Button_Action_A";
            overlay.buttonB.name = "Button_Action_B";
            overlay.buttonAText.transform.SetParent(overlay.buttonA.transform, false);
            overlay.buttonBText.transform.SetParent(overlay.buttonB.transform, false);
            overlay.msgTitle.name = "Text_Header";
            overlay.msgText.name = "Text_Timer_Content";
            overlay.msgCountdown.name = "Text_Time";
        }

        /// <summary>A cheat overlay's buttons: one toggle (a button too) per cheat, with its rating sprite.</summary>
        static void CheatToggles(string overlayName, bool cure, params Disease.ECheatType[] cheats)
        {
            var overlay = (CGSCheatOverlay)Blanks.SceneObjects.Find(o => o.name == overlayName);
            overlay.isCureScreen = cure;
            foreach (Disease.ECheatType cheat in cheats)
            {
                GameObject button = Child("Cheat_" + cheat, overlay.transform);
                button.AddComponent<UIButton>();
                overlay.toggles.Add(new CGSCheatOverlay.CheatButtonLink
                {
                    cheatType = cheat,
                    toggle = button.AddComponent<UIToggle>(),
                    completionSprite = Child("completionSprite", button.transform).AddComponent<UISprite>(),
                    locked = new GameObject[0],
                    unlocked = new GameObject[0],
                });
            }
        }

        static void SetPopupType(string overlayName, PopupType type)
        {
            MonoBehaviour overlay = Blanks.SceneObjects.Find(o => o.name == overlayName);
            typeof(TutorialPopupOverlay).GetField("popupType", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(overlay, type);
        }

        /// <summary>A scene object: made inactive, its fields filled with blanks (and then by fill), then
        /// woken (Awake) by activating it.</summary>
        static T Make<T>(string name, Action<T> fill = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            Blanks.Fill(c);
            fill?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>Moves a child to the end of its parent's children, after its siblings, where a
        /// reader of the parent's labels that starts from the last child meets it first.</summary>
        static void LastChild(Transform child)
        {
            Transform parent = child.parent;
            child.SetParent(null, false);
            child.SetParent(parent, false);
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
