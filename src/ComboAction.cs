/*
 * Applies a grid damage pattern in the attack direction taken from the context's attack data.
 * GridPatternBehavior.ApplyPattern receives DoCombo, which takes a tile coordinate, and
 * DropResources as callbacks. DoCombo sends an attack event with fixed damage and flags to each
 * living, valid actor it finds at that coordinate, and reports whether an HQ, combo or turret
 * building was there. The pattern is skipped when the attack carries an eviscerate or fall-down
 * override, unless m_bAlwaysApplyPattern is set.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class ComboAction : KeyFrameAction
{
    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public GameObject patternObject;

    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public float m_fDamageAmount = 1;


    /// <summary>
    /// Passed unchanged to every AttackData built in DoCombo.
    /// </summary>
    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public DamageFlag m_eDamageFlags = DamageFlag.DF_RIGHT | DamageFlag.DF_NONE;

    /// <summary>
    /// When true, the pattern is applied even if the attack data carries an eviscerate or fall-down
    /// override.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bAlwaysApplyPattern = false;

    public override bool RunCommand( GameActionContext a_pContext )
    {
        if (a_pContext == null)
        {
            return true;
        }

        GameObject source = a_pContext.SourceGameObject;
        if (!source )
        {
            return true;
        }

        // DoCombo reads the tile map, so the action stops here when none is loaded.
        if( MonsterClient.Instance.TileMap == null )
        {
            return true;
        }

        CommandAttackData attackData = a_pContext.GetDataByType<CommandAttackData>();
        if (attackData == null)
        {
            return true;
        }

        Direction direction = attackData.GetAttackDirection();
        // An invalid direction ends the action without applying the pattern.
        if (direction == Direction.Invalid)
        {
            GameObject attacker = attackData.GetAttacker();

            //Can't attack anyone who doesn't exist!.
            return true;
        }


        // Example: with no overrides, the pattern is applied; with an eviscerate override alone,
        // it is skipped unless m_bAlwaysApplyPattern is true.
        if ((!attackData.GetEvicerateOverride() && !attackData.GetFallDownOverride()) || m_bAlwaysApplyPattern)
        {
            if (patternObject == null)
            {
                return true;
            }

            GridPatternBehavior.ApplyPattern(attackData.GetSourceAttacker(), source, patternObject, direction, DoCombo, DropResources, 0 );
        }

        return true;
    }

    /// <summary>
    /// Search criteria matching actors tagged human or monster. Being static, it is shared by every
    /// instance.
    /// </summary>
    static GameTileMap.TileMapSearchCriteria ww = (actor) => { return GameTileMap.ActorHasTag(actor, 
                                                                                            Constants.TAG_HUMAN, 
                                                                                            Constants.TAG_MONSTER
                                                                                    ); } ;
    /// <summary>
    /// Returns the type of the last HQ, combo or turret building met at the coordinate, or
    /// AT_Undefined if there is none. Dead actors and actors rejected by IsValidTarget get no
    /// attack but still count toward the building type.
    /// </summary>
    protected virtual ActorType DoCombo(GameObject a_source, GameObject a_patternOrigin, TileCoord a_coord, int a_recursionDepth  )
    {

        // The tile's occupant is added after the tagged actors, unless it is already among them.
        List<GameObject> actors = MonsterClient.Instance.TileMap.FindActors(a_coord, ww);

        GameObject occupant = MonsterClient.Instance.TileMap.GetOccupant(a_coord);
        if (occupant != null && !actors.Contains(occupant))
        {
            actors.Add(occupant);
        }
        ActorType returnType = ActorType.AT_Undefined;

        if (actors.Count > 0)
        {
            foreach (GameObject currentActor in actors)
            {
                // ActorData is looked up in children, so the actor's root object need not carry
                // it.
                ActorData targetData = currentActor.GetComponentInChildren<ActorData>();

                if ( targetData )
                {
                    if ( targetData.IsDead == false )
                    {
                        if (IsValidTarget(currentActor))
                        {
                            AttackData attackData = new AttackData();
                            attackData.SetAttacker(a_patternOrigin);
                            // The source falls back to the pattern origin when none is given.
                            attackData.SetSource(a_source ?? a_patternOrigin);
                            float damage = m_fDamageAmount;
                            attackData.SetDamage(damage);
                            attackData.SetDamageFlags(m_eDamageFlags);
                            // The damage direction runs from the pattern origin to the hit actor,
                            // as computed by the tile map.
                            attackData.SetDamageDirection( MonsterClient.Instance.TileMap.GetDirection(a_patternOrigin.transform.position, currentActor.transform.position) );
                            EventManager.NotifyEvent(currentActor, Events.EVENT_ON_ATTACK, attackData);
                        }
                    }
                    
                    //Determine if we've overkilled anything.
                    if (targetData.m_ActorType == ActorType.AT_HQBuilding)
                    {
                        returnType = ActorType.AT_HQBuilding;
                    }
                    else if (targetData.m_ActorType == ActorType.AT_ComboBuilding)
                    {
                        returnType = ActorType.AT_ComboBuilding;
                    }
                    else if (targetData.m_ActorType == ActorType.AT_TurretBuilding)
                    {
                        returnType = ActorType.AT_TurretBuilding;
                    }
                }
            }//end foreach

          
            
        }



        return returnType;
    }

    public void DropResources(GameObject a_patternOrigin)
    {
        if (a_patternOrigin)
        {
        }
    }

    /// <summary>
    /// Accepts every target here. Subclasses can override it to filter whom DoCombo attacks.
    /// </summary>
    protected virtual bool IsValidTarget(GameObject a_target)
    {
        return true;
    }
}
