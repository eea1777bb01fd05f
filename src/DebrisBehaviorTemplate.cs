/*
 * Saved settings for DebrisBehavior: the pooled prefab to spawn, whether it stays parented to the
 * owner, and whether detached debris takes the owner's rotation.
 */
using UnityEngine;

/// <summary>
/// Template file for Debris class
/// </summary>
public class DebrisBehaviorTemplate :  BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_DebrisObject;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAttachToParent;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bInheritParentRotation;	

	public override string BehaviorName()
	{
		return "DebrisBehavior";
	}
}
