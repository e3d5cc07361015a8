using UnityEngine;

/// <summary>One row of the speed run leaderboard: rank, player name and score.</summary>
public class SpeedRankObject : MonoBehaviour
{
    public UILabel rankLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;

    public void SetText(string rank, string playerName, string score)
    {
        rankLabel.text = rank;
        nameLabel.text = playerName;
        scoreLabel.text = score;
    }

    public void SetScore(IScores.Score score, string rank)
    {
        SetText(rank, score.name, score.score.ToString());
    }
}
