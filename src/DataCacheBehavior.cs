/*
 * Looks up the actor's behavior components once when it enters the world and exposes them through
 * read-only properties. It also builds a map from hashed IDs to child transforms using the
 * template's transform data. Attached objects are tracked too: additions go straight into
 * AttachedObjects, while removals are queued in ObjectReaperList and applied one frame later by a
 * coroutine. When a skin is attached the transform map is rebuilt, and on death every attached
 * object goes back to the pool; both handlers are registered only when EventManager and
 * SkinBehavior are present. OnRemoveFromWorld undoes the registration and drops the cached
 * references and lists.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


/// <summary>
/// Caches commonly used behavior components for each instantiated monster
/// </summary>
public class DataCacheBehavior : BehaviorInstance
{
    /// <summary>
    /// Each field holds the result of GetComponent on this GameObject, so it is null when the
    /// component is absent; callers of the properties must allow for that.
    /// </summary>
    protected AbilityBehavior                       m_abilityBehavior;
    protected AbilityChargeBehavior                 m_abilityChargeBehavior;
    protected AcquireTargetBehavior                 m_targetBehavior;
    protected ActorData                             m_actorData;
    protected AgentBehavior                         m_agentBehavior;
    protected AILogicBehavior                       m_aiLogicBehavior;
    protected AnimationBehavior                     m_animationBehavior;
    protected ApplyAreaEffectsBehavior              m_areaEffectsBehavior;
    protected AttackActionBehavior                  m_attackActionBehavior;
    protected MonsterAnimationEventManager          m_animationEventManager;
    protected CharacterController                   m_characterController;
    protected DamageBehavior                        m_damageBehavior;
    protected DebrisBehavior                        m_debrisBehavior;
    protected DestroyObject                         m_destroyObject;
    protected EffectBehavior                        m_effectBehavior;
    protected ElementBehavior                       m_elementBehavior;
    protected ElementalNodeBehavior                 m_elementalNodeBehavior;
    protected ElementalFodderBehavior               m_elementalFodderBehavior;
    protected EquippedWeaponBehavior                m_equippedWeaponBehavior;
    protected EventManager                          m_eventManager;
    protected GameActionBehavior                    m_gameActionBehavior;
    protected MonsterInputHandler                   m_inputHandler;
    protected KeyValueBehavior                      m_keyValueBehavior;
    protected MonsterLevelingBehavior               m_levelingBehavior;
    protected MoveToBehavior                        m_moveToBehavior;
    protected SkinBehavior                          m_skinBehavior;
    protected MeshSwapBehavior                      m_meshSwapBehavior;
    protected TeamBehavior                          m_teamBehavior;    
    protected Transform                             m_transform;
    /// <summary>
    /// Keys are DJBHash values of template transform IDs and values are transforms found by name;
    /// when an ID repeats, the last entry loaded wins.
    /// </summary>
    protected Dictionary<uint, Transform>           m_transformDictionary = new Dictionary<uint, Transform>();                
    #region Properties
    public AbilityBehavior AbilityBehavior
    {
        get {return m_abilityBehavior;}
    }
    public AbilityChargeBehavior AbilityChargeBehavior
    {
        get { return m_abilityChargeBehavior; }
    }    
    public AcquireTargetBehavior AcquireTargetBehavior
    {
        get {return m_targetBehavior;}
    }
    public ActorData ActorData 
    {
        get {return m_actorData;}
    }
    public AgentBehavior AgentBehavior
    {
        get { return m_agentBehavior; }
    }
    public AILogicBehavior AILogicBehavior
    {
        get {return m_aiLogicBehavior;}
    }
    public AnimationBehavior AnimationBehavior
    {
        get {return m_animationBehavior;}
    }
    public ApplyAreaEffectsBehavior ApplyAreaEffectsBehavior
    {
        get {return m_areaEffectsBehavior;}
    }
    public AttackActionBehavior AttackActionBehavior
    {
        get {return m_attackActionBehavior;}
    }
    public CharacterController CharacterController
    {
        get {return m_characterController;}
    }
    public MonsterAnimationEventManager MonsterAnimationEventManager
    {
        get { return m_animationEventManager;}
    }
    public DamageBehavior DamageBehavior    
    {
        get {return m_damageBehavior;}
    }    
    public DebrisBehavior DebrisBehavior
    {
        get { return m_debrisBehavior; }
    }    
    public DestroyObject DestroyObjectBehavior
    {
        get {return m_destroyObject;}
    }    
    public EffectBehavior EffectBehavior
    {
        get { return m_effectBehavior; }
    }
    public ElementBehavior ElementBehavior
    {
        get { return m_elementBehavior; }
    }   
    public ElementalFodderBehavior ElementalFodderBehavior
    {
        get { return m_elementalFodderBehavior; }
    } 
    public ElementalNodeBehavior ElementalNodeBehavior
    {
        get { return m_elementalNodeBehavior; }
    }
    public EquippedWeaponBehavior EquippedWeaponBehavior
    {
        get { return m_equippedWeaponBehavior; }
    }
    public EventManager EventMgr
    {
        get {return m_eventManager;}
    }
    public GameActionBehavior GameActionBehavior
    {
        get { return m_gameActionBehavior; }
    }
    public MonsterInputHandler InputHandler
    {
        get {return m_inputHandler;}
    }
    public KeyValueBehavior KeyValueBehavior
    {
        get { return m_keyValueBehavior; }
    }    
    public MonsterLevelingBehavior MonsterLevelingBehavior
    {
        get { return m_levelingBehavior; }
    }
    public MoveToBehavior MoveBehavior
    {
        get { return m_moveToBehavior; }
    }
    public MeshSwapBehavior MeshSwapBehavior
    {
        get { return m_meshSwapBehavior; }
    }
    public SkinBehavior SkinBhvr
    {
        get { return m_skinBehavior; }
    }
    public TeamBehavior TeamBehavior
    {
        get { return m_teamBehavior; }
    }
    public Transform Transform 
    {
        get {return m_transform;}
    }

    /// <summary>
    /// Becomes true at the end of OnAddToWorld and is not reset by OnRemoveFromWorld.
    /// </summary>
    public bool Initialized
    {
        get;
        private set;
    }

    /// <summary>
    /// Created empty in OnAddToWorld and set to null in OnRemoveFromWorld; while it is null, the
    /// attached-object methods do nothing.
    /// </summary>
    public List<GameObject> AttachedObjects
    {
        get;
        set;
    }

    /// <summary>
    /// Objects waiting to be taken out of AttachedObjects by ClearRepearList; only
    /// RemoveAttachedObject fills it.
    /// </summary>
    public List<GameObject> ObjectReaperList
    {
        get;
        set;
    }

    #endregion

    
    /// <summary>
    /// Grab the components on the object
    /// </summary>
    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        m_abilityBehavior = gameObject.GetComponent<AbilityBehavior>();
        m_abilityChargeBehavior = gameObject.GetComponent<AbilityChargeBehavior>();        
        m_targetBehavior = gameObject.GetComponent<AcquireTargetBehavior>();        
        m_actorData = gameObject.GetComponent<ActorData>();
        m_agentBehavior = gameObject.GetComponent<AgentBehavior>();
        m_aiLogicBehavior = gameObject.GetComponent<AILogicBehavior>();        
        m_animationBehavior = gameObject.GetComponent<AnimationBehavior>();
        m_animationEventManager = gameObject.GetComponent<MonsterAnimationEventManager>();
        m_areaEffectsBehavior = gameObject.GetComponent<ApplyAreaEffectsBehavior>();
        m_attackActionBehavior = gameObject.GetComponent<AttackActionBehavior>();
        m_characterController = gameObject.GetComponent<CharacterController>();                
        m_damageBehavior = gameObject.GetComponent<DamageBehavior>();
        m_debrisBehavior = gameObject.GetComponent<DebrisBehavior>();        
        m_destroyObject = gameObject.GetComponent<DestroyObject>();
        m_effectBehavior = gameObject.GetComponent<EffectBehavior>();
        m_elementBehavior = gameObject.GetComponent<ElementBehavior>();
        m_elementalNodeBehavior = gameObject.GetComponent<ElementalNodeBehavior>();
        m_elementalFodderBehavior = gameObject.GetComponent<ElementalFodderBehavior>();
        m_equippedWeaponBehavior = gameObject.GetComponent<EquippedWeaponBehavior>();
        m_eventManager = gameObject.GetComponent<EventManager>();        
        m_gameActionBehavior = gameObject.GetComponent<GameActionBehavior>();
        m_inputHandler = gameObject.GetComponent<MonsterInputHandler>();        
        m_keyValueBehavior = gameObject.GetComponent<KeyValueBehavior>();
        m_levelingBehavior = gameObject.GetComponent<MonsterLevelingBehavior>();
        m_moveToBehavior = gameObject.GetComponent<MoveToBehavior>();
        m_skinBehavior = gameObject.GetComponent<SkinBehavior>();
        m_meshSwapBehavior = gameObject.GetComponent<MeshSwapBehavior>();
        m_teamBehavior = gameObject.GetComponent<TeamBehavior>();
        m_transform = gameObject.transform;

        // Must follow the GetComponent calls above, because registration tests m_eventManager and
        // m_skinBehavior and skips both events when either is missing.
        RegisterForEvents();
        // Objects tagged as monsters skip the first transform load, so their map stays empty until
        // a skin-attached event, if one is registered, runs LoadTransformData.
        if (! gameObject.CompareTag(Constants.TAG_MONSTER))
            LoadTransformData();

        // AddAttachedObject ignores calls made before this point, including any from handlers of
        // the transforms-loaded event.
        AttachedObjects = new List<GameObject>();
        ObjectReaperList = new List<GameObject>();

        Initialized = true;
    }


    public override void OnRemoveFromWorld() {
        base.OnRemoveFromWorld();

        // Runs before the component references are cleared, because UnregisterEvents needs
        // m_eventManager and m_skinBehavior to decide what to remove.
        UnregisterEvents();

        m_transformDictionary.Clear();

        if (AttachedObjects != null) {
            AttachedObjects.Clear();
            AttachedObjects = null;
        }

        // A pending ClearRepearList coroutine finds this list null and does nothing.
        if (ObjectReaperList != null) {
            ObjectReaperList.Clear();
            ObjectReaperList = null;
        }

        m_abilityBehavior = null;
        m_abilityChargeBehavior = null;
        m_actorData = null;
        m_agentBehavior = null;
        m_aiLogicBehavior = null;
        m_animationBehavior = null;
        m_animationEventManager = null;
        m_areaEffectsBehavior = null;
        m_attackActionBehavior = null;
        m_damageBehavior = null;
        m_debrisBehavior = null;
        m_destroyObject = null;
        m_effectBehavior = null;
        m_elementBehavior = null;
        m_elementalNodeBehavior = null;
        m_elementalFodderBehavior = null;
        m_equippedWeaponBehavior = null;
        m_eventManager = null;
        m_gameActionBehavior = null;
        m_inputHandler = null;
        m_keyValueBehavior = null;
        m_levelingBehavior = null;
        m_moveToBehavior = null;
        m_skinBehavior = null;
        m_targetBehavior = null;
        m_meshSwapBehavior = null;
    }

    /// <summary>
    /// Due to possible changes in the enumeration set we clear it in a corRoutine
    /// to spread the load, fix some anim disappearance issues, FB-8146
    /// </summary>
    /// <returns>The repear list.</returns>
    IEnumerator ClearRepearList(){
        // Waits one frame, so removals requested in the current frame, including any made while
        // another method is looping over AttachedObjects with foreach, are applied afterwards;
        // changing a List during foreach throws InvalidOperationException.
        yield return null;
        if (ObjectReaperList != null && ObjectReaperList.Count>0){
            // A duplicate entry does no harm, because the second Remove finds nothing.
            for(int i=0;i<ObjectReaperList.Count;i++){
                AttachedObjects.Remove(ObjectReaperList[i]);
            }
            ObjectReaperList.Clear();
        }

    }

    /// <summary>
    /// Gets the transform.
    /// </summary>
    /// <returns>The transform to return.</returns>
    /// <param name="a_sTransformID">Transformation name.</param>
    public Transform GetTransform(string a_sTransformID)
    {
        // Null or empty IDs return null without hashing; otherwise the string is hashed with the
        // same DJBHash used to build the map, so GetTransform("Muzzle") finds the entry loaded for
        // ID "Muzzle".
        if (string.IsNullOrEmpty(a_sTransformID)) return null;
        return GetTransform(HashAlgorithms.DJBHash(a_sTransformID));
    }

    /// <summary>
    /// Gets the transform.
    /// </summary>
    /// <returns>The transform to return.</returns>
    /// <param name="a_nTransformID">Transformation name identifier.</param>
    public Transform GetTransform(uint a_nTransformID)
    {
        Transform transform = null;
        // TryGetValue leaves transform null when the key is absent, so an unknown ID returns null
        // instead of throwing.
        m_transformDictionary.TryGetValue(a_nTransformID, out transform);        
        return transform;
    }

    /// <summary>
    /// Inefficiently loads transform data for transform lookup.
    /// </summary>
    protected void LoadTransformData() 
    {
        DataCacheBehaviorTemplate template = m_pTemplate as DataCacheBehaviorTemplate;
        // With no template or an empty list the map is left as it is, but the transforms-loaded
        // event below is still sent.
        if (template != null && template.TransformDataList.Count > 0)
        {
            foreach (DataCacheTransformData data in template.TransformDataList)
            {
                // look for the transform with the specified name
                Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
                Transform transform = null;
                int transformsCount = transforms.Length;
                // Searches every transform, inactive ones and the root included; the first name
                // match in the returned order wins.
                for (int i=0; i<transformsCount; i++)
                {
                    if (transforms[i].name == data.m_sTransformName)
                    {
                        transform = transforms[i];
                        break;
                    }
                }

                // if we couldn't find a matching transform, use the game object transform                
                if (transform == null) transform = gameObject.transform;

                // cache it                
                uint nameID = HashAlgorithms.DJBHash(data.m_sTransformID);                
                // The indexer overwrites any earlier value, so a reload replaces entries instead
                // of adding to them. Example: ID "Muzzle" with name "Hand_R" stores
                // DJBHash("Muzzle") mapped to the child named Hand_R, or to the root when no child
                // has that name.
                m_transformDictionary[nameID] = transform;
            }
        }
        // Sent on every call, including reloads caused by a skin being attached.
        EventManager.NotifyEvent(gameObject, Events.EVENT_ON_TRANSFORMS_LOADED);
    }    

    /// <summary>
    /// Releases and reloads the transform data.
    /// </summary>  
    protected void OnSkinAttached(EventParticipant a_participant, Events a_event)
    {
        // Existing keys are overwritten rather than cleared first, so each template ID points into
        // the hierarchy as it is now.
        LoadTransformData();
    }
    
    protected void OnActorDeath(EventParticipant a_participant, Events a_event)
    {
        // Returns every attached object to the pool when the actor dies.
        RemoveAndReturnAllAttachedObjects();
    }
    
    protected void RegisterForEvents()
    {
        // With no EventManager nothing is registered; with no SkinBehavior neither handler is
        // registered, so death does not return attached objects automatically.
        if (!m_eventManager) return;
        if (m_skinBehavior)
        {
            m_eventManager.RegisterForEvent(Events.EVENT_ON_SKIN_ATTACHED, new EventManager.EventHandler(OnSkinAttached));
            m_eventManager.RegisterForEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnActorDeath));
        }
            
    }
    
    protected void UnregisterEvents()
    {
        // Uses the same conditions as RegisterForEvents, so it only removes handlers that were
        // added.
        if (!m_eventManager) return;
        if (m_skinBehavior)
        {
            m_eventManager.UnregisterEvent(Events.EVENT_ON_SKIN_ATTACHED, new EventManager.EventHandler(OnSkinAttached));
            m_eventManager.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnActorDeath));
        }
        
    }

    #region Attached Object Methods
    public void AddAttachedObject(GameObject a_object) {
        // Null or destroyed objects, duplicates, and calls made while the list is null are
        // ignored.
        if (a_object && AttachedObjects != null && !AttachedObjects.Contains(a_object)) {
            AttachedObjects.Add(a_object);
        }
    }

    public void RemoveAttachedObject(GameObject a_object) {
        if (AttachedObjects != null && AttachedObjects.Contains(a_object)) {
            // The object stays in AttachedObjects until the coroutine runs in the next frame; only
            // the first queued object starts the coroutine, and later removals in the same frame
            // join that batch.
            ObjectReaperList.Add(a_object);
            if (ObjectReaperList.Count == 1)
            {
                StartCoroutine(ClearRepearList());
            }
        }
    }

    public void RemoveAndReturnAllAttachedObjects() {
        if (AttachedObjects != null && AttachedObjects.Count > 0)
        {
            // Each object is handed to the pool while the list is iterated; the list is cleared
            // only after the loop ends.
            foreach (GameObject obj in AttachedObjects)
            {
                MonsterClient.Instance.PoolManager.ReturnObject(obj);
            }
            AttachedObjects.Clear();
        }
    }

    public void ReturnAttachedObject(GameObject a_object)
    {
        // Returns the object to the pool only if it is tracked, but leaves it in AttachedObjects;
        // it is removed only when RemoveAttachedObject is called for it, as OnObjectReturnedToPool
        // does.
        if (AttachedObjects != null && AttachedObjects.Count > 0 && AttachedObjects.Contains(a_object))
        {
            MonsterClient.Instance.PoolManager.ReturnObject(a_object);            
        }
    }

    public void ReturnAttachedObject(int a_templateId)
    {
        if (AttachedObjects != null && AttachedObjects.Count > 0 && a_templateId > 0)
        {
            // Matches are collected first and returned in a second loop, so AttachedObjects is not
            // being enumerated while objects go back to the pool; a zero or negative id returns
            // nothing.
            List<GameObject> toReturn = new List<GameObject>();
            foreach(GameObject obj in AttachedObjects) {
                if(obj) {
                    TemplateID id = obj.GetComponent<TemplateID>();
                    // Null entries are skipped, and ids are compared through TemplateID's int
                    // conversion.
                    if(id != null && (int)id == a_templateId) {
                        toReturn.Add(obj);
                    }
                }
            }
            foreach (GameObject obj in toReturn)
            {
                ReturnAttachedObject(obj);
            }
        }
    }

    protected void OnObjectReturnedToPool(GameObject a_object)
    {
        // Goes through the deferred removal, so the object leaves AttachedObjects one frame later.
        RemoveAttachedObject(a_object);
    }

    #endregion
}
