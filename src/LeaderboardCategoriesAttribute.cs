using UnityEngine;
using System;

/// <summary>
/// This class attempts to guarantee standardization of the Leaderboard IDs by requiring that ID strings are stored in an attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property|AttributeTargets.Method, AllowMultiple = false)]
#pragma warning disable 0168
public class LeaderboardCategoriesAttribute : Attribute{}
#pragma warning restore 0168
