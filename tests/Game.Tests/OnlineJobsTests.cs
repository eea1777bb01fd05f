using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Platform.Leaderboards;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

// Jobs 27-29 (mailbox, daily reward, leaderboards and friend scores). The cave, where the mail and
// daily-reward buttons live, is reached only after the first sector is won, which the start cannot
// do yet; so these run in-process: the engine Host is driven from the test as the start drives it
// (same scenes, same typed commands through Player.Run), the game goes to the cave by its own
// StartZone, and the server stand-in runs here on a free port so its state can be read back.
public class OnlineGame : IDisposable
{
	public readonly global::Server.GameServer Server = new global::Server.GameServer();
	public readonly global::Server.ServerSettings Settings;
	public readonly string Data = PlayerRun.NewDataFolder();
	/// <summary>What the game printed (its log lines), as the start would show it.</summary>
	public readonly StringWriter Output = new StringWriter();

	public OnlineGame()
	{
		Console.SetOut(Output);
		string mail = Path.Combine(Data + "-seed", "mail.json");
		Directory.CreateDirectory(Path.GetDirectoryName(mail));
		File.WriteAllText(mail, @"[
			{""to"":""*"",""subject"":""Welcome gift"",""body"":""Some coins and gems."",""action"":{""currency"":[{""KI-RAD-BASIC-1"":50}],""items"":[{""templateId"":""KI-RAD-PREMIUM-1"",""quantity"":5}]}},
			{""to"":""*"",""subject"":""News"",""body"":""Read [url=http://example.test/news]our news[/url]""},
			{""to"":""*"",""category"":""automatic"",""subject"":""adjust"",""body"":""-"",""action"":{""currencyAdjustment"":[{""KI-RAD-BASIC-1"":7}]}}]");
		Settings = new global::Server.ServerSettings { MailFile = mail, RandomSeed = 3 };
		Server.Start(global::Server.GameServer.FreePort(), Settings);
		ClientConfig.ServerPortOverride = Server.Port;
		StandIns.StandInSettings.Load(Path.Combine(AppContext.BaseDirectory, "StandIns.txt"));
		string assets = Path.Combine(FindRoot(), "assets");
		Host.Start(assets, Data);
		Host.Paced = true;
		Player.RegisterScenes(assets);
		Application.LoadLevel(Player.BOOT_SCENE);
		Host.RunFrames(2);
		Do(PlayerRun.TO_MAIN_MENU);
		// The main menu's play button opens the first sector until it is won; the cave is entered
		// through the game's own zone change.
		MonsterClient.Instance.StartZone(Constants.CAVE);
		Do("frames 150");
	}

	public void Do(params string[] a_commands)
	{
		foreach (string command in a_commands)
		{
			Player.Run(command);
		}
	}

	public static string Label(string a_path)
	{
		GameObject go = UICamera.FindByPath(a_path);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	public static bool Shown(string a_path)
	{
		return UICamera.FindByPath(a_path) != null;
	}

	public static decimal Balance(string a_currency)
	{
		return Accounting.Exchange.GetCurrency(a_currency).Balance;
	}

	public string Cid { get { return LoginClient.Instance().GetCID(); } }

	public void Dispose()
	{
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Server.Stop();
		ClientConfig.ServerPortOverride = 0;
	}

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (dir != null && !Directory.Exists(Path.Combine(dir, "assets")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return dir;
	}
}

public class OnlineJobsTests : IClassFixture<OnlineGame>
{
	readonly OnlineGame m_game;

	public OnlineJobsTests(OnlineGame a_game)
	{
		m_game = a_game;
	}

	[Fact]
	public void MailboxDownloadsReadsCollectsAndDeletesSeededMail()
	{
		// Automatic mail was applied at login: its currency adjustment credited, the message gone.
		List<JObject> left;
		lock (m_game.Server.SyncRoot)
		{
			left = m_game.Server.MailOf(m_game.Cid).ToList();
		}
		Assert.DoesNotContain(left, message => message.Value<string>("category") == "automatic");
		Assert.Contains("Automatic mail processed: True", m_game.Output.ToString());

		decimal gold = OnlineGame.Balance("KI-RAD-BASIC-1"), gems = OnlineGame.Balance("KI-RAD-PREMIUM-1");
		m_game.Do("click button_mail", "frames 60");
		Assert.True(MailboxWindow.IsOpen());
		// Downloaded messages with content are deleted on the server and kept in the local cache.
		lock (m_game.Server.SyncRoot)
		{
			Assert.Empty(m_game.Server.MailOf(m_game.Cid));
		}
		Assert.Equal(new[] { "Welcome gift", "News" }, UnityEngine.Object.FindObjectsOfType<MailboxItem>().Select(item => item.Title).OrderByDescending(t => t.Length).ToArray());

		MailboxItem gift = UnityEngine.Object.FindObjectsOfType<MailboxItem>().First(item => item.Title == "Welcome gift");
		UICamera.Click(gift.gameObject);
		m_game.Do("frames 10");
		Assert.Equal("Some coins and gems.", OnlineGame.Label("UI_MailboxItemZoom/label_message"));
		Assert.Equal("x50", OnlineGame.Label("UI_MailboxItemZoom/Grid/label_gold"));
		Assert.Equal("Accept", OnlineGame.Label("UI_MailboxItemZoom/button_read/label"));
		m_game.Do("click UI_MailboxItemZoom/button_read", "frames 30");
		Assert.Equal(gold + 50, OnlineGame.Balance("KI-RAD-BASIC-1"));
		Assert.Equal(gems + 5, OnlineGame.Balance("KI-RAD-PREMIUM-1"));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<MailboxItem>(), item => item.Title == "Welcome gift");

		// The news has no attachment: its link opens, and Delete removes it without crediting.
		MailboxItem news = UnityEngine.Object.FindObjectsOfType<MailboxItem>().Single();
		UICamera.Click(news.gameObject);
		m_game.Do("frames 10", "click UI_MailboxItemZoom/label_solo_message");
		Assert.Contains("http://example.test/news", Host.OpenedUrls);
		Assert.Equal("Delete", OnlineGame.Label("UI_MailboxItemZoom/button_read/label"));
		m_game.Do("click UI_MailboxItemZoom/button_read", "frames 30");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<MailboxItem>());
		Assert.Equal(gold + 50, OnlineGame.Balance("KI-RAD-BASIC-1"));
		Assert.Equal("Your mailbox is empty.", OnlineGame.Label("UI_Mailbox/label_status"));
		m_game.Do("click UI_Mailbox/button_close", "frames 30");
		Assert.False(MailboxWindow.IsOpen());
	}

	[Fact]
	public void DailyRewardIsOfferedInTheCavePickedOnceAndCredited()
	{
		Assert.True(OnlineGame.Shown("HUD/button_daily_reward"));
		decimal before = OnlineGame.Balance("KI-RAD-BASIC-1") + OnlineGame.Balance("KI-RAD-PREMIUM-1");
		m_game.Do("click HUD/button_daily_reward", "wait 2.5");
		Assert.Equal("Pick a card!", OnlineGame.Label("UI_DailyRewardWindow/label_instruction"));
		GameObject card = UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == "UI_DailyBonusCard").gameObject;
		UICamera.Click(card);
		m_game.Do("frames 30");
		string amount = card.GetComponentsInChildren<UILabel>().First(l => l.name == "label_amt").text;
		Assert.StartsWith("x", amount);
		Assert.Equal(before + int.Parse(amount.Substring(1)), OnlineGame.Balance("KI-RAD-BASIC-1") + OnlineGame.Balance("KI-RAD-PREMIUM-1"));
		Assert.Contains("DailyRewardCallback - success[True]", m_game.Output.ToString());
		lock (m_game.Server.SyncRoot)
		{
			Assert.Equal(DateTime.UtcNow.Date, m_game.Server.DailyClaims[m_game.Cid]);
		}

		// Asking again the same day finds none.
		bool? has = null;
		DailyRewardClient.Instance().HasDailyReward((a_success, a_has) => has = a_success && a_has);
		m_game.Do("frames 10");
		Assert.False(has);
		m_game.Do("click UI_DailyRewardWindow/button_cancel", "wait 1");
		Assert.False(OnlineGame.Shown("HUD/button_daily_reward"));
		Assert.True(OnlineGame.Shown("HUD/button_mail"));
	}

	[Fact]
	public void BestScoreAndMapProgressAreRankedAndReadBackAndAFailedSendWaitsInTheBackupFile()
	{
		SectorDataInstance sector = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance("Sector_1_1");
		string board = sector.SectorDataTemp.name;
		lock (m_game.Server.SyncRoot)
		{
			m_game.Server.Scores.Add(new global::Server.ScoreEntry { Cid = "other-1", Leaderboard = board, Score = 900, Timestamp = 1 });
			m_game.Server.Scores.Add(new global::Server.ScoreEntry { Cid = "other-2", Leaderboard = board, Score = 300, Timestamp = 1 });
		}
		// The victory's update: a new best score and the first completion report both.
		sector.UpdateDataInstance(3, 500);
		m_game.Do("frames 20");
		lock (m_game.Server.SyncRoot)
		{
			Assert.Contains(m_game.Server.Scores, e => e.Cid == m_game.Cid && e.Leaderboard == board && e.Score == 500);
			Assert.Contains(m_game.Server.Scores, e => e.Cid == m_game.Cid && e.Leaderboard == "map_progress" && e.Score == 2);
		}
		Assert.True(sector.ScoreReported);

		IScore[] scores = null;
		((KIWrapSocial)Social.Active).LoadScores(board, a_scores => scores = a_scores);
		m_game.Do("frames 20");
		Assert.Equal(new long[] { 900, 500, 300 }, scores.Select(s => s.value).ToArray());
		Assert.Equal(new[] { 1, 2, 3 }, scores.Select(s => s.rank).ToArray());
		Assert.Equal(m_game.Cid, scores[1].userID);

		// The score comparison shows the local player's best with its place.
		ScoreComparison.Open(sector, false, 500);
		m_game.Do("frames 20");
		Assert.Equal("500", OnlineGame.Label("UI_SocialCompare/Entries/entry_0/UI_SocialCompare_FriendScore/label_score"));
		Assert.Equal("1", OnlineGame.Label("UI_SocialCompare/Entries/entry_0/UI_SocialCompare_FriendScore/label_place"));

		// With the server down the mailbox says so, and a new best score waits in the backup file...
		m_game.Server.Stop();
		m_game.Do("click button_mail", "frames 60");
		Assert.Equal("No Connection", OnlineGame.Label("UI_MessageBox/label_title"));
		Assert.Equal("No connection to the mail server.", OnlineGame.Label("UI_Mailbox/label_status"));
		m_game.Do("click UI_MessageBox/button_ok", "frames 10", "click UI_Mailbox/button_close", "frames 30");
		sector.UpdateDataInstance(3, 650);
		m_game.Do("frames 20");
		Assert.False(sector.ScoreReported);
		string backup = Path.Combine(Application.persistentDataPath, "BackupLeaderboard");
		Assert.Contains("\"score\":650", File.ReadAllText(backup));

		// ...and is sent when the leaderboard client starts again.
		m_game.Server.Start(m_game.Server.Port, m_game.Settings);
		Singleton<LeaderboardManager>.DestroyInstance(LeaderboardManager.Instance());
		LeaderboardManager.Instance();
		m_game.Do("frames 20");
		Assert.False(File.Exists(backup));
		lock (m_game.Server.SyncRoot)
		{
			Assert.Contains(m_game.Server.Scores, e => e.Cid == m_game.Cid && e.Leaderboard == board && e.Score == 650);
		}
	}
}
