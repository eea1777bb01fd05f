using System;
using System.Collections;
using UnityEngine;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The game's marketing hub over the ad plug-in: tracked events for the player, the offer wall
/// and video ads. AdFinishedCallback fires once a shown video has played to its end.
/// </summary>
public class MonsterMarketingManager : MonoSingleton<MonsterMarketingManager>
{
	private const string SUBSYSTEM = "Marketing";

	public event Action AdFinishedCallback;

	protected override bool DestroyGameObjectOnQuit
	{
		get { return false; }
	}

	public void Init(string a_userId)
	{
		AdPlugin.Start(a_userId);
	}

	public void PostEvent(string a_name, params object[] a_values)
	{
		string values = (a_values == null) ? string.Empty : string.Join(",", Array.ConvertAll(a_values, v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
		Logger.LogStatus(SUBSYSTEM, "Event " + a_name + " " + values);
		AdPlugin.TrackEvent(a_name, values);
	}

	public void DisplayOfferWall(Action<bool> a_callback)
	{
		bool shown = AdPlugin.ShowOfferWall();
		if (a_callback != null)
		{
			a_callback(shown);
		}
	}

	/// <summary>
	/// a_callback tells whether the video could start; when it did, AdFinishedCallback follows
	/// on the next frame.
	/// </summary>
	public void DisplayNonRewardedVideoAd(Action<bool> a_callback)
	{
		bool started = AdPlugin.ShowVideo();
		if (a_callback != null)
		{
			a_callback(started);
		}
		if (started)
		{
			StartCoroutine(FinishAd());
		}
	}

	private IEnumerator FinishAd()
	{
		yield return null;
		if (AdFinishedCallback != null)
		{
			AdFinishedCallback();
		}
	}
}
