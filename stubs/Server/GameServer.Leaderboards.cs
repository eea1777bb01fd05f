// Stand-in for the game's scoring server (part of the server stand-in, see GameServer.cs).
//
// A score in a reply: {"leaderboard", "accountId" (CID), "authenticator" (1 ANONYMOUS, 2 FACEBOOK, 0 other, as
// the LeaderboardManager.Authenticator flags), "score", "experience", "timestamp" (ms since 1970 UTC), "rank"}.
// Rankings take each account's best (by score, or by experience when type=XP) among the scores in the time
// slice: "Eternal" (all, the default), "This Week" (since Monday 00:00 UTC), "Today" (since 00:00 UTC).
// A category names every leaderboard whose id starts with it. There is no friend graph: includeFriends counts
// every account whose provider is in "authenticators" (all when absent).
//
// submitScore            cid, leaderboard, score, timestamp, experience, isChallenge ("true"), pairingValue
// getRanking             cid, type (SCORE|XP), leaderboards or categories (comma list), timeSlices, includeFriends,
//                        authenticators -> result {"<id>": {"<slice>": [the CID's own score, or every account's
//                        with includeFriends]}} (ids without scores are left out)
// getLeaderboardList     cid, type, leaderboard or category, timeSlice, pageSize (10), page (1), contextPadding (5),
//                        includeFriends, authenticators -> result {"<id>": {"<slice>": [the page's scores, plus the
//                        CID's own score with contextPadding scores either side when it is not on the page]}}
// getTotalRecordedScores cid -> result: number of scores the CID submitted
// getChallenges          cid, leaderboard, min, max (pairing values; 0 = no bound), maxResults (1)
//                        -> result [{authenticator, accountId, score (best non-challenge score), experience,
//                        challengeScore}]: other accounts' latest challenge scores, newest first
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public class ScoreEntry
	{
		public string Cid;
		public string Leaderboard;
		public long Score;
		public long Experience;
		public long Timestamp;
		public bool IsChallenge;
		public long PairingValue;
	}

	public partial class GameServer
	{
		public List<ScoreEntry> Scores = new List<ScoreEntry>();

		int AuthenticatorFlag(string a_cid)
		{
			Account account;
			string provider = Accounts.TryGetValue(a_cid, out account) ? account.Provider : "ANONYMOUS";
			return provider == "ANONYMOUS" ? 1 : provider == "FACEBOOK" ? 2 : 0;
		}

		JObject ScoreJson(ScoreEntry a_entry, int a_rank)
		{
			return new JObject(new JProperty("leaderboard", a_entry.Leaderboard), new JProperty("accountId", a_entry.Cid),
				new JProperty("authenticator", AuthenticatorFlag(a_entry.Cid)), new JProperty("score", a_entry.Score),
				new JProperty("experience", a_entry.Experience), new JProperty("timestamp", a_entry.Timestamp), new JProperty("rank", a_rank));
		}

		static long SliceStart(string a_slice)
		{
			DateTime today = DateTime.UtcNow.Date;
			if (a_slice == "Today")
				return new DateTimeOffset(today).ToUnixTimeMilliseconds();
			if (a_slice == "This Week")
				return new DateTimeOffset(today.AddDays(-(((int)today.DayOfWeek + 6) % 7))).ToUnixTimeMilliseconds();
			return long.MinValue;
		}

		// Every account's best score for the id (or category prefix), best first; rank is the list index + 1.
		List<ScoreEntry> Ranked(Dictionary<string, string> a_fields, string a_id, bool a_category, string a_slice)
		{
			bool xp = Field(a_fields, "type") == "XP";
			long start = SliceStart(a_slice);
			return Scores.Where(entry => !entry.IsChallenge && entry.Timestamp >= start && (a_category ? entry.Leaderboard.StartsWith(a_id) : entry.Leaderboard == a_id))
				.GroupBy(entry => entry.Cid)
				.Select(group => group.OrderByDescending(entry => xp ? entry.Experience : entry.Score).ThenBy(entry => entry.Timestamp).First())
				.OrderByDescending(entry => xp ? entry.Experience : entry.Score).ThenBy(entry => entry.Timestamp)
				.ToList();
		}

		bool Counted(Dictionary<string, string> a_fields, string a_cid)
		{
			string names = Field(a_fields, "authenticators");
			if (string.IsNullOrEmpty(names))
				return true;
			Account account;
			string provider = Accounts.TryGetValue(a_cid, out account) ? account.Provider : "ANONYMOUS";
			return names.Split(',').Contains(provider);
		}

		JObject SubmitScore(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), leaderboard = Field(a_fields, "leaderboard");
			long score = FieldLong(a_fields, "score", long.MinValue);
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(leaderboard) || leaderboard.Length > 50 || score == long.MinValue)
				return Missing("cid/leaderboard/score");
			Scores.Add(new ScoreEntry
			{
				Cid = cid, Leaderboard = leaderboard, Score = score, Experience = FieldLong(a_fields, "experience", 0),
				Timestamp = FieldLong(a_fields, "timestamp", Now()), IsChallenge = FieldBool(a_fields, "isChallenge"),
				PairingValue = FieldLong(a_fields, "pairingValue", 0),
			});
			return Reply();
		}

		JObject GetRanking(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			string ids = Field(a_fields, "leaderboards");
			bool category = ids == null;
			ids = ids ?? Field(a_fields, "categories");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(ids))
				return Missing("cid/leaderboards");
			bool friends = FieldBool(a_fields, "includeFriends");
			JObject result = new JObject();
			foreach (string id in ids.Split(',').Where(id => id.Length > 0).Distinct())
			{
				JObject slices = new JObject();
				foreach (string slice in Field(a_fields, "timeSlices", "Eternal").Split(','))
				{
					List<ScoreEntry> ranked = Ranked(a_fields, id, category, slice);
					JArray scores = new JArray();
					for (int i = 0; i < ranked.Count; i++)
					{
						if (ranked[i].Cid == cid || (friends && Counted(a_fields, ranked[i].Cid)))
							scores.Add(ScoreJson(ranked[i], i + 1));
					}
					if (scores.Count > 0)
						slices[slice] = scores;
				}
				if (slices.Count > 0)
					result[id] = slices;
			}
			return Result(result);
		}

		JObject GetLeaderboardList(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			string id = Field(a_fields, "leaderboard");
			bool category = id == null;
			id = id ?? Field(a_fields, "category");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(id))
				return Missing("cid/leaderboard");
			string slice = Field(a_fields, "timeSlice", "Eternal");
			int pageSize = (int)Math.Max(1, FieldLong(a_fields, "pageSize", 10));
			int page = (int)Math.Max(1, FieldLong(a_fields, "page", 1));
			int padding = (int)Math.Max(0, FieldLong(a_fields, "contextPadding", 5));
			bool friends = FieldBool(a_fields, "includeFriends");

			List<ScoreEntry> ranked = Ranked(a_fields, id, category, slice).Where(entry => !friends || entry.Cid == cid || Counted(a_fields, entry.Cid)).ToList();
			List<int> shown = new List<int>();
			for (int i = (page - 1) * pageSize; i < Math.Min(ranked.Count, page * pageSize); i++)
				shown.Add(i);
			int own = ranked.FindIndex(entry => entry.Cid == cid);
			if (own >= 0 && !shown.Contains(own))
			{
				for (int i = Math.Max(0, own - padding); i <= Math.Min(ranked.Count - 1, own + padding); i++)
				{
					if (!shown.Contains(i))
						shown.Add(i);
				}
			}
			JArray scores = new JArray(shown.Select(i => ScoreJson(ranked[i], i + 1)));
			return Result(new JObject(new JProperty(id, new JObject(new JProperty(slice, scores)))));
		}

		JObject GetTotalRecordedScores(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			if (string.IsNullOrEmpty(cid))
				return Missing("cid");
			return Result(new JValue(Scores.Count(entry => entry.Cid == cid)));
		}

		JObject GetChallenges(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), leaderboard = Field(a_fields, "leaderboard");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(leaderboard))
				return Missing("cid/leaderboard");
			long min = FieldLong(a_fields, "min", 0), max = FieldLong(a_fields, "max", 0);
			int maxResults = (int)Math.Max(1, FieldLong(a_fields, "maxResults", 1));
			IEnumerable<ScoreEntry> latest = Scores
				.Where(entry => entry.IsChallenge && entry.Leaderboard == leaderboard && entry.Cid != cid
					&& (min == 0 || entry.PairingValue >= min) && (max == 0 || entry.PairingValue <= max))
				.GroupBy(entry => entry.Cid)
				.Select(group => group.OrderByDescending(entry => entry.Timestamp).First())
				.OrderByDescending(entry => entry.Timestamp)
				.Take(maxResults);
			JArray result = new JArray();
			foreach (ScoreEntry challenge in latest)
			{
				ScoreEntry best = Scores.Where(entry => !entry.IsChallenge && entry.Cid == challenge.Cid && entry.Leaderboard == leaderboard)
					.OrderByDescending(entry => entry.Score).FirstOrDefault();
				result.Add(new JObject(new JProperty("authenticator", AuthenticatorFlag(challenge.Cid)), new JProperty("accountId", challenge.Cid),
					new JProperty("score", best == null ? challenge.Score : best.Score), new JProperty("experience", challenge.Experience),
					new JProperty("challengeScore", challenge.Score)));
			}
			return Result(result);
		}
	}
}
