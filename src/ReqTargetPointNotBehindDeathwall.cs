/*
 * Requirement that passes when the participant's target point lies on the forward side of the game
 * manager's death wall, or when there is no death wall. Otherwise it needs an effect owner from
 * the participant's EffectEventData and a target location from its TargetingData, and fails when
 * either is missing.
 */
using System;
using UnityEngine;

[Serializable]
public class ReqTargetPointNotBehindDeathwall : Requirement
{
	public ReqTargetPointNotBehindDeathwall() {}
	public ReqTargetPointNotBehindDeathwall( ReqTargetPointNotBehindDeathwall a_copy ) : base( a_copy ) {}
	
	public override Requirement Clone()
	{
		return new ReqTargetPointNotBehindDeathwall( this );
	}

	public override bool TestRequirement( EventParticipant a_participant )
	{
		// deathwall
		GameObject deathwall = MonsterClient.Instance.GameManager.DeathWall;
		// Uses Unity's object truth test, so a destroyed wall also counts as absent and the
		// requirement passes.
		if( false == deathwall )
		{
			return true;
		}

		// answer
		bool answer = false;

		if( null != a_participant )
		{
			// position of effect's owner
			EffectEventData effectEventData = a_participant.GetDataByType< EffectEventData >();
			if( null != effectEventData )
			{
				GameObject objEffectOwner = effectEventData.GetOwner();
				if( objEffectOwner )
				{
					// target point
					TargetingData targetingData = a_participant.GetDataByType< TargetingData >();
					if( null != targetingData )
					{
						// we need a position to consider.
						if( targetingData.TargetLocation.HasValue )
						{
							Vector3 posTarget;
							Vector3? targetLocation = targetingData.TargetLocation;
							if ( targetLocation.HasValue )
							    posTarget = targetingData.TargetLocation.Value;
							else 
								return false;
							
							Vector3 posDiff = posTarget - deathwall.transform.position;
							// Horizontal dot product of the wall-to-target offset with the wall's
							// forward axis, ignoring y. For example, a wall at the origin facing
							// +z and a target at (0,5,3) give 0*0 + 3*1 = 3, so the check passes.
							float dot = posDiff.x * deathwall.transform.forward.x + posDiff.z * deathwall.transform.forward.z;

							// A point exactly on the wall's plane gives 0 and fails.
							if( dot > 0.0f )
							{
								answer = true;
							}
						}
					}
				}
			}

		}

		return answer;
	}
}
