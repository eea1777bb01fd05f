using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Platform.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;

namespace Platform.Leaderboards
{
	/// <summary>
	/// The LeaderboardManager is a singleton (LeaderboardManager.Instance) that handles all interactions with the leaderboard web service. 
	/// 
	/// It manages scores on one of two web services. 
	/// 
	/// The first web service manages a single score for a single user for one or more leaderboards.
	/// LeaderboardManager.Instance.ReportScore will submit a score to the web service, which will only
	/// keep the score if it is better than the previously stored one.
	/// 
	/// The second web service manages the scores for paginated lists of potentially multiple scores per user.
	/// LeaderboardManager.Instance.LoadScores will submit a request to the web service for a page of scores.
	/// There are customizable options for this web service, so for a more in-depth explanation see the Leaderboard class.
	/// </summary>
	public class LeaderboardManager : Singleton<LeaderboardManager>
	{
		// The URLS have been moved to ClientConfig
		const string sm_clientConfigURL = "ScoringSystemURL";
		/// <summary>
		/// This stays empty until OnCreateInstance reads it from ClientConfig. The URL properties
		/// add the service name straight onto it, with no separator in between.
		/// </summary>
		private static string sm_webServiceURL = string.Empty;
		const string sm_submitScoreService 	= "submitScore";
		const string sm_rankingService 		= "getRanking";
		const string sm_leaderboardListService 	= "getLeaderboardList";
		const string sm_totalRecordedScoresService 	= "getTotalRecordedScores";
		
		// The Challenges service queries a leaderboard with the specified criteria.
		const string sm_challengesService 	= "getChallenges";
		
		public static string WebServiceURL { get { return sm_webServiceURL; } }
		public static string SubmitScoreURL { get { return sm_webServiceURL + sm_submitScoreService; } }
		public static string RankingURL { get { return sm_webServiceURL + sm_rankingService; } }
		public static string LeaderboardListURL { get { return sm_webServiceURL + sm_leaderboardListService; } }
		public static string TotalRecordedScoresURL { get { return sm_webServiceURL + sm_totalRecordedScoresService; } }
		public static string ChallengesURL { get { return sm_webServiceURL + sm_challengesService; } }

		/// <summary>
		/// Authenticator flags supported by the web service. 
		/// For the paginated scores list service, these specify that scores from all accounts of the specified type(s)
		/// should be included.
		/// </summary>
		[Flags]
		public enum Authenticator : int
		{
			NONE 			= 0,
			ANONYMOUS		= 1 << 0,
			FACEBOOK 		= 1 << 1,
			/// <summary>
			/// When the flags equal ALL, GetAuthNamesFromFlags returns ALL_AUTH_NAMES, so the two
			/// must name the same authenticators.
			/// </summary>
			ALL 			= ANONYMOUS | FACEBOOK, // All currently supported authenticators
		}
		
		/// <summary>
		/// Returns a delegate that indicates if the supplied json object is valid.
		/// </summary>
		public delegate bool JObjectLogic(JObject a_object);
		
		// Leaderboard ID e.g. ["global", "user", "friends"]
		public const int MAX_ID_LENGTH = 50;
		public const string TIME_SCOPE_ALLTIME = "Eternal";
		public const string TIME_SCOPE_WEEK = "This Week";
		public const string TIME_SCOPE_TODAY = "Today";
		
		// Authenticator names which match the server, used in the request
		public const string ALL_AUTH_NAMES = "ANONYMOUS,FACEBOOK";
	
		// Data stored to allow submission to continue after 
		private class SubmitResult
		{
			public bool m_success;
			public ScoreData m_data;
			public Action<bool> m_callback;
		}

		/// <summary>
		/// One queued score submission. The result goes to SubmitRequestCB, which passes the
		/// success flag to the requester's callback.
		/// </summary>
		private class SubmitRequestQueue : RequestQueue
		{
			ScoreData m_data;
			Action<SubmitResult> m_callback;
			bool m_complete = false;
			SubmitResult m_result = new SubmitResult();

			public SubmitRequestQueue(ScoreData a_scoreData, Action<SubmitResult> a_callback, Action<bool> a_requesterCallback)
			{
				m_callback = a_callback;
				m_data = a_scoreData;
				m_result.m_data = a_scoreData;
				m_result.m_success = false;
				m_result.m_callback = a_requesterCallback;
			}

			protected override bool IsComplete()
			{
				return m_complete;
			}

			protected override void OnComplete()
			{
				if (m_callback != null)
					m_callback(m_result);
			}

			protected override IEnumerator OnProcess()
			{
				Logger.LogStatus("Leaderboards", "SubmitRequestQueue.OnProcess started");
				m_result.m_success = false;

				// Invalid data marks the request complete without sending anything, and m_success
				// stays false.
				if(!ValidateScore(m_data))
				{
					Logger.LogError("Leaderboards", "Invalid ScoreData object");
					m_complete = true;
					yield break;
				}

				WWWForm form = new WWWForm();
				PopulateWWWForm(form);

				KIWWW.Request request = KIWWW.RequestContentsWithTransaction(LeaderboardManager.SubmitScoreURL, LoginClient.Instance().GetCID(), form);

				while(!request.isDone)
				{
					yield return null;
				}

				Logger.LogStatus("Leaderboards", "SubmitRequestQueue.OnProcess: Response received");
				m_result.m_success = LeaderboardManager.ValidateResponse(request);
				m_complete = true;
				OnComplete();
			}

			private void PopulateWWWForm(WWWForm a_form)
			{
				a_form.AddField("cid", LoginClient.Instance().GetCID());
				a_form.AddField("leaderboard", m_data.leaderboardID);
				// This is milliseconds since 1970-01-01 UTC with no decimals. For example, one
				// second after the epoch is sent as "1000".
				a_form.AddField("timestamp", MSFromDateTime(m_data.date).ToString("F0"));
				a_form.AddField("score", m_data.value.ToString());

				// Zero experience is left out of the form rather than sent as "0".
				if (m_data.experience != 0)
					a_form.AddField("experience", m_data.experience.ToString());	
				
				if (m_data.isChallenge)
				{	
					a_form.AddField("isChallenge", "true");
					a_form.AddField("pairingValue", m_data.pairingValue.ToString());
				}	
			}

			private bool ValidateScore(ScoreData a_score)
			{
				if (a_score != null							&&
					!string.IsNullOrEmpty(a_score.leaderboardID)	&&
					a_score.leaderboardID.Length <= MAX_ID_LENGTH)
					return true;
				
				return false;
			}
		}

		/// <summary>
		/// Report the specified score to the specified leaderboard.
		/// </summary>
		/// <param name="a_score">Score value</param>
		/// <param name="a_leaderboardID">Which leaderboard the score will be reported to</param>
		/// <param name="a_callback">Callback to be called when reporting is complete</param>
		public void ReportScore(long a_score, string a_leaderboardID, Action<bool> a_callback)
		{
			ScoreData scoreData = new ScoreData();
			scoreData.leaderboardID = a_leaderboardID;
			scoreData.value = a_score;
			ReportScore(scoreData, a_callback);
		}

		/// <summary>
		/// Report the specified score to the specified leaderboard.
		/// </summary>
		/// <param name="a_score">Score object</param>
		/// <param name="a_callback">Callback to be called when reporting is complete</param>
		public void ReportScore(ScoreData a_scoreData, Action<bool> a_callback)
		{
			SubmitRequestQueue request = new SubmitRequestQueue(a_scoreData, SubmitRequestCB, a_callback);
			request.Enqueue();
		}

		// The Challenge Data Struct is used to pass in values for use to query the Leaderboard for a Challenge
		private class ChallengeRequestData
		{
			private string m_leaderboardID;
			private long m_minPairingValue;
			private long m_maxPairingValue;
			private int m_maxResults;

			public ChallengeRequestData(string a_id, long a_min, long a_max, int a_maxResults)
			{
				m_leaderboardID = a_id;
				m_minPairingValue = a_min;
				m_maxPairingValue = a_max;
				m_maxResults = a_maxResults;
			}

			public string LeaderboardID { get{ return m_leaderboardID; } }
			public long MinPairingValue { get{ return m_minPairingValue; } }
			public long MaxPairingValue { get{ return m_maxPairingValue; } }
			public int MaxResults {get {return m_maxResults; } }
		}
		
		/// <summary>
		/// Requests the challenges.
		/// 
		/// </summary>
		/// <param name="a_leaderboardID">A_leaderboard ID.</param>
		/// <param name="a_callback">Callback.</param>
		/// <param name="a_minPairingValue">A_min pairing value.</param>
		/// <param name="a_maxPairingValue">A_max pairing value.</param>
		/// <param name="a_maxResults">A_max results.</param>
		public void RequestChallenges(string a_leaderboardID, Action<ChallengeResultData[]> a_callback, 
										long a_minPairingValue = 0, long a_maxPairingValue = 0, int a_maxResults = 1)
		{
			// Zero min and max and a maxResults of 1 are the defaults. PopulateWWWForm leaves
			// those values out of the request.
			ChallengeRequestData data = new ChallengeRequestData(a_leaderboardID, a_minPairingValue, a_maxPairingValue, a_maxResults);
			ChallengeRequestQueue request = new ChallengeRequestQueue(data, a_callback);
			request.Enqueue();
		}

		[JsonObject(MemberSerialization.OptIn)]
#pragma warning disable 0649 // Disables warnings about unassigned variables as we set them through serializer reflection
		public class ChallengeResultData
		{
			[JsonProperty("authenticator")]
			private Authenticator m_authType = Authenticator.NONE;
			[JsonProperty("accountId")]
			private string m_userID = null;
			[JsonProperty("score")]
			private long m_score = 0;
			[JsonProperty("experience")]
			private long m_experience = 0;
			[JsonProperty("challengeScore")]
			private long m_challengeScore = 0;
			
			public Authenticator AuthType { get{ return m_authType; } }
			public string UserID { get{ return m_userID; } }
			public long Score { get{ return m_score; } }
			public long Experience { get{ return m_experience; } }
			public long ChallengeScore { get{ return m_challengeScore; } }
		}
#pragma warning restore 0649
		
		/// <summary>
		/// Queries opponents for a challenge. The callback always gets an array, which may be
		/// empty, even when validation or the request fails.
		/// </summary>
		private class ChallengeRequestQueue : RequestQueue
		{
			ChallengeRequestData m_data;
			Action<ChallengeResultData[]> m_callback;
			bool m_complete = false;
			List<ChallengeResultData> m_results = new List<ChallengeResultData>();
			
			public ChallengeRequestQueue(ChallengeRequestData a_challenge, Action<ChallengeResultData[]> a_callback)
			{
				m_data = a_challenge;
				m_callback = a_callback;
			}
			
			protected override bool IsComplete()
			{
				return m_complete;
			}

			protected override void OnComplete()
			{
				if (m_callback != null)
					m_callback(m_results.ToArray());
			}

			protected override IEnumerator OnProcess()
			{
				Logger.LogStatus("Leaderboards", "ChallengeRequestQueue.OnProcess started");

				if (!ValidateChallenge(m_data))
				{
					Logger.LogError("Leaderboards", "Invalid ChallengeRequestData object");
					m_complete = true;
					yield break;
				}

				WWWForm form = new WWWForm();
				PopulateWWWForm(form);

				KIWWW.Request request = KIWWW.RequestContentsWithTransaction(LeaderboardManager.ChallengesURL, LoginClient.Instance().GetCID(), form);

				while (!request.isDone)
				{
					yield return null;
				}

				Logger.LogStatus("Leaderboards", "ChallengeRequestQueue.OnProcess: Response received");
				// The success flag is ignored here. The callback gets whatever results were
				// parsed, so an empty array does not tell failure apart from no matches.
				ValidateResponse(request, ParseJSONChallengeData);
				m_complete = true;
				OnComplete();
			}
			
			private void PopulateWWWForm(WWWForm a_form)
			{
				a_form.AddField("cid", LoginClient.Instance().GetCID());
				a_form.AddField("leaderboard", m_data.LeaderboardID);

				// Fields that equal their defaults are not sent.
				if (m_data.MinPairingValue != 0)
					a_form.AddField("min", m_data.MinPairingValue.ToString());

				if (m_data.MaxPairingValue != 0)
					a_form.AddField("max", m_data.MaxPairingValue.ToString());

				if (m_data.MaxResults != 1)
					a_form.AddField("maxResults", m_data.MaxResults);
			}
			
			private bool ValidateChallenge(ChallengeRequestData a_challenge)
			{
				if (a_challenge != null							&&
					!string.IsNullOrEmpty(a_challenge.LeaderboardID)	&&
					a_challenge.LeaderboardID.Length <= MAX_ID_LENGTH)
					return true;
				
				return false;
			}
			
			private bool ParseJSONChallengeData(JObject a_object)
			{
				if (a_object != null)
				{
					// Parse out the result category
					JArray resultObject = a_object["result"] as JArray;
					
					if (resultObject != null)
					{
						// Each element is mapped through the opt-in JsonProperty names on
						// ChallengeResultData. Fields missing from the JSON keep their initial
						// values.
						foreach(JObject jsonResult in resultObject.Values<JObject>())
						{
							JsonSerializer serializer = new JsonSerializer();
		            		ChallengeResultData result = (ChallengeResultData)serializer.Deserialize(new JTokenReader(jsonResult), typeof(ChallengeResultData));
		            		
		            		m_results.Add(result);
						}
					}
				}
				
				// This returns true even when "result" is missing or is not an array.
				return true;
			}
		}

		/// <summary>
		/// Created a fully configurable leaderboard request interface.
		/// </summary>
		public Leaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		/// <summary>
		/// Query the specified leaderboard
		/// </summary>
		/// <param name="a_board">Reference to an existing leaderboard object</param>
		/// <param name="a_callback">Delegate to call with a bool indicating success or failure</param>
		public void LoadScores(Leaderboard a_board, Action<bool> a_callback)
		{
			LoadScores(a_board, a_callback, null);
		}

		/// <summary>
		/// Query the specified leaderboard
		/// </summary>
		/// <param name="a_board">Reference to an existing leaderboard object</param>
		/// <param name="a_callback">Delegate to call with the scores array to leaderboard</param>
		public void LoadScores(Leaderboard a_board, Action<IScore[]> a_callback)
		{
			LoadScores(a_board, null, a_callback);
		}

		/// <summary>
		/// Loads the board scores.
		/// </summary>
		/// <param name="a_board">A_board.</param>
		/// <param name="a_callback">A_callback.</param>
		public void LoadScores(Leaderboard a_board, Action<bool> a_boolCallback, Action<IScore[]> a_scoreCallback)
		{
			LeaderboardRequestQueue request = new LeaderboardRequestQueue(a_board, LeaderboardRequestCB, a_boolCallback, a_scoreCallback);
			request.Enqueue();
		}

		/// <summary>
		/// Convenience method to load scores of a leaderboard by ID
		/// </summary>
		/// <param name="a_boardID">A_board I.</param>
		/// <param name="a_callback">A_callback.</param>
		public void LoadScores(string a_boardID, Action<IScore[]> a_callback)
		{
			Leaderboard leaderboard = CreateLeaderboard();
			// Reads all-time scores for the user ranking, counting every supported authenticator.
			leaderboard.LoadUserScores(a_boardID, false, true, TimeScope.AllTime, a_callback, (uint)Authenticator.ALL);
		}
		
		/// <summary>
		/// Get the Total Recorded Scores for the authenticated user.
		/// </summary>
		/// <param name="a_callback">The Callback to execute after TRS completes.</param>
		public void RequestTotalRecordedScores(Action<int> a_callback)
		{
			// Runs as a coroutine, so the callback fires on a later frame once the response
			// arrives.
			Runnable.Run(RequestTRSInternal(a_callback));
		}
		
		private IEnumerator RequestTRSInternal(Action<int> a_callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("cid", LoginClient.Instance().GetCID());

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(LeaderboardManager.TotalRecordedScoresURL, LoginClient.Instance().GetCID(), form);

			while(!request.isDone)
			{
				yield return null;
			}		
			if (!ValidateResponse(request, ParseTRSResponse))
			{
				// -1 marks a failed request and overwrites any count stored earlier.
				m_totalRecordedScores = -1;
			}

			if (a_callback != null)
			{
				a_callback(m_totalRecordedScores);
			}
		}
		
		private bool ParseTRSResponse(JObject a_object)
		{
			m_totalRecordedScores = a_object.Value<int>("result");
			
			return true;
		}

		// The total recorded scores for the authenticated user
		private int m_totalRecordedScores = -1;
		/// <summary>
		/// Gets the Total Recorded Scores for the authenticated user.
		/// </summary>
		public int TotalRecordedScores { get{ return m_totalRecordedScores; } }

		private class LeaderboardRequestQueue : RequestQueue
		{
			Leaderboard m_data;
			Action<LeaderboardResult> m_callback;
			bool m_complete = false;
			LeaderboardResult m_result = new LeaderboardResult();

			public LeaderboardRequestQueue(Leaderboard a_leaderboard, Action<LeaderboardResult> a_callback, Action<bool> a_boolCallback, Action<IScore[]> a_scoresCallback)
			{
				m_callback = a_callback;
				m_data = a_leaderboard;
				m_result.Leaderboard = a_leaderboard;
				m_result.Success = false;
				m_result.BoolCallback = a_boolCallback;
				m_result.ScoresCallback = a_scoresCallback;
			}

			protected override bool IsComplete()
			{
				return m_complete;
			}

			protected override void OnComplete()
			{
				if (m_callback != null)
					m_callback(m_result);
			}

			protected override IEnumerator OnProcess()
			{
				Logger.LogStatus("Leaderboards", "LeaderboardRequestQueue.OnProcess started");
				m_result.Success = false;
				// loading is set before validation and cleared on every exit path, so callers can
				// poll it while the request is in flight.
				m_data.loading = true;

				if(!ValidateLeaderboard(m_data))
				{
					Logger.LogError("Leaderboards", "Invalid Leaderboard object");
					m_complete = true;
					m_data.loading = false;
					yield break;
				}

				WWWForm form = new WWWForm();
				PopulateWWWForm(form);
				// UserRanking goes to the ranking service. Every other service type goes to the
				// paged list service.
				string service = m_data.serviceType == Leaderboard.ServiceType.UserRanking ? LeaderboardManager.RankingURL : LeaderboardManager.LeaderboardListURL;
				KIWWW.Request request = KIWWW.RequestContentsWithTransaction(service, LoginClient.Instance().GetCID(), form);

				while(!request.isDone)
				{
					yield return null;
				}

				Logger.LogStatus("Leaderboards", "LeaderboardRequestQueue.OnProcess: Response received");
				if (m_data.serviceType == Leaderboard.ServiceType.UserRanking)
				{
					m_result.Success = LeaderboardManager.ValidateResponse(request, UserRankingValidate);
				}
				else
				{
					m_result.Success = LeaderboardManager.ValidateResponse(request, PageRankingValidate);
				}
				m_complete = true;
				m_data.loading = false;
				OnComplete();
			}

			private void PopulateWWWForm(WWWForm a_form)
			{
				a_form.AddField("cid", LoginClient.Instance().GetCID());
				// Any request type other than ScoreValue is sent as "XP".
				a_form.AddField("type", m_data.requestType == Leaderboard.RequestType.ScoreValue ? "SCORE" : "XP");

				if (m_data.userScope == UserScope.FriendsOnly)
				{
					a_form.AddField("includeFriends", "true");

					// Authenticator names are sent only for friends-only queries with at least one
					// flag set.
					if (m_data.authFlags > 0)
						a_form.AddField("authenticators", GetAuthNamesFromFlags(m_data.authFlags));
				}

				if (m_data.serviceType == Leaderboard.ServiceType.UserRanking)
				{
					// User Ranking gets scores from 1 or more IDs or categories

					if (!string.IsNullOrEmpty(m_data.id))
						a_form.AddField("leaderboards", m_data.id);
					else
						a_form.AddField("categories", m_data.categories);
					
					// AllTime is not sent, so the form has a time slice only for Week or Today.
					if (m_data.timeScope != TimeScope.AllTime)
						a_form.AddField("timeSlices", GetTimeScopeName(m_data.timeScope));
				}
				else
				{
					// Top Ranking gets scores from a single ID (or single category path)

					if (!string.IsNullOrEmpty(m_data.id))
						a_form.AddField("leaderboard", m_data.id);
					else
						a_form.AddField("category", m_data.categories);

					if (m_data.timeScope != TimeScope.AllTime)
						a_form.AddField("timeSlice", GetTimeScopeName(m_data.timeScope));

					// A page size of 10, page 1 and padding of 5 are the defaults and are not
					// sent.
					if (m_data.range.count != 10)
						a_form.AddField("pageSize", m_data.range.count);

					if (m_data.range.from != 1)
						a_form.AddField("page", m_data.range.from);

					if (m_data.contextPadding != 5)
						a_form.AddField("contextPadding", m_data.contextPadding);
				}
			}

			/// <summary>
			/// The ID string is split on commas. UserRanking checks each entry only when there is
			/// more than one. The paged service accepts a single entry only, so "a,b" fails.
			/// </summary>
			private bool ValidateLeaderboard(Leaderboard a_leaderboard)
			{
				// ID(s) are required and must fit in a string of no more than MAX_ID_LENGTH chars
				string idList = string.IsNullOrEmpty(m_data.id) ? m_data.categories : m_data.id;
				if (string.IsNullOrEmpty(idList))
					return false;
				
				string[] ids = idList.Split(',');
				if (m_data.serviceType == Leaderboard.ServiceType.UserRanking)
				{
					if (ids != null && ids.Length > 1)
					{
						for (int i = 0; i < ids.Length; ++i)
						{
							if (string.IsNullOrEmpty(ids[i]) || ids[i].Length > MAX_ID_LENGTH)
								return false;
						}
					}
				}
				else
				{
					// Restriction on one ID
					if (ids != null && ids.Length > 1)
						return false;
				}

				return true;
			}
			
			private bool UserRankingValidate(JObject a_object)
			{
				JObject resultObject = a_object["result"] as JObject;
				if (resultObject == null)
				{
					Logger.LogError("Leaderboards", "Failed to parse result for UserRanking");
					return false;
				}
					
				// 2. Verify IDs/Categories to parse
				string idList = string.IsNullOrEmpty(m_data.id) ? m_data.categories : m_data.id;
					
				if (string.IsNullOrEmpty(idList))
				{
					Logger.LogError("Leaderboards", "UserRanking requires IDs or Categories to be valid");
					return false;
				}
					
				string[] ids = idList.Split(',');
				if (ids == null ||
					ids.Length == 0)
				{
					Logger.LogError("Leaderboards", string.Format("Split failed for {0}", idList));
					return false;
				}
				
				string timeScope = GetTimeScopeName(m_data.timeScope);
				
				for (int i = 0; i < ids.Length; ++i)
				{
					// Each ID is looked up as a key in the result object. IDs with no entry are
					// skipped, not treated as errors.
					JObject idResult = resultObject[ids[i]] as JObject;
					if (idResult == null)
					{
						// This ID did not have any scores associated with it, so we can't proceed any further
						continue;
					}

					// Scores sit under the time-scope name, for example "This Week", so it must
					// match the names GetTimeScopeName returns.
					JArray scoreArray = idResult[timeScope] as JArray;
					if (scoreArray != null)
					{
						foreach(JObject jsonScore in scoreArray.Values<JObject>())
						{
							ScoreData result = ScoreData.FromJson(jsonScore);
							
							if (result != null)
							{
								m_data.AddScore(result);
							}
						}
					}
				}
				
				return true;
			}
			
			private bool PageRankingValidate(JObject a_object)
			{
				JObject resultObject = a_object["result"] as JObject;
				if (resultObject == null)
				{
					Logger.LogError("Leaderboards", "Failed to parse result for PageRanking");
					return false;
				}
					
				// 2. Verify ID to parse
				string idList = string.IsNullOrEmpty(m_data.id) ? m_data.categories : m_data.id;
					
				if (string.IsNullOrEmpty(idList))
				{
					Logger.LogError("Leaderboards", "PageRanking requires ID or Category to be valid");
					return false;
				}

				string timeScope = GetTimeScopeName(m_data.timeScope);
				
				// The whole ID or category string is used as the single key here, which matches
				// the one-entry rule in ValidateLeaderboard.
				JObject idResult = resultObject[idList] as JObject;
				if (idResult != null)
				{
					JArray scoreArray = idResult[timeScope] as JArray;
					if (scoreArray != null)
					{
						foreach(JObject jsonScore in scoreArray.Values<JObject>())
						{
							ScoreData result = ScoreData.FromJson(jsonScore);
							
							if (result != null)
							{
								m_data.AddScore(result);
							}
						}
					}
				}
				
				return true;
			}
			
			/// <summary>
			/// Any scope other than AllTime or Week maps to Today.
			/// </summary>
			private static string GetTimeScopeName(TimeScope a_timeScope)
			{
				if (a_timeScope == TimeScope.AllTime)
				{
					return TIME_SCOPE_ALLTIME;
				}
				else if (a_timeScope == TimeScope.Week)
				{
					return TIME_SCOPE_WEEK;
				}
				
				// Default to Today;
				return TIME_SCOPE_TODAY;
			}
			
			/// <summary>
			/// For example, flags 2 give "FACEBOOK", 3 gives ALL_AUTH_NAMES and 0 gives an empty
			/// string. Bits beyond the known flags are ignored unless the value equals ALL.
			/// </summary>
			private static string GetAuthNamesFromFlags(uint a_authFlags)
			{
				if (a_authFlags == (uint)Authenticator.ALL)
				{
					return LeaderboardManager.ALL_AUTH_NAMES;	
				}
				else
				{
					string authNames = string.Empty;
					
					if ((a_authFlags & (uint)Authenticator.ANONYMOUS) == (uint)Authenticator.ANONYMOUS)
					{
						authNames = "ANONYMOUS";
					}
					if ((a_authFlags & (uint)Authenticator.FACEBOOK) == (uint)Authenticator.FACEBOOK)
					{
						if (authNames.Length == 0)
							authNames = "FACEBOOK";
						else
							authNames = string.Format("{0},{1}", authNames, "FACEBOOK");
					}
					
					return authNames;
				}
			}
		}

		// Data stored to allow load to continue
		private class LeaderboardResult
		{
			private Action<bool> m_boolCallback;
			private Action<IScore[]> m_scoresCallback;
			private Leaderboard m_leaderboard;
			private bool m_success;
			
			public Action<bool> BoolCallback { get{ return m_boolCallback; } set{ m_boolCallback = value; } }
			public Action<IScore[]> ScoresCallback { get{ return m_scoresCallback; } set{ m_scoresCallback = value; } }
			public Leaderboard Leaderboard { get{ return m_leaderboard; } set{ m_leaderboard = value; } }
			public bool Success { get{ return m_success; } set{ m_success = value; } }
		}
		
		/// <summary>
		/// Either callback may be null. When both are set, the bool callback runs before the scores
		/// callback.
		/// </summary>
		private void LeaderboardRequestCB(LeaderboardResult a_result)
		{
			if (a_result.BoolCallback != null)
			{
				a_result.BoolCallback(a_result.Success);
			}

			if (a_result.ScoresCallback != null)
			{
				a_result.ScoresCallback(a_result.Leaderboard.scores);
			}
		}

		private void SubmitRequestCB(SubmitResult a_result)
		{
			// A score that could not be sent is kept in the backup file; OnCreateInstance sends it again.
			if (!a_result.m_success && a_result.m_data != null)
			{
				new LeaderboardBackupFile().Save(new List<ScoreData> { a_result.m_data });
			}
			if (a_result.m_callback != null)
			{
				a_result.m_callback(a_result.m_success);
			}
		}

		/// <summary>
		/// Checks if a given response is valid.
		/// </summary>
		/// <param name="a_request">KIWWW.Request server response to validate.</param>
		/// <param name="a_validateLogic">Optional logic to do additional validation on top of the JSON response.</param>
		public static bool ValidateResponse(KIWWW.Request a_request, JObjectLogic a_validateLogic = null)
		{
			// The checks run in order: transport status, then JSON parsing, then a "status" of 0,
			// and only then the extra logic. Any failure stops the chain and returns false.
			if (a_request.Status != KIWWW.Status.Success)
			{
				Logger.LogStatus("Leaderboards", string.Format("Failed to contact server with error: {0}", a_request.Status));
				return false;
			}

			JObject lResponse = a_request.json;
			if (lResponse == null)
			{
				Logger.LogWarning("Leaderboards", "Connected to server but no response received");
				return false;
			}

			// A response without "status" reads as 0 and counts as success.
			int status = lResponse.Value<int>("status");
			if(status != 0)
			{
				Logger.LogError("Leaderboards", string.Format("Request failed, error: ({0}) {1}", status, lResponse.Value<string>("statusMessage")));
				return false;
			}

			// With no extra logic, a status of 0 alone counts as success.
			return a_validateLogic == null || a_validateLogic(lResponse);
		}

		/// <summary>
		/// Unix epoch in UTC. MSFromDateTime and DateTimeFromMS convert to and from milliseconds
		/// relative to it.
		/// </summary>
		private static System.DateTime sm_baseDate = new System.DateTime(1970, 01, 01, 00, 00, 00, 000, System.DateTimeKind.Utc);
		public static double MSFromDateTime(System.DateTime a_dateTime)
		{
			return (a_dateTime - sm_baseDate).TotalMilliseconds;
		}
		public static System.DateTime DateTimeFromMS(double a_millis)
		{
			return sm_baseDate.AddMilliseconds(a_millis);
		}
		
		public void OnCreateInstance()
		{
			// If the URL is missing, the method returns early. The backup file is then neither
			// loaded nor deleted.
			sm_webServiceURL = ClientConfig.Instance().Get<string>(sm_clientConfigURL);
			
			if(string.IsNullOrEmpty(sm_webServiceURL))
			{
				Logger.LogError("Leaderboards", string.Format("Failed to load {0} from ClientConfig", sm_clientConfigURL));
				return;
			}
			
			LeaderboardBackupFile backupFile = new LeaderboardBackupFile();
			List<ScoreData> scores = backupFile.Load();
			if (scores != null && scores.Count > 0)
			{
				// Backed-up scores are sent again with no requester callback, so their outcome
				// reaches no caller.
				for (int i = 0; i < scores.Count; ++i)
				{
					// Re-enqueue scores
					SubmitRequestQueue request = new SubmitRequestQueue(scores[i], SubmitRequestCB, null);
					request.Enqueue();
				}
			}
		}
	}
}
