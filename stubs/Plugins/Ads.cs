// Stand-in for the marketing / ad plug-in (event tracking, offer wall, video ads): it keeps what
// the game sends; a video "plays" at once and finishes when VideoAvailable is true.
using System.Collections.Generic;

public static class AdPlugin
{
	/// <summary>
	/// Whether a video ad can be shown.
	/// </summary>
	public static bool VideoAvailable = true;

	public static string UserId { get; private set; }
	public static int OfferWallsShown { get; private set; }
	public static int VideosShown { get; private set; }

	/// <summary>
	/// Each tracked event: its name and its values as text.
	/// </summary>
	public static readonly List<KeyValuePair<string, string>> TrackedEvents = new List<KeyValuePair<string, string>>();

	public static void Start(string a_userId)
	{
		UserId = a_userId;
	}

	public static void TrackEvent(string a_name, string a_values)
	{
		TrackedEvents.Add(new KeyValuePair<string, string>(a_name, a_values));
	}

	public static bool ShowOfferWall()
	{
		OfferWallsShown++;
		return true;
	}

	/// <summary>
	/// Returns whether the video started; a started video has finished when this returns.
	/// </summary>
	public static bool ShowVideo()
	{
		if (!VideoAvailable)
		{
			return false;
		}
		VideosShown++;
		return true;
	}
}
