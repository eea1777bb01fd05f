/*
 * Makes the source object's MoveToBehavior jump to a target point, provided the point lands on a
 * walkable tile of the client's map. The point comes either from a timeline's touch position or
 * from the context's command position. InitializeAction hashes the timeline name once, and
 * RunCommand reads that hash to choose which position source to use.
 */
using Platform.Logging;
using UnityEngine;

public class JumpToPositionAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_jumpTime = 1.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_jumpHeight = 20.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
	protected int m_hashedTimelineID;
    public JumpToPositionAction()
    {
    }
	public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        base.InitializeAction(a_owner, a_parent);

        if (!string.IsNullOrEmpty(m_timelineID) )
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
            // Clearing the name after hashing means a later InitializeAction call skips rehashing,
            // so the stored hash stays the only key.
            m_timelineID = null;
        }
    }

    public override bool RunCommand(GameActionContext a_abilityContext)
    {
        if (a_abilityContext == null) return false;

        if (a_abilityContext.SourceGameObject != null)
        {
            MoveToBehavior m2b = a_abilityContext.SourceGameObject.GetComponentInChildren<MoveToBehavior>();
            if (m2b != null)
            {
                Vector3 snap = Vector3.zero;
                GameTileMap gameTileMap = MonsterClient.Instance.TileMap;

				// A nonzero hash means a timeline was configured, so its touch position is used;
				// otherwise the command position is used.
				if (m_hashedTimelineID != 0)
                {
                    UserInputListenerContextData timelineData = a_abilityContext.GetExtendedDataByType<UserInputListenerContextData>(m_hashedTimelineID);
                    if (timelineData != null)
                    {
                        snap = timelineData.TouchPosition;
                    }
                }
                else
                {
                    CommandPositionData ctxPos = a_abilityContext.GetDataByType<CommandPositionData>(null);
                    if (ctxPos == null) return true;
                    snap = ctxPos.TargetPosition;
                }
                TileCoord snapCoord = gameTileMap.GetCoord(snap);
                if (snapCoord != null && gameTileMap.IsTileWalkable(snapCoord))
                {
                    // JumpTo will 'jump' through the air, but will abort if there's a dynamic collision (like a minion or the player).
                    m2b.JumpTo(snap, m_jumpTime, m_jumpHeight);
                    return true;
                }
            }
        }
        // False is returned when there is no source object, no MoveToBehavior, or the point is off
        // the map or not walkable.
        return false;
    }
}
