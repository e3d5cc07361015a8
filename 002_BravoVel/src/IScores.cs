using System;
using System.Collections.Generic;
using Steamworks;

/// <summary>
/// Leaderboards, read through the Steam client. A board is named "mode_SUBJECT", e.g.
/// "speedrun_BACTERIA"; the player's score on it is the Steam stat of that name. The client knows
/// no other player, so every board, global or friends, holds the player's own score only. Answers
/// come from SteamAPI.RunCallbacks, once the client has sent the stats, never during the call.
/// </summary>
public class IScores
{
    public class Score
    {
        public int score;
        public int rank;
        public string name;
        public bool isUser;
        public IGame.GameType game;
        public Disease.EDiseaseType disease;
    }

    private readonly List<Action> pending = new List<Action>();
    private Callback<UserStatsReceived_t> statsReceived;

    /// <summary>The board's entries, for the rank asked for, best first.</summary>
    public void LoadLeaderboardData(string leaderboardName, ERank rank, Action<List<Score>> onLoaded)
    {
        Request(() =>
        {
            List<Score> scores = new List<Score>();
            Score own = ReadScore(leaderboardName);
            if (own != null)
            {
                scores.Add(own);
            }
            onLoaded(scores);
        });
    }

    /// <summary>The player's score for each disease in a mode, on the "mode_DISEASE" boards.</summary>
    public void LoadPersonalData(IGame.GameType game, Disease.EDiseaseType[] diseases, Action<List<Score>> onLoaded)
    {
        Request(() =>
        {
            List<Score> scores = new List<Score>();
            foreach (Disease.EDiseaseType disease in diseases)
            {
                Score own = ReadScore(LeaderboardName(game, disease.ToString()));
                if (own != null)
                {
                    scores.Add(own);
                }
            }
            onLoaded(scores);
        });
    }

    public static string LeaderboardName(IGame.GameType game, string subject)
    {
        return game.ToString().ToLowerInvariant() + "_" + subject.ToUpperInvariant();
    }

    /// <summary>Queues the answer and asks the client for the stats; it arrives with them.</summary>
    private void Request(Action answer)
    {
        if (statsReceived == null)
        {
            statsReceived = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
        }
        pending.Add(answer);
        SteamUserStats.RequestCurrentStats();
    }

    private void OnStatsReceived(UserStatsReceived_t result)
    {
        if (result.m_steamIDUser != SteamUser.GetSteamID())
        {
            return;
        }
        List<Action> answers = new List<Action>(pending);
        pending.Clear();
        foreach (Action answer in answers)
        {
            answer();
        }
    }

    /// <summary>The player's entry on a board, or null when the player has no score there.</summary>
    private static Score ReadScore(string leaderboardName)
    {
        int value;
        if (!SteamUserStats.GetStat(leaderboardName, out value) || value <= 0)
        {
            return null;
        }

        Score score = new Score();
        score.score = value;
        score.rank = 1;
        score.name = SteamFriends.GetPersonaName();
        score.isUser = true;
        string[] parts = leaderboardName.Split(new[] { '_' }, 2);
        Enum.TryParse(parts[0], true, out score.game);
        if (parts.Length > 1)
        {
            Enum.TryParse(parts[1], true, out score.disease);
        }
        return score;
    }
}
