using System;
using UnityEngine;

/// <summary>
/// A monster sold in the shop, as set in the shop catalogue data: the monster's data object, the
/// catalogue item ID it is sold under (m_debugName) and its two abilities for the detail panel.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_DEFAULT)]
public class MonsterProduct : ShopProduct
{
	public GameObject m_monsterData;
	public string m_debugName;
	public NGUITextureRef m_ability1Icon = new NGUITextureRef();
	public NGUITextureRef m_ability2Icon = new NGUITextureRef();
	public LocalizationText m_ability1Text = new LocalizationText();
	public LocalizationText m_ability2Text = new LocalizationText();

	MonsterDataTemplate Template
	{
		get { return m_monsterData != null ? m_monsterData.GetComponent<MonsterDataTemplate>() : null; }
	}

	public override string Name
	{
		get { return Template != null ? Template.LocalizedName : base.Name; }
	}

	public override string Description
	{
		get { return (Template != null && Template.m_bio != null) ? Template.m_bio.Text : base.Description; }
	}

	public override NGUITexture GridIcon
	{
		get { return Template != null ? Template.m_defaultIcon : null; }
	}

	public override bool Has3DModel { get { return true; } }

	/// <summary>
	/// True once the player owns the monster.
	/// </summary>
	public override bool Purchased
	{
		get
		{
			if (Template == null || MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
			{
				return false;
			}
			MonsterDataInstance monster = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(Template);
			return monster != null && monster.Purchased;
		}
	}

	public NGUITexture Ability1Icon { get { return m_ability1Icon; } }
	public NGUITexture Ability2Icon { get { return m_ability2Icon; } }
	public string Ability1Text { get { return m_ability1Text != null ? m_ability1Text.Text : string.Empty; } }
	public string Ability2Text { get { return m_ability2Text != null ? m_ability2Text.Text : string.Empty; } }
}
