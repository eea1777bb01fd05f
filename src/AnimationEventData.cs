/*
 * ConditionalAnimEvent pairs an object name with a GameObject, and AnimationEventData adds a
 * settable owner GameObject to EventData.
 */
using System;

[Serializable]
public class ConditionalAnimEvent
{
    public string objectName;
    public UnityEngine.GameObject animEvent;
}

public class AnimationEventData : EventData
{
	protected UnityEngine.GameObject m_owner;

	public UnityEngine.GameObject Owner
	{
		get{ return m_owner; }
		set{ m_owner = value; }
	}
};
