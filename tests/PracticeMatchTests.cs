using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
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
            // The first win's unlock notice keeps the keys over the end screen; Enter on its OK closes it and hands them back.
            Assert.True(Accessibility.AccessibilityMgr.Core.ActiveScreen.TryFocusLabel("OK"));
            Input.PressKey(KeyCode.Return);
            EngineLoop.Step(70); // the layer binds the screen left without a binder within a second
            Assert.Equal("Multiplayer Game Over", Accessibility.AccessibilityMgr.Core.ActiveScreen.Name);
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

        [Fact]
        public void In_a_practice_match_Enter_on_the_disease_screen_evolves_an_affordable_trait_and_refuses_one_too_dear()
        {
            // The lobby's practice versus match, started in Canada, very fast; paused, the disease screen's
            // Transmissions, Enter on a trait and the DNA after it, four times.
            string[] spoken = StartProgramRun.Run(string.Join("\n",
                "Down Down Down Return", "wait 1", "Right Left Right Left Down Return", "wait 1", "Down Down Down Down Down Down Down Down Down Down Return", "wait 1",
                "Up Up Up Up Return", "wait 1", "Return Return Down Return Return", "wait 2", "ctrl+F1 alt+F3 alt+F3", "wait 10",
                "alt+F2 alt+F2 alt+F2 ctrl+F1 ctrl+Tab ctrl+Tab", "wait 1", "Right", "wait 1", "Down Return F2 Down Return F2 Down Return F2 Down Return F2")
                .Replace(' ', '\n').Replace("wait\n", "wait ") + "\n").spoken;
            string all = string.Join("\n", spoken);
            int at = Array.FindIndex(spoken, l => l.StartsWith("Available, 3 options. ", StringComparison.Ordinal));
            Assert.True(at > 0, all);
            int dna = int.Parse(Regex.Match(spoken[at], @"(\d+) DNA available").Groups[1].Value), evolved = 0, refused = 0;
            foreach (string line in spoken.Skip(at))
            {
                Match cost = Regex.Match(line, @"^Evolved .+\. Cost (\d+) DNA\.$"), held = Regex.Match(line, @"^(\d+) DNA$");
                if (cost.Success) { dna -= int.Parse(cost.Groups[1].Value); evolved++; }
                else if (line.StartsWith("Cannot evolve ", StringComparison.Ordinal)) { Assert.EndsWith(". " + dna + " DNA available.", line); refused++; }
                else if (held.Success) Assert.Equal(dna, int.Parse(held.Groups[1].Value)); // the DNA drops by the cost, and stays when refused
            }
            Assert.True(evolved > 0 && refused > 0 && dna >= 0, all);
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
