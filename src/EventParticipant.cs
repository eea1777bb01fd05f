using System.Collections.Generic;

/// <summary>
/// What is passed along with an event: a list of EventData, looked up by type.
/// </summary>
public class EventParticipant
{
	protected List<EventData> m_data = new List<EventData>();

	public EventParticipant()
	{
	}

	/// <summary>
	/// Copies the list, not the data in it, so adding or removing on the copy leaves the original
	/// as it was.
	/// </summary>
	public EventParticipant(EventParticipant a_other)
	{
		if (a_other != null)
		{
			m_data.AddRange(a_other.m_data);
		}
	}

	public void AddData(EventData a_data)
	{
		if (a_data != null)
		{
			m_data.Add(a_data);
		}
	}

	/// <summary>
	/// The first data of type T (or derived from it) in the order added, or null.
	/// </summary>
	public T GetDataByType<T>() where T : EventData
	{
		for (int i = 0; i < m_data.Count; i++)
		{
			T data = m_data[i] as T;
			if (data != null)
			{
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// Removes the first data of type T (or derived from it); false when there was none.
	/// </summary>
	public bool RemoveDataByType<T>() where T : EventData
	{
		for (int i = 0; i < m_data.Count; i++)
		{
			if (m_data[i] is T)
			{
				m_data.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
