/*
 * Builds and serves the shop's product lists from the store catalogue and runs purchases.
 * LoadShopCatalog loads the ShopCatalogData prefab, then UpdateShopCatalog rebuilds the
 * per-category lists. Each store item becomes a ShopProduct through GetShopProductForItem, which
 * caches results by SKU. Monster products are clones of the prefab's entries; other items become
 * lockable or other products depending on their contents. PurchaseProductRequest shows a
 * confirmation box and, on success, routes the result to monster unlocking or to the shop window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Store;
using Platform.Logging;

public class ShopManager
{
	/// <summary>
	/// Stays null until LoadShopCatalog finds the prefab; until then, monster and banner lookups
	/// log errors and return null.
	/// </summary>
	private ShopCatalogData m_shopData = null;
	/// <summary>
	/// Maps a category name to the products shown in that tab. Only categories with at least one
	/// usable product get an entry.
	/// </summary>
	private Dictionary<string, List<ShopProduct>> m_shopProducts= new Dictionary<string, List<ShopProduct>>();

	/// <summary>
	/// SKU cache filled by GetShopProductForItem and reused by later lookups, including those made
	/// by HasTimedItem.
	/// </summary>
	private Dictionary<string, ShopProduct> m_skuToShopProduct = new Dictionary<string, ShopProduct>();

	public ShopManager() {}

	public void LoadShopCatalog()
	{
		GameObject shopDataPrefab = AssetFactory.Instance().LoadAsset<GameObject>("Game/ShopCatalogData.prefab");
		if (shopDataPrefab != null)
		{
			m_shopData = shopDataPrefab.GetComponent<ShopCatalogData>();
		}

		// Runs even when the prefab failed to load. Non-monster items are still listed, while
		// monster items fail their lookup and are skipped with logged errors.
		UpdateShopCatalog();
	}

	public void UpdateShopCatalog()
	{
		// Both maps are replaced rather than cleared. This also drops every cached ShopProduct, so
		// each item is rebuilt from the current catalogue.
		m_shopProducts= new Dictionary<string, List<ShopProduct>>();
		m_skuToShopProduct = new Dictionary<string, ShopProduct>();

		List<Store.ItemCategory> itemCat = Store.Catalog.GetCategories();
		foreach( Store.ItemCategory itemCategory in itemCat )
		{
			List<ShopProduct> products = new List<ShopProduct>();
			List<Store.Item> itemList = Store.Catalog.GetAllItems(itemCategory.name);
			foreach (Store.Item item in itemList)
			{
				if (item.products == null || item.products.Count == 0)
				{
					Logger.LogError("ShopManager", "Item[" + item + "] from catalog has empty products");
					continue;
				}
				// Only Available or Pending items are listed; items with any other availability
				// are skipped without logging.
				if (item.availability != Store.Item.Availability.Available && item.availability != Store.Item.Availability.Pending)
						continue;

				ShopProduct shopProduct = GetShopProductForItem(item);
				if (shopProduct == null)
				{
					Logger.LogError("ShopManager", "Unable to get ShopProduct for Item[" + item.sku + "] from catalog");
					continue;
				}

				products.Add(shopProduct);
			}

			if (products.Count > 0)
			{
				// Dictionary.Add throws if two categories share a name.
				m_shopProducts.Add(itemCategory.name, products);
			}
		}
	}

	public List<ShopProduct> GetProductsForTab(string a_category)
	{
		List<ShopProduct> products;
		// Returns null for an unknown category or for one that had no usable products.
		m_shopProducts.TryGetValue(a_category, out products);
		return products;
	}

	public ShopProduct GetShopProductForItem(Store.Item a_item)
	{
		if (a_item == null || a_item.products == null || a_item.products.Count <= 0)
			return null;

		ShopProduct product = null;
		// A cache hit returns the same ShopProduct instance for that SKU on every call.
		if (m_skuToShopProduct.TryGetValue(a_item.sku, out product) && product != null)
			return product;

		Store.Product firstProduct = a_item.products[0];
		// An item becomes a MonsterProduct only when it has exactly one product and that product
		// is a monster. A monster bundled with anything else goes down the other branch.
		if (a_item.products.Count == 1 && IsMonsterProduct(firstProduct))
		{
			product = GetMonsterProduct(firstProduct);
		}
		else
		{
			// Becomes a LockableProduct only when every product is a monster or a blueprint; a
			// null product or any other item ID makes it an OtherProduct. For example, monster
			// plus blueprint gives lockable, while monster plus any other ID gives other.
			bool lockableProduct = true;
			for (int index = 0; index < a_item.products.Count; ++index)
			{
				Store.Product storeProduct = a_item.products[index];

				if (storeProduct == null)
				{
					Logger.LogError("ShopManager", "Store item[" + a_item.sku + "] has a null product at index[" + index + "]");
					lockableProduct = false;
					continue;
				}
				
				if (IsMonsterProduct(storeProduct) == false && IsBlueprintProduct(storeProduct) == false)
				{
					lockableProduct = false;
					break;
				}
			}

			product = lockableProduct ? (ShopProduct)new LockableProduct() : (ShopProduct)new OtherProduct();
		}

		// Only non-null results are cached, so a failed monster lookup is tried again on the next
		// call.
		if (product != null)
		{
			product.StoreItem = a_item;
			m_skuToShopProduct[a_item.sku] = product;
		}

		return product;
	}

	public bool IsMonsterProduct(Store.Product a_product)
	{
		// Products are classified by their item ID prefix alone.
		return a_product != null && a_product.itemId.StartsWith("KI-RAD-MON-");
	}

	public bool IsBlueprintProduct(Store.Product a_product)
	{
		return a_product != null && a_product.itemId.StartsWith("KI-RAD-CREEPLING-BLUEPRINT");
	}

	public MonsterProduct GetMonsterProduct(Store.Product a_product)
	{
		if (!IsMonsterProduct(a_product))
			return null;

		// Returns a clone, so changes to the result never reach the shared catalogue data.
		// Returns null when m_shopData is not loaded.
		if (m_shopData == null)
		{
			Logger.LogError("ShopManager", "GetMonsterProduct - ShopData is null. Cannot find MonsterProduct for Store.Product[" + a_product.itemId + "]");
			return null;
		}

		foreach(MonsterProduct product in m_shopData.m_monsterProducts)
		{
			// Matches entries whose m_debugName equals the store item ID; the first match wins.
			if (product != null && product.m_debugName == a_product.itemId)
				return product.Clone() as MonsterProduct;
		}
		
		Logger.LogError("ShopManager", "Unable to find MonsterProduct with Store.Product[" + a_product.itemId + "] in our monster products list");
		
		return null;
	}

	public bool HasTimedItem()
	{
		List<Store.Item> itemList = Store.Catalog.GetAllItems(null);
		foreach (Store.Item item in itemList)
		{
			// Goes through GetShopProductForItem, so it also builds and caches products for items
			// not seen before. It does not filter by availability, unlike UpdateShopCatalog.
			ShopProduct shopProduct = GetShopProductForItem(item);
			if (shopProduct != null && shopProduct.CanPurchase && shopProduct.IsTimed && !shopProduct.IsExpired)
			{
				return true;
			}
		}
		return false;
	}

	public ShopCatalogData.BannerData GetBannerData(Store.Item a_item)
	{
		if (a_item == null || string.IsNullOrEmpty(a_item.banner))
			return null;

		if (m_shopData == null)
		{
			Logger.LogError("ShopManager", "GetBannerData - ShopData is null. Cannot grab Banner Data");
			return null;
		}

		ShopCatalogData.BannerData bannerData = null;
		// Plain banners are searched first, and mad-lib banners only when none matched; within
		// each list the first match wins.
		if (m_shopData.m_bannerData != null)
		{
			for (int index = 0; index < m_shopData.m_bannerData.Count; ++index)
			{
				ShopCatalogData.BannerData bd = m_shopData.m_bannerData[index];
				if (bd == null)
					continue;

				if (bd.IsValidBannerName(a_item.banner))
				{
					bannerData = bd;
					break;
				}
			}
		}

		if (bannerData == null && m_shopData.m_bannerMadLibData != null)
		{
			for (int index = 0; index < m_shopData.m_bannerMadLibData.Count; ++index)
			{
				ShopCatalogData.BannerMadLibData bd = m_shopData.m_bannerMadLibData[index];
				if (bd == null)
					continue;

				if (bd.IsValidBannerName(a_item.banner))
				{
					bannerData = bd;
					break;
				}
			}
		}

		if (bannerData == null)
		{
			Logger.LogError("ShopManager", "GetBannerData - Unable to find banner data for banner name[" + a_item.banner + "] for StoreItem - " + a_item);
		}

		return bannerData;
	}

	public MessageBox PurchaseProductRequest(ShopProduct a_product, Action<Store.Purchasing.Response> a_purchasedCallback, EventDelegate.Callback a_cancelCallback)
	{
		// When the client, player data or client constants are missing, no box is shown and the
		// purchase callback receives a null response.
		if (!MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.PlayerDataManager == null || MonsterClient.Instance.ClientConstants == null)
		{
			if (a_purchasedCallback != null)
			{
				a_purchasedCallback(null);
			}

			return null;
		}
		MessageBox.PurchaseBoxData purchaseBoxData = new MessageBox.PurchaseBoxData();
		purchaseBoxData.m_title						= MonsterClient.Instance.ClientConstants.m_shopPurchaseMessageBoxTitle.Text;
		purchaseBoxData.m_spendingAmount			= a_product.SaleString;
		purchaseBoxData.m_spendingIcon				= a_product.CostIcon;
		purchaseBoxData.m_receivingIcon				= a_product.GridIcon;
		purchaseBoxData.m_receivingIconTexture		= a_product.StoreItem.icon;
		purchaseBoxData.m_receivingIconBackground	= a_product.GridBackgroundIcon;
		purchaseBoxData.m_receivingAmount			= a_product.Name;

		// The cost is truncated to int for the confirmation box, and the currency is taken from
		// the store item's currency type.
		return CurrencyPurchaseMessageBox.DoPurchaseWithConfirmation(
			purchaseBoxData,
			( int )a_product.Cost,
			a_product.Quantity,
			PlayerDataManager.GetResourceType(a_product.StoreItem.currencyType), 
			delegate(Store.Purchasing.Response a_response)
			{
				// PurchaseConfirmed runs before the caller's callback, so game state is already
				// updated when the caller sees the response.
				PurchaseConfirmed(a_product, a_response);
				if (a_purchasedCallback != null)
				{
					a_purchasedCallback(a_response);
				}
			},
			a_cancelCallback,
			a_product.StoreItem,
			a_product.Name
			);
	}

	void OnProductPurchased(ShopProduct a_product)
	{
		ShopWindow.OnProductPurchased(a_product);
	}

	private void PurchaseConfirmed(ShopProduct a_product, Store.Purchasing.Response a_response)
	{
		// Only response code 0 counts as success. A null response or any other code changes
		// nothing here, though the caller's callback still receives it.
		if (a_response == null || a_response.ResponseCode != 0)
				return;

		// Monster products also unlock the monster before the shop window is notified; every
		// successful purchase plays the purchase sound.
		if (a_product is MonsterProduct)
		{
			MonsterProduct monsterProduct = (MonsterProduct)a_product;
			MonsterPurchaseConfirmed(monsterProduct);
		}
		else
		{
			OnProductPurchased(a_product);
		}

		AudioManager.Instance().Play( MonsterClient.Instance.ClientConstants.m_productPurchasedSound.m_soundGroup );
	}

	private void MonsterPurchaseConfirmed(MonsterProduct a_monsterProduct)
	{
		MonsterDataTemplate monsterData = a_monsterProduct.m_monsterData.GetComponent<MonsterDataTemplate>();
		MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterData);
		// Calls PurchaseRequest on the player's instance of this monster, then notifies the shop
		// window.
		monsterDataInstance.PurchaseRequest();

		OnProductPurchased(a_monsterProduct);
	}
}
