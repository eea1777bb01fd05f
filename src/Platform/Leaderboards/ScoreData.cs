using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SocialPlatforms;

namespace Platform.Leaderboards
{
	/// <summary>
	/// One score on a leaderboard, as sent to and read from the scoring server: {"leaderboard",
	/// "accountId", "authenticator", "score", "experience", "timestamp" (ms since 1970 UTC), "rank",
	/// "isChallenge", "pairingValue"}. ToString gives that JSON on one line and FromString reads it
	/// back (the backup file's format).
	/// </summary>
	public class ScoreData : IScore
	{
		public ScoreData()
		{
			date = DateTime.UtcNow;
		}

		public string leaderboardID { get; set; }
		public long value { get; set; }
		public long experience { get; set; }
		public DateTime date { get; set; }
		public bool isChallenge { get; set; }
		public long pairingValue { get; set; }
		public string userID { get; set; }
		public int rank { get; set; }
		public LeaderboardManager.Authenticator authenticator { get; set; }

		public string formattedValue { get { return value.ToString("N0"); } }

		public void ReportScore(Action<bool> a_callback)
		{
			LeaderboardManager.Instance().ReportScore(this, a_callback);
		}

		public static ScoreData FromJson(JObject a_object)
		{
			if (a_object == null)
			{
				return null;
			}
			ScoreData score = new ScoreData();
			score.leaderboardID = a_object.Value<string>("leaderboard");
			score.userID = a_object.Value<string>("accountId");
			score.authenticator = (LeaderboardManager.Authenticator)(a_object.Value<int?>("authenticator") ?? 0);
			score.value = a_object.Value<long?>("score") ?? 0;
			score.experience = a_object.Value<long?>("experience") ?? 0;
			double? timestamp = a_object.Value<double?>("timestamp");
			if (timestamp.HasValue)
			{
				score.date = LeaderboardManager.DateTimeFromMS(timestamp.Value);
			}
			score.rank = a_object.Value<int?>("rank") ?? 0;
			score.isChallenge = a_object.Value<bool?>("isChallenge") ?? false;
			score.pairingValue = a_object.Value<long?>("pairingValue") ?? 0;
			return score;
		}

		/// <summary>
		/// Null for a line that is not a score.
		/// </summary>
		public static ScoreData FromString(string a_line)
		{
			if (string.IsNullOrEmpty(a_line))
			{
				return null;
			}
			try
			{
				return FromJson(JObject.Parse(a_line));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public JObject ToJson()
		{
			JObject score = new JObject();
			score.Add(new JProperty("leaderboard", leaderboardID));
			score.Add(new JProperty("accountId", userID));
			score.Add(new JProperty("authenticator", (int)authenticator));
			score.Add(new JProperty("score", value));
			score.Add(new JProperty("experience", experience));
			score.Add(new JProperty("timestamp", (long)LeaderboardManager.MSFromDateTime(date)));
			score.Add(new JProperty("rank", rank));
			score.Add(new JProperty("isChallenge", isChallenge));
			score.Add(new JProperty("pairingValue", pairingValue));
			return score;
		}

		public override string ToString()
		{
			return ToJson().ToString(Formatting.None);
		}
	}
}
