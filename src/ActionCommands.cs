/*
 * Defines the data objects that key frame actions pass around, a block that forwards calls to a
 * list of key frame actions, and holders for per-context state. Each CommandActionData subclass is
 * a plain carrier of getters and setters. It is tied to one KeyFrameAction through SetOwner and
 * checked with IsOwner. ActionCommandBlock keeps a SerializedList of KeyFrameAction and forwards
 * duration, initialization, execution and stop calls to each entry in list order; execution is
 * skipped when the source is absent. The ExtendedContextData subclasses hold state for a
 * GameActionContext and reach it through a weak reference. Those that hold references or
 * subscriptions drop them in Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region CommandDataClasses

[PropertyFlags( PropertyFlags.PF_TRANSMIT )]
[Serializable]
public class CommandActionData
{
    /// <summary>
    /// Null until SetOwner is called, so a fresh instance matches only a null argument in IsOwner.
    /// </summary>
    protected KeyFrameAction m_pOwner = null;

    public CommandActionData()
    {
    }

    public void SetOwner( KeyFrameAction a_pOwner )
    {
        m_pOwner = a_pOwner;
    }

    /// <summary>
    /// A null argument matches any data, so callers can ask without an action in hand. Otherwise
    /// the test is reference equality with the action given to SetOwner.
    /// </summary>
    public virtual bool IsOwner( KeyFrameAction a_pOwner )
    {
        return (a_pOwner == null) || (m_pOwner == a_pOwner);
    }

    public virtual void OnComplete()
    {
    }

    public virtual string GetDebugInfo() 
    {
        return "NONE";
    }

    public virtual void CleanUp(GameActionContext a_pContext)
    {
    }
}

[PropertyFlags( PropertyFlags.PF_TRANSMIT )]
[Serializable]
public class CommandTargetData : CommandActionData
{
    /// <summary>
    /// Starts as an empty list. The list constructor and SetList store the caller's list itself,
    /// not a copy, so later AddTargetObject calls append to that same caller-owned list.
    /// </summary>
    protected List<GameObject> m_targets = new List<GameObject>();

    public CommandTargetData()
    {
    }

    public CommandTargetData( List<GameObject> a_pTargetList )
    {
        m_targets = a_pTargetList;
    }

    /// <summary>
    /// Null objects are dropped here, so the list only gains entries that were non-null when they
    /// were added.
    /// </summary>
    public void AddTargetObject( GameObject a_pObject )
    {
        if( a_pObject == null )
        {
            return;
        }

        m_targets.Add( a_pObject );
    }

    /// <summary>
    /// Scans targets in order and returns the position of the first one whose child CoreObject has
    /// the given global ID. An empty list and a missing ID both give Vector3.zero, so a target
    /// standing at the origin cannot be told apart from "not found". Example: with targets whose
    /// IDs are 5 and 9 and a request for 9, the second target's position is returned.
    /// </summary>
    public Vector3 GetTargetPosition(ulong a_objId)
    {
        if (m_targets.Count == 0)
        {
            return Vector3.zero;
        }

        foreach( GameObject targetGO in m_targets )
        {
            CoreObject coreTarget = targetGO.GetComponentInChildren<CoreObject>();
            if (coreTarget != null && coreTarget.m_globalID == a_objId)
            {
                return targetGO.transform.position;
            }
        }
        
        return Vector3.zero;
    }

    public void SetList( List<GameObject> a_pTargetList )
    {
        m_targets = a_pTargetList;
    }

    public List<GameObject> GetTargets()
    {
        return m_targets;
    }
}

[Serializable]
public class CommandPositionData : CommandActionData
{
    /// <summary>
    /// Only the two positions carry the transmit flag. TargetTransform and
    /// UsePlayerPosForAttackDirection below do not.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_TRANSMIT )]
    private Vector3 m_vTargetPos = Vector3.zero;
    [PropertyFlags( PropertyFlags.PF_TRANSMIT )]
    private Vector3 m_vPlayerPos = Vector3.zero;

    public CommandPositionData()
    {
    }

    public Vector3 TargetPosition
    {
        get { return m_vTargetPos; }
        set { m_vTargetPos = value; }
    }

    public Vector3 PlayerPosition
    {
        get { return m_vPlayerPos; }
        set { m_vPlayerPos = value; }
    }

    public Transform TargetTransform
    {
        get;
        set;
    }

    public bool UsePlayerPosForAttackDirection
    {
        get;
        set;
    }
}

[Serializable]
public class CommandAttackData : CommandActionData
{
    protected GameObject m_attacker;
    protected GameObject m_sourceAttacker;
    protected bool       m_fallDownOverride;
    protected bool       m_evicerateOverride;
    protected Direction  m_attackDirection;
    /// <summary>
    /// Nullable so that "never set" (null) differs from a real position at the origin. The setters
    /// below wrap a value, and nothing in this class sets the field back to null.
    /// </summary>
    protected Vector3?    m_vAttackSourcePosition;
    protected Vector3?    m_vAttackerSourcePosition;

    public CommandAttackData()
    {
    }

    public GameObject GetAttacker()
    {
        return m_attacker;
    }

    public GameObject GetSourceAttacker()
    {
        return m_sourceAttacker;
    }
    
    public bool GetFallDownOverride()
    {
        return m_fallDownOverride;
    }
    
    public bool GetEvicerateOverride()
    {
        return m_evicerateOverride;
    }
    
    public Direction GetAttackDirection()
    {
        return m_attackDirection;
    }
    
    public Vector3? GetAttackSourcePosition()
    {
        return m_vAttackSourcePosition;
    }
    
    public Vector3? GetAttackerSourcePosition()
    {
        return m_vAttackerSourcePosition;
    }

    public void SetAttacker( GameObject a_attacker )
    {
        m_attacker = a_attacker;
    }

    public void SetSourceAttacker( GameObject a_sourceAttacker )
    {
        m_sourceAttacker = a_sourceAttacker;
    }

    public void SetFallDownOverride( bool a_fallDown )
    {
        m_fallDownOverride = a_fallDown;
    }
    
    public void SetEvicerateOverride( bool a_evicerate )
    {
        m_evicerateOverride = a_evicerate;
    }
    
    public void SetAttackDirection( Direction a_direction )
    {
        m_attackDirection = a_direction;
    }
    
    public void SetAttackSourcePosition(Vector3 a_vPosition)
    {
        m_vAttackSourcePosition = new Vector3?(a_vPosition);
    }
    
    public void SetAttackerSourcePosition(Vector3 a_vPosition)
    {
        m_vAttackerSourcePosition = new Vector3?(a_vPosition);
    }
}

[PropertyFlags( PropertyFlags.PF_TRANSMIT )]
[Serializable]
public class CommandConditionalData : CommandActionData
{
    /// <summary>
    /// Defaults to false until SetPassed is called.
    /// </summary>
    protected bool m_bPassed;

    public CommandConditionalData()
    {
    }

    public void SetPassed( bool a_bPassed )
    {
        m_bPassed = a_bPassed;
    }

    public bool IsPassed()
    {
        return m_bPassed;
    }
}

[Serializable]
public class CommandDeathData : CommandActionData
{
    private GameObject   m_killer;
    private GameObject   m_attackSource;
    private bool         m_fallDownOverride;
    private bool         m_eviscerateOverride;

    public CommandDeathData()
    {
    }

    public GameObject GetKiller()
    {
        return m_killer;
    }

    public GameObject GetSource()
    {
        return m_attackSource;
    }
    
    public bool GetFallDownOverride()
    {
        return m_fallDownOverride;
    }
    
    public bool GetEviscerateOverride()
    {
        return m_eviscerateOverride;
    }

    public void SetKiller( GameObject a_killer )
    {
        m_killer = a_killer;
    }

    public void SetSource( GameObject a_attackSource )
    {
        m_attackSource = a_attackSource;
    }

    public void SetFallDownOverride( bool a_fallDown )
    {
        m_fallDownOverride = a_fallDown;
    }
    
    public void SetEviscerateOverride( bool a_eviscerate )
    {
        m_eviscerateOverride = a_eviscerate;
    }
}

[PropertyFlags( PropertyFlags.PF_TRANSMIT )]
[Serializable]
public class CommandTreasureData : CommandActionData
{
    protected GiftManager.GiftRewardData m_giftRewardData;

    public CommandTreasureData( GiftManager.GiftRewardData a_data )
    {
        m_giftRewardData = a_data;
    }

    public void SetGiftRewardData(GiftManager.GiftRewardData a_data)
    {
        m_giftRewardData = a_data;
    }

    public GiftManager.GiftRewardData GetGiftRewardData()
    {
        return m_giftRewardData;
    }
}

#endregion CommandDataClasses

#region CommandClasses

/// <summary>
/// Treats a list of key frame actions as one unit. Each method walks m_commandList in stored order
/// and forwards to every action.
/// </summary>
[Serializable]
public class ActionCommandBlock
{
    [PropertyFlags( PropertyFlags.PF_TRANSMIT | PropertyFlags.PF_SAVE )]
    public SerializedList m_commandList = new SerializedList( typeof( KeyFrameAction ) );

    /// <summary>
    /// After deserialization, this restores the element type of the list and loads its contents
    /// before the other methods iterate it.
    /// </summary>
    public void OnPostLoad()
    {
        m_commandList.SetListType( typeof( KeyFrameAction ) );
        m_commandList.LoadList();
    }

    /// <summary>
    /// Durations add up in sequence rather than overlapping. For example, actions of 0.5 and 1.2
    /// give 1.7, and an empty list gives 0.
    /// </summary>
    public virtual float GetDuration( GameActionContext a_pContext )
    {
        float fDuration = 0.0f;
        foreach(KeyFrameAction kfAction in m_commandList)
        {
            fDuration += kfAction.GetDuration( a_pContext );
        }

        return fDuration;
    }

    public SerializedList GetCommandList()
    {
        return m_commandList;
    }

    public virtual void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        foreach( KeyFrameAction action in m_commandList )
        {
            action.InitializeAction( a_owner, a_parent );
        }
    }

    /// <summary>
    /// Returns true on both paths. A missing source, tested with Unity's object truthiness, skips
    /// every action. Otherwise each action runs with only the context passed on.
    /// </summary>
    public bool ExecuteCommands( GameActionContext a_pContext, GameAction a_pAction, CoreObject a_pSource )
    {
        if (!a_pSource)
        {
            return true;
        }

        foreach (KeyFrameAction kfAction in m_commandList)
        {
            kfAction.RunCommand( a_pContext );
        }
        return true;
    }

    public virtual void Stop(GameActionContext a_pContext)
    {
        foreach (KeyFrameAction kfAction in m_commandList)
        {
            kfAction.Stop(a_pContext);
        }
    }
}
#endregion CommandClasses

#region ExtendedContextData
/// <summary>
/// Base for state attached to a GameActionContext. It carries an ID, usually from GenerateID, and a
/// weak link back to its owner.
/// </summary>
public class ExtendedContextData
{
    /// <summary>
    /// A weak reference, so this data does not keep its context alive. Owner yields null when it
    /// was never set or when the context has been collected.
    /// </summary>
    private WeakReference mOwner;

    public int ID { get; set; }
    public GameActionContext Owner 
    {
        get
        {
            GameActionContext owner = null;
            if (mOwner != null && mOwner.IsAlive)
            {
                owner = mOwner.Target as GameActionContext;
            }
            return owner;
        }
        set
        {
            // Even a null value is wrapped in a new WeakReference, and the getter then reports
            // null.
            mOwner = new WeakReference(value);
        }
    }

    protected ExtendedContextData Self { get; set; }

    /// <summary>
    /// Hashes the string with DJBHash and casts the result to int. Equal strings always give the
    /// same ID, and different strings can collide.
    /// </summary>
    public static int GenerateID(string a_ID)
    {
        return (int)HashAlgorithms.DJBHash(a_ID);
    }

    /// <summary>
    /// Does nothing in the base class. The subclasses below that hold references override it to
    /// clear them.
    /// </summary>
    public virtual void Clear()
    {
    }
}

public class CountContextData : ExtendedContextData
{
    public int Count { get; set; }
}

public class EffectContextData : ExtendedContextData
{
    public MonsterEffect Effect { get; set; }
}

public class TransformContextData : ExtendedContextData
{
    public Transform Transform { get; set; }

    public override void Clear()
    {
        base.Clear();
        Transform = null;
    }
}

/// <summary>
/// Holds a scene object and watches the pool manager, so that it knows when that object has been
/// taken back by the pool.
/// </summary>
public class GameObjectContextData : ExtendedContextData, IPoolManagerListener
{
    private GameObject m_object = null;
    private bool m_objectIsValid = false;

    public GameObject GameObject 
    { 
        get 
        {
            return m_object; 
        } 
        set 
        {
            // Assigning the same instance again is a no-op. Listener registration and the validity
            // flag stay as they were.
            if( ReferenceEquals( m_object, value ) )
            {
                return;
            }

            m_object = value;
            // Unity's truthiness: a live object adds this as a pool listener, while null or a
            // destroyed object removes it.
            if( m_object )
            {
                MonoSingleton<BaseClient>.Instance.PoolManager.AddListener( this );
            }
            else
            {
                MonoSingleton<BaseClient>.Instance.PoolManager.RemoveListener( this );
            }

            // Each newly assigned object starts out valid until the pool reports its removal.
            m_objectIsValid = (m_object != null);
        } 
    }

    public CoreObject CoreObject { get; set; }
    public float Scale { get; set; }

    public override void Clear()
    {
        base.Clear();
        // Goes through the property rather than the field, so the pool listener is removed as
        // well.
        GameObject = null;
        CoreObject = null;
    }

    /// <summary>
    /// Becomes false once the pool reports the object removed, even though m_object still refers to
    /// it.
    /// </summary>
    public bool IsGameObjectValid()
    {
        return m_object != null && m_objectIsValid;
    }

    public void OnPoolObjectRequested( GameObject a_addedObject )
    {
    }

    /// <summary>
    /// Only the removal of the exact object held here clears the flag; other pool removals are
    /// ignored.
    /// </summary>
    public void OnPoolObjectRemoved( GameObject a_removedObject )
    {
        if( a_removedObject != null && a_removedObject == m_object )
        {
            m_objectIsValid = false;
        }
    }
}

public class ActionTimerContextData : ExtendedContextData
{
    public float StartTime { get; set; }
    public float Duration { get; set; }

    /// <summary>
    /// Uses time since level load, which is scaled by the time scale and restarts at 0 on each
    /// level load. Before StartTimer, StartTime is 0, so Delta equals the whole time since load.
    /// </summary>
    public void StartTimer()
    {
        StartTime = Time.timeSinceLevelLoad;
    }

    public float Delta()
    {
        return Time.timeSinceLevelLoad - StartTime;
    }

    /// <summary>
    /// Inclusive comparison. With StartTimer called at 10.0 and Duration 2.5, Expired turns true at
    /// 12.5. A Duration of 0 counts as expired at once.
    /// </summary>
    public bool Expired()
    {
        return Delta() >= Duration;
    }
}

public class ExtendedMovementContextData : ExtendedContextData
{
    public Vector3 StartPosition { get; set; }
    public Vector3 EndPosition { get; set; }
    public bool IsDoneMoving { get; set; }
}

public class SlerpSpeedContextData : ExtendedContextData
{
    public float SlerpSpeed { get; set; }
}

public class TileContextData : ExtendedContextData
{
    public GameTileInfo LastTile { get; set; }
    public GameTileInfo StartTile { get; set; }
}

public class UserInputListenerContextData : ExtendedContextData
{
    protected GameObject m_listener = null;
    protected EventManager m_eventManager = null;

    public UserInputListenerContextData()
    {
        CurrentlyReceivingInput = false;
        HasReceivedInput = false;
    }

    public bool CurrentlyReceivingInput { get; set; }
    public bool HasReceivedInput { get; set; }
    public Vector3 TouchPosition { get; set; }

    /// <summary>
    /// The value must not be null, because components are looked up on it right away. The setter
    /// finds the EventManager and DataCacheBehavior in its children and subscribes to touch events.
    /// </summary>
    public GameObject Listener
    {
        get { return m_listener; }
        set
        {
            m_listener = value;
            m_eventManager = m_listener.GetComponentInChildren<EventManager>();
            DataCacheBehavior = m_listener.GetComponentInChildren<DataCacheBehavior>();
            RegisterForEvents();
        }
    }

    public DataCacheBehavior DataCacheBehavior { get; set; }

    protected void RegisterForEvents()
    {
        if (m_eventManager)
        {
            // Touch and touch-down both mark input as active. Touch-up only clears
            // CurrentlyReceivingInput.
            m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH, new EventManager.EventHandler(OnInputEvent));
            m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_DOWN, new EventManager.EventHandler(OnInputEvent));
            m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_UP, new EventManager.EventHandler(OnInputEventStopped));
        }
    }

    protected void UnregisterEvents()
    {
        if (m_eventManager)
        {
            m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH, new EventManager.EventHandler(OnInputEvent));
            m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_DOWN, new EventManager.EventHandler(OnInputEvent));
            m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_UP, new EventManager.EventHandler(OnInputEventStopped));
        }
    }

    /// <summary>
    /// HasReceivedInput latches to true and is never cleared here. TouchPosition changes only when
    /// the input position projects onto the ground; otherwise it keeps its last value.
    /// </summary>
    protected void OnInputEvent(EventParticipant a_participant, Events a_event)
    {
        if (a_participant != null)
        {
            if (!HasReceivedInput)
            {
                HasReceivedInput = true;
            }

            CurrentlyReceivingInput = true;

            InputData inputData = a_participant.GetDataByType<InputData>();
            if (inputData != null)
            {
                Vector3? inputPos = MonsterInputHandler.MousePositionToGroundPosition(inputData.GetInputPosition());
                if (inputPos != null)
                {
                    TouchPosition = inputPos.Value;
                }
            }
        }
    }

    protected void OnInputEventStopped(EventParticipant a_participant, Events a_event)
    {
        if (a_participant != null)
        {
            CurrentlyReceivingInput = false;
        }
    }

    /// <summary>
    /// Unregisters before dropping the references, because UnregisterEvents needs m_eventManager to
    /// still be set.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        UnregisterEvents();
        m_eventManager = null;
        m_listener = null;
    }
}
#endregion ExtendedContextData
