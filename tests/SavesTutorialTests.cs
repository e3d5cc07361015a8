/*
 * Tests saving and loading games, listing save slots, loading custom and editor scenarios, and
 * moving through the tutorial. GameData points the loaders at the shipped resources. TutorialScene
 * builds the tutorial's objects, fills private fields by reflection, and clears module progress
 * from PlayerPrefs both before and after use. StartGame makes a Grey Rot game in a chosen country.
 * SaveAndLoad saves it, clears it, loads it back, deletes the slot and returns the loaded disease.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Accessibility;
using BravoVel;
using BravoVel.Tutorial;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;
using Xunit;

namespace Tests
{
    static class GameData
    {
        /// <summary>The shipped resources folder, which the game's loaders read from.</summary>
        public static readonly string Root = Resources.RootPath = Checkout.Resources;

        /// <summary>The languages the program registers at start (with encoded resources in the scene).</summary>
        public static void StartLocalisation()
        {
            // An EncodedResources component with no resources is present while localisation starts
            // and is removed afterwards.
            var go = new GameObject("EncodedResources");
            go.AddComponent<EncodedResources>().resources = new EncodedResources.Resource[0];
            CLocalisationManager.Initialise();
            UnityEngine.Object.DestroyImmediate(go);
        }

        /// <summary>
        /// The GUID in "N" form makes the folder name unique; callers delete the folder themselves.
        /// </summary>
        public static string TempFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>The tutorial as the scene holds it: the shipped data in encoded resources, a popup overlay
    /// with its OK button and highlight, and the tutorial system; modules' progress is cleared around it.</summary>
    sealed class TutorialScene : IDisposable
    {
        const string DataPath = "Data/Tutorials/TutorialXMLData.xml";
        public readonly GameObject Root = new GameObject("Tutorial");
        public readonly PIETutorialSystem System;
        public readonly TutorialPopupOverlay Popup;
        public readonly UIButton Ok;

        public TutorialScene()
        {
            // Progress is cleared first, so modules finished by an earlier test don't carry over.
            ClearProgress();
            // The shipped tutorial XML is served as an encoded resource under its data path.
            Root.AddComponent<EncodedResources>().resources = new[] { new EncodedResources.Resource { path = DataPath, asset = new TextAsset(Shipped) } };
            Popup = MenuScene.Add<TutorialPopupOverlay>(Root, "Tutorial_Popup");
            Ok = MenuScene.Add<UIButton>(Popup.gameObject, "OK");
            Set(Popup, "okButton", Ok);
            Set(Popup, "popupHighlight", MenuScene.Add<TweenAlpha>(Popup.gameObject, "Highlight"));
            // The popup starts hidden; the tutorial shows it when a module begins.
            Popup.gameObject.SetActive(false);
            System = Root.AddComponent<PIETutorialSystem>();
            Set(System, "standardPopup", Popup);
            // One frame lets the newly added components start.
            EngineLoop.Step();
        }

        static string Shipped => File.ReadAllText(Path.Combine(GameData.Root, DataPath));

        /// <summary>
        /// The private field is found by name; a wrong name makes GetField return null and throw.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        static void ClearProgress()
        {
            PlayerPrefs.DeleteKey("TutorialActive");
            // Each module's progress is kept in PlayerPrefs under the module's name.
            foreach (var m in XMLManager.LoadXMLData<Tutorials>(Shipped).modules) PlayerPrefs.DeleteKey(m.Name);
        }

        /// <summary>
        /// UICamera.Notify delivers OnClick as a real click would, and two frames let the tutorial
        /// react.
        /// </summary>
        public void ClickOk() { UICamera.Notify(Ok.gameObject, "OnClick", null); EngineLoop.Step(2); }

        /// <summary>Game code reporting that the action the current module asks for was done.</summary>
        public void ActionDone() { System.StartCoroutine(System.UpdateTutorial()); EngineLoop.Step(2); }

        /// <summary>
        /// The objects are destroyed before progress is cleared, so nothing can write progress back
        /// afterwards.
        /// </summary>
        public void Dispose() { UnityEngine.Object.DestroyImmediate(Root); ClearProgress(); }
    }

    public class SavesTutorialTests
    {
        static StandardGame StartGame(Scenario scenario, string country, IGame.GameType type = IGame.GameType.Classic)
        {
            // The discard forces GameData's initializer, so the resource root is set before the
            // game is created.
            _ = GameData.Root;
            CGameManager.gameType = type;
            CGameManager.CreateGame(scenario, Disease.EDiseaseType.BACTERIA);
            var game = (StandardGame)CGameManager.game;
            game.Difficulty = 2;
            game.ChooseDisease("Grey Rot", Disease.EDiseaseType.BACTERIA);
            game.ChooseCountry(country, false);
            return game;
        }

        static void Write(string folder, string file, string text) => File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, file), text);

        static Disease SaveAndLoad(int slot)
        {
            // ClearGame between save and load ensures the loaded state comes from the file, not
            // memory; the slot is then deleted so later tests don't see it.
            Assert.True(CGameManager.saves.SaveGame(slot));
            CGameManager.ClearGame();
            bool wasLoading = false;
            Assert.True(CGameManager.LoadGame(slot, ref wasLoading));
            CGameManager.saves.DeleteGame(slot);
            return CGameManager.game.GetMyDisease();
        }

        [Fact]
        public void A_saved_game_loads_back_to_the_same_day_with_its_disease_and_evolved_trait()
        {
            CGameManager.saves = new ISaves();
            StandardGame game = StartGame(null, "canada");
            Disease disease = game.GetMyDisease();
            // Days are advanced until there are at least 9 evolution points, giving up after 300
            // days.
            for (int day = 0; day < 300 && disease.evoPoints < 9; day++) game.AdvanceDay();
            disease.EvolveTech(disease.GetTechnology("Air_1"), false);
            // One more day after evolving, so the saved state is mid-run with the trait in place.
            game.AdvanceDay();
            var before = (World.instance.DiseaseTurn, disease.evoPoints, disease.totalInfected, disease.IsTechEvolved(disease.GetTechnology("Air_1")));
            Assert.True(before.Item4);

            disease = SaveAndLoad(1);
            Assert.Equal(("Grey Rot", "canada", 2u), (disease.name, disease.nexus.id, CGameManager.game.Difficulty));
            Assert.Equal(before, (World.instance.DiseaseTurn, disease.evoPoints, disease.totalInfected, disease.IsTechEvolved(disease.GetTechnology("Air_1"))));
            CGameManager.ClearGame();
        }

        [Fact]
        public void Saves_are_listed_by_slot_without_damaged_files_and_one_of_another_version_is_deleted_on_load()
        {
            var saves = new ISaves();
            CGameManager.ClearGame();
            // With no game running, SaveGame fails.
            Assert.False(saves.SaveGame(1));
            StartGame(null, "france");
            Assert.True(saves.SaveGame(3) && saves.SaveGame(1));
            CGameManager.ClearGame();
            string folder = Path.Combine(Application.persistentDataPath, "Saves");
            // A three-byte file stands for a damaged save in slot 2.
            File.WriteAllBytes(Path.Combine(folder, "save2.sav"), new byte[] { 1, 2, 3 });
            var old = new DataSerializer();
            // The file holds a version one below the current one, followed by a metadata name and
            // value.
            old.Put(ISaves.SaveVersion - 1); old.Put(new[] { "diseaseName", "Old Pox" });
            File.WriteAllBytes(Path.Combine(folder, "save4.sav"), old.GetBytes());

            // The damaged slot 2 is left out of the list, but the old-version slot 4 stays in it.
            Assert.Equal(new[] { 1, 3, 4 }, saves.GetSavedGames().Select(m => m.saveSlot));
            // Slot 2 is free because its damaged file doesn't count as a save; slot 4 is marked
            // invalid, yet its name is still read.
            Assert.Equal((2, "Grey Rot", false, "Old Pox"), (saves.GetFreeSlot(), saves.GetMetaData(3).diseaseName, saves.GetMetaData(4).valid, saves.GetMetaData(4).diseaseName));
            bool wasLoading = false;
            // Loading the old-version save fails and deletes its file.
            Assert.False(saves.LoadGame(4, ref wasLoading) || File.Exists(Path.Combine(folder, "save4.sav")));
            // Slot 2 is deleted too, so the damaged file doesn't affect later tests.
            foreach (int slot in new[] { 1, 2, 3 }) saves.DeleteGame(slot);
        }

        [Fact]
        public void A_custom_scenario_game_loads_back_from_the_scenario_cache_as_that_scenario()
        {
            // XDG_DATA_HOME is pointed at a temporary folder so the scenario cache path lands
            // inside it; the old value is restored in finally.
            string data = GameData.TempFolder(), previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                string folder = CustomScenarioCache.GetPath(42);
                Assert.StartsWith(data, folder);
                Write(folder, "scenario.txt", "Scenario Information:\n scen_title:Red Tide\n");
                GameData.StartLocalisation();
                Scenario scenario = Scenario.LoadScenario("42", false, true, folder);
                // The id is set explicitly to match the cache slot used to find the scenario again
                // on load.
                scenario.scenarioInformation.id = "42";
                CGameManager.saves = new ISaves();
                StartGame(scenario, "france", IGame.GameType.Custom);

                Disease disease = SaveAndLoad(4);
                // The loaded game knows its scenario by id and reloads the title from the cache.
                Assert.Equal(("42", "Red Tide"), (disease.scenario, CGameManager.game.CurrentLoadedScenario.scenarioInformation.scenTitle));
            }
            finally
            {
                CGameManager.ClearGame();
                CGameManager.gameType = IGame.GameType.Classic;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void The_tutorial_loads_its_modules_and_ok_completes_one_and_starts_the_linked_action()
        {
            using var t = new TutorialScene();
            // A predicate of true starts 1A at once, showing the popup with its OK button.
            TutorialSystem.CheckModule(() => true, "1A", true);
            Assert.Equal((true, true), (t.Popup.gameObject.activeSelf, t.Ok.gameObject.activeSelf));

            // The click is also the awaited action, reported in the same frame: it moves on once.
            t.System.StartCoroutine(t.System.UpdateTutorial());
            t.ClickOk();
            // 1B waits for an action rather than a click, so its popup has no OK button.
            Assert.Equal((true, true, false), (TutorialSystem.IsModuleComplete("1A"), TutorialSystem.IsModuleActive("1B"), t.Ok.gameObject.activeSelf));

            t.ActionDone();
            // Finishing 1B closes the popup; 2A hasn't started yet.
            Assert.Equal((true, false, false), (TutorialSystem.IsModuleComplete("1B"), TutorialSystem.IsModuleComplete("2A"), t.Popup.gameObject.activeSelf));

            // Patient zero closed before the start country is confirmed: the game's world, made but
            // not started, moves the tutorial on to Time passes.
            _ = new SPWorld();
            TutorialSystem.CheckModule(() => true, "2A");
            t.ClickOk();
            Assert.True(TutorialSystem.IsModuleActive("3A"));
        }

        [Fact]
        public void With_the_layer_enter_closes_an_action_popup_without_doing_the_action_and_a_closed_popup_frees_enter()
        {
            // The layer must exist before the tutorial scene so it can show its own copy of the
            // popup.
            AccessibilityMgr.Initialize();
            using var t = new TutorialScene();
            TutorialSystem.CheckModule(() => true, "1A", true);
            t.ClickOk();
            // Enter on the layer's copy of the action popup closes it; the module still waits.
            UnityEngine.Input.PressKey(KeyCode.Return);
            EngineLoop.Step(2);
            // 1B is still active, so Enter only closed the layer's copy and didn't count as the
            // action.
            Assert.True(TutorialSystem.IsModuleActive("1B"));
            t.ActionDone();
            // A popup the game closes (here by a mouse click) leaves Enter to the layer's screen.
            TutorialSystem.CheckModule(() => true, "2A");
            t.ClickOk();
            bool played = false;
            // A new screen with one item checks that Enter reaches the layer's screen again.
            var menu = new AccessibleScreen("Menu", AccessibilityMgr.Core.Speech, AccessibilityMgr.Core.Input);
            menu.AddItem(new AccessibleItem("Play", onActivate: () => played = true));
            DefaultKeyMap.Apply(menu);
            AccessibilityMgr.Core.SetActiveScreen(menu);
            // MoveFirst focuses Play, so Enter must both be handled and run its action.
            menu.HandleAction(LogicalAction.MoveFirst);
            Assert.True(AccessibilityMgr.Core.OnKey(new KeyChord(KeyCode.Return)) && played);
        }

        [Fact]
        public void In_the_tutorial_the_layers_ways_to_and_from_the_disease_screen_click_its_buttons_and_the_steps_go_on()
        {
            using var t = new TutorialScene();
            using var scene = new MenuScene();
            CHUDScreen hud = MenuScene.Screen<CHUDScreen>(scene.Root, "HUDScreen");
            // saveBreadcrumb records the HUD, so the way back from the disease screen knows where
            // it came from.
            ButtonChooseScreen toDisease = MenuScene.Add<UIButton>(hud.gameObject, "Disease").gameObject.AddComponent<ButtonChooseScreen>();
            (toDisease.screenName, toDisease.saveBreadcrumb) = ("DiseaseScreen", true);
            IGameScreen disease = MenuScene.Screen<CDiseaseScreen>(scene.Root, "DiseaseScreen");
            // The static HUD instance and the tutorial game type are reset in finally so other
            // tests don't inherit them.
            CHUDScreen.instance = hud;
            CGameManager.gameType = IGame.GameType.Tutorial;
            try
            {
                scene.UI.SetActiveScreen(hud);
                TutorialSystem.CheckModule(() => true, "6A", true);
                // The layer's way in clicks the HUD's Disease button, which finishes 6A and opens
                // the disease screen.
                Assert.True(PlagueIncAccess.Plugin.GameplayCycle.OpenDiseaseScreen());
                EngineLoop.Step(3);
                Assert.Equal((true, disease), (TutorialSystem.IsModuleComplete("6A"), scene.Current));
                // The way back (back to the HUD it came from) clicks the disease screen's Back button, which Back to the world waits for.
                MenuScene.Add<UIButton>(disease.gameObject, "Back").gameObject.AddComponent<ButtonChooseScreen>().screenName = "HUDScreen";
                TutorialSystem.CheckModule(() => true, "14B", true);
                Assert.True(PlagueIncAccess.Plugin.GameplayCycle.CloseDiseaseScreen(disease));
                EngineLoop.Step(3);
                Assert.Equal((true, (IGameScreen)hud), (TutorialSystem.IsModuleComplete("14B"), scene.Current));
            }
            finally
            {
                CHUDScreen.instance = null;
                CGameManager.gameType = IGame.GameType.Classic;
            }
        }

        [Fact]
        public void In_the_tutorial_the_games_keys_to_and_from_the_country_and_world_screens_click_their_buttons_and_the_steps_go_on()
        {
            using var t = new TutorialScene();
            using var scene = new MenuScene();
            CHUDScreen hud = MenuScene.Screen<CHUDScreen>(scene.Root, "HUDScreen");
            ButtonChooseScreen world = MenuScene.Add<UIButton>(hud.gameObject, "World").gameObject.AddComponent<ButtonChooseScreen>();
            world.screenName = "WorldScreen";
            world.saveBreadcrumb = true;
            CCountryScreen country = MenuScene.Screen<CCountryScreen>(scene.Root, "CountryScreen");
            country.buttonMap = MenuScene.Add<UIButton>(country.gameObject, "Map");
            foreach (IGameScreen s in new IGameScreen[] { country, scene.World })
                MenuScene.Add<UIButton>(s.gameObject, "Back").gameObject.AddComponent<ButtonChooseScreen>().screenName = "HUDScreen";
            CGameManager.gameType = IGame.GameType.Tutorial;
            try
            {
                scene.UI.SetActiveScreen(hud);
                // The HUD breadcrumb is saved before going to the country screen, so Back to map
                // returns to the HUD.
                scene.UI.SaveBreadcrumbCurrent();
                scene.UI.SetActiveScreen(country);
                // Back to map, which the layer clicks, and the World key there and back.
                TutorialSystem.CheckModule(() => true, "18F", true);
                UICamera.Notify(country.buttonMap.gameObject, "OnClick", null);
                EngineLoop.Step(3);
                Assert.Equal((true, (IGameScreen)hud), (TutorialSystem.IsModuleComplete("18F"), scene.Current));
                TutorialSystem.CheckModule(() => true, "19B", true);
                scene.Actions.Trigger("INPUT_WORLD", CActionManager.ActionType.START);
                EngineLoop.Step(3);
                Assert.Equal((true, (IGameScreen)scene.World), (TutorialSystem.IsModuleComplete("19B"), scene.Current));
                TutorialSystem.CheckModule(() => true, "21D", true);
                scene.Actions.Trigger("INPUT_WORLD", CActionManager.ActionType.START);
                EngineLoop.Step(3);
                Assert.Equal((true, (IGameScreen)hud), (TutorialSystem.IsModuleComplete("21D"), scene.Current));
            }
            finally
            {
                CGameManager.gameType = IGame.GameType.Classic;
            }
        }

        [Fact]
        public void Leaving_a_chain_part_way_rewinds_it_and_a_tutorial_game_turns_tutorials_back_on_afresh()
        {
            using var t = new TutorialScene();
            TutorialSystem.CheckModule(() => true, "1A", true);
            t.ClickOk();
            // The game is cleared part way through the chain, before the rewind.
            CGameManager.ClearGame();
            t.System.ResetAndRewind();
            Assert.False(TutorialSystem.IsModuleComplete("1A") || TutorialSystem.IsModuleActive() || t.Popup.gameObject.activeSelf);

            TutorialSystem.DisableTutorial();
            CGameManager.gameType = IGame.GameType.Tutorial;
            // In a tutorial game, the rewind turns tutorials back on even after they were
            // disabled, starting from state 1 with nothing complete.
            t.System.ResetAndRewind();
            CGameManager.gameType = IGame.GameType.Classic;
            Assert.Equal((1, false), (t.System.TutorialState, TutorialSystem.IsModuleComplete("1A")));
        }

        [Fact]
        public void A_scenario_folder_from_the_editor_loads_into_a_scenario()
        {
            // Localisation must run before the scenario is exported and loaded.
            GameData.StartLocalisation();
            string folder = GameData.TempFolder();
            var info = new ScenarioInformation { scenTitle = "Red Tide", scenDescription = "Algae bloom.\nThe sea turns.", scenStartDate = "2030-01-01" };
            // The exporter writes scenario.txt from the information, so loading it tests the round
            // trip, including the newline in the description.
            Write(folder, "scenario.txt", ScenarioDataExporter.StartExport(null, null, info));
            Write(folder, "countries.txt", "france:\n name:France\n");
            Write(folder, "govactions_standard.txt", "government_actions:\n");

            Scenario scenario = Scenario.LoadScenario(folder, false, true, "");
            ScenarioInformation read = scenario.scenarioInformation;
            Assert.Equal(("Red Tide", "Algae bloom.\nThe sea turns.", "2030-01-01"), (read.scenTitle, read.scenDescription, read.scenStartDate));
            // Country and action files are read verbatim, and the missing disease file gives null.
            Assert.Equal(("france:\n name:France\n", "government_actions:\n", null), (scenario.countryData, scenario.actionsData, scenario.diseaseData));
            // A scenario loaded from a folder records that folder and isn't official.
            Assert.Equal((folder, false), (read.filePath, scenario.isOfficial));
            Directory.Delete(folder, true);
        }
    }
}
