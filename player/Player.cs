// The start program: it does the Unity player's part and no more. It starts the engine stand-in on
// assets/, the server stand-in (unless one already answers on the configured port), registers the
// scenes the game loads, loads the boot scene and runs frames, reading typed commands for input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

public static class Player
{
	public const string BOOT_SCENE = "PatchingScene";

	/// <summary>
	/// Each scene the game loads is built from the root prefabs in assets/Scenes/NAME/, the objects
	/// its code looks up and the screen it holds.
	/// </summary>
	public static void RegisterScenes(string a_assetsRoot)
	{
		string scenesDir = Path.Combine(a_assetsRoot, "Scenes");
		if (!Directory.Exists(scenesDir))
		{
			return;
		}
		foreach (string dir in Directory.GetDirectories(scenesDir))
		{
			string sceneName = Path.GetFileName(dir);
			Host.RegisterScene(sceneName, () =>
			{
				foreach (string file in Directory.GetFiles(dir, "*.prefab"))
				{
					GameObject prefab = Resources.Load("Scenes/" + sceneName + "/" + Path.GetFileName(file)) as GameObject;
					GameObject root = (GameObject)UnityEngine.Object.Instantiate(prefab);
					root.name = prefab.name;
				}
			});
		}
	}

	public static int Main(string[] a_args)
	{
		string assets = Path.Combine(FindRoot(), "assets");
		string data = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
		string script = null;
		string settings = Path.Combine(AppContext.BaseDirectory, "StandIns.txt");
		int port = 0;
		string serverSettings = null;
		for (int i = 0; i + 1 < a_args.Length; i += 2)
		{
			switch (a_args[i])
			{
				case "--data": data = a_args[i + 1]; break;
				case "--assets": assets = a_args[i + 1]; break;
				case "--script": script = a_args[i + 1]; break;
				case "--port": port = int.Parse(a_args[i + 1]); break;
				case "--settings": settings = a_args[i + 1]; break;
				case "--server-settings": serverSettings = a_args[i + 1]; break;
			}
		}

		StandIns.StandInSettings.Load(settings);
		Host.Start(assets, data);
		// Frames keep pace with the clock, so the servers' replies arrive in the frames they would.
		Host.Paced = true;
		if (port != 0)
		{
			ClientConfig.ServerPortOverride = port;
		}
		port = ClientConfig.ServerPortOverride != 0 ? ClientConfig.ServerPortOverride : ClientConfig.Instance().Get<int>("ServerPort");
		Server.GameServer server = null;
		if (!Answers(port))
		{
			server = new Server.GameServer();
			Server.ServerSettings config = serverSettings != null ? Server.ServerSettings.Load(serverSettings) : new Server.ServerSettings();
			// The saved game outlives the run, as the real servers keep it: a second run on this folder finds it.
			config.ObjectsFile = config.ObjectsFile ?? Path.Combine(Application.persistentDataPath, "ServerObjects.json");
			server.Start(port, config);
		}
		Console.WriteLine("data folder: " + Application.persistentDataPath + ", server on port " + port);

		RegisterScenes(assets);
		Application.LoadLevel(BOOT_SCENE);
		Host.RunFrames(2);

		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		bool typedQuit = false;
		while (!Host.QuitRequested && (line = input.ReadLine()) != null)
		{
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			if (!Run(line.Trim()))
			{
				typedQuit = true;
				break;
			}
		}
		if (Host.QuitRequested && !typedQuit)
		{
			// A device's process outlives Application.Quit for a moment: requests already sent (the
			// privacy opt-out) reach their server.
			System.Threading.Thread.Sleep(500);
		}
		if (server != null)
		{
			server.Stop();
		}
		return 0;
	}

	/// <summary>Runs one command; false on quit.</summary>
	public static bool Run(string a_line)
	{
		string[] words = a_line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (words[0])
			{
				case "frames": Host.RunFrames(int.Parse(words[1])); break;
				case "wait": Host.Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "click":
					if (!UICamera.Click(FindNth(a_line.Substring(6).Trim())))
					{
						Console.WriteLine("error: no active object to click at " + a_line.Substring(6).Trim());
					}
					Host.RunFrames(1);
					break;
				case "tap": Touch(new[] { Point(words, 1) }); break;
				case "swipe":
				{
					string[] xy = a_line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					Vector2 from = Point(xy, 1), to = Point(xy, 3);
					Touch(new[] { from, Vector2.Lerp(from, to, 0.5f), to });
					break;
				}
				case "pinch":
				{
					string[] xyf = a_line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					Pinch(Point(xyf, 1), float.Parse(xyf[3], System.Globalization.CultureInfo.InvariantCulture));
					break;
				}
				case "key":
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
					Host.RunFrames(1);
					break;
				case "type":
				{
					GameObject go = UICamera.FindByPath(words[1]);
					UIInput field = go != null ? go.GetComponent<UIInput>() : null;
					if (field == null)
					{
						Console.WriteLine("error: no input field at " + words[1]);
						break;
					}
					field.value = words.Length > 2 ? words[2] : string.Empty;
					field.Submit();
					Host.RunFrames(1);
					break;
				}
				case "pause": case "resume": Host.SendApplicationPause(words[0] == "pause"); break;
				case "show": Show(); break;
				case "quit": Application.Quit(); return false;
				default: Console.WriteLine("error: unknown command " + words[0]); break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			Console.WriteLine("error: " + e.Message);
		}
		return true;
	}

	/// <summary>Prints each active object that shows text, a fill, a texture (by an enabled widget) or takes clicks, with its label text.</summary>
	public static void Show()
	{
		List<string> lines = new List<string>();
		Dictionary<string, int> seen = new Dictionary<string, int>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			GameObject go = t.gameObject;
			UILabel label = go.GetComponent<UILabel>();
			label = label != null && label.enabled ? label : null;
			bool button = go.GetComponent<UIButton>() != null || go.GetComponent<UIEventListener>() != null;
			UISprite sprite = go.GetComponent<UISprite>();
			bool filled = sprite != null && sprite.enabled && sprite.type == UISprite.Type.Filled;
			UITexture texture = go.GetComponent<UITexture>();
			if (!go.activeInHierarchy || (label == null && !button && !filled && (texture == null || !texture.enabled || texture.mainTexture == null)))
			{
				continue;
			}
			string path = UICamera.GetPath(t);
			int count;
			seen[path] = count = (seen.TryGetValue(path, out count) ? count : 0) + 1;
			lines.Add(path + (count > 1 ? "#" + count : string.Empty) + (button ? " [button]" : string.Empty) + (label != null ? " \"" + label.text + "\"" : string.Empty) + Look(go));
		}
		lines.Sort(StringComparer.Ordinal);
		foreach (string line in lines)
		{
			Console.WriteLine(line);
		}
	}

	/// <summary>What a printed object shows besides text: a texture's name, a filled sprite's fill, a button's sprite, "(hidden)" at alpha 0.</summary>
	static string Look(GameObject a_go)
	{
		string look = string.Empty;
		UISprite sprite = a_go.GetComponent<UISprite>();
		UIButton button = a_go.GetComponent<UIButton>();
		UITexture texture = a_go.GetComponent<UITexture>();
		if (texture != null && texture.mainTexture != null)
		{
			look += " texture=" + texture.mainTexture.name;
		}
		if (sprite != null && sprite.type == UISprite.Type.Filled)
		{
			look += " fill=" + sprite.fillAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
		}
		if (button != null && !string.IsNullOrEmpty(button.normalSprite))
		{
			look += " sprite=" + button.normalSprite;
		}
		for (Transform t = a_go.transform; t != null; t = t.parent)
		{
			UIWidget widget = t.GetComponent<UIWidget>();
			UIPanel panel = t.GetComponent<UIPanel>();
			if ((widget != null && widget.alpha <= 0f) || (panel != null && panel.alpha <= 0f))
			{
				return look + " (hidden)";
			}
		}
		return look;
	}

	/// <summary>
	/// The object at a path; "PATH#N" is the Nth active object there (as show numbers objects that share a path).
	/// </summary>
	static GameObject FindNth(string a_path)
	{
		int hash = a_path.LastIndexOf('#');
		int n;
		if (hash < 0 || !int.TryParse(a_path.Substring(hash + 1), out n))
		{
			return UICamera.FindByPath(a_path);
		}
		string path = a_path.Substring(0, hash).Trim('/');
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			string full = UICamera.GetPath(t);
			if (t.gameObject.activeInHierarchy && (full == path || full.EndsWith("/" + path)) && --n == 0)
			{
				return t.gameObject;
			}
		}
		return null;
	}

	static Vector2 Point(string[] a_words, int a_at)
	{
		string[] xy = a_words[a_at].Contains(" ") ? a_words[a_at].Split(' ') : new[] { a_words[a_at], a_words[a_at + 1] };
		return new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>One finger down at the first point, moved through the others, up at the last.</summary>
	static void Touch(Vector2[] a_points)
	{
		// As NGUI does for a touch: the UI under the finger (none over the world) becomes the hovered object.
		UICamera.Raycast(a_points[0]);
		for (int i = 0; i < a_points.Length; i++)
		{
			Input.FeedTouch(0, a_points[i], i == 0 ? TouchPhase.Began : TouchPhase.Moved);
			Host.Frame();
		}
		Input.FeedTouch(0, a_points[a_points.Length - 1], TouchPhase.Ended);
		Host.Frame();
		Host.Frame();
	}

	/// <summary>Two fingers 400 pixels apart across a_center, moved to a_factor times that distance over five frames, then lifted.</summary>
	static void Pinch(Vector2 a_center, float a_factor)
	{
		UICamera.Raycast(a_center);
		for (int i = 0; i <= 6; i++)
		{
			Vector2 half = new Vector2(200f * Mathf.Lerp(1f, a_factor, Mathf.Min(i, 5) / 5f), 0f);
			TouchPhase phase = i == 0 ? TouchPhase.Began : (i == 6 ? TouchPhase.Ended : TouchPhase.Moved);
			Input.FeedTouch(0, a_center - half, phase);
			Input.FeedTouch(1, a_center + half, phase);
			Host.Frame();
		}
		Host.Frame();
	}

	static bool Answers(int a_port)
	{
		try
		{
			using (TcpClient client = new TcpClient())
			{
				return client.ConnectAsync("127.0.0.1", a_port).Wait(300) && client.Connected;
			}
		}
		catch (Exception)
		{
			return false;
		}
	}

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (dir != null && !Directory.Exists(Path.Combine(dir, "assets")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return dir ?? Directory.GetCurrentDirectory();
	}
}
