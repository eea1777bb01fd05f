/*
 * Holds the pathing settings saved for an actor's MoveToBehavior, including the movement layers it
 * occupies. ToLayer turns a movement layer into a physics layer constant.
 */
using UnityEngine;
using System;


public static class MovementLayer_Ext
{
	public static int ToLayer(this MoveToBehaviorTemplate.MovementLayer a_movementLayer)
	{
		// Only Underground and Aerial get their own layers. Ground, Roller, Invalid and any
		// combined flag value fall to ACTOR_LAYER, since the switch matches exact values only.
		switch (a_movementLayer)
		{
			case MoveToBehaviorTemplate.MovementLayer.Underground:
				return Constants.UNDERGROUND_LAYER;
				
			case MoveToBehaviorTemplate.MovementLayer.Aerial:
				return Constants.AERIAL_LAYER;
				
			default:
				return Constants.ACTOR_LAYER;
		}
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
[AddComponentMenu("Game/Behaviors/MoveToBehaviorTemplate")]
public class MoveToBehaviorTemplate : BehaviorTemplate
{
	[Flags, BitEnum]
	public enum MovementLayer
	{
		/// <summary>
		/// Each member is a single bit, so values can be ORed together.
		/// </summary>
		Invalid 										= 0,
		MoreThanOneLayerType 							= 1 << 0,
		Underground 									= 1 << 1,
		Ground 											= 1 << 2,
		Aerial 											= 1 << 3,
		Roller 											= 1 << 4,
	}

	public float		m_fPathingRadius;
	public float		m_fSlerpSpeed		= 6;
	//Flags to determine valid nodes for pathing
	public NodeFlags 	m_eValidNodes		= NodeFlags.Prohibited | NodeFlags.Ground;
	
	public float 		m_fIndicatorPinRemoveDistance = 20;
	
	//Which layer the monster is on
	public MovementLayer 	m_movementLayer 				= MovementLayer.Ground;
	//Which layer the monster could be on
	public MovementLayer	m_alternateMovementLayer 		= MovementLayer.Ground;

	public override string BehaviorName()
	{
		return "MoveToBehavior";
	}
}
