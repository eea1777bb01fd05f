using System.ComponentModel;


// Defaults must be 0
// UNSUPPORTED is a magic value that creates an error state if it processed. At that point another default will be used.
public enum AuthenProvider
{
    /// <summary>
    /// The Description strings are the provider names as text, so they must stay unchanged.
    /// </summary>
    [Description("UNSUPPORTED")]
    AP_UNSUPPORTED = -1,
    /// <summary>
    /// AP_ANON is 0, so a value that was never set means anonymous.
    /// </summary>
    [Description("ANONYMOUS")]
    AP_ANON = 0,
    [Description("SELNODEX")]
    AP_SELNODEX = 1,
    [Description("GOOGLE")]
    AP_GOOGLE_PLAY = 2,
    [Description("APPLE_GAME_CENTER")]
    AP_GAME_CENTER = 3,  // Usually apple game center
    [Description("AMAZON")]
    AP_AMAZON = 4,
    [Description("FACEBOOK")]
    AP_FACEBOOK = 5,
    [Description("TWITTER")]
    AP_TWITTER = 6,
    [Description("UNSUBSCRIBED")]
    AP_UNSUBSCRIBED = 7,
}
