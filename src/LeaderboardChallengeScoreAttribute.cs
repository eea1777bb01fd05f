using UnityEngine;
using System;

/// <summary>
/// This class attempts to guarantee standardization of the Leaderboard Scores by requiring that ChallengeScores are stored in an attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property|AttributeTargets.Method, AllowMultiple = false)]
#pragma warning disable 0168
public class LeaderboardChallengeScoreAttribute : Attribute{}
#pragma warning restore 0168
