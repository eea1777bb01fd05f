/*
 * Client for the daily reward service: HasDailyReward asks whether a reward is available, and
 * GetDailyRewards fetches the chosen and not-chosen reward lists plus a reward key. Each public
 * call hands an iterator to Runnable.Run under the name "DailyRewardClient". That iterator posts a
 * form to the configured base URL with an endpoint name appended and yields until the request is
 * done. It then reads the JSON reply and reports through the caller's callback rather than a
 * return value. Initialize must run first, since it sets the client id, base URL, app version and
 * reward factory that the requests read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
using Newtonsoft.Json.Linq;

public class DailyRewardClient
{
	/// <summary>
	/// Client id, sent as the "cid" form field and as the transaction id; Initialize turns null
	/// into an empty string.
	/// </summary>
	private string m_cid;
	/// <summary>
	/// Read from config; endpoint names are appended to it with no separator added.
	/// </summary>
	private string m_serverBaseURL;

	private Factory m_factory;
	private string m_appVersion;

	public DailyRewardClient()
	{
	}

	public static DailyRewardClient Instance()
	{
		return Singleton<DailyRewardClient>.Instance();
	}

	public void Initialize( string a_cid )
	{
		// Uses the same name that the request methods pass to Runnable.Run.
		Runnable.Stop( "DailyRewardClient" );
		m_cid = (a_cid == null) ? string.Empty : a_cid;
		m_serverBaseURL = ClientConfig.Instance().Get<string>( "DailyRewardURL" );
		
		m_factory = Factory.CreateFactory( "DailyRewardClient" );

		m_appVersion = ClientConfig.Instance().Get<string>( "AppVersion" );
	}

	public delegate void HasDailyRewardCallback( bool a_success, bool a_hasReward);

	public delegate void GetRewardsCallback( bool a_success
										, string a_rewardKey
										, List<DailyReward> a_chosenRewards
										, List<DailyReward> a_notChosenRewards );

	public delegate void ConsumeDailyRewardCallback( bool a_success );

	public void HasDailyReward(HasDailyRewardCallback a_callback)
	{
		// The outcome is delivered only through a_callback, after the request finishes.
		Runnable.Run( this.HasDailyRewardWeb( a_callback ), "DailyRewardClient");
	}

	/// <summary>
	/// Request the server for information about whether the player has
	/// a DailyReward available.
	/// Calls callback with two parameters:
	/// m_success -	whether check if rewards were available was successfull
	/// m_hasReward - whether a reward is available, not valid if m_success is false
	/// </summary>
	/// <param name="a_callback"></param>
	/// <returns></returns>
	private IEnumerator HasDailyRewardWeb( HasDailyRewardCallback a_callback )
	{
		bool result = false;
		bool success = true;

		string sURL = m_serverBaseURL + "hasDailyReward";
		WWWForm data = new WWWForm();
		data.AddField( "cid", m_cid );

		KIWWW.Request pRequest = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);
		// Polls once per yield until the request finishes; no timeout is applied here.
		while ( !pRequest.isDone )
		{
			yield return null;
		}

		Logger.LogStatus("DailyRewardClient", "HasDailyRewardWeb - " + pRequest );

		if ( pRequest.Status == KIWWW.Status.Success)
		{
			// A body that is not a JSON object gives null, and the failure is reported below.
			JObject responseJson = pRequest.json;
			if ( responseJson != null )
			{
				// Transport success is not enough: a non-zero "status" in the body marks a
				// server-side failure.
				int status = responseJson.Value<int>("status");
				if (status != 0)
				{
					Logger.LogError("DailyRewardClient", string.Format("HasDailyReward() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
					success = false;
				}
				else
				{
					// Any non-zero "result" means a reward is available; e.g.
					// {"status":0,"result":1} gives success true and hasReward true.
					result = (responseJson.Value<int>("result") != 0);
				}
			}
			else
			{
				Logger.LogError( "DailyRewardClient", "HasDailyReward() failed to parse response: " + pRequest.text );
				success = false;
			}
		}
		else
		{
			Logger.LogError( "DailyRewardClient", "HasDailyReward() failed, status:" + pRequest.Status.ToString());
			success = false;
		}

		// Each of the three failure branches leaves result false, so hasReward means nothing when
		// success is false.
		a_callback(success, result);
	}

	/// <summary>
	/// Web request to get a list of dailyRewards.
	/// </summary>
	/// <param name="a_callback"> The callback with list of dailyrewards. </param>
	/// <param name="a_allowDuplicates"> Indicate if you are ok with duplicate rewards. </param>
	/// <param name="a_consumableRewardItems"> 1 = include lootDrop3 + consumable in rewardlist; 0 = don't include. </param>
	public void GetDailyRewards( GetRewardsCallback a_callback, bool a_allowDuplicates = false, int a_consumableRewardItems = 0)
	{
		Runnable.Run( this.GetDailyRewardsWeb( a_callback, a_allowDuplicates, a_consumableRewardItems ), "DailyRewardClient");
	}

	private IEnumerator GetDailyRewardsWeb( GetRewardsCallback a_callback, bool a_allowDuplicates, int a_consumableRewardItems  )
	{
		bool success = true;
		string rewardKey = null;
		// Both lists start empty and are still passed to the callback on failure, with rewardKey
		// left null.
		List<DailyReward> chosenRewards = new List<DailyReward>();
		List<DailyReward> notChosenRewards = new List<DailyReward>();
		JArray jArray = new JArray();

		string sURL = m_serverBaseURL + "getDailyRewards";
		WWWForm data = new WWWForm();
		data.AddField( "cid", m_cid );
		// The flag is sent as the text "true" or "false", not as a number.
		data.AddField( "allowDuplicateItems", (a_allowDuplicates) ? "true" : "false" );
		data.AddField( "consumableRewardItems",  a_consumableRewardItems );
		data.AddField( "gameVersion", m_appVersion );
		

		KIWWW.Request pRequest = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);
		while ( !pRequest.isDone )
		{
			yield return null;
		}

		Logger.LogStatus("DailyRewardClient", "GetDailyRewardsWeb - " + pRequest );

		if ( pRequest.Status == KIWWW.Status.Success)
		{
			JObject responseJson = pRequest.json;
			if ( responseJson != null )
			{
				int status = responseJson.Value<int>("status");
				if (status != 0)
				{
					string error = responseJson.Value<string>("statusMessage");
					Logger.LogError("DailyRewardClient", "GetDailyReward() failed, error:" + error);
					success = false;
				}
				else
				{
					JArray results = responseJson.Value<JArray>("chosen");
					if ( results != null )
					{
						// Each entry of "chosen" is an object whose "items" array is flattened
						// into one list; e.g. [{items:[a,b]},{items:[c]}] gives a, b, c in that
						// order, minus any item CreateRewardFromJson returns null for.
						foreach ( JObject jItemsArray in results.Children() )
						{
							//entire rewards can have multiple reward items
							foreach ( JObject jObj in jItemsArray.Value<JArray>("items").Children() )
							{
								DailyReward reward = DailyReward.CreateRewardFromJson( m_factory, jObj);
								if ( reward != null )
								{
									chosenRewards.Add( reward );
								}
							}
						}
					}

					// Same flattening for "notChosen", reusing the results variable.
					results = responseJson.Value<JArray>("notChosen");
					if ( results != null )
					{
						foreach ( JObject jItemsArray in results.Children() )
						{
							//entire rewards can have multiple reward items
							foreach ( JObject jObj in jItemsArray.Value<JArray>("items").Children() )
							{
								DailyReward reward = DailyReward.CreateRewardFromJson( m_factory, jObj);
								if ( reward != null )
								{
									notChosenRewards.Add( reward );
								}
							}
						}
					}

					// Read only after both lists are built, and only when status is 0.
					rewardKey = responseJson.Value<string>("rewardKey");
				}
			}
			else
			{
				Logger.LogError( "DailyRewardClient", "GetDailyReward() failed to parse response: " + pRequest.text );
				success = false;
			}
		}
		else
		{
			Logger.LogError( "DailyRewardClient", "GetDailyReward() failed, status:" + pRequest.Status.ToString());
			success = false;
		}

		a_callback(success,	rewardKey, chosenRewards, notChosenRewards );
	}
}
