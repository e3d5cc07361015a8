/*
 * WebScene builds a separate environment for each test. It starts a local web server over a fresh
 * state folder, points the game's requests at it through an environment variable, and sets up a
 * menu scene with English texts. Its Add<T> creates scene components whose empty public fields are
 * filled in by reflection. Some tests run the start program on a key script through Run and check
 * the spoken lines together with the request lines the server logged. Others build components
 * inside a WebScene, call them directly, and poll with Until while the requests complete. Every
 * temp folder is deleted in a finally block or in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using WebServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web services stand-in on a free port for one test, the game's web requests pointed at it
    /// (GAME_WEB_SERVER), with its kept lines in a fresh folder; a menu scene with the UI managers.
    /// </summary>
    sealed class WebScene : IDisposable
    {
        /// <summary>
        /// The server writes into this per-scene folder, Kept reads from it, and Dispose deletes it
        /// recursively.
        /// </summary>
        public readonly string State = GameData.TempFolder();
        public readonly WebServer Server;
        public readonly MenuScene Menu = new MenuScene();

        public WebScene()
        {
            // The game's English texts, as the scene's encoded resources hold them.
            string english = Path.Combine(GameData.Root, "Data", "Languages", "en.txt");
            // The English resource is registered before the localisation manager is initialised
            // below, and the active language is set after that.
            MenuScene.Add<EncodedResources>(Menu.Root, "EncodedResources").resources = new[] { new EncodedResources.Resource
                { name = "en", path = "Data/Languages/en.txt", asset = new TextAsset(File.ReadAllText(english)) } };
            CLocalisationManager.Initialise();
            CLocalisationManager.ActiveLanguage = "English";
            CGameManager.saves = new ISaves();
            // The server answers from the WebScenarios folder in the test output directory and
            // keeps what it receives in State.
            Server = WebServer.Start(Path.Combine(AppContext.BaseDirectory, "WebScenarios"), State);
            // Dispose clears this variable again, so later tests do not send their requests to a
            // server that has stopped.
            Environment.SetEnvironmentVariable(UnityWebRequest.ServerVariable, Server.Address);
        }

        /// <summary>
        /// A missing file reads as empty, so a poll such as Kept(...).Length == 1 stays false until
        /// the server has written.
        /// </summary>
        public string[] Kept(string file) => File.Exists(Path.Combine(State, file)) ? File.ReadAllLines(Path.Combine(State, file)) : new string[0];

        /// <summary>Runs frames until the condition holds (web requests answer on other threads).</summary>
        public static void Until(Func<bool> done)
        {
            // The loop runs at most 500 frames with a 10 ms sleep after each, so it waits about
            // five seconds plus frame time; the Assert below fails if the condition still does not
            // hold.
            for (int i = 0; i < 500 && !done(); i++)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>A scene object as the scene hands it over: every component, GameObject and list field
        /// filled with a blank of its own, down to four levels, before it wakes.</summary>
        public T Add<T>(string name) where T : Component => (T)Make(typeof(T), Menu.Root, name, 0);

        /// <summary>
        /// Depth starts at 0 in Add, and component fields are only built while depth &lt; 4, so
        /// nested components reach depth 4 and no further.
        /// </summary>
        static Component Make(Type type, GameObject parent, string name, int depth)
        {
            var go = new GameObject(name);
            // The object stays inactive while its fields are filled, which holds back Unity's
            // Awake until the activation at the end.
            go.SetActive(false);
            go.transform.SetParent(parent.transform);
            Component c = go.AddComponent(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = f.FieldType;
                // A field that is already set is kept; a Unity object that compares equal to null
                // under Unity's overloaded == counts as unset.
                if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && o == null)) continue;
                if (t == typeof(GameObject)) f.SetValue(c, MenuScene.Add<Transform>(go, f.Name).gameObject);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t.IsArray) f.SetValue(c, t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth < 4 && !typeof(IGameSubScreen).IsAssignableFrom(t) && !typeof(CGameOverlay).IsAssignableFrom(t))
                    f.SetValue(c, Make(t, go, f.Name, depth + 1));
            }
            // Each child turned active here only becomes active in the hierarchy once every parent
            // above it is active.
            go.SetActive(true);
            return c;
        }

        public void Dispose()
        {
            // The teardown order is: clear the variable, stop the server, dispose the scene, then
            // delete the state folder that the server wrote into.
            Environment.SetEnvironmentVariable(UnityWebRequest.ServerVariable, null);
            Server.Dispose();
            Menu.Dispose();
            Directory.Delete(State, true);
        }
    }

    public class CustomScenariosTests
    {
        /// <summary>The start program on the keys, with a data folder that also holds the download
        /// cache: what was spoken, and what its web services stand-in received.</summary>
        static (string[] spoken, string[] received) Run(string data, string keys)
        {
            // Spaces become line breaks, then "wait" is rejoined with its argument, so "wait 1"
            // stays one line. XDG_DATA_HOME points at the data folder, the server variable is
            // passed as null, and the data folder is also given as the third argument.
            var (spoken, errors) = StartProgramRun.Run(keys.Replace(' ', '\n').Replace("wait\n", "wait ") + "\n",
                new Dictionary<string, string> { ["XDG_DATA_HOME"] = data, [UnityWebRequest.ServerVariable] = null }, data);
            // Only the server's log lines are kept, with their 14-character prefix removed.
            return (spoken, errors.Split('\n').Where(l => l.StartsWith("web stand-in: ")).Select(l => l.Substring(14)).ToArray());
        }

        /// <summary>
        /// The trailing space lets further keys be appended straight after this string.
        /// </summary>
        const string OpenCustom = "Down Return Right Right Right Right Right Down Return wait 1 ";

        [Fact]
        public void The_custom_browser_lists_searches_pages_describes_and_plays_the_served_scenarios_and_lists_the_cached_one_again()
        {
            // Both runs use this one folder, so the second run sees the download cache that the
            // first run filled.
            string data = GameData.TempFolder();
            try
            {
                // Search "fever", clear it, next page, More information, Enter on the row twice-selected plays it.
                var (spoken, received) = Run(data, OpenCustom + "Down Down Down Down Down Down Down Down Down Return f e v e r Return wait 1 " +
                    "Down Return wait 1 Down Down Down Down Return wait 1 Down Down Down Down Down Down Down Down Return wait 1 Up Up Return wait 2");
                Assert.Contains("Total, 2, 17 of 26", spoken);
                Assert.Contains("Night Fever, by Ben Hale. 0 up, 0 down, 20 of 26", spoken);
                Assert.Contains("Popup. Night Fever. By Ben Hale. Updated 2026-05-11 09:15. A fever that only spreads after dark. Votes: 0 up, 0 down.", spoken);
                Assert.Contains(spoken, l => l.StartsWith("Disease type. "));
                // The list requests must be distinct and in this order: the first page, the
                // search, then the next page with from=1. Every one of them asks for count=1.
                Assert.Equal(new[] { "count=1&platform=windows&tab=all", "count=1&search=fever&platform=windows&tab=all", "count=1&from=1&platform=windows&tab=all" }, received.Where(r => r.StartsWith("GET s.scenarios.example/plague/scenarios?")).Select(r => r.Split('?')[1]).Distinct());
                // Playing a scenario ends with two requests for id 1002: the download lookup, then
                // its zip.
                Assert.Equal(new[] { "GET s.scenarios.example/plague/scenarios_download?id=1002", "GET s.scenarios.example/plague/files/1002.zip" }, received.TakeLast(2));

                // Started again: Local files lists the scenario the cache holds.
                (spoken, _) = Run(data, OpenCustom + "Down Down Down Down Down Return wait 1 " + string.Join(" ", Enumerable.Repeat("Down", 14)));
                // The second run's only input is the same data folder, so the scenario it lists
                // comes from the cache.
                Assert.Contains("Night Fever, 19 of 22", spoken);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void A_scenario_whose_icon_is_not_a_png_still_finishes_loading_its_icons()
        {
            // A JPEG saved under a .png name: the icon loader refuses it, and the wait for the icons,
            // which a download waits on before the game starts, still ends.
            using var s = new WebScene();
            s.Add<PNGLoader>("PNGLoader");
            string folder = GameData.TempFolder();
            try
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "WebScenarios", "1002", "scenario.txt"), Path.Combine(folder, "scenario.txt"));
                File.WriteAllBytes(Path.Combine(folder, "photo.png"), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
                Scenario scenario = Scenario.LoadScenario("1002", false, true, folder);
                // The icon count must drop back to zero even though the loader refuses the file;
                // otherwise Until fails after its frame limit.
                WebScene.Until(() => scenario.iconsLoading == 0);
                // The refused icon is not kept.
                Assert.Empty(scenario.customIcons);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void A_vote_on_the_selected_scenario_is_sent_and_its_new_count_read_back()
        {
            string data = GameData.TempFolder();
            try
            {
                var (spoken, received) = Run(data, OpenCustom + "End Up Up Up Up Return wait 1 Down Return wait 1");
                // The vote for scenario 1001 is sent with rating=1.
                Assert.Contains("GET s.scenarios.example/plague/scenarios_rate?id=1001&rating=1", received);
                Assert.Contains("Popup. Red Tide. By Ada Moss. Updated 2026-03-02 12:30. A toxic algae bloom spreads along the coasts. Votes: 1 up, 0 down. You voted it up.", spoken);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void A_bug_report_is_only_sent_once_its_fields_are_filled_and_then_reported_as_sent()
        {
            string data = GameData.TempFolder();
            try
            {
                // Help and info, Report; Send while empty; then the e-mail, the description, the category Crash, and Send.
                var (spoken, received) = Run(data, "Down Down Down Down Down Down Down Down Down Return wait 1 Down Down Down Return wait 1 Down Return wait 1 " +
                    "Down Down Down Return a n n At m a i l . o r g Return Down Return i t Space s t o p s Return Down Down Down Down Return Home Return wait 3");
                Assert.Contains("Confirmation. Report sent. Thank you. Your report has been sent.. Choices: OK.", spoken);
                // Single fails on zero or several matches, so the Send pressed while the fields
                // were empty must not have posted anything.
                string sent = Assert.Single(received, r => r.StartsWith("POST www.support.example/gamesupport.php "));
                // The body is form-encoded, so "@" arrives as %40 and the space as "+".
                Assert.StartsWith("POST www.support.example/gamesupport.php email=ann%40mail.org&news=0&cat=Crash&desc=it+stops", sent);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void Launch_on_the_scenario_creator_notice_starts_its_program_once()
        {
            using var s = new WebScene();
            // Any old log is deleted first, so only this run's start is counted.
            string log = Path.Combine(Application.persistentDataPath, "scenario-creator.log");
            File.Delete(log);
            s.Add<CConfirmOverlay>("Red_Confirm_Overlay").Initialise();
            var analytics = MenuScene.Add<Transform>(s.Menu.Root, "Analytics").gameObject;
            // The object is made inactive before the components are added, so they do not wake
            // during setup.
            analytics.SetActive(false);
            Analytics.instance = analytics.AddComponent<Analytics>();
            Analytics.instance.ga = analytics.AddComponent<GoogleAnalytics>();
            var start = s.Add<CMainStartSubScreen>("Main_Sub_Main");
            string folder = Directory.GetCurrentDirectory();
            // The call and the click run with the test output directory as the current directory;
            // the finally block restores it and clears Analytics.instance.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            try
            {
                start.ScenarioCreator();
                // The click on the confirm overlay's B button is what starts the program.
                UICamera.Notify(s.Menu.UI.redConfirmOverlay.buttonB.gameObject, "OnClick", null);
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
                Analytics.instance = null;
            }
            WebScene.Until(() => File.Exists(log));
            // The extra 200 ms after the log appears gives a second start time to write, so Single
            // would catch a double launch.
            System.Threading.Thread.Sleep(200);
            Assert.Single(File.ReadAllLines(log), l => l.StartsWith("scenario creator stand-in: started"));
        }

        [Fact]
        public void An_outbreak_win_posts_its_score_and_the_multiplayer_rank_table_does_not_rank_it()
        {
            using var s = new WebScene();
            using var g = new ClassicGame();
            // The score is posted under this local player's ID, which the test later reads back.
            CGameManager.localPlayerInfo = CNetworkManager.CreateNetwork().LocalPlayerInfo;
            MissionController.Initialise();
            // A mission of seed 6 draws its disease from bacteria and virus, the only map mods it needs.
            var mods = new GameObject("EncodedResources").AddComponent<EncodedResources>();
            // Both disease types are listed as not auto-selectable.
            mods.resources = new[] { new EncodedResources.Resource { name = "mapmods", path = "Data/Outbreak/mapmods.txt",
                asset = new TextAsset("disease_bacteria:\n auto_selectable:false\ndisease_virus:\n auto_selectable:false\n") } };
            Disease disease = g.ChooseBacteria();
            MissionController.Instance.OnGameEnd(disease, MissionController.Instance.GetMission(6), true);
            // The server keeps one line per posted score in scores.txt, and the test waits for the
            // first one.
            WebScene.Until(() => s.Kept("scores.txt").Length == 1);
            UnityEngine.Object.DestroyImmediate(mods.gameObject);
            // The kept line is split on '|', and its first two fields must be the mission number
            // and the player ID.
            string[] posted = s.Kept("scores.txt")[0].Split('|');
            Assert.Equal(("6", CGameManager.localPlayerInfo.PlayerID), (posted[0], posted[1]));

            var rankings = MenuScene.Add<MultiplayerRankings>(s.Menu.Root, "MultiplayerRankings");
            rankings.entriesPerPage = 10;
            rankings.Init();
            MultiplayerRankingsEntry mine = null;
            MultiplayerRankingsPage page = null;
            // The VersusMP table is requested for the posting player, and the callback stores both
            // the page and the player's own entry.
            rankings.LoadMultiplayerRankings(IGame.GameType.VersusMP, 0, posted[1], -1, (p, e) => (page, mine) = (p, e));
            WebScene.Until(() => mine != null);
            // Rank -1 with rating 0 and an empty page shows that the posted outbreak score did not
            // place the player in the table.
            Assert.Equal((-1, 0), (mine.rank, mine.rating));
            Assert.Empty(page.entries);
        }
    }
}
