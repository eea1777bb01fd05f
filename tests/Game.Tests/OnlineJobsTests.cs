using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Platform.Leaderboards;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

// Jobs 27-29 (mailbox, daily reward, leaderboards and friend scores). The mailbox and daily reward run
// from the start program in the cave (resumed there by the game's own path), against a server stand-in
// of the test's own passed with --port, so that its state can be read back.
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
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort(), settings);
		return server;
	}

	static string Run(int a_port, string a_data, params string[] a_commands)
	{
		return PlayerRun.RunWith(new[] { "--port", a_port.ToString() }, a_data, a_commands);
	}

	[Fact]
	public void MailboxDownloadsReadsCollectsAndDeletesSeededMailAndSaysWhenTheServerIsDown()
	{
		Server.GameServer server = StartServer(@"[
			{""to"":""*"",""subject"":""Welcome gift"",""body"":""Some coins and gems."",""action"":{""currency"":[{""KI-RAD-BASIC-1"":50}],""items"":[{""templateId"":""KI-RAD-PREMIUM-1"",""quantity"":5}]}},
			{""to"":""*"",""subject"":""News"",""body"":""Read [url=http://example.test/news]our news[/url]""},
			{""to"":""*"",""category"":""automatic"",""subject"":""adjust"",""body"":""-"",""action"":{""currencyAdjustment"":[{""KI-RAD-BASIC-1"":7}]}}]");
		string data = GameFolders.InCave();
		string[] shows;
		try
		{
			shows = GameFolders.Shows(Run(server.Port, data, "frames 200", "show", "click HUD/button_mail", "frames 60", "show",
				"click UI_MailboxItem#1", "frames 10", "show", "click UI_MailboxItemZoom/button_read", "frames 30", "show",
				"click UI_MailboxItem#1", "frames 10", "click UI_MailboxItemZoom/label_solo_message", "frames 2", "show",
				"click UI_MailboxItemZoom/button_read", "frames 30", "show", "click UI_Mailbox/button_close", "frames 30", "show", "quit"));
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
		Assert.DoesNotContain("\"adjust\"", shows[2]);
		// Opening the gift shows its body and attachments; Accept credits them once and removes it.
		Assert.Contains(ZOOM + "label_message \"Some coins and gems.\"", shows[3]);
		Assert.Contains(ZOOM + "Grid/label_gold \"x50\"", shows[3]);
		Assert.Contains(ZOOM + "Grid/label_gems \"x5\"", shows[3]);
		Assert.Contains(ZOOM + "button_read/label \"Accept\"", shows[3]);
		Assert.Contains("button_atomium/label_count \"557\"", shows[4]);
		Assert.Contains("button_monsterite/label_count \"25\"", shows[4]);
		Assert.DoesNotContain("\"Welcome gift\"", shows[4]);
		// The news has no attachment: its link opens, and Delete removes it without crediting.
		Assert.Contains("Application.OpenURL: http://example.test/news", shows[4]);
		Assert.Contains(ZOOM + "button_read/label \"Delete\"", shows[5]);
		Assert.DoesNotContain("UI_MailboxItem", shows[6]);
		Assert.Contains("button_atomium/label_count \"557\"", shows[6]);
		Assert.Contains("UI_Mailbox/label_status \"Your mailbox is empty.\"", shows[6]);
		Assert.DoesNotContain("UI_Mailbox", shows[7]);

		// With the server not answering, the mailbox says so.
		GameFolders.ResumeInCave(data);
		string down;
		using (NoAnswerServer none = new NoAnswerServer())
		{
			down = Run(none.Port, data, "frames 200", "click HUD/button_mail", "frames 60", "show", "quit");
		}
		string[] offline = GameFolders.Shows(down);
		Assert.Contains("UI_MessageBox/label_title \"No Connection\"", offline[1]);
		Assert.Contains("UI_Mailbox/label_status \"No connection to the mail server.\"", offline[1]);
		Assert.DoesNotContain("UI_MailboxItem", offline[1]);
	}

	[Fact]
	public void DailyRewardIsOfferedInTheCavePickedOnceAndCreditedAndNotOfferedAgainThatDay()
	{
		Server.GameServer server = StartServer(null);
		string data = GameFolders.InCave();
		string first, again;
		try
		{
			first = Run(server.Port, data, "frames 200", "show", "click HUD/button_daily_reward", "wait 2.5", "show", "click UI_DailyBonusCard", "frames 30", "show",
				"click UI_DailyRewardWindow/button_cancel", "wait 1", "show", "quit");
			lock (server.SyncRoot)
			{
				Assert.Equal(DateTime.UtcNow.Date, server.DailyClaims[server.Accounts.Keys.Single()]);
			}
			// The next start the same day: the cave asks again and finds none.
			GameFolders.ResumeInCave(data);
			again = Run(server.Port, data, "frames 200", "show", "quit");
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
		Assert.DoesNotContain("UI_DailyRewardWindow", shows[4]);
		Assert.DoesNotContain("HUD/button_daily_reward", shows[4]);
		Assert.Contains("HUD/button_mail [button]", shows[4]);

		Assert.Contains("HasDailyRewardWeb - [Success]", again);
		Assert.Contains("button_atomium/label_count \"750\"", again);
		Assert.Contains("HUD/button_mail [button]", again);
		Assert.DoesNotContain("HUD/button_daily_reward", again);
	}

	/// <summary>
	/// In-process (see IsolatedGame): a best score is reported when a sector's result beats the one held,
	/// but the only victory a player run reaches (the goal moved onto the start, see LevelFlowTests)
	/// scores 0, which is never a new best; so the victory's update is called here directly.
	/// </summary>
	[Fact]
	public void BestScoreAndMapProgressAreRankedAndReadBackAndAFailedSendWaitsInTheBackupFile()
	{
		string[] report = IsolatedGame.Run(nameof(LeaderboardInProcess), nameof(LeaderboardInProcess.ReportAndRank), GameFolders.AtMainMenu());
		Assert.Equal(new[]
		{
			"sent: Zone1_Sector001 500, map_progress 2, reported True",
			"ranking: 900 #1, 500 #2 (me), 300 #3",
			"comparison: 500 place 1",
			"server down: reported False, backup has 650 True",
			"restart: backup gone True, server has 650 True",
		}, report);
	}
}

public static class LeaderboardInProcess
{
	public static string[] ReportAndRank(string a_data)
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
			lock (server.SyncRoot)
			{
				server.Scores.Add(new Server.ScoreEntry { Cid = "other-1", Leaderboard = board, Score = 900, Timestamp = 1 });
				server.Scores.Add(new Server.ScoreEntry { Cid = "other-2", Leaderboard = board, Score = 300, Timestamp = 1 });
			}
			// The victory's update: a new best score and the first completion report both.
			sector.UpdateDataInstance(3, 500);
			IsolatedGame.Do("frames 20");
			lock (server.SyncRoot)
			{
				report.Add("sent: " + string.Join(", ", server.Scores.Where(e => e.Cid == cid).OrderBy(e => e.Leaderboard, StringComparer.Ordinal).Select(e => e.Leaderboard + " " + e.Score)) + ", reported " + sector.ScoreReported);
			}

			IScore[] scores = null;
			((KIWrapSocial)Social.Active).LoadScores(board, a_scores => scores = a_scores);
			IsolatedGame.Do("frames 20");
			report.Add("ranking: " + string.Join(", ", scores.Select(s => s.value + " #" + s.rank + (s.userID == cid ? " (me)" : string.Empty))));

			// The score comparison shows the local player's best with its place.
			ScoreComparison.Open(sector, false, 500);
			IsolatedGame.Do("frames 20");
			string entry = "UI_SocialCompare/Entries/entry_0/UI_SocialCompare_FriendScore/";
			report.Add("comparison: " + IsolatedGame.Label(entry + "label_score") + " place " + IsolatedGame.Label(entry + "label_place"));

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
