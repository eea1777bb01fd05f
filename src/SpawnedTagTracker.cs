using UnityEngine;

// ------------------------------------------
//	SpawnedTagTracker Class...
//	This class handles a class (Tag) of spawned object 
//	and will know how many are currently in game so you can disallow spawning if too many
//	Inherited from the SpawnTracker class
// ------------------------------------------
[System.Serializable]
public class SpawnedTagTracker : SpawnTracker
{
	// The name of the tag we want to track
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string			m_sTagName			= "";

	// ------------------------------------------
	//	Default constructor
	// ------
	public SpawnedTagTracker()
		: base ()
	{
	}

	// ------------------------------------------
	//	Constructor with max instances and the tag we want to use
	// ------
	public SpawnedTagTracker (int a_maxInstances, string a_tag)
		: base ()
	{
		// An empty or null tag leaves the default limit and an id of 0.
		if (a_tag != null && a_tag != "")
		{
			m_nMaxInstances = a_maxInstances;
			m_sTagName		= a_tag;
			Initialize();
		}
	}

	// ------------------------------------------
	//	This function retrieves the specific ID we want for an object
	// ------
	public override int GetIdFromObject(GameObject a_object)
	{
		if (!a_object)
		{
			return 0;
		}
		
		// The id is the hash of the object's tag, so it matches the tracker id when the tag equals
		// the tracked tag name.
		return (int) HashAlgorithms.DJBHash(a_object.tag);
	}

	// ------------------------------------------
	//	This function gets the tag for the object we want to track and sets it as our ID
	// ------
	public override void Initialize()
	{
		// First thing we want to do in inherited objects is call the base class initializer!
		base.Initialize();

		// make sure we have a name to look for
		if (m_sTagName == null || m_sTagName == "")
		{
			return;
		}

		m_trackerId = (int) HashAlgorithms.DJBHash(m_sTagName);
	}
	
	public override void DumpData()
	{
	}
}
