// Stand-in for the Unity engine: UnityEngine.Resources and TextAsset, plus the asset cache that reads files
// under Application.dataPath (prefabs through PrefabReader, text files as TextAsset, art as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] a_bytes) { m_bytes = a_bytes ?? new byte[0]; }

		public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return m_bytes; } }

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>Loads assets/Resources/&lt;path&gt;[.ext], else &lt;path&gt;[.ext] anywhere under the assets folder
		/// (the editor built everything into the player, so every asset path is loadable).</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (string dir in Roots())
			{
				foreach (string file in AssetStore.Candidates(dir, path))
				{
					Object o = AssetStore.Load(file, systemTypeInstance);
					if (o != null)
					{
						return o;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Unity's Resources.Load looks only in folders named Resources; this stub looks in
		/// assets/Resources first and then falls back to any path under the assets folder.
		/// </summary>
		static string[] Roots() { return new[] { Path.Combine(Application.dataPath, "Resources"), Application.dataPath }; }

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			foreach (string root in Roots())
			{
				string dir = Path.Combine(root, path ?? "");
				// Unlike Unity, LoadAll also falls back to the same path under the assets folder,
				// but only when the Resources folder gave no objects.
				if (list.Count == 0 && Directory.Exists(dir))
				{
					foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
					{
						Object o = AssetStore.Load(file, systemTypeInstance);
						if (o != null)
						{
							list.Add(o);
						}
					}
				}
			}
			return list.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

		/// <summary>Every object of the type: scene objects active or not, and loaded assets (prefab templates included).</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>(World.FindAll(type, true));
			list.AddRange(AssetStore.FindLoaded(type));
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Unity runs this over later frames and frees unreferenced assets; this stub frees
			// nothing and returns an operation that is already done.
			return new AsyncOperation { isDone = true, progress = 1f };
		}

		/// <summary>
		/// Empty in this stub: Unity frees the asset's memory, but here the asset stays in the
		/// AssetStore cache.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		internal static void ClearCache() { AssetStore.Clear(); }
	}

	/// <summary>Loaded assets, cached by full path.</summary>
	internal static class AssetStore
	{
		static readonly Dictionary<string, Object> sm_cache = new Dictionary<string, Object>();
		static readonly string[] sm_textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".md" };

		/// <summary>The file itself if it exists, then the files of its folder whose name without extension matches.</summary>
		internal static IEnumerable<string> Candidates(string a_root, string a_path)
		{
			string full = Path.Combine(a_root, a_path ?? "");
			if (File.Exists(full))
			{
				yield return full;
			}
			string dir = Path.GetDirectoryName(full);
			if (Directory.Exists(dir))
			{
				string name = Path.GetFileName(full);
				foreach (string file in Directory.GetFiles(dir, name + ".*"))
				{
					if (Path.GetFileNameWithoutExtension(file) == name && !file.EndsWith(".meta"))
					{
						yield return file;
					}
				}
			}
		}

		/// <summary>Loads an asset file as the wanted type (null if it is not one).</summary>
		internal static Object Load(string a_file, Type a_wanted)
		{
			string key = Path.GetFullPath(a_file);
			Object asset;
			if (!sm_cache.TryGetValue(key, out asset) || asset == null)
			{
				asset = Read(key, a_wanted);
				if (asset == null)
				{
					return null;
				}
				asset.name = Path.GetFileNameWithoutExtension(key);
				sm_cache[key] = asset;
			}
			return AsType(asset, a_wanted);
		}

		static Object Read(string a_file, Type a_wanted)
		{
			string ext = Path.GetExtension(a_file).ToLowerInvariant();
			if (ext == ".prefab")
			{
				return PrefabReader.Read(a_file);
			}
			if (Array.IndexOf(sm_textExtensions, ext) >= 0 || a_wanted == typeof(TextAsset))
			{
				return new TextAsset(File.ReadAllBytes(a_file));
			}
			Type t = a_wanted != null && a_wanted != typeof(Object) && !a_wanted.IsAbstract ? a_wanted : PlaceholderType(ext);
			return t != null ? Placeholder(t) : null;
		}

		static Type PlaceholderType(string a_ext)
		{
			switch (a_ext)
			{
				case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return World.FindType("UnityEngine.Texture2D", typeof(Object));
				case ".wav": case ".ogg": case ".mp3": return World.FindType("UnityEngine.AudioClip", typeof(Object));
				case ".mat": return World.FindType("UnityEngine.Material", typeof(Object));
				case ".shader": return World.FindType("UnityEngine.Shader", typeof(Object));
				default: return null;
			}
		}

		/// <summary>A blank object of an art type (texture, clip, material...): there is no renderer to use it.</summary>
		internal static Object Placeholder(Type a_type)
		{
			if (a_type == null || !typeof(Object).IsAssignableFrom(a_type) || a_type.IsAbstract)
			{
				return null;
			}
			System.Reflection.ConstructorInfo best = null;
			foreach (System.Reflection.ConstructorInfo c in a_type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (best == null || c.GetParameters().Length < best.GetParameters().Length)
				{
					best = c;
				}
			}
			if (best == null)
			{
				return null;
			}
			System.Reflection.ParameterInfo[] ps = best.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type pt = ps[i].ParameterType;
				args[i] = pt == typeof(int) ? 2 : pt.IsValueType ? Activator.CreateInstance(pt) : null;
			}
			try
			{
				return (Object)best.Invoke(args);
			}
			catch (Exception e)
			{
				Debug.LogWarning("No placeholder " + a_type.Name + ": " + (e.InnerException ?? e).Message);
				return null;
			}
		}

		/// <summary>The asset as the wanted type: a prefab gives its root or the root's component of that type.</summary>
		internal static Object AsType(Object a_asset, Type a_wanted)
		{
			if (a_asset == null || a_wanted == null || a_wanted.IsInstanceOfType(a_asset))
			{
				return a_asset;
			}
			if (a_asset is GameObject go && typeof(Component).IsAssignableFrom(a_wanted))
			{
				return go.GetComponent(a_wanted);
			}
			return null;
		}

		internal static IEnumerable<Object> FindLoaded(Type a_type)
		{
			foreach (Object asset in new List<Object>(sm_cache.Values))
			{
				if (asset == null)
				{
					continue;
				}
				if (asset is GameObject go)
				{
					foreach (Object o in go.GetComponentsInChildren(typeof(Component), true))
					{
						Component c = (Component)o;
						if (a_type.IsAssignableFrom(typeof(GameObject)) && c is Transform)
						{
							yield return c.gameObject;
						}
						if (a_type.IsInstanceOfType(c))
						{
							yield return c;
						}
					}
				}
				else if (a_type.IsInstanceOfType(asset))
				{
					yield return asset;
				}
			}
		}

		internal static void Clear() { sm_cache.Clear(); }
	}
}
