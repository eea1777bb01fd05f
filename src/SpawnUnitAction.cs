/*
 * Spawns units by applying a MonsterEffect that carries the saved SpawnUnitResult through the
 * source object's EffectBehavior. It builds an EventParticipant holding an EffectEventData owned
 * by the source and, when the result asks to spawn from treasure data and the context has
 * CommandTreasureData, a TreasureEventData with the gift reward. A missing context, source or
 * EffectBehavior returns false.
 */
using UnityEngine;

public class SpawnUnitAction : KeyFrameAction
{
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public SpawnUnitResult m_pSpawnUnitResult = new SpawnUnitResult();


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SpawnUnitAction() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            return false;
        }

        GameObject spawner = a_pContext.SourceGameObject;
        if ( spawner == null )
        {
            return false;
        }

        MonsterEffect me = new MonsterEffect();
        EventParticipant spawnResults = new EventParticipant();

        // Without CommandTreasureData the spawn goes ahead with no reward data attached.
        if ( m_pSpawnUnitResult.m_spawnFromTreasureData ) {
            CommandTreasureData treasureData = a_pContext.GetDataByType<CommandTreasureData>();
            if ( treasureData != null ) {
                TreasureEventData ted = new TreasureEventData();
                ted.RewardData = treasureData.GetGiftRewardData();

                spawnResults.AddData( ted );
            }
        }

        // The same saved result object is added to a new effect on each run.
        me.AddResult( m_pSpawnUnitResult );

        EffectBehavior eb = spawner.GetComponentInChildren< EffectBehavior >();
        // This check comes after the effect and participant are built, so a missing EffectBehavior
        // discards them unused.
        if ( !eb ) {
            return false;
        }

        EffectEventData eed = new EffectEventData();
        eed.SetOwner( a_pContext.SourceGameObject );
        spawnResults.AddData( eed );

        eb.ApplyEffect( spawnResults, me, true );

        return true;
    }
}
