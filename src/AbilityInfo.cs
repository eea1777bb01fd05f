/*
 * Serializable pairing of an ability object with a category and a list of extended ability logic,
 * whose element type OnPostLoad sets again after loading.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(KeyValueBehaviorTemplate))]
[PropertyFlags(PropertyFlags.PF_SAVE)]
[AddComponentMenu("Game/Behaviors/AbilityBehaviorTemplate")]
[System.Serializable]
public class AbilityInfo
{
	public enum Category
	{
		None,
		Static,
		Push
	}
	
	public GameObject m_abilityObject;
	public Category m_category;

	public SerializedList m_extendedAbilityLogic = new SerializedList(typeof(ExtendedAbilityLogic));
	
	public void OnPostLoad()
	{
		m_extendedAbilityLogic.SetListType(typeof(ExtendedAbilityLogic));
	}
}
