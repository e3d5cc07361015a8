/*
 * Generates, caches and scores daily challenge missions, each keyed by an integer seed built from
 * the UTC day count. Initialise creates the singleton and loads persisted settings, reward state,
 * a name generator and the country list. GetMission then builds each mission on first request from
 * fixed-seed random generators, storing its map position in settings. OnGameEnd turns a finished
 * game into a score, updates persisted totals, wins, best scores and per-difficulty tallies, and
 * uploads the score. OnServerCommsReceived stores per-seed percentile tables, which
 * GetPercentilePopupDescription turns into ranked text lines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class MissionController {
    public static string KeyLastBonusSeed = "olbs";
    public static string KeyLastTrialSeed = "olts";
    public static string KeyRequiredOtherGame = "oog";
    public delegate bool IsInstalledDelegate(string game);
    /// <summary>
    /// Asked by IsInstalled for non-empty game names; with several subscribers the multicast call
    /// returns only the last handler's result.
    /// </summary>
    public event IsInstalledDelegate IsInstalledCallback;
    public static string RebelInc = "rebelinc";
    public static string AfterInc = "afterinc";
    /// <summary>
    /// Stays null until Initialise runs, so every static caller depends on Initialise having been
    /// called first.
    /// </summary>
    public static MissionController Instance { get; private set; }
    public OutbreakSettings OutbreakSettings { get; private set; }
    /// <summary>
    /// Cache of generated missions by seed, filled lazily by GetMission and pruned by
    /// RemoveOldMissions; GenerateRandomPosition and GetCompletedPositions read the positions
    /// stored here.
    /// </summary>
    public Dictionary<int, Mission> missions = new Dictionary<int, Mission>();
    /// <summary>
    /// Per seed, a flat list of alternating top value and score threshold, e.g. [90, 5000, 50,
    /// 3000], as validated by TryParseServerPercentiles.
    /// </summary>
    private Dictionary<int, List<int>> percentiles = new Dictionary<int, List<int>>();
    public Mission SelectedMission { get; private set; }
    public bool HasSelectedMission { get { return SelectedMission != null; } }
    /// <summary>
    /// Whole-day offset added to the day count and to "now" in the time-remaining maths, so every
    /// seed and countdown shifts together.
    /// </summary>
    public int DebugTimeTravel = 0;
    public List<BasicCountry> BasicCountries { get; private set; }
    public RewardController rewards;
    private NameGenerator nameGenerator;
    /// <summary>
    /// Settings key prefix; with a difficulty number appended it counts missions whose best winning
    /// difficulty is that number, kept by OnGameEnd and read by GetCompletedPositions.
    /// </summary>
    private const string KeyPerDifficulty = "dwin_";
    private const string KeyPerPercentile = "per_";
    public string ScoreSummaryRankLoss = "-";

    /// <summary>
    /// Settings are loaded before the rewards and country data are created, so anything reading
    /// persisted values during setup sees stored data rather than defaults.
    /// </summary>
    public static void Initialise() {
        Instance = new MissionController();
        Instance.OutbreakSettings = new OutbreakSettings();
        Instance.OutbreakSettings.LoadSettings();
        Instance.rewards = new RewardController();
        Instance.nameGenerator = new NameGenerator("Outbreak/outbreaknames.txt");
        Instance.LoadBasicCountries();
    }

    /// <summary>
    /// The second file only supplies centre points; each of its ids must already exist in the main
    /// list, because the Find result is dereferenced directly.
    /// </summary>
    private void LoadBasicCountries() {
        BasicCountries = DataImporter.ImportBasicCountries(CGameManager.LoadGameText("World/countries.txt"));
        List<BasicCountry> pcCountries = DataImporter.ImportBasicCountries(CGameManager.LoadGameText("World/pccountries.txt"));
        foreach(BasicCountry pcCountry in pcCountries) {
            BasicCountry basicCountry = BasicCountries.Find((BasicCountry a) => { return a.id == pcCountry.id; });
            basicCountry.pcCountryCenter = pcCountry.pcCountryCenter;
        }
    }

    public string ScoreSummaryTitle { get { return CLocalisationManager.GetText("Outbreak Summary", CLocalisationManager.ETextType.EAllText, null); } }
    public string ScoreSummaryRank { get { return CLocalisationManager.GetText("Global Rank", CLocalisationManager.ETextType.EAllText, null); } }

    public string xpEarnedPopupDescription { get { return CLocalisationManager.GetText("You have earned %s points. Choose a reward to permanently boost your Pathogen for future Outbreaks.", CLocalisationManager.ETextType.EAllText, null); } }
    public string xpEarnedPopupButton1 { get { return CLocalisationManager.GetText("Choose", CLocalisationManager.ETextType.EAllText, null); } }
    public string xpEarnedPopupButton1fterTrial { get { return CLocalisationManager.GetText("Unlock", CLocalisationManager.ETextType.EAllText, null); } }
    public string percentilePopupTitle { get { return CLocalisationManager.GetText("Global Outbreak Report", CLocalisationManager.ETextType.EAllText, null); } }

    /// <summary>
    /// Fills "%s" with the short "Top N%" form and "%d" with the score, then writes the line with a
    /// leading space and a trailing newline.
    /// </summary>
    public static void PrintGlobalPercentage(string labelText, int label, int score, StringBuilder ss) {
        ss.Append(" ");
        ss.Append(labelText.Replace("%s", GetFormattedPercentile(label, false)).Replace("%d", score.ToString()));
        ss.AppendLine();
    }

    /// <summary>
    /// An empty or null game name counts as installed; without a subscribed handler the answer is
    /// false, with an error logged.
    /// </summary>
    public bool IsInstalled(string game) {
        if (string.IsNullOrEmpty(game))
            return true;
        if (IsInstalledCallback != null) {
            return IsInstalledCallback(game);
        }
        Debug.LogError("IsInstalled called before IsInstalledCallback was set, returning false.");
        return false;
    }

    public bool IsBought() {
        return true;
    }

    /// <summary>
    /// A seed of -1 clears the selection; any other seed creates and caches the mission if needed
    /// before selecting it.
    /// </summary>
    public void SelectMission(int seed) {
        if (seed == -1) {
            DeselectMission();
            return;
        }
        SelectedMission = GetMission(seed);
    }

    public void DeselectMission() {
        SelectedMission = null;
    }

    /// <summary>
    /// Keys are copied to an array first because removing entries while enumerating the
    /// dictionary's live key collection would throw.
    /// </summary>
    public void RemoveOldMissions(List<int> newSeeds) {
        foreach (int seed in missions.Keys.ToArray()) {
            if (!newSeeds.Contains(seed)) {
                missions.Remove(seed);
            }
        }
    }

    #region Time and Date Methods

    public int GetSecondsInADay() {
        return 60 * 60 * 24;
    }

    /// <summary>
    /// Adds whole days in seconds, e.g. time 1000 plus 2 days gives 1000 + 172800 = 173800.
    /// </summary>
    public long AddDaysToTime(long time, long daysToAdd) {
        return time + (GetSecondsInADay() * daysToAdd);
    }

    /// <summary>
    /// Integer division of Unix seconds by 86400 gives the UTC day number, which is the base for
    /// every seed.
    /// </summary>
    public int GetDaysSinceEpoch() {
        return (int)(DateTimeOffset.Now.ToUnixTimeSeconds() / GetSecondsInADay() + DebugTimeTravel);
    }

    /// <summary>
    /// Truncates to the UTC midnight at or before t for non-negative t, e.g. 90000 becomes 86400.
    /// </summary>
    public long GetStartOfDay(long t) {
        return t / GetSecondsInADay() * GetSecondsInADay();
    }

    /// <summary>
    /// Counts seconds until the end of the seed's day: today's seed lasts until next UTC midnight,
    /// and each later seed lasts one more day.
    /// </summary>
    public long GetTimeRemainingForSeed(int seed) {
        // The bonus seed is treated as today's day number, so its countdown always ends at the
        // coming midnight.
        if (seed == GetBonusSeed())//infinite time
        {
            seed = GetDaysSinceEpoch();
        }
        int daysSinceEpoch = GetDaysSinceEpoch();
        if (seed < daysSinceEpoch) {
            Debug.LogError(string.Format("Seed {0} provided is from before the base seed {1}. This may be unexpected.", seed, daysSinceEpoch));
            return 0;//expire now
        }
        long numberOfDaysIntoTheFuture = seed - daysSinceEpoch;
        // The debug offset is applied in seconds here so that "now" matches the shifted day count
        // used for daysSinceEpoch.
        long nowWithDebug = DateTimeOffset.Now.ToUnixTimeSeconds() + DebugTimeTravel * GetSecondsInADay();
        long todayMidnight = GetStartOfDay(nowWithDebug);
        // Example: seed = today + 2 at 10:00 UTC gives midnight + 3 days - 10 hours, i.e. 2 days
        // 14 hours remaining.
        return AddDaysToTime(todayMidnight, numberOfDaysIntoTheFuture + 1) - nowWithDebug;
    }

    public TimeSpan GetTimeRemainingForSeedAsSpan(int seed) {
        long time = GetTimeRemainingForSeed(seed);
        return new TimeSpan(time * TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// TimeSpan.Days counts whole days only, so 1 day 23 hours is shown as "1", and anything under
    /// one day falls through to the hours and minutes branch.
    /// </summary>
    public string GetTimeRemainingForSeedAsText(int seed, bool showSuffix = true) {
        TimeSpan ts = GetTimeRemainingForSeedAsSpan(seed);
        StringBuilder toReturn = new StringBuilder();
        if (ts.Days > 0) {
            if (ts.Days == 1) {
                toReturn.Append(ts.Days.ToString());
                if (showSuffix) {
                    toReturn.Append(" ").Append(CLocalisationManager.GetText(" Day Remaining", CLocalisationManager.ETextType.EAllText, null));
                }
            } else if (ts.Days == 2) {
                toReturn.Append(ts.Days.ToString());
                if (showSuffix) {
                    toReturn.Append(" ").Append(CLocalisationManager.GetText(" Days Remaining", CLocalisationManager.ETextType.EAllText, null));
                }
            } else {
                // Three or more whole days remaining shows a label instead of a number, which
                // applies to the latest daily seed.
                toReturn.Append(CLocalisationManager.GetText("Outbreak Forecast", CLocalisationManager.ETextType.EAllText, null));
            }
        } else {
            // The colon is escaped because custom TimeSpan format strings treat it as a literal
            // only when escaped; e.g. 5 h 7 min prints "05:07".
            toReturn.Append(ts.ToString(@"hh\:mm"));
            if (showSuffix) {
                toReturn.Append(" ").Append(CLocalisationManager.GetText(" Remaining", CLocalisationManager.ETextType.EAllText, null));
            }
        }
        return toReturn.ToString();
    }

    /// <summary>
    /// Compares whole days only, e.g. 2 days 23 hours is not greater than 2.
    /// </summary>
    public bool TimeRemainingGreaterThan(int seed, int days) {
        TimeSpan ts = GetTimeRemainingForSeedAsSpan(seed);
        return ts.Days > days;
    }

    #endregion

    /// <summary>
    /// Returns four consecutive day seeds starting at today's day number, then the bonus seed, e.g.
    /// day 100 gives [100, 101, 102, 103, 80082].
    /// </summary>
    public List<int> GetDailySeeds() {
        int numSeeds = 4;
        int seedToday = GetDaysSinceEpoch();

        List<int> seeds = new List<int>(numSeeds + 1);
        for (int i = 0; i < numSeeds; ++i) {
            seeds.Add(seedToday + i);
        }
        seeds.Add(GetBonusSeed());
        return seeds;
    }

    /// <summary>
    /// Generation happens at most once per seed while the entry stays cached; later calls return
    /// the same instance.
    /// </summary>
    public Mission GetMission(int seed) {
        if (missions.ContainsKey(seed) == false) {
            missions[seed] = GenerateMissionWithSeed(seed);
        }
        return missions[seed];
    }

    /// <summary>
    /// A seed with no data gets a fresh empty list that is not stored, so adding to it has no
    /// effect on the table.
    /// </summary>
    public List<int> GetPercentiles(int seed) {
        List<int> answer;
        if (percentiles.TryGetValue(seed, out answer)) {
            return answer;
        } else {
            return new List<int>();
        }
    }

    public bool HasPercentiles(int seed) {
        return percentiles.ContainsKey(seed);
    }

    /// <summary>
    /// Uses the seed two days ahead of the day number, the third entry of GetDailySeeds; the
    /// mission is generated if not yet cached.
    /// </summary>
    public bool HasPlayedTodaysLevel() {
        int seedToday = GetTodaysSeed();
        return seedToday > 0 && GetMission(seedToday).IsPlayed();
    }

    public int GetTodaysSeed() {
        return GetDaysSinceEpoch() + 2;
    }

    /// <summary>
    /// Sits 20000 below today's seed, keeping it apart from the four day seeds while still changing
    /// every day.
    /// </summary>
    public int GetBonusSeed() {
        return GetTodaysSeed() - 20000;
    }

    /// <summary>
    /// Rebuilds the percentile table from the message's "percentiles" object, whose keys are seed
    /// numbers and whose values are arrays of [top, threshold] pairs; seeds whose pairs fail
    /// validation are left out.
    /// </summary>
    public void OnServerCommsReceived(JSONNode message) {
        if (message == null)
            return;
        Dictionary<int, List<int>> newPercentiles = new Dictionary<int, List<int>>();
        JSONNode pNode = message["percentiles"];
        if (pNode != null && pNode.Count > 0) {
            foreach (var kvp in pNode.AsObject.AsDictionary) {
                // Int32.Parse throws on a non-integer key, which ends the method before the stored
                // table is replaced.
                int seed = Int32.Parse(kvp.Key);
                List<int> thresholds = new List<int>();
                if (TryParseServerPercentiles(thresholds, kvp.Value)) {
                    newPercentiles[seed] = thresholds;
                }
            }
        }
        HashSet<string> dailySeeds = new HashSet<string>();
        foreach (var kvp in newPercentiles) {
            int seedNumber = kvp.Key;
            string seedString = seedNumber.ToString();
            dailySeeds.Add(seedString);
        }
        foreach (var seedNumber in GetDailySeeds()) {
            dailySeeds.Add(seedNumber.ToString());
        }
        // Replaces the whole table, so seeds absent from this message lose their percentile data.
        percentiles = newPercentiles;
    }

    /// <summary>
    /// Accepts a non-empty array of pairs where every threshold is at least 0 and every top lies in
    /// 0..100 and never rises above the previous top; e.g. [[90,5000],[50,3000]] gives [90, 5000,
    /// 50, 3000], while [[50,1],[60,2]] fails.
    /// </summary>
    bool TryParseServerPercentiles(List<int> res, JSONNode percentiles) {
        res.Clear();
        var arr = percentiles.AsArray;
        if (arr == null || arr.Count == 0) {
            Debug.LogError("Percentiles is empty array");
            return false;
        }
        // Starting at 100 lets the first top be any value in range, while later tops must not
        // increase.
        int last = 100;
        for (int i = 0; i < arr.Count; ++i) {
            var pair = arr[i].AsArray;
            if (pair == null || pair.Count < 2) {
                Debug.LogError(string.Format("Bad pair {0}", pair));
                return false;
            }
            int top = pair[0].AsInt;
            int thresh = pair[1].AsInt;
            if (thresh < 0) {
                Debug.LogError("Negative threshold");
                return false;
            }
            if (top < 0 || top > 100) {
                Debug.LogError("Top out of range");
                return false;
            }
            if (top > last) {
                Debug.LogError(string.Format("Top exceeds last value of {0}", last));
                return false;
            }
            res.Add(top);
            res.Add(thresh);

            last = top;
        }
        return true;
    }

    // New Score stuff

    public void OnGameEnd(Disease disease, Mission mission, bool win) {
        // A win records score, XP, achievements and difficulty, then uploads the score; a loss
        // only increments the mission's loss counter.
        if (win) {
            // ComputeScore returns 0 when cheats were used, so the total and best score are
            // unchanged and 0 is what gets uploaded.
            int score = ComputeScore(win, disease, mission).Item1;

            // Total score across ever mission
            string keyTotalScore = "mission_total_score";
            int totalScore = OutbreakSettings.GetInt(keyTotalScore, 0);
            OutbreakSettings.SetInt(keyTotalScore, totalScore + score);

            // The stored win count is incremented rather than recounted, so a count of 1 marks the
            // first win of this mission.
            int numWins = mission.GetCachedWins() + 1;

            bool firstMissionWin = numWins == 1;
            OutbreakSettings.SetInt(mission.MakeKey(Mission.KeyNumWins), numWins);
            OutbreakSettings.SetInt(mission.MakeKey(Mission.KeyScore), Mathf.Max(mission.GetCachedScore(), score));

            // XP is transacted only on the first win, so replays cannot earn a mission's XP twice;
            // achievement thresholds are checked against the total earned XP.
            if (firstMissionWin) {
                rewards.TransactXP(mission);

                int earned = rewards.CalculateEarnedXP();

                if (earned >= 5) {
                    CGameManager.AwardAchievement(EAchievement.A_OutbreakSurvivor);
                }
                if (earned >= 10) {
                    CGameManager.AwardAchievement(EAchievement.A_OutbreakVeteran);
                }
                if (earned >= 20) {
                    CGameManager.AwardAchievement(EAchievement.A_OutbreakLegend);
                }
            }

            // Remember the last XP bar that has unchoosen rewards
            for (int i = 0; i < mission.xp.Length; ++i) {
                if (mission.xp[i] > 0 && rewards.CalculateAvailable(i) > 0) {
                    OutbreakSettings.SetInt(RewardController.KeyLastMissionXpBar, i);
                    break;
                }
            }

            // Difficulty stuff
            int dwin = mission.GetCachedDifficulty();
            // Only raising the best difficulty moves this mission between tallies: the old tally
            // loses one and the new gains one, e.g. best 1 then a win at 3 moves one count from
            // the 1 tally to the 3 tally.
            if (disease.difficulty > dwin) {
                // shift down 1 tally and recalculate
                if (dwin != -1) {
                    // A cached difficulty of -1 has no tally to reduce; otherwise the default of 1
                    // keeps the decrement from going below zero for a missing key.
                    OutbreakSettings.SetInt(KeyPerDifficulty + dwin, OutbreakSettings.GetInt(KeyPerDifficulty + dwin, 1) - 1);
                }
                OutbreakSettings.SetInt(KeyPerDifficulty + disease.difficulty, OutbreakSettings.GetInt(KeyPerDifficulty + disease.difficulty, 0) + 1);
            }
            OutbreakSettings.SetInt(mission.MakeKey(Mission.KeyDifficulty), Mathf.Max(mission.GetCachedDifficulty(), disease.difficulty));
            // The upload runs as a coroutine, so this method returns before the request completes.
            PostData("http://scores.example/plague/scores/post", mission.seed, score);
        } else {
            // The loss count is read straight from settings rather than through a cached accessor,
            // then stored incremented.
            int numLosses = OutbreakSettings.GetInt(mission.MakeKey(Mission.KeyNumLoss), 0) + 1;
            OutbreakSettings.SetInt(mission.MakeKey(Mission.KeyNumLoss), numLosses);
        }
    }

    /// <summary>
    /// Returns (score, grade). Example: difficulty 2 gives diff 1.6; day 100 gives a time penalty
    /// of 150 * ln 100 ≈ 690.8; a 50% cure gives a bonus of 100 * 0.5 * 1.6 = 80; score = 2400 -
    /// 690.8 - 80 ≈ 1629.
    /// </summary>
    private (int, int) ComputeScore(bool isWin, Disease disease, Mission mission) {
        // Cheating or losing gives (0, 0); the popup relies on a stored score of 0 to mean there
        // is no scored win.
        if (disease.numCheats > 0 || !isWin) {
            return (0, 0);
        } else {
            float diff;
            if (disease.difficulty == 3) {
                diff = 1.9f;
            } else if (disease.difficulty == 2) {
                diff = 1.6f;
            } else if (disease.difficulty == 1) {
                diff = 1.3f;
            } else {
                diff = 1f;
            }
            float cure_percent = 0f;
            // Guards the division; with no cure requirement the cure term is zero.
            if (disease.cureRequirements > 0) {
                cure_percent = (disease.globalCureResearch / (float)disease.cureRequirements);
            }
            float cure_bonus = 100 * cure_percent * diff;
            int day = disease.turnNumber;
            // Turns below 1 are clamped because Mathf.Log(0) is negative infinity and a fraction
            // below 1 would make the penalty negative.
            if (day < 1) {
                day = 1;
            }
            float time_penalty = 150 * Mathf.Log(day);
            float score = diff * 1500 - time_penalty - cure_bonus;
            // The floor keeps every cheat-free win above 0, so it stays distinct from the loss
            // case.
            if (score < 1) {
                score = 1;
            }

            int grade = 0;
            // Grade tiers by turn: under 548 gives 3, under 913 gives 2, otherwise 1.
            if (disease.turnNumber < 548) {
                grade = 3;
            } else if (disease.turnNumber < 913) {
                grade = 2;
            } else {
                grade = 1;
            }
            return ((int)score, grade);
        }
    }

    /// <summary>
    /// Builds the report text: a header with seed and name, then either status messages or "Top N%
    /// score" lines drawn from the seed's percentile pairs, with the player's own line marked by
    /// asterisks.
    /// </summary>
    public string GetPercentilePopupDescription(int seed) {
        Mission mission = GetMission(seed);
        StringBuilder ss = new StringBuilder();
        if (mission != null) {
            ss.Append(CLocalisationManager.GetText("Outbreak", CLocalisationManager.ETextType.EAllText, null)).Append(": #").Append(seed).Append("—").Append(mission.name).AppendLine();
            if (HasPercentiles(mission.seed)) {
                List<int> percentiles = GetPercentiles(mission.seed);
                if (percentiles.Count > 0) {
                    int score = mission.GetCachedScore();
                    // mask out scores
                    List<int> keys = new List<int>();
                    // Keys are the even positions of the flat list, i.e. where each pair's top
                    // value sits.
                    for (int i = 0; i < percentiles.Count(); i += 2) {
                        keys.Add(i);
                    }
                    // scores that are losses
                    if (score == 0) {
                        // Without a scored win, the three pairs whose top values are nearest 75,
                        // 50 and 25 are shown in that order.
                        int[] losses = { 75, 50, 25 };
                        for (int loss = 0; loss < losses.Length; ++loss) {
                            int target = losses[loss];
                            keys.Sort((int a, int b) => { return Mathf.Abs(percentiles[a] - target).CompareTo(Mathf.Abs(percentiles[b] - target)); });
                            int k = keys.First();
                            // The label printed is 100 minus the stored top, e.g. a top of 75 is
                            // shown as "Top 25%".
                            PrintGlobalPercentage(CLocalisationManager.GetText("%s %dpts", CLocalisationManager.ETextType.EAllText, null), Mathf.Abs(percentiles[k] - 100), percentiles[k + 1], ss);
                        }
                    }
                    else {
                        // Sorts pairs by how close their threshold is to the player's score.
                        // Example table [90,5000, 50,3000, 10,1000] with score 3200 picks the pair
                        // at index 2, since its threshold is 200 away.
                        keys.Sort((int a, int b) => { return Mathf.Abs(percentiles[a + 1] - score).CompareTo(Mathf.Abs(percentiles[b + 1] - score)); });
                        int thisKey = keys.First();
                        thisKey += 1; //index into this entry+1 as everything is stored in pairs and drawn down
                                      // now that we have two candidates, since we go down we want above, since we go up we want below
                        int linesLeft = 3;
                        // If the score is below the nearest threshold, listing upward starts at
                        // that pair; otherwise at the previous one. In the example 3200 ≥ 3000, so
                        // rangeStart is 1.
                        int rangeStart = score < percentiles[thisKey] ? thisKey : thisKey - 2;

                        // rangeStart is -1 only when the nearest pair is the first and the score
                        // reaches it; then no pairs are listed above the player.
                        if (rangeStart > 0) {
                            List<(int, int)> entriesTocheck = new List<(int, int)>();
                            int i;
                            for (i = rangeStart; linesLeft > 0; i -= 2) {
                                if (i < 0)
                                    break;
                                entriesTocheck.Add((percentiles[i - 1], percentiles[i]));
                                linesLeft--;
                            }
                            // Pairs were collected walking toward the start of the list, so they
                            // are printed in reverse to keep list order; the example prints "Top
                            // 10% 5000pts".
                            for (i = entriesTocheck.Count() - 1; i >= 0; i--) {
                                PrintGlobalPercentage(CLocalisationManager.GetText("%s %dpts", CLocalisationManager.ETextType.EAllText, null), Mathf.Abs(entriesTocheck[i].Item1 - 100), entriesTocheck[i].Item2, ss);
                            }
                        }

                        // The player's own percentile comes from the mission rather than the
                        // table, so it can lie between listed rows.
                        int pct = mission.CalculatePercentile(score);
                        PrintGlobalPercentage("*" + CLocalisationManager.GetText("%s %dpts", CLocalisationManager.ETextType.EAllText, null) + "*", pct, score, ss);

                        // Downward listing includes the nearest pair only if the score exceeds it.
                        // The example continues with "Top 50% 3000pts" and "Top 90% 1000pts".
                        rangeStart = score > percentiles[thisKey] ? thisKey : thisKey + 2;
                        linesLeft = 3;
                        for (int j = rangeStart; linesLeft > 0; j += 2) {
                            // Stops at the end of the list or at the first threshold the score
                            // does not reach, with at most three lines.
                            if (j >= percentiles.Count() || score < percentiles[j])
                                break;
                            PrintGlobalPercentage(CLocalisationManager.GetText("%s %dpts", CLocalisationManager.ETextType.EAllText, null), Mathf.Abs(percentiles[j - 1] - 100), percentiles[j], ss);
                            linesLeft--;
                        }
                    }
                } else {
                    ss.Append(CLocalisationManager.GetText("Gathering Outbreak infection data...", CLocalisationManager.ETextType.EAllText, null));
                }
            } else {
                ss.Append(CLocalisationManager.GetText("This Outbreak is currently contained to the lab!", CLocalisationManager.ETextType.EAllText, null));
            }
        } else {
            ss.Append(CLocalisationManager.GetText("No Outbreak selected", CLocalisationManager.ETextType.EAllText, null));
        }
        return ss.ToString();
    }

    /// <summary>
    /// Clears rewards and each cached mission's data before wiping all settings and saving, so
    /// stored positions, wins and tallies are gone after this call.
    /// </summary>
    public void FactoryResetOfSorts() {
        rewards.FactoryResetOfSorts();

        foreach (var kvp in missions) {
            kvp.Value.FactoryResetOfSorts();
        }
        OutbreakSettings.Clear();
        OutbreakSettings.Save();
    }

    /// <summary>
    /// The short form is only "Top N%". The long form returns "Patient Zero" for 0, "-" for
    /// negative values, and otherwise appends a rank name, e.g. 15 gives "Top 15% (Elite)"; values
    /// above 100 get no rank.
    /// </summary>
    public static string GetFormattedPercentile(int percentile, bool longFormat = true) {
        string text = CLocalisationManager.GetText("Top %d%%", CLocalisationManager.ETextType.EAllText, null).Replace("%d", percentile.ToString()).Replace("%%", "%");
        if (!longFormat) {
            return text;
        }
        if (percentile == 0) {
            return CLocalisationManager.GetText("Patient Zero", CLocalisationManager.ETextType.EAllText, null);
        }
        if (percentile < 0) {
            return "-";
        }
        string rank = null;
        if (percentile == 1) {
            rank = "Grandmaster";
        } else if (percentile <= 10) {
            rank = "Mastermind";
        } else if (percentile <= 20) {
            rank = "Elite";
        } else if (percentile <= 30) {
            rank = "Expert";
        } else if (percentile <= 40) {
            rank = "Professional";
        } else if (percentile <= 50) {
            rank = "Enthusiast";
        } else if (percentile <= 65) {
            rank = "Amateur";
        } else if (percentile <= 80) {
            rank = "Apprentice";
        } else if (percentile <= 99) {
            rank = "Novice";
        } else if (percentile <= 100) {
            rank = "Kitten";
        }
        if (rank != null) {
            text = text + " (" + CLocalisationManager.GetText(rank, CLocalisationManager.ETextType.EAllText, null) + ")";
        }
        return text;
    }

    /// <summary>
    /// Fallback icon pool for diseases without an entry in diseaseSpecificIcons.
    /// </summary>
    public readonly string[] scenarioIcons = new string[] {
        "cure_report@2x", "earthquake@2x", "event_sciencedenial", "event_syringe@2x", "flood@2x", "nuclear_explosion@2x", "play_screen_load_game@2x", "play_screen_new_game@2x", "popup_cure@2x",
        "popup_disease@2x", "popup_generic_world_icon@2x", "popup_infected@2x", "popup_news@2x", "popup_world@2x", "report_cdc@2x", "report@2x", "scenario_artificial_organs", "scenario_black_death",
        "scenario_cure", "scenario_flight_club", "scenario_frozen_virus", "scenario_global_cooling", "scenario_global_health", "scenario_global_warming", "scenario_greenland", "scenario_nipah_virus",
        "scenario_ocean_piracy", "scenario_shut_down", "scenario_smallpox", "scenario_swine_flu", "scenario_unknown_origin", "scenario_volcanic_ash", "scenario_where_is_everyone", "scenario_who_cares",
        "scenario_xenophobia", "tornado@2x", "tsunami@2x", "urban_protest@2x", "watch_list@2x", "waterport_icon_big@2x"};

    /// <summary>
    /// Icon pools for the disease types that have themed art; GenerateMissionWithSeed picks from
    /// one of these when the mission's type is present.
    /// </summary>
    public readonly Dictionary<Disease.EDiseaseType, string[]> diseaseSpecificIcons = new Dictionary<Disease.EDiseaseType, string[]> {
        {
            Disease.EDiseaseType.NEURAX, new string[] {"worm@2x", "popup_worm_plane@2x", "event_christmas"}
        },
        {
            Disease.EDiseaseType.NECROA, new string[] {"popup_hand@2x", "popup_city@2x", "popup_zombies@2x", "popup_soldier_red@2x", "popup_soldier@2x"}
        },
        {
            Disease.EDiseaseType.SIMIAN_FLU, new string[] {
                "event_ape_fist@2x", "event_aperoar@2x","event_canister@2x", "event_gensyscage@2x", "event_graffiti@2x", "event_horizon@2x", "event_horsegun@2x", "event_lab@2x", "event_labdestroyed@2x",
                "event_morgue@2x", "event_predatordrone@2x","event_zoocage@2x"
            }
        },
        {
            Disease.EDiseaseType.VAMPIRE, new string[] { "vamp_shadow_plague", "vamp_shadow_slave", "vamp_templar", "vamp_feeding", "vamp_map_icon"}
        }
    };

    /// <summary>
    /// Builds the fixed modifier that shows the mission's ambition level; it is not
    /// auto-selectable, so PickMapMods always includes it and does not count it toward the extra
    /// modifiers.
    /// </summary>
    MapMod GenerateAmbitionMapMod(Mission mission) {
        return new MapMod("ambition") {
            title = CLocalisationManager.GetText("Biosecurity Level:", CLocalisationManager.ETextType.EAllText, null) + " " + mission.ambition, base_graphic = "gas_mask_0", tech_hex_type = "experiment_x_tile_0", auto_selectable = false, display_hide = false, isAmbitionMapmod = true,
            ambition = mission.ambition
        };
    }

    /// <summary>
    /// Uses its own fixed-seed generator, so the disease choice does not consume draws from the
    /// mission's other generators. The pool is chosen by seed % 6, e.g. seed 7 uses the full
    /// eleven-entry pool.
    /// </summary>
    MapMod PickDisease(Mission mission, List<MapMod> mapmods) {
        IRand diseaseRand = new FixedSeedRand((mission.seed - 1913) * 3);
        MapMod disease_bacteria = mapmods.Find((MapMod m) => { return m.ident == "disease_bacteria"; });
        MapMod disease_virus = mapmods.Find((MapMod m) => { return m.ident == "disease_virus"; });
        MapMod disease_fungus = mapmods.Find((MapMod m) => { return m.ident == "disease_fungus"; });
        MapMod disease_parasite = mapmods.Find((MapMod m) => { return m.ident == "disease_parasite"; });
        MapMod disease_prion = mapmods.Find((MapMod m) => { return m.ident == "disease_prion"; });
        MapMod disease_rogue_nanobot = mapmods.Find((MapMod m) => { return m.ident == "disease_rogue_nanobot"; });
        MapMod disease_escaped_bio_weapon = mapmods.Find((MapMod m) => { return m.ident == "disease_escaped_bio_weapon"; });
        MapMod disease_vampire = mapmods.Find((MapMod m) => { return m.ident == "disease_vampire"; });
        MapMod disease_necroa = mapmods.Find((MapMod m) => { return m.ident == "disease_necroa"; });
        MapMod disease_simian_flu = mapmods.Find((MapMod m) => { return m.ident == "disease_simian_flu"; });
        MapMod disease_neurax = mapmods.Find((MapMod m) => { return m.ident == "disease_neurax"; });
        List<List<MapMod>> testBedFilter = new List<List<MapMod>> {
            new List<MapMod> { disease_bacteria, disease_virus },
            new List<MapMod> { disease_bacteria, disease_virus, disease_fungus, disease_parasite, disease_prion, disease_rogue_nanobot, disease_escaped_bio_weapon, disease_vampire, disease_necroa, disease_simian_flu, disease_neurax },
            new List<MapMod> { disease_bacteria, disease_virus, disease_fungus, disease_parasite, disease_prion },
            new List<MapMod> { disease_bacteria, disease_virus, disease_fungus, disease_parasite, disease_prion, disease_rogue_nanobot, disease_escaped_bio_weapon, disease_vampire, disease_necroa, disease_simian_flu, disease_neurax },
            new List<MapMod> { disease_bacteria, disease_virus, disease_fungus, disease_parasite, disease_prion },
            new List<MapMod> { disease_fungus, disease_parasite, disease_prion, disease_rogue_nanobot, disease_escaped_bio_weapon, disease_vampire, disease_necroa, disease_simian_flu, disease_neurax }
        };
        // A pool entry is null if its ident is missing from the modifier data, because Find
        // returns null on no match.
        return diseaseRand.RandomItem(testBedFilter[mission.seed % testBedFilter.Count]);
    }

    /// <summary>
    /// The modifier data is re-imported on every generation. The disease is picked first because
    /// the icon pool depends on the disease type, and the generated mission is only added to the
    /// cache by GetMission after this returns.
    /// </summary>
    Mission GenerateMissionWithSeed(int seed) {
        Mission m = new Mission(seed);
        IRand rand = new FixedSeedRand(seed);
        List<MapMod> allMapMods = DataImporter.ImportMapMods(CGameManager.LoadGameText("Outbreak/mapmods.txt"));
        m.disease = PickDisease(m, allMapMods);
        List<MapMod> initialMods = new List<MapMod> { GenerateAmbitionMapMod(m), m.disease };
        Vector2 testVector = Vector2.zero;
        float posx = 0;
        float posy = 0;
        // Position
        posx = OutbreakSettings.GetFloat(m.MakeKey(Mission.KeyPosition) + "_x", posx);
        posy = OutbreakSettings.GetFloat(m.MakeKey(Mission.KeyPosition) + "_y", posy);
        m.position = new Vector2(posx, posy);
        // A stored position of exactly (0, 0) counts as unset; a new one is generated and saved,
        // so the pin stays put across sessions.
        if (m.position == testVector) {
            m.position = GenerateRandomPosition(seed);
            OutbreakSettings.SetFloat(m.MakeKey(Mission.KeyPosition) + "_x", m.position.x);
            OutbreakSettings.SetFloat(m.MakeKey(Mission.KeyPosition) + "_y", m.position.y);
        }

        string[] icons;
        if (!diseaseSpecificIcons.TryGetValue(m.GetDiseaseType(), out icons)) {
            icons = scenarioIcons;
        }
        // The icon and the name are drawn from the same generator in this order; reordering these
        // draws would change the name produced for every seed.
        m.icon = rand.RandomItem(icons);
        m.mapmods = PickMapMods(m, allMapMods, initialMods);
        // The XP bar depends on the current reward state as well as the seed, so it is fixed only
        // while the mission stays cached.
        DetermineXp(m);
        m.name = nameGenerator.Generate(rand, 30);

        return m;
    }

    /// <summary>
    /// A candidate is rejected if any non-empty id in its exclusion list is already picked, or if
    /// any non-empty id in its requirement list is not yet picked.
    /// </summary>
    bool ShouldPick(MapMod candidate, List<string> existing) {
        foreach (string req in candidate.requiredModifiersAndNotVec) {
            if (!string.IsNullOrEmpty(req) && existing.Contains(req)) {
                Debug.Log("Cannot pick " + candidate.ident + " conflict with " + req);
                return false;
            }
        }
        foreach (string req in candidate.requiredModifiersAndVec) {
            if (!string.IsNullOrEmpty(req) && !existing.Contains(req)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts from the initial modifiers, then draws weighted random extras from the
    /// auto-selectable modifiers allowed at the mission's ambition until a seeded target count is
    /// reached or the candidates run out.
    /// </summary>
    List<MapMod> PickMapMods(Mission mission, List<MapMod> allMapMods, List<MapMod> initialMods) {
        IRand rand = new FixedSeedRand(mission.seed + 8927);
        List<MapMod> picked = new List<MapMod>();
        List<string> pickedIds = new List<string>();
        // Counts initial modifiers that are not auto-selectable, so the target applies only to
        // extras beyond them.
        int initialAlways = 0;
        for (int i = 0; i < initialMods.Count(); ++i) {
            picked.Add(initialMods[i]);
            pickedIds.Add(initialMods[i].ident);
            if (!initialMods[i].auto_selectable) {
                initialAlways++;
            }
        }

        RandomPicker rp = new RandomPicker(rand);
        int poolIndex = 0;
        // poolIndex advances with i on every iteration, including skipped entries, so each picker
        // identity is a direct index into allMapMods.
        for (int i = 0; i < allMapMods.Count; ++i, poolIndex++) {
            MapMod m = allMapMods[i];
            if (mission.ambition < m.ambition_min || mission.ambition > m.ambition_max) {
                continue;
            }
            if (!m.auto_selectable) {
                continue;
            }

            rp.AddPossibility(poolIndex, m.odds);
        }

        // All seven ranges are drawn every time, keeping the generator state the same whatever
        // slot is used; seed % 7 then chooses one, e.g. seed 10 uses slot 3, a count of 1 or 2.
        int[] numOptions = {
            rand.RandomIntInclusive(1, 3)
            ,rand.RandomIntInclusive(0,2)
            ,rand.RandomIntInclusive(1,4)
            ,rand.RandomIntInclusive(1,2)
            ,rand.RandomIntInclusive(1,3)
            ,rand.RandomIntInclusive(0,2)
            ,rand.RandomIntInclusive(2,5)
        };
        int targetNumber = numOptions[mission.seed % numOptions.Length];

        // Bonus missions get one more extra modifier, capped at 5.
        if (mission.IsBonus()) {
            // increase by 1
            targetNumber = Mathf.Min(5, targetNumber + 1);
        }

        // A rejected candidate is not retried, so conflicts can leave fewer picks than the target.
        while (rp.Count() > 0 && (picked.Count - initialAlways) < targetNumber) {
            MapMod candidate = allMapMods[rp.Pop()];
            if (ShouldPick(candidate, pickedIds)) {
                picked.Add(candidate);
                pickedIds.Add(candidate.ident);
                // Picking a modifier with a category triples the weight of every remaining
                // candidate in the same category, making related modifiers more likely; weights
                // are recomputed only if one changed.
                if (!string.IsNullOrEmpty(candidate.odds_category_increase)) {
                    bool resort = false;
                    for (int i = 0; i < rp.Count(); ++i) {
                        int identity = rp.GetIdentity(i);
                        MapMod item = allMapMods[identity];
                        if (candidate.odds_category_increase == item.odds_category_increase) {
                            resort = true;
                            float current = rp.GetWeightByIndex(i);
                            rp.UpdatePossibilityByIndex(i, current * 3f);
                        }
                    }
                    if (resort) {
                        rp.RecomputeWeights();
                    }
                }
            }
        }
        return picked;
    }

    /// <summary>
    /// Tries up to 100 seeded points and returns the first that is not too close to any cached
    /// mission's position; the mission being generated is not yet in the cache.
    /// </summary>
    Vector2 GenerateRandomPosition(int seed) {
        IRand rand = new FixedSeedRand((int)(seed * 1.4f + 1955f));
        Vector2 testVector = Vector2.zero;
        var bestPot = (pot: testVector, best: 0f);
        int iterations = 100;
        for (; iterations > 0; --iterations) {
            testVector = rand.RandomVector2();
            bool suitable = true;
            foreach (KeyValuePair<int, Mission> entry in missions) {
                if (entry.Value == null)
                    continue;
                float dist = (testVector - entry.Value.position).sqrMagnitude;
                // A squared distance below 0.115 (distance about 0.34) rejects the point; only the
                // first conflict found is measured.
                if (dist < 0.115f) {
                    // reject because it's too close to something
                    suitable = false;
                    // Keeps the rejected point whose first measured conflict was farthest away as
                    // the fallback.
                    if (dist <= bestPot.best) {
                        break;
                    }
                    bestPot = (testVector, dist);
                    break;
                }
            }
            if (suitable)
                return testVector;
        }
        if (iterations == 0) {
            // we timed out, accept best available anyway
            Debug.LogError(string.Format("Timeout elapsed while generating pin-position. Seed: '{0}', best: {1}", seed, bestPot.best));
        }
        // Returns the best fallback after 100 failures, or (0, 0) if no rejected point measured
        // above zero.
        return bestPot.pot;
    }

    /// <summary>
    /// Generates any daily missions not yet cached; the bonus seed counts only if its mission
    /// reports being standard.
    /// </summary>
    public bool CompletedAllStandardMissions() {
        List<int> seeds = GetDailySeeds();
        foreach (int seed in seeds) {
            Mission m = GetMission(seed);
            if (m.IsStandard() && m.GetCachedWins() == 0) {
                return false;
            }
        }
        return true;
    }

    // the discarded positions are completed missions beyond what previously existed
    public List<float> GetCompletedPositions(int difficulty) {
        // The tally minus the cached missions at this difficulty gives the number of earlier wins
        // with no mission in memory, e.g. a tally of 5 with 2 cached gives 3.
        int completed = OutbreakSettings.GetInt(KeyPerDifficulty + difficulty, 0);
        foreach (KeyValuePair<int, Mission> entry in missions) {
            if (completed > 0 && entry.Value.GetCachedDifficulty() == difficulty) {
                completed -= 1;
            }
        }
        // The fixed seed gives the same made-up positions on every call, so those pins do not move
        // between refreshes.
        IRand rand = new FixedSeedRand(1987 + difficulty * 17);
        List<float> toReturn = new List<float>();
        for (int i = 0; i < completed; ++i) {
            toReturn.Add(rand.RandomFloat());
            toReturn.Add(rand.RandomFloat());
        }
        // Returns flat [x, y] pairs, made-up ones first, then real positions; the example gives 10
        // floats.
        foreach (KeyValuePair<int, Mission> entry in missions) {
            if (entry.Value.GetCachedDifficulty() == difficulty) {
                toReturn.Add(entry.Value.position.x);
                toReturn.Add(entry.Value.position.y);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Flat list read in groups of three: icon name, label, value.
    /// </summary>
    public List<string> GetTable() {
        List<string> table = new List<string> {
            "experiment_x_people_white",
            CLocalisationManager.GetText("Total Score:", CLocalisationManager.ETextType.EAllText, null),OutbreakSettings.GetInt("mission_total_score", 0).ToString(),
            "experiment_x_outbreak_icon_white@3x",
            CLocalisationManager.GetText("Completed Outbreaks:", CLocalisationManager.ETextType.EAllText, null),rewards.CalculateEarnedXP().ToString()
        };
        return table;
    }

    public string GetCheatLimitMessage(bool isOutbreak) {
        if (isOutbreak) {
            return CLocalisationManager.GetText("CHEATS ACTIVE - You won't get a score or earn xp.", CLocalisationManager.ETextType.EAllText, null);
        } else {
            return CLocalisationManager.GetText("DANGER - Cheats currently activated!", CLocalisationManager.ETextType.EAllText, null);
        }
    }

    #region HTTP post

    /// <summary>
    /// Runs the upload as a coroutine on a separate existing object, since this class cannot start
    /// coroutines itself.
    /// </summary>
    void PostData(string url, int seed, int score, string uid = "") {
        ElvotixAnalytics.instance.StartCoroutine(CoPostData(url, seed, score, uid));
    }

    IEnumerator CoPostData(string url, int seed, int score, string uid = "") {
        // Waits one frame before building the request, so the upload work starts after the calling
        // frame.
        yield return null;

        WWWForm form = new WWWForm();

        // With no uid given, the local player's id is used.
        if (String.IsNullOrEmpty(uid)) {
            uid = CGameManager.localPlayerInfo.PlayerID;
        }

        string name = "";
        // GetMission generates and caches the mission if needed, so the name is available even for
        // a seed not yet cached.
        Mission mission = GetMission(seed);
        if (mission != null) {
            name = mission.name;
        }

        form.AddField("level_seed", seed);
        form.AddField("uid", uid);
        form.AddField("score", score);
        form.AddField("level_name", name);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();
        if (!String.IsNullOrEmpty(www.error))
            Debug.LogError(www.error);
        else
            Debug.Log("Mission data sent");
    }

    #endregion

    /// <summary>
    /// The seed modulo 6 (computed on seed + 7) gives an odd value half the time, which
    /// strongly favours bar 0, 1 or 2. Bars with no choices left are never added, so the bias
    /// cannot select a full bar.
    /// </summary>
    void DetermineXp(Mission mission) {
        // This generator's seed is scaled away from the mission seed so its draws differ from the
        // mission's main generator.
        int seed = (mission.seed + 7) * 8;
        IRand rand = new FixedSeedRand(seed);
        float[] bias = new float[3];

        int xpTypePicked = (mission.seed + 7) % 6;
        switch (xpTypePicked) {
        case 1:
            bias[0] += 100000000;
            break;
        case 3:
            bias[1] += 100000000;
            break;
        case 5:
            bias[2] += 100000000;
            break;
        }
        RandomPicker xpRewardChooser = new RandomPicker(rand);
        for (int i = 0; i < 3; ++i) {
            // Each bar's base weight is the number of rewards not yet earned on it, e.g. a bar of
            // 10 with 4 earned weighs 6.
            int totalItemsInBar = rewards.GetRewardBarRewardCount(i);
            int earnedThisBar = rewards.CalculateEarnedXP(i);
            int remainingChoices = (totalItemsInBar - earnedThisBar);
            if (remainingChoices > 0) {
                xpRewardChooser.AddPossibility(i, remainingChoices + bias[i]);
            }
        }
        // When every bar is full the picker is empty and the mission awards no XP.
        if (xpRewardChooser.Count() > 0) {
            //pick a XP type
            int xpBar = xpRewardChooser.Pick();
            mission.xp[xpBar] += 1;
        }
    }
}
