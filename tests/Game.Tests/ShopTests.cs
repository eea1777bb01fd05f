using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

// The shop and purchases: the shop window on the store catalogue (server stand-in's getCatalog,
// native prices from the billing stand-in), virtual purchases paid from the Accounting balances,
// the low-funds box, and real-money purchases through Store.Purchasing to the billing stand-in.
public class ShopTests
{
	const string PRODUCT = "UI_ShopWindow/Products/Grid/UI_ShopProduct(Clone)/";
	// Buy on the page's first and second cards, and the purchase box's Yes.
	const string BUY = "tap 380 250";
	const string BUY_SECOND = "tap 640 250";
	const string CONFIRM = "tap 490 210";

	[Fact]
	public void ShopFromTheCaveBuysWithGemsRefusesLowFundsAndRealMoneyAndKeepsBalancesAfterARestart()
	{
		string data = GameFolders.InCave();
		string[] shows = GameFolders.Shows(PlayerRun.Run(data, "frames 200", "click HUD/button_shop", "frames 60", BUY, "frames 5", "show",
			CONFIRM, "frames 30", "show", "click UI_MessageBox/button_ok_error", "frames 5",
			"click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#2", "frames 5", BUY, "frames 5", CONFIRM, "frames 30", "show", "click UI_MessageBox/button_ok", "frames 5",
			"click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#3", "frames 5", BUY, "frames 5", CONFIRM, "frames 30", "show", "click UI_MessageBox/button_ok", "frames 5",
			"click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#2", "frames 5", BUY_SECOND, "frames 5", CONFIRM, "frames 5", "show",
			"click UI_AlertLowFunds/button_yes", "frames 10", "show", "click UI_ShopWindow/button_close", "frames 30", "show", "quit"));
		// The gems page lists the catalogue's SKUs at the billing stand-in's prices; billing answers
		// unpaid, so the real-money item is refused and nothing is granted.
		Assert.Contains(PRODUCT + "label_item_name#3 \"1200 Gems\"", shows[1]);
		Assert.Contains(PRODUCT + "label_cost#3 \"$9.99\"", shows[1]);
		Assert.Contains("UI_PurchaseMessageBox/Cash/label_cash \"$0.99\"", shows[1]);
		Assert.Contains("UI_MessageBox/label_title \"Purchase Failed\"", shows[2]);
		Assert.Contains("UI_MessageBox/label_body \"The purchase could not be completed.\nError 1-1\"", shows[2]);
		Assert.Contains("button_monsterite/label_count \"20\"", shows[2]);
		// 1000 gold for 10 gems, then 5 healing charges for 5 gems.
		Assert.Contains(PRODUCT + "label_item_name#2 \"5500 Gold\"", shows[3]);
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[3]);
		Assert.Contains("button_atomium/label_count \"1500\"", shows[3]);
		Assert.Contains("button_monsterite/label_count \"10\"", shows[3]);
		Assert.Contains(PRODUCT + "label_item_name \"5 Healing Charges\"", shows[4]);
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[4]);
		// 5500 gold costs 50 gems: 45 short, the low-funds box, whose Shop button leads to the gems page.
		Assert.Contains("UI_AlertLowFunds/label_title \"Not Enough Gems\"", shows[5]);
		Assert.Contains("UI_AlertLowFunds/label_amount \"45\"", shows[5]);
		Assert.Contains(PRODUCT + "label_item_name \"100 Gems\"", shows[6]);
		Assert.DoesNotContain("UI_AlertLowFunds", shows[6]);
		Assert.Contains("button_atomium/label_count \"1500\"", shows[7]);
		Assert.Contains("button_monsterite/label_count \"5\"", shows[7]);
		Assert.Contains("button_energy/label_count \"[33FF33]10[-]/5\"", shows[7]);

		// After a restart the balances come back.
		GameFolders.ResumeInCave(data);
		string restarted = PlayerRun.Run(data, "frames 200", "show", "quit");
		Assert.Contains("button_atomium/label_count \"1500\"", restarted);
		Assert.Contains("button_monsterite/label_count \"5\"", restarted);
		Assert.Contains("button_energy/label_count \"[33FF33]10[-]/5\"", restarted);

		// With the server not answering, the shop shows the catalogue the game kept.
		GameFolders.ResumeInCave(data);
		string offline;
		using (NoAnswerServer down = new NoAnswerServer())
		{
			offline = PlayerRun.RunWith(new[] { "--port", down.Port.ToString() }, data, "frames 200", "click HUD/button_shop", "frames 60", "show", "quit");
		}
		Assert.Contains("KIWWW request for getCatalog returned invalid status: NetworkError", offline);
		Assert.Contains(PRODUCT + "label_item_name#3 \"1200 Gems\"", offline);
		Assert.Contains(PRODUCT + "label_cost \"$0.99\"", offline);
	}

	/// <summary>
	/// Only a test's own call may make billing answer paid and the server accept receipts, so the paid
	/// path runs in this process (see IsolatedGame), entering the cave by the game's resume path.
	/// </summary>
	[Fact]
	public void PaidPurchaseIsGrantedOnceARefusedReceiptGrantsNothingAndUnpayableItemsAreNotStarted()
	{
		string[] report = IsolatedGame.Run(nameof(ShopInProcess), nameof(ShopInProcess.PaidPurchases), GameFolders.InCave());
		Assert.Equal("gems 20 -> 120 -> 120", report[0]);
		Assert.Equal("receipts accepted 1 refused 1", report[1]);
		Assert.Equal("Thank You|Purchase Failed", report[2]);
		// Bought outside the window: an item the gems cannot pay for, and a SKU the catalogue lacks.
		Assert.Equal("gold_5500 -4 NONE, nope -2 NONE, gems 20 gold 500", report[3]);
	}

	[Fact]
	public void AMonsterNotOwnedOpensTheMonsterPageWhereGemsBuyItForTheTeam()
	{
		// GameFolders.BUY_TWISTER with a show after each wait, then both monsters chosen.
		string data = GameFolders.AtMainMenu();
		string[] shows = GameFolders.Shows(PlayerRun.Run(data, new[] { "frames 150" }.Concat(GameFolders.BUY_TWISTER.SelectMany(c => c.StartsWith("frames") ? new[] { c, "show" } : new[] { c }))
			.Concat(new[] { "click Grid/UI_CharacterPortrait_000", "frames 5", "click Grid/UI_CharacterPortrait_001", "frames 5", "show", "quit" }).ToArray()));
		Assert.Equal(9, shows.Length);
		Assert.DoesNotContain("Exception:", string.Concat(shows));
		const string SLOT = "SelectedCharacters/UI_CharacterPortrait/ButtonTrans/level_contents/label_level";
		// Its portrait opens the Monster page on Twister, with its catalogue price in gems and its abilities.
		Assert.Contains(PRODUCT + "label_item_name \"Twister\"", shows[4]);
		Assert.Contains(PRODUCT + "label_cost \"20\"", shows[4]);
		Assert.Contains("UI_ShopWindow/SelectedAbilities/label_ability1 \"Tornado: draws nearby soldiers into its whirl.\"", shows[4]);
		Assert.DoesNotContain(SLOT, shows[4]);
		Assert.Contains("UI_PurchaseMessageBox/GameCurrency/label_currency \"x20\"", shows[5]);
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[6]);
		Assert.Contains(PRODUCT + "ProductPurchased/label_purchased \"Purchased\"", shows[6]);
		// Owned, it takes the second slot beside Rampage; the new player's 20 gems are spent and Twister is saved as bought.
		Assert.Contains(SLOT + "#2 \"1\"", shows[8]);
		Newtonsoft.Json.Linq.JObject saved = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()))["objects"];
		Assert.Equal("0", (string)saved["UserData"]["data"]["Objects"]["m_premiumCurrency"]);
		Assert.Equal("True", (string)saved["MonsterData"]["data"]["Objects"]["m_monsterDataMapValues"].Single(m => (string)m["m_monsterName"] == "Twister")["m_purchased"]);
	}

	[Fact]
	public void ABlueprintPackBoughtWithGemsAddsThreePieces()
	{
		// After the first win (creeplings unlocked, one Crawler piece) the cave's shop sells the pack on the Monster page, after Twister.
		string data = GameFolders.AfterFirstWin();
		string output = PlayerRun.Run(data, "frames 150", "click button_play", "frames 200", "click HUD/button_shop", "frames 60", "click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#4", "frames 5",
			BUY_SECOND, "frames 5", CONFIRM, "frames 30", "tap 640 210", "frames 5", BUY_SECOND, "frames 5", "show", "quit");
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains(PRODUCT + "label_item_name#2 \"Blueprint Pack\"", output);
		Assert.Contains("UI_BlueprintPieceAdded/label_title \"New pieces of the Crawler Rank 2 blueprint!\"", output);
		// With the result's OK tapped, the piece window keeps a tap beside its close off the card's Buy behind it.
		Assert.DoesNotContain("UI_PurchaseMessageBox", output);
		Assert.Contains("button_monsterite/label_count \"10\"", output);
		Newtonsoft.Json.Linq.JObject saved = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()))["objects"];
		Assert.Equal(4, saved["CreeplingData"]["data"]["Objects"]["m_creeplingDataMapValues"][0]["m_blueprintPieces"].Count());
	}

	[Fact]
	public void PurchaseOutcomesMapToSuccessPendingOrFailure()
	{
		Store.Item item = new Store.Item();
		Func<int, Store.Purchasing.ResponseState, Store.Purchasing.Result> evaluate = (code, state) => Store.Purchasing.EvaluatePurchase(new Store.Purchasing.Response(code, state, item));
		Assert.Equal(Store.Purchasing.Result.Failed, Store.Purchasing.EvaluatePurchase(null));
		Assert.Equal(Store.Purchasing.Result.Success, evaluate(0, Store.Purchasing.ResponseState.COMPLETED));
		// Paid but not yet checked by the server: the purchase waits on the device.
		Assert.Equal(Store.Purchasing.Result.Pending, evaluate(Store.Purchasing.RESPONSE_NO_CONNECTION, Store.Purchasing.ResponseState.PAID));
		Assert.Equal(Store.Purchasing.Result.Failed, evaluate(8, Store.Purchasing.ResponseState.REFUSED));
		Assert.Equal(Store.Purchasing.Result.Failed, evaluate(1, Store.Purchasing.ResponseState.DECLINED));
		Assert.Equal(Store.Purchasing.Result.Failed, evaluate(Store.Purchasing.RESPONSE_INSUFFICIENT_FUNDS, Store.Purchasing.ResponseState.NONE));
	}

	static Store.Item Item(string a_sku, params string[] a_itemIds)
	{
		Store.Item item = new Store.Item();
		item.sku = a_sku;
		item.products = a_itemIds.Select(id => id == null ? null : new Store.Product { itemId = id, quantity = 1 }).ToList();
		return item;
	}

	[Fact]
	public void CatalogueItemsBecomeLockableOnlyWhenMadeOfMonstersAndBlueprints()
	{
		ShopManager shop = new ShopManager();
		Assert.IsType<LockableProduct>(shop.GetShopProductForItem(Item("pack", "KI-RAD-MON-RAMPAGE", "KI-RAD-CREEPLING-BLUEPRINT-1")));
		Assert.IsType<LockableProduct>(shop.GetShopProductForItem(Item("blueprints", "KI-RAD-CREEPLING-BLUEPRINT-1", "KI-RAD-CREEPLING-BLUEPRINT-2")));
		Assert.IsType<OtherProduct>(shop.GetShopProductForItem(Item("gold", "KI-RAD-BASIC-1")));
		Assert.IsType<OtherProduct>(shop.GetShopProductForItem(Item("mixed", "KI-RAD-CREEPLING-BLUEPRINT-1", "KI-RAD-PREMIUM-1")));
		Assert.IsType<OtherProduct>(shop.GetShopProductForItem(Item("broken", "KI-RAD-CREEPLING-BLUEPRINT-1", null)));
		Assert.Null(shop.GetShopProductForItem(Item("empty")));
		// One product per SKU: asking again gives the same one.
		ShopProduct gold = shop.GetShopProductForItem(Item("gold2", "KI-RAD-BASIC-1"));
		Assert.Same(gold, shop.GetShopProductForItem(Item("gold2", "KI-RAD-BASIC-1")));
	}

	[Fact]
	public void BannerNamesMatchWholeOrAsOneWordOfTwo()
	{
		ShopCatalogData.BannerData plain = new ShopCatalogData.BannerData { m_webBannerName = "Best Value" };
		Assert.True(plain.IsValidBannerName("best value"));
		Assert.False(plain.IsValidBannerName("best"));

		ShopCatalogData.BannerMadLibData sale = new ShopCatalogData.BannerMadLibData { m_webBannerName = "sale", m_token = "PERCENT" };
		Assert.True(sale.IsValidBannerName("50% SALE"));
		Assert.False(sale.IsValidBannerName("sale 50%"));
		Assert.False(sale.IsValidBannerName("big 50% sale"));
		sale.m_bannerNamePosition = ShopCatalogData.BannerMadLibData.BannerNamePosition.Pre;
		Assert.True(sale.IsValidBannerName("sale 50%"));
	}
}

/// <summary>
/// Data folders for player runs: a folder booted once through consent, the intro and the first login
/// to the main menu (one run for all the tests that start there), copied for each test.
/// </summary>
public static class GameFolders
{
	static readonly Lazy<string> sm_mainMenu = new Lazy<string>(() =>
	{
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
		return data;
	});

	/// <summary>
	/// From the main menu: the first sector's preview (its start dialog read), where Twister (not owned) opens the shop's Monster page, and
	/// its 20 gems are paid; back in the preview.
	/// </summary>
	public static readonly string[] BUY_TWISTER = new[] { "click button_play", "frames 60" }.Concat(PlayerRun.START_DIALOG).Concat(new[] {
		"click Grid/UI_CharacterPortrait_001", "frames 60", "tap 380 250", "frames 5", "tap 490 210", "frames 30",
		"click UI_MessageBox/button_ok", "click UI_ShopWindow/button_close", "frames 30" }).ToArray();

	/// <summary>
	/// From the main menu: the first sector (its start dialog read) won with Rampage, sent by one tap to the goal (75,75);
	/// its end dialog, the victory window's crate (a Crawler blueprint piece), the piece window, then on to the map, whose
	/// completion dialog is read and tutorial closed.
	/// </summary>
	public static readonly string[] WIN_FIRST_SECTOR = new[] { "click button_play", "frames 60" }.Concat(PlayerRun.START_DIALOG).Concat(new[] { "click Grid/UI_CharacterPortrait_000", "frames 5",
		"click UI_SectorPlayButton", "frames 30", "tap 320 100", "frames 450", "click UI_DialogBoxInstructional/button_next", "frames 150",
		"click UI_VictoryBanner/button_continue", "frames 90", "click sprite_crate", "frames 60", "click UI_BlueprintPieceAdded/button_close", "frames 60",
		"click btn_next", "frames 60" }).Concat(PlayerRun.REWARDS_DIALOG).Concat(new[] { "click UI_InstructionPopup/contents/button_close", "frames 5" }).ToArray();

	static readonly Lazy<string> sm_withTwister = new Lazy<string>(() => Played(BUY_TWISTER));
	static readonly Lazy<string> sm_firstWin = new Lazy<string>(() => Played(WIN_FIRST_SECTOR));

	/// <summary>A booted folder in which a_commands were played from the main menu.</summary>
	static string Played(string[] a_commands)
	{
		string data = AtMainMenu();
		PlayerRun.Run(data, new[] { "frames 150" }.Concat(a_commands).Concat(new[] { "quit" }).ToArray());
		return data;
	}

	static string CopyOf(string a_folder)
	{
		string data = PlayerRun.NewDataFolder();
		Directory.CreateDirectory(data);
		foreach (string file in Directory.GetFiles(a_folder))
		{
			File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
		}
		return data;
	}

	/// <summary>A fresh copy of the booted folder: its next run goes straight to the main menu.</summary>
	public static string AtMainMenu()
	{
		return CopyOf(sm_mainMenu.Value);
	}

	/// <summary>A fresh copy of a folder whose player bought Twister (BUY_TWISTER); its next run starts at the main menu.</summary>
	public static string WithTwister()
	{
		return CopyOf(sm_withTwister.Value);
	}

	/// <summary>A fresh copy of a folder whose player won the first sector (WIN_FIRST_SECTOR): creeplings are unlocked.</summary>
	public static string AfterFirstWin()
	{
		return CopyOf(sm_firstWin.Value);
	}

	/// <summary>A fresh copy of the booted folder, left as if the app was closed in the cave.</summary>
	public static string InCave()
	{
		string data = AtMainMenu();
		ResumeInCave(data);
		return data;
	}

	/// <summary>
	/// The cave is left with the app in it: the next boot resumes there (MonsterClient.OnApplicationPause
	/// stores the scene, UIPatching_Monster loads it).
	/// </summary>
	public static void ResumeInCave(string a_data)
	{
		string prefs = Path.Combine(a_data, "PlayerPrefs.json");
		Newtonsoft.Json.Linq.JObject values = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(prefs));
		values["SavedScene"] = "Cave";
		File.WriteAllText(prefs, values.ToString());
	}

	/// <summary>The printed output after each "show": [0] is what came before the first.</summary>
	public static string[] Shows(string a_output)
	{
		return a_output.Split("> show");
	}
}

/// <summary>
/// A server that does not answer: it takes each connection and drops it, so the player uses it (rather
/// than starting its own) and every request fails as with the server down.
/// </summary>
public sealed class NoAnswerServer : IDisposable
{
	readonly System.Net.Sockets.TcpListener m_listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);

	public NoAnswerServer()
	{
		m_listener.Start();
		System.Threading.Tasks.Task.Run(async () =>
		{
			try
			{
				while (true)
				{
					(await m_listener.AcceptTcpClientAsync()).Close();
				}
			}
			catch (Exception)
			{
			}
		});
	}

	public int Port { get { return ((System.Net.IPEndPoint)m_listener.LocalEndpoint).Port; } }

	public void Dispose()
	{
		m_listener.Stop();
	}
}

/// <summary>
/// Runs a static method of a test class in a fresh load context holding its own copies of the game,
/// the stand-ins, the start program and this test assembly, so that a game can start in-process.
/// </summary>
public static class IsolatedGame
{
	static readonly string[] OWN = { "Game", "Stubs", "Player", "Server", "Game.Tests" };

	class Context : AssemblyLoadContext
	{
		public Context() : base("game-" + Guid.NewGuid().ToString("N"))
		{
		}

		protected override Assembly Load(AssemblyName a_name)
		{
			return OWN.Contains(a_name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, a_name.Name + ".dll")) : null;
		}
	}

	public static string[] Run(string a_type, string a_method, params object[] a_args)
	{
		Assembly tests = new Context().LoadFromAssemblyName(new AssemblyName("Game.Tests"));
		try
		{
			return (string[])tests.GetType(a_type).GetMethod(a_method).Invoke(null, a_args);
		}
		catch (TargetInvocationException e)
		{
			throw new Exception(e.InnerException.ToString());
		}
	}

	/// <summary>Starts the game on a_data as the start program does, with the server at a_port, and runs a_frames frames.</summary>
	public static void Boot(string a_data, int a_port, int a_frames)
	{
		ClientConfig.ServerPortOverride = a_port;
		StandIns.StandInSettings.Load(Path.Combine(AppContext.BaseDirectory, "StandIns.txt"));
		string assets = Path.Combine(FindRoot(), "assets");
		Host.Start(assets, a_data);
		Host.Paced = true;
		Player.RegisterScenes(assets);
		Application.LoadLevel(Player.BOOT_SCENE);
		Host.RunFrames(2);
		Do("frames " + a_frames);
	}

	public static void Do(params string[] a_commands)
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

public static class ShopInProcess
{
	static int Gems()
	{
		return (int)Accounting.Exchange.GetCurrency(Accounting.Exchange.PREMIUM_CURRENCY).Balance;
	}

	/// <summary>gems_100 bought with billing paid and the receipt accepted, then again with it refused.</summary>
	public static string[] PaidPurchases(string a_data)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		IsolatedGame.Boot(a_data, server.Port, 200);
		try
		{
			// Bought outside the window first: an item the gems cannot pay for, and a SKU the catalogue lacks.
			string direct = string.Empty;
			foreach (string sku in new[] { "gold_5500", "nope" })
			{
				Store.Purchasing.Purchase(sku, a_response => direct += sku + " " + a_response.ResponseCode + " " + a_response.State + ", ");
			}
			direct += "gems " + Gems() + " gold " + (int)Accounting.Exchange.GetCurrency(Accounting.Exchange.BASIC_CURRENCY).Balance;
			List<string> boxes = new List<string>();
			int before = Gems();
			StandIns.Android.InAppPurchasing.AnswerPaid = true;
			server.AcceptReceipts = true;
			IsolatedGame.Do("click HUD/button_shop", "frames 60", "click UI_ShopProduct(Clone)/button_purchase", "frames 5", "click UI_PurchaseMessageBox/button_yes", "frames 60");
			boxes.Add(IsolatedGame.Label("UI_MessageBox/label_title"));
			int paid = Gems();
			IsolatedGame.Do("click UI_MessageBox/button_ok", "frames 5");
			server.AcceptReceipts = false;
			IsolatedGame.Do("click UI_ShopProduct(Clone)/button_purchase", "frames 5", "click UI_PurchaseMessageBox/button_yes", "frames 60");
			boxes.Add(IsolatedGame.Label("UI_MessageBox/label_title"));
			int refused = Gems();
			int accepted, declined;
			lock (server.SyncRoot)
			{
				accepted = server.Receipts.Count(r => r.Value<bool>("accepted"));
				declined = server.Receipts.Count(r => !r.Value<bool>("accepted"));
			}
			return new[] { "gems " + before + " -> " + paid + " -> " + refused, "receipts accepted " + accepted + " refused " + declined, string.Join("|", boxes), direct };
		}
		finally
		{
			StandIns.Android.InAppPurchasing.Reset();
			server.Stop();
		}
	}
}
