using UnityEngine;
using System;

/// <summary>
/// This class attempts to guarantee standardization of the Leaderboard lifespan by requiring that lifespans are stored in an attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property|AttributeTargets.Method, AllowMultiple = false)]
#pragma warning disable 0168
public class LeaderboardChallengeLifespanAttribute : Attribute{}
#pragma warning restore 0168
