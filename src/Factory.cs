using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Platform.Logging;

/// <summary>
/// Turns template IDs (catalogue product itemIds, reward templateIds) into Store.Creators, one
/// per ID, kept once made. IDs are recognised by their prefix: "KI-RAD-MON-" is a monster (named
/// by the shop catalogue data's MonsterProduct for that ID), "KI-RAD-CREEPLING-BLUEPRINT" a
/// blueprint piece, and any other ID the Accounting.Exchange knows a currency. An ID whose
/// creator does not validate gets none.
/// </summary>
public class Factory
{
	public enum ValidateStatus
	{
		OK,
		INVALID,
		UNKNOWN_TEMPLATE
	}

	public const string MONSTER_PREFIX = "KI-RAD-MON-";
	public const string BLUEPRINT_PREFIX = "KI-RAD-CREEPLING-BLUEPRINT";

	private string m_name;
	private Dictionary<string, Store.Creator> m_creators = new Dictionary<string, Store.Creator>();

	private Factory(string a_name)
	{
		m_name = a_name;
	}

	public string Name { get { return m_name; } }

	public static Factory CreateFactory(string a_name)
	{
		return new Factory(a_name);
	}

	/// <summary>
	/// The creator for a_templateId, or null when the ID is unknown or does not validate.
	/// </summary>
	public Store.Creator GetCreator(string a_templateId)
	{
		if (string.IsNullOrEmpty(a_templateId))
		{
			return null;
		}
		Store.Creator creator;
		if (m_creators.TryGetValue(a_templateId, out creator))
		{
			return creator;
		}
		creator = Build(a_templateId);
		if (creator != null)
		{
			ValidateStatus status = creator.Validate();
			if (status != ValidateStatus.OK)
			{
				Logger.LogWarning("Factory", string.Format("{0}: {1} for {2} does not validate ({3})", m_name, creator, a_templateId, status));
				return null;
			}
			m_creators[a_templateId] = creator;
		}
		return creator;
	}

	private static Store.Creator Build(string a_templateId)
	{
		JObject data = new JObject(new JProperty("Name", a_templateId));
		Store.Creator creator = null;
		if (a_templateId.StartsWith(MONSTER_PREFIX))
		{
			string monsterName = MonsterNameFor(a_templateId);
			if (monsterName == null)
			{
				return null;
			}
			data.Add(new JProperty("m_monsterName", monsterName));
			creator = new MonsterCreator();
		}
		else if (a_templateId.StartsWith(BLUEPRINT_PREFIX))
		{
			creator = new BlueprintCreator();
		}
		else if (Accounting.Exchange.GetCurrency(a_templateId) != null)
		{
			creator = new Store.CurrencyCreator();
		}
		return (creator != null && creator.FromJSON(data)) ? creator : null;
	}

	private static string MonsterNameFor(string a_templateId)
	{
		if (!BaseClient.HasInstance || MonsterClient.Instance.ShopManager == null)
		{
			return null;
		}
		Store.Product product = new Store.Product();
		product.itemId = a_templateId;
		MonsterProduct monsterProduct = MonsterClient.Instance.ShopManager.GetMonsterProduct(product);
		MonsterDataTemplate template = (monsterProduct != null && monsterProduct.m_monsterData != null) ? monsterProduct.m_monsterData.GetComponent<MonsterDataTemplate>() : null;
		return template != null ? template.m_characterName : null;
	}
}
