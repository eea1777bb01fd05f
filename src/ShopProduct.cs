using System;

/// <summary>
/// What the shop shows for one catalogue item: its name, prices, icons and state, read from the
/// Store.Item (StoreItem). MonsterProduct, LockableProduct and OtherProduct are its kinds.
/// </summary>
public class ShopProduct
{
	public Store.Item StoreItem { get; set; }

	public string Sku { get { return StoreItem != null ? StoreItem.sku : null; } }

	public virtual string Name { get { return StoreItem != null ? StoreItem.title : string.Empty; } }

	public virtual string Description { get { return StoreItem != null ? StoreItem.description : string.Empty; } }

	public decimal Cost { get { return StoreItem != null ? StoreItem.cost : 0; } }

	/// <summary>
	/// Quantity of the item's first product.
	/// </summary>
	public int Quantity
	{
		get
		{
			return (StoreItem != null && StoreItem.products != null && StoreItem.products.Count > 0 && StoreItem.products[0] != null) ? StoreItem.products[0].quantity : 0;
		}
	}

	public string CostString { get { return StoreItem != null ? StoreItem.costStr : string.Empty; } }

	public string SaleString { get { return StoreItem != null ? StoreItem.saleStr : string.Empty; } }

	/// <summary>
	/// The full price is shown struck through when the sale price is lower.
	/// </summary>
	public bool HasStrikeThrough { get { return StoreItem != null && StoreItem.sale < StoreItem.cost; } }

	/// <summary>
	/// The gold or gem icon of a virtual price; null for real money.
	/// </summary>
	public NGUITexture CostIcon
	{
		get
		{
			if (StoreItem == null || StoreItem.currency == Accounting.Currency.TenderType.Real || MonsterClient.Instance == null || MonsterClient.Instance.ClientConstants == null)
			{
				return null;
			}
			switch (PlayerDataManager.GetResourceType(StoreItem.currencyType))
			{
				case PlayerDataManager.ResourceType.RESOURCE_BASIC:
					return MonsterClient.Instance.ClientConstants.m_basicCurrencyIcon;
				case PlayerDataManager.ResourceType.RESOURCE_PREMIUM:
					return MonsterClient.Instance.ClientConstants.m_premiumCurrencyIcon;
				default:
					return null;
			}
		}
	}

	public virtual NGUITexture GridIcon { get { return null; } }

	public virtual NGUITexture GridBackgroundIcon { get { return null; } }

	public virtual NGUITexture SelectedIconSmall { get { return GridIcon; } }

	public virtual bool Has3DModel { get { return false; } }

	public bool IsTimed { get { return StoreItem != null && StoreItem.endTime > 0; } }

	public TimeSpan TimeRemaining
	{
		get
		{
			if (!IsTimed)
			{
				return TimeSpan.MaxValue;
			}
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(StoreItem.endTime) - DateTime.UtcNow;
		}
	}

	public bool IsExpired { get { return IsTimed && TimeRemaining < TimeSpan.Zero; } }

	/// <summary>
	/// Paid earlier but not yet given: buying it again claims it.
	/// </summary>
	public bool IsPending { get { return StoreItem != null && StoreItem.availability == Store.Item.Availability.Pending; } }

	public virtual bool Purchased { get { return false; } }

	public virtual bool Unlocked { get { return true; } }

	public virtual string LockedText { get { return string.Empty; } }

	public virtual bool CanPurchase
	{
		get { return StoreItem != null && StoreItem.purchasable > 0 && !IsExpired && !Purchased && Unlocked; }
	}

	public ShopCatalogData.BannerData GetBanner
	{
		get { return MonsterClient.Instance != null && MonsterClient.Instance.ShopManager != null ? MonsterClient.Instance.ShopManager.GetBannerData(StoreItem) : null; }
	}

	public virtual ShopProduct Clone()
	{
		return (ShopProduct)MemberwiseClone();
	}

	public override string ToString()
	{
		return GetType().Name + "[" + Sku + "]";
	}
}

/// <summary>
/// A catalogue item that is not a monster or a lockable bundle (currency packs and the like).
/// </summary>
public class OtherProduct : ShopProduct
{
}
