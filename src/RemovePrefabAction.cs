/*
 * Removes a previously spawned effect. The instance stored in the context under a timeline id goes
 * back to the pool, and an attached object matching the effect prefab's template is returned
 * through the owner's data cache. InitializeAction precomputes the hashed id and template id that
 * RunCommand relies on.
 */
using UnityEngine;

public class RemovePrefabAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_effectPrefab;

    protected int m_hashedTimelineID;
    protected int m_iCoreTemplateId;

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        // The string is hashed once and then cleared, so a repeat InitializeAction keeps the
        // earlier hash instead of rehashing.
        if (!string.IsNullOrEmpty(m_timelineID))
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
            m_timelineID = null;
        }

        if (m_effectPrefab)
        {
            TemplateID templateID = m_effectPrefab.GetComponent<TemplateID>();
            if (templateID != null)
            {
                m_iCoreTemplateId = (int)templateID;
            }
        }
    }

    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
            return true;

        // A zero hash means no timeline id was configured, so this step is skipped.
        if (m_hashedTimelineID != 0)
        {
            GameObjectContextData effectObjData = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
            if (effectObjData != null)
            {
                GameObject effectObject = effectObjData.GameObject;
                if (effectObject)
                {
                    MonsterClient.Instance.PoolManager.ReturnObject(effectObject);
                }
            }
        }

        // Requires a positive template id, which is only set when the prefab carries a TemplateID
        // component.
        if (m_effectPrefab != null && m_iCoreTemplateId > 0)
        {
            GameObject owner = a_pContext.SourceGameObject;
            if (owner)
            {
                DataCacheBehavior dataCache = owner.GetComponent<DataCacheBehavior>();
                if (dataCache)
                {
                    dataCache.ReturnAttachedObject(m_iCoreTemplateId);
                }
            }
        }

        return true;
    }
}
