/*
 * End-to-end checks of the player's boot paths, driven through PlayerRun: each run gets a command
 * script (click, tap, frames, show, quit) and returns the whole log, which the tests search for
 * log lines and UI snapshots. Splitting the log on "> show" puts each snapshot, and what is logged
 * after it, in its own slot. Tests that need server state start a GameServer, pass its port and
 * read its accounts, objects and opt-outs under its SyncRoot. Tests of bundle and consent rules
 * skip the player and call Host.Start to use BundleManifest and PrivacyPolicy in-process. Bundle
 * and server rules come from JSON written to temporary files before each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Server;
using StandIns;
using UnityEngine;
using Xunit;

// Beyond the plain boot (BootTests): asset bundles and the patching scene, declining the privacy
// policy and its links, linking to Facebook and logging out, a banned device, a forced update and an
// invalid session token. Bundle runs use a copy of assets/ that the test changes.
public class BootJobsTests
{
	/// <summary>
	/// Appended after PlayerRun.TO_MAIN_MENU: opens Options, then its Facebook button, waiting 5
	/// frames after each click for the next window to come up.
	/// </summary>
	static readonly string[] OPEN_LOGIN_WINDOW = { "click MainMenu/button_options", "frames 5", "click UI_Options/button_facebook", "frames 5" };

	/// <summary>A bundle manifest entry as BundleManifest.json holds it.</summary>
	static object Bundle(string a_name, int a_version, bool a_inPlayer, string[] a_scenes, params string[] a_required)
	{
		// JsonConvert writes these property names unchanged, so they must match the manifest's
		// field names exactly; a null scene list is written as JSON null.
		return new { m_name = a_name, m_version = a_version, m_includedInPlayer = a_inPlayer, m_zscenes = a_scenes, m_requiredBundleNames = a_required };
	}

	static void WriteManifest(string a_assets, params object[] a_bundles)
	{
		// Replaces any manifest already at MANIFEST_PATH under the assets folder; the bundles go
		// in an "items" array.
		File.WriteAllText(Path.Combine(a_assets, BundleManifest.MANIFEST_PATH), JsonConvert.SerializeObject(new { items = a_bundles }));
	}

	static string[] Script(IEnumerable<string> a_first, params string[] a_then)
	{
		// Builds a command list from a shared prefix, such as TO_MAIN_MENU, followed by the test's
		// own steps.
		return a_first.Concat(a_then).ToArray();
	}

	[Fact]
	public void ASectorWhoseBundleIsMissingGoesThroughPatchingAndBackToTheMenuWhenGivenUp()
	{
		string assets = PlayerRun.CopyAssets();
		string[] boot = { "PatchingScene", "MainMenu", "Cave", "GlobalMap", "Credits", "LevelSelect" };
		// "base" is first, so version 3 is the player's version and base counts as built in.
		// sector_1_1 is not in the player and has no folder in the copy, so entering Sector_1_1
		// needs patching.
		WriteManifest(assets, Bundle("base", 3, true, boot), Bundle("sector_1_1", 3, false, new[] { "Sector_1_1" }, "base"));

		// Play, then snapshot the failure box; button_two_1 retries, snapshot again; button_two_2
		// gives up, and the last snapshot shows where that led.
		string output = PlayerRun.RunWith(new[] { "--assets", assets, "--port", GameServer.FreePort().ToString() }, PlayerRun.NewDataFolder(),
			Script(PlayerRun.TO_MAIN_MENU, "click MainMenu/button_play", "frames 60", "show", "click button_two_1", "frames 30", "show", "click button_two_2", "frames 100", "show", "quit"));

		Assert.Contains("Patching Complete - Bundles Ready for scene [MainMenu] = True", output);
		Assert.Contains("VerifyRequiredBundles Failed for sceneName Sector_1_1 , bundle name sector_1_1 ; Patching needed.", output);
		Assert.Contains("Loaded scene: \"PatchingScene\"", output);
		// shows[0] is everything before the first show, so shows[n] is the nth snapshot plus what
		// is logged until the next one.
		string[] shows = output.Split("> show");
		// The download fails: retrying fails again, giving up goes back to the scene the player came from.
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"1: Download Failed\"", shows[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/button_two_1/label \"Retry\"", shows[1]);
		Assert.Contains("Restarting patching from Download", output);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"1: Download Failed\"", shows[2]);
		Assert.Contains("Loading Next Scene - MainMenu ; patching error - True", shows[2]);
		Assert.Contains("MainMenu/button_play [button]", shows[3]);
		Assert.DoesNotContain("Loaded scene: \"Sector_1_1\"", output);
	}

	[Fact]
	public void ARequiredBundleThatCannotBeVerifiedStopsTheBootUntilItIsThere()
	{
		string assets = PlayerRun.CopyAssets();
		string[] boot = { "PatchingScene", "MainMenu" };
		// base requires menu_art, which is neither in the player nor present as a folder, so the
		// boot scenes cannot be verified and the check fails at the splash screen.
		WriteManifest(assets, Bundle("base", 3, true, boot, "menu_art"), Bundle("menu_art", 3, false, null));
		string data = PlayerRun.NewDataFolder();
		string[] options = { "--assets", assets, "--port", GameServer.FreePort().ToString() };

		string failed = PlayerRun.RunWith(options, data, Script(PlayerRun.TO_MAIN_MENU, "show", "click button_two_1", "frames 10", "show", "click button_two_2", "frames 10", "quit"));
		string[] shows = failed.Split("> show");
		Assert.Contains("Patching Complete - Bundles Ready for scene [MainMenu] = False", failed);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"4: Check Failed\"", shows[1]);
		Assert.Contains("Restarting patching from Check_Content", shows[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"4: Check Failed\"", shows[2]);
		// Giving up on the splash screen quits the game.
		Assert.Contains("Application.Quit", shows[2]);
		Assert.DoesNotContain("Loaded scene: \"MainMenu\"", failed);

		// Once the bundle is on the device (its folder), the same boot reaches the main menu.
		Directory.CreateDirectory(Path.Combine(assets, "menu_art"));
		// Reuses the options and data folder, so what the first run stored carries over and this
		// run only waits. The only change is the new menu_art folder.
		string fixedRun = PlayerRun.RunWith(options, data, "frames 150", "show", "quit");
		Assert.Contains("Patching Complete - Bundles Ready for scene [MainMenu] = True", fixedRun);
		Assert.Contains("MainMenu/button_play [button]", fixedRun);
	}

	[Fact]
	public void BundlesAreReadyWhenInThePlayerOrOnTheDeviceWithAllTheyNeed()
	{
		// An empty temporary folder rather than a copy: only "fetched" and "loop_b" have folders,
		// which makes them the bundles on the device.
		string assets = Path.Combine(Path.GetTempPath(), "game-assets-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(assets, "fetched"));
		Directory.CreateDirectory(Path.Combine(assets, "loop_b"));
		WriteManifest(assets,
			Bundle("root", 5, true, new[] { "MainMenu" }),
			Bundle("stale", 4, true, new[] { "Old" }),
			Bundle("fetched", 1, false, new[] { "Sector_A" }, "root"),
			Bundle("needs_missing", 1, true, new[] { "Sector_B" }, "fetched", "missing"),
			Bundle("loop_a", 5, true, null, "loop_b"),
			Bundle("loop_b", 1, false, null, "loop_a"));
		// Runs the game host in-process, so BundleManifest.Load reads the manifest just written.
		Host.Start(assets, PlayerRun.NewDataFolder());
		BundleManifest bundles = BundleManifest.Load();

		// A bundle built into the player counts only at the player's (first bundle's) version.
		Assert.False(bundles.GetEntry("root").IsPatchingRequired);
		// stale is in the player at version 4, but the player's version is 5 (root, the first
		// entry), so it needs patching.
		Assert.True(bundles.GetEntry("stale").IsPatchingRequired);
		Assert.False(bundles.GetEntry("fetched").IsPatchingRequired);
		Assert.True(bundles.VerifyRequiredBundles("fetched", false));
		// One missing bundle anywhere below fails the check; a loop of ready bundles passes.
		Assert.False(bundles.VerifyRequiredBundles("needs_missing", false));
		Assert.True(bundles.VerifyRequiredBundles("loop_a", false));
		Assert.False(bundles.VerifyRequiredBundles("unknown", false));
		Assert.Equal("fetched", bundles.GetBundleNameForScene("Sector_A"));
		Assert.Null(bundles.GetBundleNameForScene("Nowhere"));

		// Without a manifest there are no bundles at all.
		File.Delete(Path.Combine(assets, BundleManifest.MANIFEST_PATH));
		Assert.Null(BundleManifest.Load());
	}

	[Fact]
	public void DecliningThePrivacyPolicyReportsTheOptOutAndQuitsAndItsLinkOpens()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			// The shipped settings name port 8900: the policy's links and the opt-out move to the start's port.
			string data = PlayerRun.NewDataFolder();
			// Clicking the policy body opens its link; button_exit declines the policy.
			string output = PlayerRun.Run(server, data,
				"frames 30", "click UI_PrivacyPolicy(Clone)/Contents/label_body", "click UI_PrivacyPolicy(Clone)/button_exit", "frames 30", "quit");

			Assert.Contains("Application.OpenURL: http://127.0.0.1:" + server.Port + "/privacy/en_US/policy.html", output);
			Assert.Contains("Application.Quit", output);
			Assert.DoesNotContain("LoginComplete", output);
			// Server collections are read under SyncRoot, the same lock the token-refusing task
			// below takes.
			lock (server.SyncRoot)
			{
				// Exactly one opt-out report reached the server, with its values sent as strings.
				Dictionary<string, string> optOut = Assert.Single(server.OptOuts);
				Assert.Equal("US", optOut["region"]);
				Assert.Equal("false", optOut["hadOptedIn"]);
				Assert.Equal("Game", optOut["appId"]);
			}

			// Nothing was stored, so the next start asks again.
			string again = PlayerRun.Run(server, data, "frames 30", "show", "quit");
			Assert.Contains("UI_PrivacyPolicy(Clone)/button_accept [button]", again);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ConsentIsKeptPerRegionAndAskedAgainForANewerPolicy()
	{
		string assets = Path.Combine(Path.GetTempPath(), "game-assets-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets"));
		// No opt-out address: nothing is sent from here.
		File.WriteAllLines(Path.Combine(assets, "StreamingAssets", "PrivacyPolicySettings.txt"), new[] { "http://127.0.0.1/{LOCALE}/p.html", "", "", "US:2", "GB:1", "bad line", "FR:x" });
		Host.Start(assets, PlayerRun.NewDataFolder());
		string country = StandInSettings.Get(StandInSettings.DEVICE_COUNTRY_CODE);
		try
		{
			PrivacyPolicy.Instance().LoadLocal();
			Assert.Equal(new[] { "GB", "US" }, PrivacyPolicy.Instance().GetRequiredRegionsInfo().Keys.OrderBy(k => k));

			StandInSettings.Set(StandInSettings.DEVICE_COUNTRY_CODE, "US");
			// US is stored at version 1 while the policy requires 2, so HasOptedIn reports true
			// with update set to true.
			PlayerPrefs.SetString(PrivacyPolicy.OPT_IN_KEY, "GB=1;US=1");
			bool update;
			Assert.True(PrivacyPolicy.HasOptedIn(out update));
			Assert.True(update);
			// Accepting the newer version replaces this region's entry only.
			Assert.True(PrivacyPolicy.OptIn());
			Assert.Equal("GB=1;US=2", PlayerPrefs.GetString(PrivacyPolicy.OPT_IN_KEY));
			Assert.True(PrivacyPolicy.HasOptedIn(out update));
			Assert.False(update);
			Assert.False(PrivacyPolicy.OptIn());

			// A region without a policy is never asked and stores nothing.
			StandInSettings.Set(StandInSettings.DEVICE_COUNTRY_CODE, "JP");
			Assert.False(PrivacyPolicy.HasOptedIn(out update));
			Assert.False(update);
			Assert.False(PrivacyPolicy.OptIn());
			Assert.Equal("GB=1;US=2", PlayerPrefs.GetString(PrivacyPolicy.OPT_IN_KEY));

			// Opting out forgets every region; a second opt-out has nothing to forget.
			Assert.True(PrivacyPolicy.OptOut());
			Assert.False(PlayerPrefs.HasKey(PrivacyPolicy.OPT_IN_KEY));
			Assert.False(PrivacyPolicy.OptOut());
		}
		finally
		{
			StandInSettings.Set(StandInSettings.DEVICE_COUNTRY_CODE, country);
		}
	}

	[Fact]
	public void LinkingFacebookKeepsTheAccountMailsTheRewardAndWelcomesThePlayerBack()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			string data = PlayerRun.NewDataFolder();
			string[] port = { "--port", server.Port.ToString() };
			string first = PlayerRun.RunWith(port, data, Script(PlayerRun.TO_MAIN_MENU.Concat(OPEN_LOGIN_WINDOW), "show", "click UI_LoginWindow/button_login", "frames 60", "show", "quit"));

			string cid;
			lock (server.SyncRoot)
			{
				// One account means Facebook was linked to the existing anonymous account, not
				// given a new one. The identities are sorted so the comparison does not depend on
				// their order.
				Account account = Assert.Single(server.Accounts.Values);
				cid = account.Cid;
				Assert.Equal(new[] { "ANONYMOUS:player-device-1", "FACEBOOK:1001" }, account.Identities.OrderBy(i => i));
				Assert.Contains("Here are your gems", server.Objects[cid]["MailboxData"].Data);
			}
			string[] shows = first.Split("> show");
			// The trailing space keeps a CID that is only a prefix of another from matching.
			Assert.Contains("LoginComplete: Result=LR_OK AuthProvider=AP_ANON CID=" + cid + " ", first);
			Assert.Contains("UI_LoginWindow/button_login/label \"Log In\"", shows[1]);
			Assert.Contains("LoginComplete: Result=LR_OK AuthProvider=AP_FACEBOOK CID=" + cid + " ", shows[1]);
			Assert.Contains("UI_LoginWindow/label_description \"Player One\"", shows[2]);
			Assert.Contains("UI_LoginWindow/button_login/label \"Log Out\"", shows[2]);
			Assert.Contains("UI_MessageBox/label_title \"Free Gems\"", shows[2]);

			// The next start signs in with Facebook again and greets the player by name.
			string second = PlayerRun.RunWith(port, data, "frames 150", "show", "quit");
			Assert.Contains("LoginComplete: Result=LR_OK AuthProvider=AP_FACEBOOK CID=" + cid + " ", second);
			Assert.Contains("UI_Login_WelcomeBack/label_welcome \"Welcome back, Player One!\"", second);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void LoggingOutStartsANewGameOrKeepsTheSaveAndTheRewardComesOnlyOnce()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			// In order: link Facebook and dismiss the reward box; press the button again (now Log
			// Out) and answer Yes to New Game; link again and snapshot; log out again and answer
			// No, then snapshot.
			string output = PlayerRun.RunWith(new[] { "--port", server.Port.ToString() }, PlayerRun.NewDataFolder(), Script(PlayerRun.TO_MAIN_MENU.Concat(OPEN_LOGIN_WINDOW),
				"click UI_LoginWindow/button_login", "frames 60", "click UI_MessageBox/button_ok",
				"click UI_LoginWindow/button_login", "frames 5", "show", "click UI_ChoiceMessageBox/button_yes", "frames 60",
				"click UI_LoginWindow/button_login", "frames 60", "show",
				"click UI_LoginWindow/button_login", "frames 5", "click UI_ChoiceMessageBox/button_no", "frames 60", "show", "quit"));
			// The text of each LoginComplete line from AuthProvider= onward, in log order.
			string[] logins = output.Split('\n').Where(l => l.Contains("LoginComplete")).Select(l => l.Substring(l.IndexOf("AuthProvider="))).ToArray();
			// logins[1] reads "AuthProvider=AP_FACEBOOK CID=…", so the second space-separated
			// token is the linked account's "CID=…" token.
			string linked = logins[1].Split(' ')[1];
			string[] shows = output.Split("> show");

			Assert.Contains("UI_ChoiceMessageBox/label_title \"New Game\"", shows[1]);
			// Yes: a new anonymous account with no save.
			Assert.Equal("AuthProvider=AP_ANON " + linked, logins[0].Substring(0, logins[0].IndexOf(" PID")));
			Assert.StartsWith("AuthProvider=AP_FACEBOOK " + linked, logins[1]);
			Assert.StartsWith("AuthProvider=AP_ANON ", logins[2]);
			// After Yes, the new anonymous login must not carry the linked CID; the trailing space
			// keeps a longer CID from counting as a match.
			Assert.DoesNotContain(linked + " ", logins[2]);
			Assert.Contains("startOver=True", shows[1]);
			// Linking again returns to the linked account, with no second reward.
			Assert.StartsWith("AuthProvider=AP_FACEBOOK " + linked, logins[3]);
			Assert.DoesNotContain("Free Gems", shows[2]);
			// No: the same account goes on, unsubscribed.
			Assert.StartsWith("AuthProvider=AP_UNSUBSCRIBED " + linked, logins[4]);
			Assert.Contains("Logoff unsubscribed=True resetId=False", shows[2]);
			Assert.Contains("UI_LoginWindow/button_login/label \"Log In\"", shows[3]);
			// Five logins: the first start, the link, after Yes, the relink, and after No.
			Assert.Equal(5, logins.Length);
		}
		finally
		{
			server.Stop();
		}
	}

	static string RunWithServerSettings(string a_settingsJson, params string[] a_commands)
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, a_settingsJson);
		// Each call gets a fresh free port and an empty data folder; the JSON goes to a temporary
		// file passed with --server-settings.
		return PlayerRun.RunWith(new[] { "--port", GameServer.FreePort().ToString(), "--server-settings", file }, PlayerRun.NewDataFolder(), a_commands);
	}

	[Fact]
	public void ABannedDeviceCanOnlyOpenASupportTicketOrQuit()
	{
		// The banned id is the device's anonymous identity (see the linking test). The tap at
		// 770,210 is expected to quit, as shows[2] asserts.
		string output = RunWithServerSettings("{\"bannedDeviceIds\": [\"player-device-1\"]}",
			"frames 30", "click UI_PrivacyPolicy(Clone)/button_accept", "frames 60", "show", "click button_two_1", "frames 10", "show", "tap 770 210", "frames 10", "quit");
		string[] shows = output.Split("> show");

		Assert.Contains("LoginComplete: Result=LR_BANNED", output);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"Device Banned\"", shows[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/button_two_1/label \"Support\"", shows[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/button_two_2/label \"Quit\"", shows[1]);
		// The ticket window closes and the same choice comes back.
		Assert.Contains("[Support] ticket opened", shows[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"Device Banned\"", shows[2]);
		Assert.Contains("Application.Quit", shows[2]);
		Assert.DoesNotContain("Exception", shows[2]);
		Assert.DoesNotContain("OnCinematicStart", output);
		Assert.DoesNotContain("Loaded scene", output);

		// With the help desk unavailable, Support says so once and its OK brings back one ban prompt.
		string settings = Path.GetTempFileName(), ban = Path.GetTempFileName();
		File.WriteAllText(settings, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StandIns.txt")).Replace("support.available=true", "support.available=false"));
		File.WriteAllText(ban, "{\"bannedDeviceIds\": [\"player-device-1\"]}");
		string[] down = PlayerRun.RunWith(new[] { "--port", GameServer.FreePort().ToString(), "--server-settings", ban, "--settings", settings }, PlayerRun.NewDataFolder(),
			"frames 30", "click UI_PrivacyPolicy(Clone)/button_accept", "frames 60", "click button_two_1", "frames 10", "show", "click UI_MessageBox/button_ok", "frames 10", "show", "quit").Split("> show");
		Assert.Contains("UI_MessageBox/label_title \"Support Unavailable\"", down[1]);
		Assert.Contains("UI_MessageBoxPatching(Clone)/label_title \"Device Banned\"", down[2]);
		// No "#2" in either snapshot, matching the comment above: the notice appears once and a
		// single ban prompt returns.
		Assert.DoesNotContain("#2", down[1] + down[2]);
	}

	[Fact]
	public void AnOutOfDateClientOpensTheUpdateAndQuitsWhileOldDataOnlyQuits()
	{
		int port = GameServer.FreePort();
		string file = Path.GetTempFileName();
		// A minimum client version the client does not meet, so login stops at Update Required.
		// The tap at 640,210 is expected to open the update address and quit.
		File.WriteAllText(file, "{\"minClientVersion\": \"1.0.1\"}");
		string client = PlayerRun.RunWith(new[] { "--port", port.ToString(), "--server-settings", file }, PlayerRun.NewDataFolder(),
			"frames 30", "click UI_PrivacyPolicy(Clone)/button_accept", "frames 60", "show", "tap 640 210", "frames 10", "quit");
		Assert.Contains("UI_MessageBox/label_title \"Update Required\"", client);
		Assert.Contains("Application.OpenURL: http://127.0.0.1:" + port + "/update", client);
		Assert.Contains("Application.Quit", client);
		Assert.DoesNotContain("Exception", client);

		// The client version passes but the data version does not, giving LR_DATA_OUT_OF_DATE.
		// That box only quits, with no address opened.
		string data = RunWithServerSettings("{\"minClientVersion\": \"1.0.0\", \"minDataVersion\": \"1.1\"}",
			"frames 30", "click UI_PrivacyPolicy(Clone)/button_accept", "frames 60", "show", "tap 640 210", "frames 10", "quit");
		Assert.Contains("LoginComplete: Result=LR_DATA_OUT_OF_DATE", data);
		Assert.Contains("UI_MessageBox/label_title \"New Data Available\"", data);
		Assert.DoesNotContain("Application.OpenURL", data);
		Assert.Contains("Application.Quit", data);
		Assert.DoesNotContain("Exception", data);
	}

	[Fact]
	public void AnInvalidSessionTokenEndsTheSession()
	{
		GameServer server = PlayerRun.StartServer();
		try
		{
			// The server refuses the session's token from the moment it is handed out.
			CancellationTokenSource stop = new CancellationTokenSource();
			// Every 5 ms this loop marks each issued token invalid. The first request that uses a
			// token therefore fails, after the login itself succeeded. The Contains check keeps
			// each token from being added twice.
			Task refuse = Task.Run(() =>
			{
				while (!stop.IsCancellationRequested)
				{
					lock (server.SyncRoot)
					{
						foreach (Account account in server.Accounts.Values)
						{
							if (account.Token != null && !server.Settings.InvalidTokens.Contains(account.Token))
							{
								server.Settings.InvalidTokens.Add(account.Token);
							}
						}
					}
					Thread.Sleep(5);
				}
			});
			string output = PlayerRun.RunWith(new[] { "--port", server.Port.ToString() }, PlayerRun.NewDataFolder(), Script(PlayerRun.TO_MAIN_MENU, "show", "quit"));
			stop.Cancel();
			// Stopping and waiting before the assertions ends the loop; Wait also rethrows, inside
			// an AggregateException, any exception the task hit.
			refuse.Wait();

			Assert.Contains("LoginComplete: Result=LR_OK", output);
			Assert.Contains("Server reported InvalidToken", output);
			// The prompt opened on the patching screen; the session ends as the main menu comes up.
			Assert.Contains("Application.Quit", output);
			Assert.DoesNotContain("MainMenu/button_play [button]", output);
		}
		finally
		{
			server.Stop();
		}
	}
}
