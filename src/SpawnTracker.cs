using UnityEngine;

[System.Serializable]
public abstract class SpawnTracker
{
	// The ID of the place we are tracking
	protected int			m_trackerId			= 0;

	// The number of instances currently in the world
	protected int			m_numInstances		= 0;

	// The max number of instances allowed at this tracker
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int				m_nMaxInstances		= 10;

	public int Instances
	{
		get { return m_numInstances; }
	}

	public int ID
	{
		get { return m_trackerId; }
		set { m_trackerId = value; }
	}

	public int MaxInstances
	{
		get { return m_nMaxInstances; }
		set { m_nMaxInstances = value; }
	}

	public SpawnTracker()
	{
	}

	public SpawnTracker (int a_nMaxInstances)
	{
		m_nMaxInstances = a_nMaxInstances;
		Initialize();
	}

	public virtual void Initialize()
	{
		// Derived classes->need to implement their own initialize functions
	}

	/// <summary>
	/// True once the live count reaches the limit; a limit of zero or less is always reached.
	/// </summary>
	public bool AtMaxInstances()
	{
		if(m_numInstances >= m_nMaxInstances)
		{
			return true;
		}
		return false;
	}

	public virtual void AddInstance ()
	{
		++m_numInstances;
	}

	public virtual void RemoveInstance ()
	{
		// No floor is enforced, so unmatched removals drive the count below zero.
		--m_numInstances;
	}
	
	public virtual void DumpData()
	{
		
	}
	
	public abstract int GetIdFromObject(GameObject a_object);
}
