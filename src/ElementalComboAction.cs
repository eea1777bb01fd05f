using UnityEngine;

/// <summary>
/// A ComboAction thrown by an element (the owner's ElementBehavior's element): the same pattern
/// damage, but actors immune to that element are not hit.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ElementalComboAction : ComboAction
{
	protected Element m_element;

	public ElementalComboAction()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);

		if (a_owner)
		{
			ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
			if (element && element.Element != null)
			{
				m_element = element.Element;
			}
		}
	}

	protected override bool IsValidTarget(GameObject a_target)
	{
		if (m_element == null)
		{
			return true;
		}
		ActorData actorData = a_target.GetComponentInChildren<ActorData>();
		return !actorData || !actorData.ImmuneToElement(m_element.m_elementType);
	}
}
