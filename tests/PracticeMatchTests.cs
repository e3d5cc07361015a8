using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The start program's first scene, loaded here, with the lobby's practice match played through it.</summary>
    public class PracticeMatchTests : IDisposable
    {
        // The layer's own object stays for the other tests; what the scene made goes.
        readonly Transform[] before;

        static Transform[] Roots() => SceneManager.GetSceneAt(0).GetRootGameObjects().Select(g => g.transform)
            .Concat(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)).ToArray();

        public PracticeMatchTests()
        {
            Accessibility.AccessibilityMgr.Initialize();
            before = Roots();
        }

        public void Dispose()
        {
            CGameManager.ClearGame();
            foreach (Transform root in Roots().Except(before))
                if (root != null) UnityEngine.Object.DestroyImmediate(root.gameObject);
        }

        [Fact]
        public void Practice_from_the_lobby_picks_a_start_runs_both_diseases_and_ends_on_the_multiplayer_end_screen()
        {
            Assembly.LoadFrom(StartProgramRun.Path()).GetType("Start.FirstScene").GetMethod("Load").Invoke(null, new object[] { GameData.Root });
            EngineLoop.Step(2);
            CUIManager ui = CUIManager.instance;
            IGameScreen menu = ui.GetCurrentScreen();
            var lobby = (MultiplayerLobbyScreen)menu.GetSubScreen("MultiplayerLobby");
            ui.SetSubScreen(lobby);

            lobby.ClickPracticeMatch();
            lobby.StartPracticeMatch();

            Assert.True(CGameManager.IsAIGame);
            MultiplayerEndScreen end = PlayToEndScreen(ui);
            EngineLoop.Step();
            Assert.NotEmpty(end.historyGrid.GetComponentInChildren<MPEndscreenTechHex>().techName.text); // the evolution history names what was evolved

            // Retry plays the match again from the start country choice.
            UICamera.Notify(end.retry.gameObject, "OnClick", null);
            for (int frame = 0; frame < 200 && !(ui.GetCurrentScreen() is CCountrySelect); frame++)
                EngineLoop.Step();
            end = PlayToEndScreen(ui);
            UICamera.Notify(end.exit.gameObject, "OnClick", null);
            Assert.Same(menu, ui.GetCurrentScreen());
            Assert.Null(CGameManager.game);
        }

        static MultiplayerEndScreen PlayToEndScreen(CUIManager ui)
        {
            Assert.IsType<CCountrySelect>(ui.GetCurrentScreen());
            MultiplayerGame game = (MultiplayerGame)CGameManager.game;
            CCountrySelect.instance.CountrySelected(CInterfaceManager.instance.GetCountryView("canada"), Vector3.zero);
            game.SetSpeed(3);
            for (int frame = 0; frame < 5000 && game.world.DiseaseTurn <= 10; frame++)
                EngineLoop.Step();

            Assert.IsType<CHUDScreen>(ui.GetCurrentScreen());
            Assert.True(game.world.DiseaseTurn > 10);
            Disease theirs = game.GetTheirDisease();
            Assert.All(game.world.diseases, d => Assert.True(d.totalInfected > 0, d.name));
            Assert.NotSame(game.GetMyDisease().nexus, theirs.nexus);
            theirs.EvolveTech(theirs.technologies.Find(theirs.CanEvolve), true); // for the end screen's evolution history

            foreach (Country c in game.world.countries)
                c.TransferPopulation(c.GetLocalDisease(theirs).infectedPopulation, Country.EPopulationType.INFECTED, theirs, Country.EPopulationType.DEAD);
            EngineLoop.Step(120);

            Assert.Equal(IGame.EndGameResult.Won, game.world.gameEndResult);
            var result = Assert.IsType<CResultScreen>(ui.GetCurrentScreen());
            Assert.Contains(theirs.name, result.resultDescription.text); // the rival was wiped out, humanity lives
            UICamera.Notify(result.continueButton.gameObject, "OnClick", null);
            return Assert.IsType<MultiplayerEndScreen>(ui.GetCurrentScreen());
        }
    }
}
