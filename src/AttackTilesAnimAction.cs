using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

[Serializable]
public class AttackTilesAnimAction : AnimationAction
{
    /// <summary>
    /// The pattern object is passed to GridPatternBehavior, which calls AttackTile for each covered
    /// tile.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public GameObject patternObject;
    /// <summary>
    /// This is an offset added to the owner's facing, not an absolute direction.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public Direction m_attackFacing;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bEviscerateTarget;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bDamagedBasedOnTargetHP;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public DamageFlag m_eDamageFlags = DamageFlag.DF_NONE;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public List<ActorType> m_actorsToDamage = new List<ActorType>();
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public string m_damageMultiplierKey = string.Empty;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public string m_flatDamageKey = string.Empty;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public string m_sTargetHpPercentageDamageKey = string.Empty;

    public AttackTilesAnimAction()
    {

    }

    // Cached message subsystem
    private static readonly string SUBSYSTEM = "AttackTilesAnimAction";

    #region Inherited Methods

    public override void Play(EventParticipant a_participant)
    {
        if( a_participant == null )
        {
            return;
        }

        // Get our Monster animation data from the event participant
        MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if( animationData == null )
        {
            return;
        }
       
        // Get our owner
        GameObject owner = animationData.Owner;
        if ( !owner )
            return;

        // Obtain the Game Tilemap
        if (MonsterClient.Instance.TileMap == null)
        {
            LogAction(LogLevel.Error, "No tile map found in scene!");
            return;
        }

        // Verify that the monster has a pattern attack object
        if ( patternObject == null )
        {
            LogAction(LogLevel.Error, "GameObject " + owner.name + " doesn't have a grid pattern object set on it");
            return;
        }

        GameTileMap tileMap = MonsterClient.Instance.TileMap;
        if (tileMap == null)
        {
            LogAction(LogLevel.Error, "No tile map found in scene!");
            return;
        }

        // Get our monster's own facing
        Direction monsterFacing = tileMap.GetDirection(owner.transform.rotation.eulerAngles.y);

        // Combine that with the direction set in the editor
        Direction attackFacing = (Direction)(((int)m_attackFacing + (int)monsterFacing) % 8);
        
        // Apply pattern for current monster
        GridPatternBehavior.ApplyPattern( owner, owner, patternObject, attackFacing, AttackTile );
    }

    // Damages all actors that are supposed to be damaged by this attack at this tile.
    private ActorType AttackTile(GameObject a_source, GameObject a_patternOrigin, TileCoord a_coord, int a_recursionDepth)
    {
        // Only actors whose type is in m_actorsToDamage are hit; an empty list finds no actors on
        // any tile.
        List<GameObject> actors = MonsterClient.Instance.TileMap.FindActors(a_coord, new GameTileMap.TileMapSearchCriteria( delegate( GameObject actor ) { return GameTileMap.ActorIsType(actor, m_actorsToDamage.ToArray()); }));

        ActorType attackedActorType = ActorType.AT_Undefined;
        if (actors.Count > 0)
        {
            DamageFlag damageFlags;
            KeyValueBehavior sourceActorKvp = KeyValueBehavior.GetKeyValueBehavior(a_source);
            ActorData sourceActorData = a_source.GetComponent<ActorData>();
            foreach (GameObject actor in actors)
            {
                float damage = 0.0f;
                // The flags are reset for each actor because ApplyDamageModification may change
                // them by ref.
                damageFlags = m_eDamageFlags;
                ActorData monsterData = actor.GetComponentInChildren<ActorData>();
                // Dead actors and actors without ActorData are skipped and do not count toward the
                // returned type.
                if( monsterData && !monsterData.IsDead )
                {
                    // Calculate attack damage
                    if( !m_bDamagedBasedOnTargetHP )
                    {
                        if (sourceActorKvp != null && sourceActorData != null)
                        {
                            float targetData = 0.0f;

                            // These are going to be 0.0f if not set
                            float flatDamageVal = sourceActorKvp.GetValueOrZero(m_flatDamageKey);
                            targetData = sourceActorData.TotalAttackValue;

                            // Give the target actor a chance to modify for pattern
                            sourceActorData.ApplyDamageModification(actor, ref targetData, ref damageFlags);

                            // Data pulled from the editor may sometimes be zero, too, and that's okay. Basically,
                            // the way this works is the key value behavior will look for values. So if there's
                            // a key, we just look for it.
                            float dmgMultiplier = sourceActorKvp.GetValueOrZero(m_damageMultiplierKey);
                            // Example: flat 10, multiplier 1.5 and a modified attack of 20 give 10
                            // + 1.5 × 20 = 40. Missing keys read as zero, so both missing gives 0
                            // damage.
                            damage = flatDamageVal + (dmgMultiplier * targetData);
                        }
                    }
                    else
                    {
                        // Check to see if we're damaged based on HP rather than straight damage
                        if( sourceActorKvp != null && sourceActorKvp.IsValidKey( m_sTargetHpPercentageDamageKey ) )
                        {
                            float damageBasedOnMaxHP = sourceActorKvp.GetValueOrZero( m_sTargetHpPercentageDamageKey );
                            float targetActorMaxHP = monsterData.MaxHealth;

                            // The stored value is a percentage of max HP, so 25 on a 400 HP target
                            // gives 100 damage.
                            damage = targetActorMaxHP * ( damageBasedOnMaxHP / 100.0f );                            
                        }                        
                    }

                    // Inform the actor (which conveniently abstracts actor-specific functionality nicely when it comes to
                    // logging and triggering events on damage, etc...
                    AttackData attackData = new AttackData();
                    // Attacker, source and damage direction all use the pattern origin rather than
                    // a_source.
                    attackData.SetAttacker( a_patternOrigin );
                    attackData.SetSource( a_patternOrigin );
                    attackData.SetDamage( damage );
                    attackData.SetDamageFlags( damageFlags );
                    attackData.SetEviscerate( m_bEviscerateTarget );
                    attackData.SetDamageDirection( MonsterClient.Instance.TileMap.GetDirection( a_patternOrigin.transform.position, actor.transform.position ) );
                    EventManager.NotifyEvent( actor, Events.EVENT_ON_ATTACK, new EventData[] { attackData } );

                    // When several actors are hit, the type of the last live actor processed is
                    // returned.
                    attackedActorType = monsterData.m_ActorType;                    
                }
            }
        }

        return attackedActorType;
    }

    #endregion // Inherited Methods
}
