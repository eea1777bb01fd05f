/*
 * Saved actor data listing actor types and tag strings for targeting; both lists start empty.
 */
using System.Collections.Generic;

[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class PriorityTargetData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<ActorType>	m_PriorityActorTypes = new List<ActorType>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<string> m_PriorityTags = new List<string>();
	
	public PriorityTargetData()
	{
		
	}
}
