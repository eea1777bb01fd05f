/*
 * Social platform extension that posts a feed entry, where every argument is optional with
 * empty-string or null defaults, and that hears application pause changes.
 */
using System;
using System.Collections.Generic;

public interface ISocialPlatformExt
{
    void PostFeed(string a_toID = "", string a_link = "", string a_linkName = "", string a_linkCaption = "", string a_linkDescription = "", string a_imageURL = "", string a_mediaSource = "", string a_actionName = "", string a_actionLink = "", string a_reference = "", Dictionary<string, string[]> a_properties = null, Action<bool> a_callback = null);
    void OnApplicationPause(bool a_paused);
}
