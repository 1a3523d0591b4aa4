using UnityEngine;
using System;


public class LeaderboardScore : IComparable
{
    public string id;
    public string name;
    public long score;
    public string portraitKey;

    /// <summary>
    /// Higher scores sort first; equal scores fall back to reverse name order, and a null or
    /// non-score argument sorts before this one.
    /// </summary>
    public int CompareTo(object obj)
    {
        LeaderboardScore s2 = obj as LeaderboardScore;
        if (s2 == null)
            return 1;
        if (s2.score > this.score)
            return 1;
        else if (s2.score < this.score)
            return -1;
        else
        {
            int diff = s2.name.CompareTo(this.name);
            if (diff != 0)
                return diff;
            return 0;
        }
    }
}
[Serializable]
public class SocialAchievementWithId
{
    public string id;
    public int steps;
}
