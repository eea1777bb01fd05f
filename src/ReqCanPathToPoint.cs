/*
 * Tests whether an effect's owner can reach the targeted location, either by navigating or by line
 * of sight, on one movement layer's navigation quad. It reads the owner from the participant's
 * EffectEventData and the destination from its TargetingData. It then picks the quad either from
 * the owner's active movement layer or from the saved m_quadToCheck. Any missing piece yields
 * false, and an owner already at the target yields true without querying the map.
 */
using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqCanPathToPoint : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqCanPathToPoint"/> object using default values.
	/// </summary>
	public ReqCanPathToPoint()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqCanPathToPoint"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqCanPathToPoint(ReqCanPathToPoint a_copy)
		: base(a_copy)
	{
		// The copy takes all three saved settings; a new saved field must be added here too, or
		// Clone will drop it.
		this.m_quadToCheck = a_copy.m_quadToCheck;
		this.m_checkType = a_copy.m_checkType;
        this.m_bUseCurrentQuad = a_copy.m_bUseCurrentQuad;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqCanPathToPoint(this);
	}

	/// <see cref="Requirement.TestRequirement"/>      
	public override bool TestRequirement(EventParticipant a_participant)
	{
		bool result = false;

		if (a_participant != null)
		{
			EffectEventData effectEvent = a_participant.GetDataByType<EffectEventData>();
			if (effectEvent != null)
			{
				GameObject owner = effectEvent.GetOwner();
				if (owner)
				{
					TargetingData targetingData = a_participant.GetDataByType<TargetingData>();
					if (targetingData != null)
					{
						if (targetingData.TargetLocation != null)
						{
							Vector3 sourcePos = owner.transform.position;
							Vector3 destinationPos = (Vector3)targetingData.TargetLocation;
							// Unity's Vector3 equality is approximate, so an owner standing
							// essentially on the target passes here, before any tile-map lookup,
							// even when no map or quad exists.
							if (sourcePos == destinationPos)
							{
								return true;
							}

							GameTileMap gameTileMap = MonsterClient.Instance.TileMap;
							if (gameTileMap)
							{
                                QuadNavTree quadNavTree = null;
                                if (m_bUseCurrentQuad)
                                {
                                    if (!owner)
                                    {
                                        return false;
                                    }

                                    MoveToBehavior moveTo = owner.GetComponent<MoveToBehavior>();
                                    if (!moveTo)
                                    {
                                        return false;
                                    }

                                    // The quad follows whatever layer the owner is moving on right
                                    // now, and the saved m_quadToCheck is ignored on this path.
                                    quadNavTree = gameTileMap.GetQuad(moveTo.ActiveMovementLayer);
                                }
                                else
                                {
                                    quadNavTree = gameTileMap.GetQuad(m_quadToCheck);
                                }

								if (quadNavTree)
								{
									// Any other check type leaves result false.
									if (m_checkType == CanPathToPoint.PathCheckType.CAN_NAVIGATE)
									{
										result = quadNavTree.CanNavigateBetween(sourcePos, destinationPos);
									}
									else if (m_checkType == CanPathToPoint.PathCheckType.LINE_OF_SIGHT)
									{
										result = quadNavTree.IsLineOfSight(sourcePos, destinationPos);
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}


	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public CanPathToPoint.PathCheckType m_checkType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bUseCurrentQuad;

    /// <summary>
    /// Used only when m_bUseCurrentQuad is false; it defaults to the ground layer.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_quadToCheck = MoveToBehaviorTemplate.MovementLayer.Ground;	
}
