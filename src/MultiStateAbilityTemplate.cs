using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class MultiStateAbilityTemplate : AbilityTemplate {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<AbilityState> m_abilityStates = new List<AbilityState>();
	[PropertyFlags(PropertyFlags.PF_SAVE)]	
	public List<AbilityStateEvent> m_transitionEvents = new List<AbilityStateEvent>();
	#endregion
	#region Functions
	/// <summary>
	/// Sorts m_abilityStates in place by state name so later lookups can binary search them. A null
	/// or empty list is left untouched.
	/// </summary>
	public void SortAbilityStates()
	{
		if (m_abilityStates != null && m_abilityStates.Count > 0)
		{
			//Sort the list so we can binary search it later on!
			m_abilityStates.Sort(new AbilityStateIdComparer());
		}
	}

	/// <summary>
	/// Sorts m_transitionEvents in place by target state name, for the same binary search. A null
	/// or empty list is left untouched.
	/// </summary>
	public void SortAbilityStateEvents()
	{
		if (m_transitionEvents != null && m_transitionEvents.Count > 0)
		{
			//Sort the list so we can binary search it later on!
			m_transitionEvents.Sort(new AbilityStateEventIdComparer());
		}
	}
	#endregion Functions
	#region Sorting Classes
	//Used so that the ability state lists can be binary searched by the ability state id.
	protected class AbilityStateIdComparer: IComparer<AbilityState>
	{
		/// <summary>
		/// Orders states by m_stateName with string.CompareTo, so any search must use this same
		/// comparer or results will not match the sort order.
		/// </summary>
		public int Compare(AbilityState a_left,AbilityState a_right)
		{
			return a_left.m_stateName.CompareTo(a_right.m_stateName);
		}
	}
	
	/// <summary>
	/// Orders transition events by their target state name, not by any name of the event itself.
	/// </summary>
	protected class AbilityStateEventIdComparer: IComparer<AbilityStateEvent>
	{
		public int Compare(AbilityStateEvent a_left,AbilityStateEvent a_right)
		{
			return a_left.m_targetState.CompareTo(a_right.m_targetState);
		}
	}
	#endregion Sorting Classes

}
