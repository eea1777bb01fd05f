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

	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>Runs the start program on a_dataFolder with the commands and returns what it printed.</summary>
	public static string Run(string a_dataFolder, params string[] a_commands)
	{
		return RunWith(new string[0], a_dataFolder, a_commands);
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
