using UnityEngine;

/// <summary>One leaderboard row: rank, player name and score, highlighted for the local player.</summary>
public class ScoreObject : MonoBehaviour
{
    public UILabel mpRank;
    public UILabel mpName;
    public UILabel mpScore;
    /// <summary>The date column; scores carry no date, so it is left empty.</summary>
    public UILabel mpDate;
    public GameObject mpUserHighlight;

    public void SetData(IScores.Score score)
    {
        mpRank.text = score.rank.ToString();
        mpName.text = score.name;
        mpScore.text = score.score.ToString();
        if (mpDate != null)
        {
            mpDate.text = string.Empty;
        }
        if (mpUserHighlight != null)
        {
            mpUserHighlight.SetActive(score.isUser);
        }
    }
}
