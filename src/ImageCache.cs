using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Images fetched from URLs (store banners, category icons), kept in memory and as files in
/// &lt;persistentDataPath&gt;/ImageCache so they are downloaded once.
/// </summary>
public static class ImageCache
{
	private static readonly Dictionary<string, Texture2D> sm_images = new Dictionary<string, Texture2D>();

	private static string CacheFolder
	{
		get { return Path.Combine(Application.persistentDataPath, "ImageCache"); }
	}

	/// <summary>
	/// Hands the image for the key to the callback: from memory, from the cache folder, or downloaded from
	/// the URL (null when it cannot be had).
	/// </summary>
	public static void GetImage(string a_key, string a_url, Action<Texture2D> a_callback)
	{
		Texture2D pImage;
		if (sm_images.TryGetValue(a_key, out pImage) && pImage != null)
		{
			if (a_callback != null) { a_callback(pImage); }
			return;
		}
		Runnable.Run(Fetch(a_key, a_url, a_callback));
	}

	private static IEnumerator Fetch(string a_key, string a_url, Action<Texture2D> a_callback)
	{
		string sFile = Path.Combine(CacheFolder, Uri.EscapeDataString(a_key));
		bool bCached = File.Exists(sFile);
		WWW pRequest = new WWW(bCached ? new Uri(sFile).AbsoluteUri : a_url);
		while (!pRequest.isDone) { yield return null; }
		Texture2D pImage = null;
		if (string.IsNullOrEmpty(pRequest.error))
		{
			pImage = pRequest.texture;
			sm_images[a_key] = pImage;
			if (!bCached && pRequest.bytes != null)
			{
				Directory.CreateDirectory(CacheFolder);
				File.WriteAllBytes(sFile, pRequest.bytes);
			}
		}
		if (a_callback != null) { a_callback(pImage); }
	}

	/// <summary>
	/// Forgets the images in memory.
	/// </summary>
	public static void Clear()
	{
		sm_images.Clear();
	}

	/// <summary>
	/// Forgets the images and deletes the cache folder.
	/// </summary>
	public static void DeleteCache()
	{
		Clear();
		if (Directory.Exists(CacheFolder)) { Directory.Delete(CacheFolder, true); }
	}
}
