using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;

namespace Platform.Leaderboards
{
	/// <summary>
	/// A leaderboard query for LeaderboardManager.LoadScores and the scores it got back.
	/// UserRanking asks the ranking service for the scores of one or more IDs (or categories),
	/// PageRanking the list service for a page of one ID (or category). An empty id means the
	/// query is by categories.
	/// </summary>
	public class Leaderboard
	{
		public enum ServiceType
		{
			UserRanking,
			PageRanking
		}

		public enum RequestType
		{
			ScoreValue,
			Experience
		}

		private List<ScoreData> m_scores = new List<ScoreData>();

		public Leaderboard()
		{
			range = new Range(1, 10);
			contextPadding = 5;
			timeScope = TimeScope.AllTime;
			userScope = UserScope.Global;
		}

		/// <summary>
		/// Comma-separated leaderboard IDs.
		/// </summary>
		public string id { get; set; }
		/// <summary>
		/// Comma-separated categories, used when id is empty.
		/// </summary>
		public string categories { get; set; }
		public ServiceType serviceType { get; set; }
		public RequestType requestType { get; set; }
		public UserScope userScope { get; set; }
		/// <summary>
		/// LeaderboardManager.Authenticator flags counted for a friends-only query.
		/// </summary>
		public uint authFlags { get; set; }
		public TimeScope timeScope { get; set; }
		/// <summary>
		/// Page (from, starting at 1) and page size (count).
		/// </summary>
		public Range range { get; set; }
		public int contextPadding { get; set; }
		public bool loading { get; set; }

		public IScore[] scores { get { return m_scores.ToArray(); } }

		public void AddScore(ScoreData a_score)
		{
			if (a_score != null)
			{
				m_scores.Add(a_score);
			}
		}

		public void ClearScores()
		{
			m_scores.Clear();
		}

		/// <summary>
		/// Runs this query again (the earlier scores are dropped).
		/// </summary>
		public void LoadScores(Action<bool> a_callback)
		{
			ClearScores();
			LeaderboardManager.Instance().LoadScores(this, a_callback);
		}

		/// <summary>
		/// Sets up a user-ranking query for a_ids (categories when a_isCategory) and runs it;
		/// a_friends counts the scores of every account of the a_authFlags kinds.
		/// </summary>
		public void LoadUserScores(string a_ids, bool a_isCategory, bool a_friends, TimeScope a_timeScope, Action<IScore[]> a_callback, uint a_authFlags)
		{
			id = a_isCategory ? null : a_ids;
			categories = a_isCategory ? a_ids : null;
			serviceType = ServiceType.UserRanking;
			requestType = RequestType.ScoreValue;
			userScope = a_friends ? UserScope.FriendsOnly : UserScope.Global;
			timeScope = a_timeScope;
			authFlags = a_authFlags;
			ClearScores();
			LeaderboardManager.Instance().LoadScores(this, a_callback);
		}
	}
}
