using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

// Job 26 (shop and purchases): the shop window on the store catalogue (server stand-in's getCatalog,
// native prices from the billing stand-in), virtual purchases paid from the Accounting balances,
// the low-funds box, and real-money purchases through Store.Purchasing to the billing stand-in.
public class ShopTests
{
	/// <summary>
	/// The shop button is in the cave, which the start reaches only after the first sector is won, so the
	/// game runs in this process (see IsolatedGame) and goes to the cave by its own StartZone.
	/// </summary>
	[Fact]
	public void ShopFromTheCaveBuysWithGemsRefusesLowFundsAndRealMoneyAndKeepsBalancesAfterARestart()
	{
		string data = PlayerRun.NewDataFolder();
		// The server outlives the first run, as the account and its saved copy do.
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		try
		{
			RunTwice(data, server);
		}
		finally
		{
			server.Stop();
		}
	}

	static void RunTwice(string a_data, Server.GameServer a_server)
	{
		string[] first = IsolatedGame.Run(nameof(ShopInProcess.BuyAndRefuse), a_data, a_server.Port);
		Assert.Equal(new[]
		{
			"premium: 100 Gems $0.99 | 550 Gems $4.99 | 1200 Gems $9.99",
			"confirm $0.99 -> Purchase Failed: The purchase could not be completed.\nError 1-1",
			"basic: 1000 Gold 10 | 5500 Gold 50",
			"confirm x10 -> Thank You: Your purchase is complete.",
			"healing: 5 Healing Charges 5",
			"confirm x5 -> Thank You: Your purchase is complete.",
			"low funds: Not Enough Gems 45 -> premium: 100 Gems $0.99 | 550 Gems $4.99 | 1200 Gems $9.99",
			"gold 1500 gems 5 energy [33FF33]10[-]/5",
		}, first);

		// After a restart the balances come back; with the server then gone the shop keeps the catalogue it has.
		string[] second = IsolatedGame.Run(nameof(ShopInProcess.Restart), a_data, a_server.Port, (Action)a_server.Stop);
		Assert.Equal(new[] { "gold 1500 gems 5 energy [33FF33]10[-]/5", "premium: 100 Gems $0.99 | 550 Gems $4.99 | 1200 Gems $9.99" }, second);
	}

	/// <summary>
	/// Only a test's own call may make billing answer paid and the server accept receipts, so the paid
	/// path runs in this process (see IsolatedGame).
	/// </summary>
	[Fact]
	public void PaidPurchaseIsGrantedOnceARefusedReceiptGrantsNothingAndUnpayableItemsAreNotStarted()
	{
		string[] report = IsolatedGame.Run(nameof(ShopInProcess.PaidPurchases), PlayerRun.NewDataFolder());
		Assert.Equal("gems 20 -> 120 -> 120", report[0]);
		Assert.Equal("receipts accepted 1 refused 1", report[1]);
		Assert.Equal("Thank You|Purchase Failed", report[2]);
		// Bought outside the window: an item the gems cannot pay for, and a SKU the catalogue lacks.
		Assert.Equal("gold_5500 -4 NONE, nope -2 NONE, gems 20 gold 500", report[3]);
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
/// Runs a static method of ShopInProcess in a fresh load context holding its own copies of the game,
/// the stand-ins, the start program and this test assembly.
/// </summary>
public static class IsolatedGame
{
	static readonly string[] OWN = { "Game", "Stubs", "Player", "Server", "Game.Tests" };

	class Context : AssemblyLoadContext
	{
		public Context() : base("shop-" + Guid.NewGuid().ToString("N"))
		{
		}

		protected override Assembly Load(AssemblyName a_name)
		{
			return OWN.Contains(a_name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, a_name.Name + ".dll")) : null;
		}
	}

	public static string[] Run(string a_method, params object[] a_args)
	{
		Assembly tests = new Context().LoadFromAssemblyName(new AssemblyName("Game.Tests"));
		try
		{
			return (string[])tests.GetType(nameof(ShopInProcess)).GetMethod(a_method).Invoke(null, a_args);
		}
		catch (TargetInvocationException e)
		{
			throw new Exception(e.InnerException.ToString());
		}
	}
}

public static class ShopInProcess
{
	/// <summary>
	/// Boots to the main menu (a first run through consent and the intro) and enters the cave, with the
	/// server at a_port.
	/// </summary>
	static void Boot(string a_data, int a_port, bool a_firstRun)
	{
		ClientConfig.ServerPortOverride = a_port;
		StandIns.StandInSettings.Load(Path.Combine(AppContext.BaseDirectory, "StandIns.txt"));
		string assets = Path.Combine(FindRoot(), "assets");
		Host.Start(assets, a_data);
		Host.Paced = true;
		Player.RegisterScenes(assets);
		Application.LoadLevel(Player.BOOT_SCENE);
		Host.RunFrames(2);
		Do(a_firstRun ? PlayerRun.TO_MAIN_MENU : new[] { "frames 150" });
		MonsterClient.Instance.StartZone(Constants.CAVE);
		Do("frames 150");
	}

	/// <summary>The texts of the active labels at a path, in the order show numbers them.</summary>
	static List<string> Labels(string a_path)
	{
		List<string> texts = new List<string>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if (t.gameObject.activeInHierarchy && UICamera.GetPath(t).EndsWith("/" + a_path) && t.GetComponent<UILabel>() != null)
			{
				texts.Add(t.GetComponent<UILabel>().text);
			}
		}
		return texts;
	}

	/// <summary>The shown tab's products: name and price of each card.</summary>
	static string Products()
	{
		List<string> names = Labels("UI_ShopProduct(Clone)/label_item_name"), costs = Labels("UI_ShopProduct(Clone)/label_cost");
		return string.Join(" | ", names.Select((name, i) => name + " " + costs[i]));
	}

	/// <summary>Buys the product at a_buyButton: confirms, and returns the price confirmed and the message box that follows.</summary>
	static string Buy(string a_buyButton)
	{
		Do("click " + a_buyButton, "frames 5");
		string price = Label("UI_PurchaseMessageBox/Cash/label_cash") ?? Label("UI_PurchaseMessageBox/GameCurrency/label_currency");
		Do("click UI_PurchaseMessageBox/button_yes", "frames 30");
		string box = Label("UI_MessageBox/label_title") + ": " + Label("UI_MessageBox/label_body");
		// An error box has its own OK button.
		Do("click UI_MessageBox/" + (UICamera.FindByPath("UI_MessageBox/button_ok") != null ? "button_ok" : "button_ok_error"), "frames 5");
		return "confirm " + price + " -> " + box;
	}

	static string Balances()
	{
		return "gold " + Label("UI_ResourceWindow/button_atomium/label_count") + " gems " + Label("UI_ResourceWindow/button_monsterite/label_count")
			+ " energy " + Label("UI_ResourceWindow/button_energy/label_count");
	}

	/// <summary>
	/// From the cave's shop button: a real-money item refused by billing, gold and healing charges bought
	/// with gems, then gold the gems cannot pay for, whose low-funds box leads to the gems page.
	/// </summary>
	public static string[] BuyAndRefuse(string a_data, int a_port)
	{
		Boot(a_data, a_port, true);
		List<string> report = new List<string>();
		Do("click HUD/button_shop", "frames 60");
		report.Add("premium: " + Products());
		report.Add(Buy("UI_ShopProduct(Clone)/button_purchase"));
		Do("click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#2", "frames 5");
		report.Add("basic: " + Products());
		report.Add(Buy("UI_ShopProduct(Clone)/button_purchase"));
		Do("click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#3", "frames 5");
		report.Add("healing: " + Products());
		report.Add(Buy("UI_ShopProduct(Clone)/button_purchase"));
		Do("click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#2", "frames 5", "click UI_ShopProduct(Clone)/button_purchase#2", "frames 5", "click UI_PurchaseMessageBox/button_yes", "frames 5");
		string lowFunds = "low funds: " + Label("UI_AlertLowFunds/label_title") + " " + Label("UI_AlertLowFunds/label_amount");
		Do("click UI_AlertLowFunds/button_yes", "frames 10");
		report.Add(lowFunds + " -> premium: " + Products());
		Do("click UI_ShopWindow/button_close", "frames 30");
		report.Add(Balances());
		return report.ToArray();
	}

	public static string[] Restart(string a_data, int a_port, Action a_stopServer)
	{
		Boot(a_data, a_port, false);
		string balances = Balances();
		a_stopServer();
		Do("click HUD/button_shop", "frames 60");
		return new[] { balances, "premium: " + Products() };
	}

	static void Do(params string[] a_commands)
	{
		foreach (string command in a_commands)
		{
			Player.Run(command);
		}
	}

	static string Label(string a_path)
	{
		GameObject go = UICamera.FindByPath(a_path);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	static int Gems()
	{
		return (int)Accounting.Exchange.GetCurrency(Accounting.Exchange.PREMIUM_CURRENCY).Balance;
	}

	/// <summary>gems_100 bought with billing paid and the receipt accepted, then again with it refused.</summary>
	public static string[] PaidPurchases(string a_data)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		Boot(a_data, server.Port, true);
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
			Do("click HUD/button_shop", "frames 60", "click UI_ShopProduct(Clone)/button_purchase", "frames 5", "click UI_PurchaseMessageBox/button_yes", "frames 60");
			boxes.Add(Label("UI_MessageBox/label_title"));
			int paid = Gems();
			Do("click UI_MessageBox/button_ok", "frames 5");
			server.AcceptReceipts = false;
			Do("click UI_ShopProduct(Clone)/button_purchase", "frames 5", "click UI_PurchaseMessageBox/button_yes", "frames 60");
			boxes.Add(Label("UI_MessageBox/label_title"));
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
