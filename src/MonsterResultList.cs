/*
 * Keeps an effect's results in a SerializedList. Each lifecycle call (initialize, run, pulse,
 * undo, death) goes to every result in list order, and null entries are skipped.
 */
using System;

/// <summary>
/// The results of a MonsterEffect, run, undone and cloned together.
/// </summary>
[Serializable]
public class MonsterResultList
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_results = new SerializedList(typeof(MonsterResult));

	public MonsterResultList()
	{
	}

	/// <summary>
	/// Each result is cloned, so the copy's results keep their own state.
	/// </summary>
	public MonsterResultList(MonsterResultList a_copy)
	{
		foreach (MonsterResult result in a_copy.m_results)
		{
			if (result != null)
			{
				m_results.Add(result.Clone());
			}
		}
	}

	public MonsterResultList Clone()
	{
		return new MonsterResultList(this);
	}

	public void Initialize(MonsterEffect a_parentEffect)
	{
		// The list type is set and the list loaded before iterating, so results read from saved
		// data exist when Initialize reaches them.
		m_results.SetListType(typeof(MonsterResult));
		m_results.LoadList();
		foreach (MonsterResult result in m_results)
		{
			if (result != null)
			{
				result.Initialize(a_parentEffect);
			}
		}
	}

	public void AddResult(MonsterResult a_result)
	{
		// The added result is not initialized here. Nulls are stored but skipped by every loop.
		m_results.Add(a_result);
	}

	public SerializedList GetResults()
	{
		// Returns the live list, so changes made through it affect this instance.
		return m_results;
	}

	public void RunResults(EventParticipant a_participant)
	{
		foreach (MonsterResult result in m_results)
		{
			if (result != null)
			{
				result.RunResult(a_participant);
			}
		}
	}

	public void PulseResults()
	{
		foreach (MonsterResult result in m_results)
		{
			if (result != null)
			{
				result.Pulse();
			}
		}
	}

	public void UndoResults()
	{
		foreach (MonsterResult result in m_results)
		{
			if (result != null)
			{
				result.UndoResult();
			}
		}
	}

	public void OnDeath(EventParticipant a_participant)
	{
		foreach (MonsterResult result in m_results)
		{
			if (result != null)
			{
				result.OnDeath(a_participant);
			}
		}
	}
}
