/// <summary>
/// A bundle made only of monsters and blueprint pieces. Blueprint pieces are locked until the
/// player has unlocked creeplings; the bundle counts as purchased when every monster in it is
/// owned (a bundle without monsters never does).
/// </summary>
public class LockableProduct : ShopProduct
{
	public override bool Unlocked
	{
		get
		{
			if (StoreItem == null || StoreItem.products == null || MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
			{
				return true;
			}
			foreach (Store.Product product in StoreItem.products)
			{
				if (product != null && product.itemId.StartsWith(Factory.BLUEPRINT_PREFIX))
				{
					return MonsterClient.Instance.PlayerDataManager.CreeplingsUnlocked;
				}
			}
			return true;
		}
	}

	public override string LockedText
	{
		get
		{
			ClientConstants constants = MonsterClient.Instance != null ? MonsterClient.Instance.ClientConstants : null;
			return (constants != null && constants.m_lockedBlueprint != null) ? constants.m_lockedBlueprint.Text : string.Empty;
		}
	}

	public override bool Purchased
	{
		get
		{
			if (StoreItem == null || StoreItem.products == null || MonsterClient.Instance == null || MonsterClient.Instance.ShopManager == null)
			{
				return false;
			}
			bool anyMonster = false;
			foreach (Store.Product product in StoreItem.products)
			{
				MonsterProduct monster = MonsterClient.Instance.ShopManager.IsMonsterProduct(product) ? MonsterClient.Instance.ShopManager.GetMonsterProduct(product) : null;
				if (monster == null)
				{
					continue;
				}
				anyMonster = true;
				if (!monster.Purchased)
				{
					return false;
				}
			}
			return anyMonster;
		}
	}
}
