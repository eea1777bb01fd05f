using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The game runs in its own process, as the start program runs it, so that each run starts with
// fresh engine and game state. The commands are the start program's typed commands.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class PlayerRun
{
	/// <summary>Boot, privacy consent and anonymous login up to the main menu.</summary>
	public static readonly string[] TO_MAIN_MENU = { "frames 30", "click UI_PrivacyPolicy(Clone)/button_accept", "frames 100", "click UI_Cutscene_Intro01/button_skip", "frames 150" };

	/// <summary>The first sector's start dialog (two lines, played until the sector is played) read through.</summary>
	public static readonly string[] START_DIALOG = { "click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20" };

	/// <summary>The first sector's completion dialog (two lines, played once by the map after its first win) read through.</summary>
	public static readonly string[] REWARDS_DIALOG = START_DIALOG;

	/// <summary>The map's warning of the second sector (one line; once that sector is open, till seen) read through.</summary>
	public static readonly string[] MAP_DIALOG = { "click UI_DialogBoxInstructional/button_next", "frames 20" };

	/// <summary>From the main menu: the options' CSR console.</summary>
	public static readonly string[] OPEN_CONSOLE = { "click button_options", "click UI_Options/CSR_BUTTON", "frames 5" };

	/// <summary>The tree's assets/ folder.</summary>
	public static readonly string ASSETS = FindAssets();

	static string FindAssets()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "assets")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return Path.Combine(dir, "assets");
	}

	/// <summary>
	/// From the main menu: the console with the logdamage and skipdialogs flags (DamageBehavior logs each hit the monster deals;
	/// every dialog gets a skip button), the builder level select's sector button a_button (0: Sector_1_1, 1: Sector_1_2), the
	/// sector's first dialog skipped (Sector_1_1's start dialog while unplayed), Play with the saved team.
	/// </summary>
	public static string[] SectorWithTeam(int a_button)
	{
		return OPEN_CONSOLE.Concat(new[] { "type CSR_Menu/input logdamage true", "type CSR_Menu/input skipdialogs true", "type CSR_Menu/input loadscene LevelSelect",
			"frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_" + a_button, "frames 60", "click UI_DialogBoxInstructional/button_skip", "frames 20",
			"click UI_SectorPlayButton", "frames 60" }).ToArray();
	}

	/// <summary>A copy of assets/ for one test; when given, a_file (relative to assets/, new or not) rewritten by a_edit.</summary>
	public static string CopyAssets(string a_file = null, Func<string, string> a_edit = null)
	{
		string assets = NewDataFolder();
		foreach (string file in Directory.GetFiles(ASSETS, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(assets, Path.GetRelativePath(ASSETS, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		if (a_file != null)
		{
			string edited = Path.Combine(assets, a_file);
			File.WriteAllText(edited, a_edit(File.Exists(edited) ? File.ReadAllText(edited) : string.Empty));
		}
		return assets;
	}

	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>Runs the start program on a_dataFolder with the commands and returns what it printed.</summary>
	public static string Run(string a_dataFolder, params string[] a_commands)
	{
		return RunWith(new string[0], a_dataFolder, a_commands);
	}

	/// <summary>A server stand-in on a free port, for a test that reads its state or runs the game on it more than once.</summary>
	public static Server.GameServer StartServer(Server.ServerSettings a_settings = null)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort(), a_settings);
		return server;
	}

	/// <summary>As Run, against the server stand-in a_server.</summary>
	public static string Run(Server.GameServer a_server, string a_dataFolder, params string[] a_commands)
	{
		return RunWith(new[] { "--port", a_server.Port.ToString() }, a_dataFolder, a_commands);
	}

	/// <summary>As Run, with more start-program options (e.g. "--assets", FOLDER).</summary>
	public static string RunWith(string[] a_options, string a_dataFolder, params string[] a_commands)
	{
		string script = Path.GetTempFileName();
		File.WriteAllLines(script, a_commands);
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		// Each run gets its own server stand-in on a free port unless the test gives one.
		string[] port = a_options.Contains("--port") ? new string[0] : new[] { "--port", Server.GameServer.FreePort().ToString() };
		foreach (string arg in new[] { "--data", a_dataFolder, "--script", script }.Concat(a_options).Concat(port))
		{
			info.ArgumentList.Add(arg);
		}
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		using (Process process = Process.Start(info))
		{
			string error = null;
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) { error += e.Data + "\n"; } };
			process.BeginErrorReadLine();
			string output = process.StandardOutput.ReadToEnd();
			Assert.True(process.WaitForExit(120000), "the start program did not end");
			return output + error;
		}
	}
}
