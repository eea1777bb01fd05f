using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Platform.Leaderboards;
using UnityEngine;
using Xunit;

// The mailbox, daily reward, leaderboards and friend scores, run from the start program against a
// server stand-in of the test's own passed with --port, so that its state can be read back: the mailbox and
// daily reward in the cave (resumed there by the game's own path), the leaderboards from a won sector.
public class OnlineJobsTests
{
	const string ZOOM = "UI_Mailbox/UI_MailboxItemZoom/";

	/// <summary>A server stand-in on a free port with the given mail seed (a JSON array, see GameServer.Mail.cs).</summary>
	static Server.GameServer StartServer(string a_mail)
	{
		Server.ServerSettings settings = new Server.ServerSettings { RandomSeed = 3 };
		if (a_mail != null)
		{
			settings.MailFile = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(settings.MailFile, a_mail);
		}
		return PlayerRun.StartServer(settings);
	}

	[Fact]
	public void MailboxDownloadsReadsCollectsAndDeletesSeededMailAndSaysWhenTheServerIsDown()
	{
		Server.GameServer server = StartServer(@"[
			{""to"":""*"",""subject"":""Welcome gift"",""body"":""Some coins and gems."",""action"":{""currency"":[{""KI-RAD-BASIC-1"":50}],""items"":[{""templateId"":""KI-RAD-PREMIUM-1"",""quantity"":5}]}},
			{""to"":""*"",""subject"":""News"",""body"":""Read [url=http://example.test/news]our news[/url]""},
			{""to"":""*"",""subject"":""Gems"",""body"":""Some gems."",""action"":{""items"":[{""templateId"":""KI-RAD-PREMIUM-1"",""quantity"":3}]}},
			{""to"":""*"",""category"":""automatic"",""subject"":""adjust"",""body"":""-"",""action"":{""currencyAdjustment"":[{""KI-RAD-BASIC-1"":7}]}}]");
		string data = GameFolders.InCave();
		string[] shows;
		try
		{
			// Each row is tapped while the rows above it are there: the third (gems only), the second (the news), the first (the gift).
			shows = GameFolders.Shows(PlayerRun.Run(server, data, "frames 200", "show", "tap 960 60", "frames 60", "show", "tap 240 410", "frames 30",
				"tap 640 310", "frames 10", "show", "tap 390 160", "frames 30", "tap 640 410", "frames 10", "tap 640 410", "frames 2", "show",
				"tap 390 160", "frames 30", "tap 640 510", "frames 10", "show", "tap 390 160", "frames 30", "show", "tap 990 610", "frames 30", "show", "quit"));
			// Every message is gone from the server: the automatic one confirmed and deleted at login, the
			// others deleted once downloaded (the game keeps them in its local cache).
			lock (server.SyncRoot)
			{
				Assert.Single(server.Accounts);
				Assert.Empty(server.MailOf(server.Accounts.Keys.Single()));
			}
		}
		finally
		{
			server.Stop();
		}
		// The automatic currency adjustment (7 coins) was applied at login.
		Assert.Contains("Automatic mail processed: True", shows[0]);
		Assert.Contains("button_atomium/label_count \"507\"", shows[1]);
		Assert.Contains("UI_Mailbox/ScrollView/Grid/UI_MailboxItem/label_description \"Welcome gift\"", shows[2]);
		Assert.Contains("UI_Mailbox/ScrollView/Grid/UI_MailboxItem/label_description#2 \"News\"", shows[2]);
		Assert.Contains("UI_Mailbox/ScrollView/Grid/UI_MailboxItem/label_description#3 \"Gems\"", shows[2]);
		Assert.DoesNotContain("\"adjust\"", shows[2]);
		Assert.DoesNotContain("UI_Mailbox/label_status", shows[2]);
		// A tap on the window's empty part reaches nothing behind it. The gems-only letter shows its gems and no other amount.
		Assert.DoesNotContain("UI_FreeGemsPopup", shows[3]);
		Assert.Contains(ZOOM + "label_title \"Gems\"", shows[3]);
		Assert.Contains(ZOOM + "Grid/sprite_gems/label_gems \"x3\"", shows[3]);
		Assert.DoesNotContain("\"x0\"", shows[3]);
		// The news has no attachment: its link opens, and Delete removes it without crediting.
		Assert.Contains("Application.OpenURL: http://example.test/news", shows[3]);
		Assert.Contains("button_monsterite/label_count \"23\"", shows[4]);
		Assert.Contains(ZOOM + "label_title \"News\"", shows[4]);
		Assert.Contains(ZOOM + "button_read/label \"Delete\"", shows[4]);
		// Opening the gift shows its body and attachments; Accept credits them once and removes it.
		Assert.Contains(ZOOM + "label_message \"Some coins and gems.\"", shows[5]);
		Assert.Contains(ZOOM + "Grid/sprite_gold/label_gold \"x50\"", shows[5]);
		Assert.Contains(ZOOM + "Grid/sprite_gems/label_gems \"x5\"", shows[5]);
		Assert.Contains(ZOOM + "button_read/label \"Accept\"", shows[5]);
		Assert.Contains("button_atomium/label_count \"557\"", shows[6]);
		Assert.Contains("button_monsterite/label_count \"28\"", shows[6]);
		Assert.DoesNotContain("UI_MailboxItem", shows[6]);
		Assert.Contains("UI_Mailbox/label_status \"Your mailbox is empty.\"", shows[6]);
		Assert.DoesNotContain("UI_Mailbox", shows[7]);

		// With the server not answering, the mailbox says so.
		GameFolders.ResumeInCave(data);
		string down;
		using (NoAnswerServer none = new NoAnswerServer())
		{
			down = PlayerRun.RunWith(new[] { "--port", none.Port.ToString() }, data, "frames 200", "click HUD/button_mail", "frames 60", "show", "quit");
		}
		string[] offline = GameFolders.Shows(down);
		Assert.Contains("UI_MessageBox/label_title \"No Connection\"", offline[1]);
		Assert.Contains("UI_Mailbox/label_status \"No connection to the mail server.\"", offline[1]);
		Assert.DoesNotContain("UI_MailboxItem", offline[1]);

		// With five letters the fifth row lies past the list's clip region, on Collect All: a tap there collects
		// them all, and a swipe of the list brings the fifth into the region, where a tap opens it.
		string five = "[" + string.Join(",", Enumerable.Range(1, 5).Select(i => "{\"to\":\"*\",\"subject\":\"Letter " + i + "\",\"body\":\"-\",\"action\":{\"currency\":[{\"KI-RAD-BASIC-1\":10}]}}")) + "]";
		List<string> fiveShows = new List<string>();
		foreach (string[] taps in new[] { new[] { "tap 640 110" }, new[] { "swipe 640 310 640 510", "tap 640 310" } })
		{
			Server.GameServer fiveServer = StartServer(five);
			try
			{
				fiveShows.Add(PlayerRun.Run(fiveServer, GameFolders.InCave(), new[] { "frames 200", "tap 960 60", "frames 60" }.Concat(taps).Concat(new[] { "frames 30", "show", "quit" }).ToArray()));
			}
			finally
			{
				fiveServer.Stop();
			}
		}
		Assert.Contains("button_atomium/label_count \"550\"", GameFolders.Shows(fiveShows[0])[1]);
		Assert.DoesNotContain("UI_MailboxItem", GameFolders.Shows(fiveShows[0])[1]);
		Assert.Contains(ZOOM + "label_title \"Letter 5\"", GameFolders.Shows(fiveShows[1])[1]);
	}

	[Fact]
	public void DailyRewardIsOfferedInTheCavePickedOnceAndCreditedAndNotOfferedAgainThatDay()
	{
		Server.GameServer server = StartServer(null);
		string data = GameFolders.InCave();
		string first, again;
		try
		{
			first = PlayerRun.Run(server, data, "frames 200", "show", "tap 440 60", "wait 2.5", "show", "tap 240 410", "frames 30", "tap 240 410", "frames 30", "show",
				"tap 640 110", "wait 1", "show", "quit");
			lock (server.SyncRoot)
			{
				Assert.Equal(DateTime.UtcNow.Date, server.DailyClaims[server.Accounts.Keys.Single()]);
			}
			// The next start the same day: the cave asks again and finds none.
			GameFolders.ResumeInCave(data);
			again = PlayerRun.Run(server, data, "frames 200", "show", "quit");
		}
		finally
		{
			server.Stop();
		}
		string[] shows = GameFolders.Shows(first);
		Assert.Contains("HUD/button_daily_reward [button]", shows[1]);
		Assert.Contains("button_atomium/label_count \"500\"", shows[1]);
		Assert.Contains("UI_DailyRewardWindow/label_instruction \"Pick a card!\"", shows[2]);
		Assert.Contains("UI_DailyRewardWindow/GridCards/UI_DailyBonusCard/label_amt \"\"", shows[2]);
		// The picked card shows the chosen reward (250 coins with the server's seed), the others the rest;
		// the chosen one is credited.
		Assert.Contains("DailyRewardCallback - success[True]", shows[2]);
		Assert.Contains("UI_DailyBonusCard/label_amt \"x250\"", shows[3]);
		Assert.Contains("UI_DailyBonusCard/label_amt#5 \"x", shows[3]);
		Assert.Contains("button_atomium/label_count \"750\"", shows[3]);
		// A second tap there (on the picked card, now shut) reaches nothing behind the window.
		Assert.DoesNotContain("UI_FreeGemsPopup", shows[3]);
		Assert.DoesNotContain("UI_DailyRewardWindow", shows[4]);
		Assert.DoesNotContain("HUD/button_daily_reward", shows[4]);
		Assert.Contains("HUD/button_mail [button]", shows[4]);

		Assert.Contains("HasDailyRewardWeb - [Success]", again);
		Assert.Contains("button_atomium/label_count \"750\"", again);
		Assert.Contains("HUD/button_mail [button]", again);
		Assert.DoesNotContain("HUD/button_daily_reward", again);
	}

	/// <summary>A copy of the assets whose first sector's goal zone covers the ground east of the soldier's lane (x 25-95).</summary>
	static string AssetsWithGoalEastOfTheSoldier()
	{
		string source = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "assets");
		string assets = PlayerRun.NewDataFolder();
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(assets, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string goal = Path.Combine(assets, "Scenes", "Sector_1_1", "Objective_Goal.prefab");
		File.WriteAllText(goal, File.ReadAllText(goal).Replace("[75, 0, 75]", "[60, 0, 60]").Replace("[6, 4, 6]", "[70, 4, 120]"));
		return assets;
	}

	/// <summary>
	/// Signed in with Facebook (two friends with scores, one without), the player wins the first sector
	/// with a kill (+50): the best score and the map progress reach the server stand-in, and the score
	/// comparison (victory window, then the sector's overview on the map) ranks the player among the
	/// friends who scored, with their pictures.
	/// </summary>
	[Fact]
	public void AWonSectorsBestScoreAndMapProgressReachTheServerAndTheComparisonRanksThePlayerAmongFriends()
	{
		string settings = Path.GetTempFileName();
		File.WriteAllText(settings, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StandIns.txt"))
			+ "\nfacebook.friends=friend-1:Friend One,friend-2:Friend Two,friend-3:Friend Three\n");
		Server.GameServer server = StartServer(null);
		string output;
		try
		{
			lock (server.SyncRoot)
			{
				server.Scores.Add(new Server.ScoreEntry { Cid = "friend-1", Leaderboard = "Zone1_Sector001", Score = 120, Timestamp = 1 });
				server.Scores.Add(new Server.ScoreEntry { Cid = "friend-2", Leaderboard = "Zone1_Sector001", Score = 30, Timestamp = 1 });
				server.Scores.Add(new Server.ScoreEntry { Cid = "stranger", Leaderboard = "Zone1_Sector001", Score = 900, Timestamp = 1 });
			}
			output = PlayerRun.RunWith(new[] { "--port", server.Port.ToString(), "--settings", settings, "--assets", AssetsWithGoalEastOfTheSoldier() },
				PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(new[] {
				"click MainMenu/button_options", "frames 5", "click UI_Options/button_facebook", "frames 5", "click UI_LoginWindow/button_login", "frames 60",
				"click UI_MessageBox/button_ok", "click UI_LoginWindow/button_cancel", "frames 5", "click UI_Options/CSR_BUTTON", "frames 5",
				"type CSR_Menu/input skipdialogs true", "type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_0",
				"frames 60", "click UI_DialogBoxInstructional/button_skip", "frames 20", "click UI_SectorPlayButton", "frames 60", "tap 581 241", "frames 150",
				"tap 450 359", "frames 300", "click UI_DialogBoxInstructional/button_skip", "frames 150", "click UI_VictoryBanner/button_continue", "frames 90",
				"show", "click sprite_crate", "frames 60", "click UI_BlueprintPieceAdded/button_close", "frames 60", "click btn_next", "frames 60" })
				.Concat(PlayerRun.REWARDS_DIALOG).Concat(new[] { "click UI_InstructionPopup/contents/button_close", "frames 5", "click Sector_1", "frames 30", "show", "quit" }).ToArray());
			lock (server.SyncRoot)
			{
				string cid = server.Accounts.Keys.Single();
				Assert.Equal(new[] { "Zone1_Sector001 50", "map_progress 2" },
					server.Scores.Where(e => e.Cid == cid).Select(e => e.Leaderboard + " " + e.Score).OrderBy(s => s, StringComparer.Ordinal));
			}
		}
		finally
		{
			server.Stop();
		}
		Assert.DoesNotContain("Exception:", output);
		string[] shows = GameFolders.Shows(output);
		Assert.Contains("UI_Victory/txt_score \"Score: 50\"", shows[1]);
		Assert.Contains("Pin Sector_1 Sector_1_1: Completed, stars 1", output);
		// The victory window and the sector's overview on the map rank the same: the stranger and the
		// friend without a score are left out; each row shows its player's picture.
		foreach (string show in shows.Skip(1))
		{
			string[] rows = show.Split('\n').Where(l => l.Contains("UI_SocialCompare_FriendScore/")).Select(l => l.Substring(l.IndexOf("entry_"))).ToArray();
			Assert.Equal(new[]
			{
				"entry_0/UI_SocialCompare_FriendScore/label_name \"Friend One\"", "entry_0/UI_SocialCompare_FriendScore/label_place \"1\"",
				"entry_0/UI_SocialCompare_FriendScore/label_score \"120\"", "entry_0/UI_SocialCompare_FriendScore/texture_icon texture=picture_friend-1",
				"entry_1/UI_SocialCompare_FriendScore/label_name \"Player One\"", "entry_1/UI_SocialCompare_FriendScore/label_place \"2\"",
				"entry_1/UI_SocialCompare_FriendScore/label_score \"50\"", "entry_1/UI_SocialCompare_FriendScore/texture_icon texture=picture_1001",
				"entry_2/UI_SocialCompare_FriendScore/label_name \"Friend Two\"", "entry_2/UI_SocialCompare_FriendScore/label_place \"3\"",
				"entry_2/UI_SocialCompare_FriendScore/label_score \"30\"", "entry_2/UI_SocialCompare_FriendScore/texture_icon texture=picture_friend-2",
			}, rows);
		}
	}

	/// <summary>
	/// In-process (see IsolatedGame): a best score that cannot be sent waits in the backup file and is
	/// sent when the leaderboard client starts again.
	/// </summary>
	[Fact]
	public void AScoreThatCannotBeSentWaitsInTheBackupFileAndIsSentAtTheNextStart()
	{
		string[] report = IsolatedGame.Run(nameof(LeaderboardInProcess), nameof(LeaderboardInProcess.BackupAndResend), GameFolders.AtMainMenu());
		Assert.Equal(new[]
		{
			"server down: reported False, backup has 650 True",
			"restart: backup gone True, server has 650 True",
		}, report);
	}
}

public static class LeaderboardInProcess
{
	public static string[] BackupAndResend(string a_data)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		List<string> report = new List<string>();
		try
		{
			IsolatedGame.Boot(a_data, server.Port, 150);
			string cid = LoginClient.Instance().GetCID();
			SectorDataInstance sector = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance("Sector_1_1");
			string board = sector.SectorDataTemp.name;

			// With the server down a new best score waits in the backup file...
			server.Stop();
			sector.UpdateDataInstance(3, 650);
			IsolatedGame.Do("frames 20");
			string backup = Path.Combine(Application.persistentDataPath, "BackupLeaderboard");
			report.Add("server down: reported " + sector.ScoreReported + ", backup has 650 " + File.ReadAllText(backup).Contains("\"score\":650"));

			// ...and is sent when the leaderboard client starts again.
			server.Start(server.Port, server.Settings);
			Singleton<LeaderboardManager>.DestroyInstance(LeaderboardManager.Instance());
			LeaderboardManager.Instance();
			IsolatedGame.Do("frames 20");
			lock (server.SyncRoot)
			{
				report.Add("restart: backup gone " + !File.Exists(backup) + ", server has 650 " + server.Scores.Any(e => e.Cid == cid && e.Leaderboard == board && e.Score == 650));
			}
			return report.ToArray();
		}
		finally
		{
			server.Stop();
		}
	}
}
