/*
 * Holds leaderboard entries that sort by score and achievement progress records that can be
 * serialized.
 */
using UnityEngine;
using System;


public class LeaderboardScore : IComparable
{
    public string id;
    public string name;
    public long score;
    public string portraitKey;

    /// <summary>
    /// Higher scores sort first. Equal scores sort by name in reverse order. A null or
    /// non-LeaderboardScore argument sorts before this entry.
    /// </summary>
    public int CompareTo(object obj)
    {
        LeaderboardScore other = obj as LeaderboardScore;
        if (other == null)
            return 1;
        if (other.score > this.score)
            return 1;
        else if (other.score < this.score)
            return -1;
        else
            return other.name.CompareTo(this.name);
    }
}
[Serializable]
public class SocialAchievementWithId
{
    public string id;
    public int steps;
}
