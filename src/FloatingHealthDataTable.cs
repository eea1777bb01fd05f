using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The different track positions, specified by the designer.
/// There - lines the marker up on a designated path.
/// </summary>
[System.Serializable]
public class FloatingHealthTrack
{
	/// <summary>
	/// The start posiiton
	/// </summary>
	public Vector2 m_startPosition;
	/// <summary>
	/// The end position
	/// </summary>
	public Vector2 m_toPosition;
}

[System.Serializable]
public class FloatingHealthThreshold
{
	/// <summary>
	/// The min threhold inclusive
	/// </summary>
	public float m_minThresholdInclusive;
	/// <summary>
	/// The max threshold exclusive
	/// </summary>
	public float m_maxThresholdExclusive;
	/// <summary>
	/// The color tag name (to be used in label)
	/// </summary>
	public string m_labelColorTag;
	/// <summary>
	/// The scale of the object
	/// </summary>
	public Vector3 m_scale = new Vector3(0.5f,0.5f,0.5f);
}

/// <summary>
/// Data used to populate the label while
/// showing the paths the label goes through
/// </summary>
[System.Serializable]
public class FloatingHealthData
{
	/// <summary>
	/// The name of the tag to identify this type
	/// of health label e.g. tutorial
	/// </summary>
	public string m_tagName;
	/// <summary>
	/// The health tracks
	/// </summary>
	public List<FloatingHealthTrack> m_healthTracks = new List<FloatingHealthTrack>();
	/// <summary>
	/// The health threshold types
	/// </summary>
	public List<FloatingHealthThreshold> m_healthThresholds = new List<FloatingHealthThreshold>();
}

[System.Serializable]
public class HealthWarningMessage
{
	/// <summary>
	/// The threhold to trigger a warning message
	/// </summary>
	public float m_healthThreshold;
}

/// <summary>
/// Class to allow an easy way to sort
/// Floating health warning messages
/// by health threshold this is useful
/// for the NPC guy in the tutorial area.
/// </summary>
public class HealthWarningMessageComparer : IComparer<HealthWarningMessage>
{
	/// <summary>
	/// What it says
	/// </summary>
	public int Compare(HealthWarningMessage a_left, HealthWarningMessage a_right)
	{
		// The operands are reversed, so the sort is descending: the highest threshold comes first,
		// for example 0.75, then 0.5, then 0.25.
		return a_right.m_healthThreshold.CompareTo(a_left.m_healthThreshold);
	}
}

public class FloatingHealthDataTable : MonoBehaviour
{	
	public List<FloatingHealthData> m_floatingHealthData = new List<FloatingHealthData>();
	public List<HealthWarningMessage> m_warningMessages = new List<HealthWarningMessage>();
	
	/// <summary>
	/// Sort the health warning messages
	/// </summary>
	public void SortWarningMessages()
	{
		m_warningMessages.Sort(new HealthWarningMessageComparer());
	}
	
	/// <summary>
	/// Gets the color that should be used
	/// based on the health and the tag identifier.
	/// </summary>
	public FloatingHealthThreshold GetHealthThreshold(string a_tagIdentifier, float a_value)
	{
		FloatingHealthData data = GetHealthDataFromTag(a_tagIdentifier);
		
		if (data == null)
		{
			return null;
		}
		
		FloatingHealthThreshold threshold = null;
		
		foreach (FloatingHealthThreshold entry in data.m_healthThresholds)
		{
			// Ranges are half-open; a value equal to a max falls to the next range, and a value
			// covered by no range returns null.
			if (a_value >= entry.m_minThresholdInclusive && a_value < entry.m_maxThresholdExclusive)
			{
				threshold = entry;
				break;
			}
		}
		
		return threshold;
	}
	
	/// <summary>
	/// Gets the heath track data based 
	/// on the tag and the index
	/// </summary>
	public FloatingHealthTrack GetHeathTrack(string a_tagIdentifier, int a_index)
	{
		FloatingHealthData data = GetHealthDataFromTag(a_tagIdentifier);
		
		if (data == null)
		{
			return null;
		}
		
		FloatingHealthTrack entry = null;
		
		if (a_index < 0 || a_index >= data.m_healthTracks.Count)
		{
			return null;
		}
		
		entry = data.m_healthTracks[a_index];
		return entry;
	}
	
	/// <summary>
	/// Gets the FloatingHealthData
	/// based on the tag identifier
	/// </summary>
	protected FloatingHealthData GetHealthDataFromTag(string a_tagIdentifier)
	{
		FloatingHealthData data = null;
		
		// There is no break, so with duplicate tags the last matching entry wins; an unknown tag
		// returns null.
		foreach (FloatingHealthData entry in m_floatingHealthData)
		{
			if (a_tagIdentifier == entry.m_tagName)
			{
				data = entry;
			}
		}
		
		return data;
	}
}
