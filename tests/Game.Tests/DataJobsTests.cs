using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Platform.Security;
using Server;
using Xunit;

// Saving and loading player data (version fixing, conflicts), notifications, analytics,
// the ledger and logging; the encrypted-file path of SecureFile (the game only reads such files: the CSR
// command file and the Serializer* SetData calls; nothing in it writes one).
// The server stand-in runs in this process on a free port for both runs of a test, so the account and
// its server copies outlive the first run; the start program is pointed at it with --port.
public class DataJobsTests
{
	// Muting is saved locally at once and sent to the server at the next main menu.
	static readonly string[] OPTIONS_MUTE = { "click button_options", "click UI_Options/button_sound", "click UI_Options/button_close", "frames 5" };

	static string RunOn(GameServer a_server, string a_assets, string a_data, params string[] a_commands)
	{
		return PlayerRun.RunWith(new[] { "--port", a_server.Port.ToString(), "--assets", a_assets }, a_data, a_commands);
	}

	static AnalyticsEvent[] EventsOf(GameServer a_server, string a_cid, string a_type)
	{
		lock (a_server.SyncRoot)
		{
			return a_server.AnalyticsEvents.Where(a_e => a_e.Cid == a_cid && a_e.EventType == a_type).ToArray();
		}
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
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "quit" }).ToArray());
			string cid = OnlyCid(server);

			// The second run logs into the same account, shows the saved setting and sends it to the server.
			string second = PlayerRun.Run(server, data, "frames 150", "click button_options", "show", "quit");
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
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			string first = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "click button_play", "frames 5", "quit" }).ToArray());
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
			string second = PlayerRun.Run(server, data, "frames 150", "click button_play", "frames 5", "quit");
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
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "quit" }).ToArray());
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

			string second = PlayerRun.Run(server, data, "frames 20", "show", "frames 130", "click button_options", "show", "quit");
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
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 30", "quit" }).ToArray());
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

			PlayerRun.Run(server, data, "frames 150", "quit");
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

	[Fact]
	public void AnEncryptedCommandFileLoadsOnThisDeviceAndATamperedOneIsRefused()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			string assets = PlayerRun.CopyAssets();
			string csr = Path.Combine(assets, "StreamingAssets", "CSRCommands.xml");
			// Encoded with the key of this data folder (the device's persistent data path).
			string path = Encryption.PersistDataPath;
			try
			{
				Encryption.PersistDataPath = data;
				Assert.True(SecureFile.Encode(csr));
			}
			finally
			{
				Encryption.PersistDataPath = path;
			}
			string first = RunOn(server, assets, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
			Assert.Contains("CSRConfig finished - CSRFileExists[Yes] CSREnabled[True] CommandCount[8]", first);

			// One changed byte: the decode gives null, the parse fails and the console stays off.
			byte[] bytes = File.ReadAllBytes(csr);
			bytes[40] ^= 1;
			File.WriteAllBytes(csr, bytes);
			string second = RunOn(server, assets, data, "frames 150", "quit");
			Assert.Contains("SerializerXML Exception reading File[CSRCommands.xml]", second);
			Assert.Contains("CSRConfig finished - CSRFileExists[No] CSREnabled[False] CommandCount[0]", second);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void SecureFileEncodesOnceDecodesOnlyWithItsOwnKeyAndPassesPlainDataThrough()
	{
		string folder = PlayerRun.NewDataFolder();
		Directory.CreateDirectory(folder);
		string file = Path.Combine(folder, "data.txt");
		byte[] plain = System.Text.Encoding.UTF8.GetBytes("<Objects>plain</Objects>");
		File.WriteAllBytes(file, plain);
		string path = Encryption.PersistDataPath;
		try
		{
			Encryption.PersistDataPath = folder;
			Assert.True(SecureFile.Encode(file));
			byte[] encoded = File.ReadAllBytes(file);
			Assert.True(SecureFile.IsEncrypted(encoded));
			// Never encoded twice.
			Assert.False(SecureFile.Encode(file));
			Assert.Equal(encoded, File.ReadAllBytes(file));
			Assert.Equal(plain, SecureFile.Decode(encoded));
			// Plain data is handed back as it is.
			Assert.Same(plain, SecureFile.Decode(plain));

			byte[] tampered = (byte[])encoded.Clone();
			tampered[tampered.Length - 1] ^= 1;
			Assert.Null(SecureFile.Decode(tampered));
			// Another device (another data path) has another key.
			Encryption.PersistDataPath = folder + "-other";
			Assert.Null(SecureFile.Decode(encoded));

			Encryption.PersistDataPath = folder;
			Assert.True(SecureFile.Decode(file));
			Assert.Equal(plain, File.ReadAllBytes(file));
			Assert.False(SecureFile.Decode(file));
		}
		finally
		{
			Encryption.PersistDataPath = path;
		}
	}

	// The healer, tapped through the cave camera, and its rank-2 purchase button (see CaveJobsTests).
	const string TAP_HEALER = "tap 847 360";
	const string HEALER_RANK_2 = "click page_upgrade/UI_Tab_Equipment_Upgrade/upgrade_ranks/rank_2/upgrade_parent/level_locked/UI_Equipment_Upgrade_Purchase/btn_levelup";

	[Fact]
	public void ASpendInTheCaveIsALedgerEntryThatReachesTheAnalyticsServer()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			string boot = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
			Assert.Contains("UploadLedger: 0 entries", boot);
			string cid = OnlyCid(server);
			GameFolders.ResumeInCave(data);
			string cave = PlayerRun.Run(server, data, "frames 200", TAP_HEALER, "frames 40", "click tab_upgrade", HEALER_RANK_2, "frames 20", "show", "quit");
			Assert.Contains("UI_UpgradeEquipmentWindow/label_rank \"Rank 2\"", cave);
			Assert.Empty(EventsOf(server, cid, "CURRENCYADJ_V2"));

			// The entry waited in the backup file and goes out at the next start.
			PlayerRun.Run(server, data, "frames 150", "quit");
			AnalyticsEvent spend = Assert.Single(EventsOf(server, cid, "CURRENCYADJ_V2"));
			Assert.Equal(-250m, (decimal)spend.EventData["amount"]);
			Assert.Equal(250m, (decimal)spend.EventData["balance"]);
			Assert.Equal("Purchase", (string)spend.EventData["reason"]);
			Assert.Equal("KI-RAD-BASIC-1", (string)spend.EventData["currencyId"]);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ARemoteLogLevelSendsErrorLinesAsLogMessagesAndStaysForTheNextStart()
	{
		string mail = Path.Combine(PlayerRun.NewDataFolder(), "mail.json");
		Directory.CreateDirectory(Path.GetDirectoryName(mail));
		File.WriteAllText(mail, "[{\"to\":\"*\",\"category\":\"automatic\",\"subject\":\"log\",\"body\":\"-\",\"action\":{\"logLevel\":[{\"subsystem\":\"PoolManager\",\"level\":\"Status\"}]}}]");
		GameServer server = PlayerRun.StartServer(new ServerSettings { MailFile = mail });
		try
		{
			string data = PlayerRun.NewDataFolder();
			// The sector's pool logs its status after login (past the sector's start dialog), once the mail has set the level for that subsystem.
			string first = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 60" }).Concat(PlayerRun.START_DIALOG).Concat(new[] { "quit" }).ToArray());
			Assert.Contains("[STAT] PoolManager     Preload complete", first);
			string cid = OnlyCid(server);
			lock (server.SyncRoot)
			{
				Assert.Empty(server.MailOf(cid));
			}
			Assert.Contains("LogNetworkLevels", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));

			// Sent from the backup at the next start; that start's own lines are sent again without any mail.
			PlayerRun.Run(server, data, new[] { "frames 150", "click button_play", "frames 60" }.Concat(PlayerRun.START_DIALOG).Concat(new[] { "quit" }).ToArray());
			AnalyticsEvent[] sent = EventsOf(server, cid, "LOGMESSAGE");
			Assert.Contains(sent, a_e => (string)a_e.EventData["subsystem"] == "PoolManager" && ((string)a_e.EventData["message"]).StartsWith("Preload complete"));
			Assert.All(sent, a_e => Assert.Equal("PoolManager", (string)a_e.EventData["subsystem"]));
			Assert.Contains(File.ReadAllLines(Path.Combine(data, "BackupAnalytics")), a_line => a_line.Contains("LOGMESSAGE") && a_line.Contains("PoolManager"));
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void TheStartsOwnServerHandsAMailFilesAutomaticMailOutOnceAcrossStarts()
	{
		string mail = Path.GetTempFileName(), settings = Path.GetTempFileName(), data = PlayerRun.NewDataFolder();
		File.WriteAllText(mail, "[{\"to\":\"*\",\"category\":\"automatic\",\"subject\":\"log\",\"body\":\"-\",\"action\":{\"logLevel\":[{\"subsystem\":\"PoolManager\",\"level\":\"Status\"}]}}]");
		File.WriteAllText(settings, new JObject(new JProperty("mailFile", mail)).ToString());
		string[] options = { "--port", GameServer.FreePort().ToString(), "--server-settings", settings };
		string output = PlayerRun.RunWith(options, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray()) + PlayerRun.RunWith(options, data, "frames 150", "quit");
		// The mail is confirmed and deleted once, with no error, and its log level is added once.
		Assert.DoesNotContain("[ERRO]", output);
		Assert.Single(JArray.Parse((string)JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")))["LogNetworkLevels"]));
	}

	[Fact]
	public void TheStartsOwnServerKeepsTodaysDailyRewardClaimAcrossStarts()
	{
		string data = GameFolders.InCave();
		string first = PlayerRun.Run(data, "frames 200", "click HUD/button_daily_reward", "wait 2.5", "click UI_DailyBonusCard", "frames 30",
			"click UI_DailyRewardWindow/button_cancel", "wait 1", "quit");
		Assert.Contains("DailyRewardCallback - success[True]", first);
		GameFolders.ResumeInCave(data);
		string again = PlayerRun.Run(data, "frames 200", "show", "quit");
		Assert.Contains("HasDailyRewardWeb - [Success]", again);
		Assert.DoesNotContain("HUD/button_daily_reward", again);
	}

	[Fact]
	public void PausingTheAppSendsItsSaveToTheServer()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(OPTIONS_MUTE).Concat(new[] { "pause", "resume", "frames 30", "quit" }).ToArray());
			string cid = OnlyCid(server);
			Assert.Equal("True", (string)ServerObject(server, cid, "UserData")["Objects"]["m_muteSound"]);

			// Closed before the server's reply is read, the app leaves its copy unsent a version behind the server's
			// one, which holds the same data: the next start finds no conflict.
			EditLocal(data, cid, a_objects => a_objects["UserData"]["version"] = (long)a_objects["UserData"]["version"] - 1);
			string second = PlayerRun.Run(server, data, "frames 20", "show", "quit");
			Assert.DoesNotContain("UI_PersistenceConflictBox", second);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void AReactorTakesTheSubsystemsLevelOverItsDefaultAndNeverItsOwnRecords()
	{
		LogDebugReactor reactor = new LogDebugReactor("DataJobsReactor", LogLevel.Status);
		Assert.False(reactor.ProcessLog(new LogRecord("DataJobsReactor", LogLevel.Critical, "self")));
		Assert.True(reactor.ProcessLog(new LogRecord("Game", LogLevel.Status, "status")));
		Assert.False(reactor.ProcessLog(new LogRecord("Game", LogLevel.DebugLow, "debug")));

		// A subsystem's level wins both ways, and the lowest one is the reactor's minimum.
		reactor.AddFilter("Net", LogLevel.Trace);
		reactor.AddFilterList("Audio, UI;;", LogLevel.Error);
		Assert.Equal(LogLevel.Trace, reactor.MinTriggerLevel);
		Assert.True(reactor.ProcessLog(new LogRecord("Net", LogLevel.DebugLow, "debug")));
		Assert.False(reactor.ProcessLog(new LogRecord("UI", LogLevel.Warning, "warning")));
		Assert.True(reactor.ProcessLog(new LogRecord("Audio", LogLevel.Error, "error")));
		reactor.RemoveFilterList("UI Net");
		Assert.Equal(LogLevel.Status, reactor.MinTriggerLevel);
		Assert.True(reactor.ProcessLog(new LogRecord("UI", LogLevel.Warning, "warning")));

		// Without filters its own records pass at the default level too.
		reactor.RemoveAllFilters();
		Assert.True(reactor.ProcessLog(new LogRecord("DataJobsReactor", LogLevel.Status, "self")));
		Assert.Equal("WARN", new LogRecord("x", LogLevel.Warning, "m").LogLevelToString());
		Assert.Equal("DBGL", new LogRecord("x", LogLevel.DebugLow, "m").LogLevelToString());
	}

	static readonly string[] PLAY_SECTOR_1 = { "click button_play", "frames 60", "click UI_DialogBoxInstructional/button_next", "frames 20",
		"click UI_DialogBoxInstructional/button_next", "frames 20", "click Grid/UI_CharacterPortrait_000", "frames 5", "click UI_SectorPlayButton", "frames 60" };

	[Fact]
	public void SpendingAChargeSchedulesEnergyFullUnlessAnotherReminderIsTooClose()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			// One charge of five spent at 600 s a charge: full in 600 s. Rescheduled means cancelled first,
			// so the same id goes in again without the "already scheduled" error.
			string data = PlayerRun.NewDataFolder();
			string played = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(PLAY_SECTOR_1).Concat(new[] { "quit" }).ToArray());
			Assert.Matches(@"Scheduling notification \d+ in 600s: Energy full", played);
			Assert.DoesNotContain("is already scheduled", played);
			JObject user = (JObject)JObject.Parse(File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()))["objects"]["UserData"]["data"]["Objects"];
			Assert.Equal("4", (string)user["m_healingCharges"]);

			// With the short inactivity reminder due at 1200 s, energy full (600 s) is within the 7200 s limit.
			string assets = PlayerRun.CopyAssets(Path.Combine("Game", "UIDataPrefab.prefab"), a_text => a_text.Replace("\"m_LifeChargeNotification\":", "\"m_iShortInactivityTime\": 1200, \"m_LifeChargeNotification\":"));
			string spaced = RunOn(server, assets, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(PLAY_SECTOR_1).Concat(new[] { "quit" }).ToArray());
			Assert.Contains("Scheduling notification 123456 in 1200s", spaced);
			// 600 s less the seconds played between the two.
			System.Text.RegularExpressions.Match rejected = System.Text.RegularExpressions.Regex.Match(spaced, @"Rejecting Notification ID \d+ due to time diff of (\d+) seconds");
			Assert.True(rejected.Success, "not rejected");
			Assert.InRange(int.Parse(rejected.Groups[1].Value), 540, 600);
			Assert.DoesNotContain("Energy full", spaced);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void TheLevelStartEventHasAFormatAndIsKeptForSending()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			// The builder level select starts Sector_1_1 with its preset monster; the first tap starts the level.
			string output = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_options", "click UI_Options/CSR_BUTTON", "frames 5",
				"type CSR_Menu/input skipdialogs true", "type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_0",
				"frames 60", "click UI_DialogBoxInstructional/button_skip", "frames 20", "click UI_SectorPlayButton", "frames 60", "tap 581 183", "frames 30", "quit" }).ToArray());
			Assert.DoesNotContain("Invalid Event Format", output);
			JObject start = File.ReadAllLines(Path.Combine(data, "BackupAnalytics")).Select(a_line => JObject.Parse(a_line.Trim('\uFEFF')))
				.Single(a_event => (string)a_event["eventType"] == "LEVELSTART");
			Assert.Equal("Sector_1_1", (string)start["eventData"]["level"]);
			Assert.Equal("Rampage", (string)start["eventData"]["monsters"]);
		}
		finally
		{
			server.Stop();
		}
	}
}
