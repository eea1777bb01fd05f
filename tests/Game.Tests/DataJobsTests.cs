using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Server;
using Xunit;

// Jobs 30-32: saving and loading player data (version fixing, conflicts), notifications, analytics.
// The server stand-in runs in this process on a free port for both runs of a test, so the account and
// its server copies outlive the first run; the start program is pointed at it with --port.
public class DataJobsTests
{
	// Muting is saved locally at once and sent to the server at the next main menu.
	static readonly string[] OPTIONS_MUTE = { "click button_options", "click UI_Options/button_sound", "click UI_Options/button_close", "frames 5" };

	static string Run(GameServer a_server, string a_data, params string[] a_commands)
	{
		return PlayerRun.RunWith(new[] { "--port", a_server.Port.ToString() }, a_data, a_commands);
	}

	static GameServer StartServer()
	{
		GameServer server = new GameServer();
		server.Start(GameServer.FreePort());
		return server;
	}

	static string OnlyCid(GameServer a_server)
	{
		lock (a_server.SyncRoot)
		{
			return a_server.Objects.Keys.Single();
		}
	}

	static JObject ServerObject(GameServer a_server, string a_cid, string a_name)
	{
		lock (a_server.SyncRoot)
		{
			return JObject.Parse(a_server.Objects[a_cid][a_name].Data);
		}
	}

	/// <summary>Changes the local copy of the saved objects as a_edit says, marking them unsent.</summary>
	static void EditLocal(string a_data, string a_cid, Action<JObject> a_edit)
	{
		string path = Path.Combine(a_data, "Persist_" + a_cid + ".json");
		JObject file = JObject.Parse(File.ReadAllText(path));
		a_edit((JObject)file["objects"]);
		foreach (JProperty entry in ((JObject)file["objects"]).Properties())
		{
			entry.Value["dirty"] = true;
		}
		File.WriteAllText(path, file.ToString());
	}

	[Fact]
	public void SavedSettingsSurviveARestartThroughTheServerCopy()
	{
		GameServer server = StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "quit" }).ToArray());
			string cid = OnlyCid(server);

			// The second run logs into the same account, shows the saved setting and sends it to the server.
			string second = Run(server, data, "frames 150", "click button_options", "show", "quit");
			Assert.Contains("LoginComplete: Result=LR_OK AuthProvider=AP_ANON CID=" + cid, second);
			Assert.Equal("True", (string)ServerObject(server, cid, "UserData")["Objects"]["m_muteSound"]);
			Assert.Contains("UI_Options/button_sound [button] sprite=icon_sound_off", second);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void AnOldSaveIsFixedUpOnLoadAndPushOffSchedulesNoNotifications()
	{
		GameServer server = StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			string first = Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "click button_play", "frames 5", "quit" }).ToArray());
			// Push is on by default: the play button schedules both inactivity notifications.
			Assert.Contains("Scheduling notification 123456 in 172800s", first);
			Assert.Contains("Scheduling notification 456789 in 432000s", first);
			string cid = OnlyCid(server);

			// A save of data version 0 with a tutorial that version 1 drops, and push turned off.
			EditLocal(data, cid, a_objects =>
			{
				JObject user = (JObject)a_objects["UserData"]["data"]["Objects"];
				user["m_version"] = "0";
				user["m_pushNotificationsEnabled"] = "False";
				a_objects["TutorialData"] = new JObject(new JProperty("data", JObject.Parse("{\"Objects\": {\"_Type\": \"PlayerDataManager+TutorialData\", \"m_tutorialsSeen\": [\"900\", \"7\"]}}")), new JProperty("version", 0));
			});
			string second = Run(server, data, "frames 150", "click button_play", "frames 5", "quit");
			Assert.Contains("Running RemoveTutorialData logic", second);
			Assert.DoesNotContain("Scheduling notification", second);
			Assert.Equal("1", (string)ServerObject(server, cid, "UserData")["Objects"]["m_version"]);
			Assert.Equal(new[] { "7" }, ServerObject(server, cid, "TutorialData")["Objects"]["m_tutorialsSeen"].Select(a_t => (string)a_t).ToArray());
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ALocalChangeBehindANewerServerCopyOpensTheConflictBox()
	{
		GameServer server = StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "quit" }).ToArray());
			string cid = OnlyCid(server);
			// The mute is only here, not yet sent; meanwhile another device saved its copy (sound on).
			JObject local = JObject.Parse(File.ReadAllText(Path.Combine(data, "Persist_" + cid + ".json")));
			JObject user = (JObject)local["objects"]["UserData"]["data"];
			Assert.True((bool)local["objects"]["UserData"]["dirty"]);
			user["Objects"]["m_muteSound"] = "False";
			lock (server.SyncRoot)
			{
				server.Objects[cid]["UserData"] = new StoredObject { Data = user.ToString(Newtonsoft.Json.Formatting.None), Version = 3 };
			}

			string second = Run(server, data, "frames 20", "show", "frames 130", "click button_options", "show", "quit");
			Assert.Contains("Local data conflicts with the server's newer copy", second);
			Assert.Contains("UI_PersistenceConflictBox/label_title \"Saved Game Conflict\"", second);
			Assert.Contains("UI_PersistenceConflictBox/button_local [button]", second);
			Assert.Contains("UI_Options/button_sound [button] sprite=icon_sound_on", second);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void AnalyticsEventsLeftAtQuitAreKeptInTheBackupFileAndSentNextRun()
	{
		GameServer server = StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 30", "quit" }).ToArray());
			string cid = OnlyCid(server);
			string backup = Path.Combine(data, "BackupAnalytics");
			Assert.True(File.Exists(backup), "no backup file");
			// One event a line, as the queue wrote it at quit; none of them reached the server yet.
			string type = (string)JObject.Parse(File.ReadAllLines(backup)[0].Trim('\uFEFF'))["eventType"];
			int before;
			lock (server.SyncRoot)
			{
				before = server.AnalyticsEvents.Count(a_e => a_e.EventType == type);
			}

			Run(server, data, "frames 150", "quit");
			lock (server.SyncRoot)
			{
				string sent = string.Join(",", server.AnalyticsEvents.Select(a_e => a_e.Cid + ":" + a_e.EventType));
				Assert.True(server.AnalyticsEvents.Count(a_e => a_e.Cid == cid && a_e.EventType == type) > before, sent);
			}
		}
		finally
		{
			server.Stop();
		}
	}
}
