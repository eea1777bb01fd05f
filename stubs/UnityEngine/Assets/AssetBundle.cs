// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest and Caching. A bundle is a folder of the
// assets folder (assets/<bundle name>/...); a bundle is present (and "cached") when its folder exists.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal string m_folder;

		/// <summary>Opens the bundle folder at a path (absolute, or relative to the assets folder); null if it is missing.</summary>
		public static AssetBundle CreateFromFile(string path)
		{
			string folder = Caching.BundleFolder(path);
			if (folder == null)
			{
				Debug.LogError("AssetBundle not found: " + path);
				return null;
			}
			return new AssetBundle { m_folder = folder, name = Path.GetFileName(folder) };
		}

		public Object mainAsset { get { return null; } }

		public bool Contains(string name) { return Find(name) != null; }

		public Object Load(string name) { return Load(name, typeof(Object)); }

		public Object Load(string name, Type type)
		{
			string file = Find(name);
			return file != null ? AssetStore.Load(file, type) : null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest { asset = Load(name, type) };
		}

		public Object[] LoadAll() { return LoadAll(typeof(Object)); }

		public Object[] LoadAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (string file in Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories))
			{
				Object o = AssetStore.Load(file, type);
				if (o != null)
				{
					list.Add(o);
				}
			}
			return list.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects) { m_destroyed = true; }

		/// <summary>An asset by its path in the bundle (extension optional), else by its file name anywhere in it.</summary>
		string Find(string a_name)
		{
			if (m_destroyed || string.IsNullOrEmpty(a_name))
			{
				return null;
			}
			foreach (string file in AssetStore.Candidates(m_folder, a_name))
			{
				return file;
			}
			string bare = Path.GetFileNameWithoutExtension(a_name);
			foreach (string file in Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), bare, StringComparison.OrdinalIgnoreCase) && !file.EndsWith(".meta"))
				{
					return file;
				}
			}
			return null;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }

		internal AssetBundleRequest()
		{
			isDone = true;
			progress = 1f;
		}
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }

		/// <summary>True when the bundle's folder is in the assets folder.</summary>
		public static bool IsVersionCached(string url, int version) { return BundleFolder(url) != null; }

		public static bool CleanCache() { return true; }

		/// <summary>The folder of a bundle named by a path or URL: its last part without extension, under the assets folder.</summary>
		internal static string BundleFolder(string a_url)
		{
			if (string.IsNullOrEmpty(a_url))
			{
				return null;
			}
			if (Directory.Exists(a_url))
			{
				return Path.GetFullPath(a_url);
			}
			string name = a_url.Replace('\\', '/');
			name = name.Substring(name.LastIndexOf('/') + 1);
			int q = name.IndexOfAny(new[] { '?', '#' });
			if (q >= 0)
			{
				name = name.Substring(0, q);
			}
			string folder = Path.Combine(Application.dataPath, Path.GetFileNameWithoutExtension(name));
			if (Directory.Exists(folder))
			{
				return folder;
			}
			folder = Path.Combine(Application.dataPath, name);
			return Directory.Exists(folder) ? folder : null;
		}
	}
}
