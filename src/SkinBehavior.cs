using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Attaches a tiered skin once the core object is ready, and flickers its renderers to a swap
/// material while an elemental effect runs.
/// </summary>
public class SkinBehavior : BehaviorInstance
{
    //-----------------------------------------------------------------------------
    // Public methods    
    //-----------------------------------------------------------------------------
    public GameObject SkinObject
    {
        get { return m_skinObject; }
    }

    //-----------------------------------------------------------------------------
    // AddToWorld
    //-----------------------------------------------------------------------------
    public override void OnAddToWorld()
    {
        base.OnAddToWorld();

        m_skinBehTemplate = m_pTemplate as SkinBehaviorTemplate;

        m_sectorConstants = MonsterClient.Instance.SectorConstants;

        // Register for death event
        EventManager eventManager = gameObject.GetComponentInChildren<EventManager>();
        if (eventManager)
            eventManager.RegisterForEvent(Events.EVENT_DEATH, OnObjectDeath);

        // Attach after we know the core transform is ready
        CoreObject.QueueCoreObjectReady(m_pCoreObject.m_globalID, OnCoreObjectReady);
    }

    //-----------------------------------------------------------------------------
    // RemoveFromWorld           
    //-----------------------------------------------------------------------------
    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();

        // Unregister from death event
        EventManager eventManager = gameObject.GetComponentInChildren<EventManager>();
        if (eventManager)
            eventManager.UnregisterEvent(Events.EVENT_DEATH, OnObjectDeath);

        // Get rid of skin object
        if (m_skinObject != null)
            GameObject.Destroy(m_skinObject);
    }

    //-----------------------------------------------------------------------------
    // OnObjectDeath
    //-----------------------------------------------------------------------------
    public void OnObjectDeath(EventParticipant _participant, Events _event)
    {
        if (m_bSkinSwapped)
        {
            // Stops any flicker in progress and restores the default material so a dead monster
            // does not stay swapped.
            StopAllCoroutines();
            UpdateRenderers(m_defaultMaterial);
        }
    }

    //-----------------------------------------------------------------------------
    // OnCoreObjectReady
    //-----------------------------------------------------------------------------
    public void OnCoreObjectReady(ulong objectID)
    {
        SkinBehaviorTemplate skinBehTemplate = m_pTemplate as SkinBehaviorTemplate;

        //If we have a skin TID that we need to add
        if (skinBehTemplate != null)
        {
            // Default to level 1 monster, unless we have the max level behavior template
            int monsterLevel = 1;
            MonsterLevelingBehaviorTemplate levelingTemplate = gameObject.GetComponent<MonsterLevelingBehaviorTemplate>();
            if (levelingTemplate != null)
                monsterLevel = levelingTemplate.m_monsterDefaultLevel;

            // Get tier corresponding to equipment level or tier
            // If the tier does not exist, we default to skin tier's id of tier one
            int skinTID = skinBehTemplate.GetSkinTierID(monsterLevel);

            //Instantiate the skin.  We don't need to keep track of any other client data.
            m_skinObject = CoreObjectFactory.Instance().InstantiateByID(skinTID);
            if (m_skinObject == null)
                return;
            
            m_skinObject.transform.parent = gameObject.transform;
            m_skinObject.transform.localPosition = Vector3.zero;

            // Get swap and max swap material from a per monster template, since
            // data is no longer registered on the constants file for bigger scale
            // support

            // Get the current rank of the monster and set swap mats accordingly
            ElementBehavior element = gameObject.GetComponent<ElementBehavior>();
            // Assumes an ElementBehavior and equipment data exist; if either is missing this
            // throws before the skin is finished.
            EquipmentDataInstance equipmentData = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(element.Element.m_EquipmentName);
            // Rank 6 picks the max-level swap material.
            m_swapMaterial = skinBehTemplate.GetTierSwapMaterial(equipmentData.CurrentRank == 6);
            
            InitializeMaterialSwap();
            EventManager.NotifyEvent(gameObject, Events.EVENT_ON_SKIN_ATTACHED);
            m_skinObject.SendMessage("OnSkinAttached", SendMessageOptions.DontRequireReceiver);
        }
    }

    //-----------------------------------------------------------------------------
    // InitializeMaterialSwap
    // 
    // Initialize material swapping variables
    //-----------------------------------------------------------------------------
    private void InitializeMaterialSwap()
    {
        if (m_swapMaterial == null)
            return;

        // Populate skinned mesh renderers
        m_renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (m_renderers.Length != 0)
        {
            m_defaultMaterial = m_renderers[0].material;
        }
        m_defaultMaterials = new Material[m_renderers.Length];
        for (int i = 0; i < m_renderers.Length; i++)
            m_defaultMaterials[i] = m_renderers[i].material;
    }

    //-----------------------------------------------------------------------------
    // OnElementalBegin
    //
    // To be called once an elemental effect has been applied
    //-----------------------------------------------------------------------------
    public void OnElementalBegin(float effectTotalTime)
    {
        if (m_swapMaterial == null)
            return;

        // Repeated calls start overlapping coroutines; they are only stopped together by
        // OnElementalEnd or death.
        StartCoroutine(StartMaterialSwap(effectTotalTime));
    }

    //-----------------------------------------------------------------------------
    // OnElementalEnd
    //
    // To be called once an elemental effect has been terminated
    //-----------------------------------------------------------------------------
    public void OnElementalEnd()
    {
        if (m_bSkinSwapped)
        {
            StopAllCoroutines();
            UpdateRenderers(m_defaultMaterial);
        }
    }

    //-----------------------------------------------------------------------------
    // StartMaterialSwap
    //-----------------------------------------------------------------------------
    private IEnumerator StartMaterialSwap(float totalTime)
    {
        if (totalTime <= 0.0f)
            yield break;

        float timeLeft = totalTime;
        
        // First wait 
        float longWait = totalTime - m_sectorConstants.m_monsterMaterialSwapFlickerStart;
        // Effects shorter than the flicker-start time get no swap at all.
        if (longWait < 0.0f)
            yield break;

        m_bSkinSwapped = true;
        UpdateRenderers(m_swapMaterial);
        yield return new WaitForSeconds(longWait);
        UpdateRenderers(m_defaultMaterial);

        // Short flicker time
        yield return new WaitForSeconds(m_sectorConstants.m_monsterMaterialSwapDefaultFlickerTime);

        // Continue to decrement remaining time
        timeLeft -= longWait + m_sectorConstants.m_monsterMaterialSwapDefaultFlickerTime;
        
        // Start material swapping loop
        float waitTime = m_sectorConstants.m_monsterMaterialSwapFirstWaitTime;    
        // Each pass shows the swap material for waitTime and then the default for the flicker
        // time; waitTime is multiplied after each pass, so with a multiplier under 1 the flashes
        // speed up toward the end.
        while (timeLeft > 0.0f)
        {
            UpdateRenderers(m_swapMaterial);
            yield return new WaitForSeconds(waitTime);
            UpdateRenderers(m_defaultMaterial);
            timeLeft -= waitTime + m_sectorConstants.m_monsterMaterialSwapDefaultFlickerTime;

            // Do not wait if we are close to end
            if (timeLeft > 0.0f)
            {
                yield return new WaitForSeconds(m_sectorConstants.m_monsterMaterialSwapDefaultFlickerTime);
                waitTime *= m_sectorConstants.m_monsterMaterialSwapWaitMultiplier;
            }
        }

        // Not reached when the coroutine is stopped; OnElementalEnd and OnObjectDeath restore
        // materials themselves.
        m_bSkinSwapped = false;
    }

    //-----------------------------------------------------------------------------
    // UpdateRenderers
    //-----------------------------------------------------------------------------
    private void UpdateRenderers(Material material)
    {
        // m_renderers is set only when a swap material exists, and this is only called on those
        // paths.
        for (int i = 0; i < m_renderers.Length; i++)
        {
            m_renderers[i].material = (material == m_defaultMaterial && m_defaultMaterials != null) ? m_defaultMaterials[i] : material;
        }
    }

    //-----------------------------------------------------------------------------
    // Private members
    //-----------------------------------------------------------------------------
    protected SkinBehaviorTemplate m_skinBehTemplate;
    protected GameObject m_skinObject;            
    protected Material m_defaultMaterial;                            // Material to be used as default
    private Material[] m_defaultMaterials;                           // Default material of each renderer
    protected SkinnedMeshRenderer[] m_renderers;   // The mesh renderers
    protected SectorConstants m_sectorConstants;
	// Material swapping variables
    protected Material m_swapMaterial;             // Material to swap
	protected bool m_bSkinSwapped;
}
