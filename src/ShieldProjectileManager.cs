using UnityEngine;
using System.Collections.Generic;

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ShieldProjectileManager : MonoBehaviour
{
	// Properties
	public int m_maxProjectiles;	
	public int m_maxHomingProjectiles;
	public float m_rotationRadius;
	public float m_rotationSpeed;
	public Vector3 m_rotationOffset;
	public List<ActorType> m_validTargets = new List<ActorType>();
	public float m_homingRange;

	// Private variables
	protected Transform m_ownerTransform;
	protected Transform m_projectileRoot;
	protected List<ShieldProjectileBehavior> m_projectiles = new List<ShieldProjectileBehavior>();
    /// <summary>
    /// Maps each target core object to the projectile homing on it, so a target is chased by at
    /// most one projectile at a time.
    /// </summary>
    protected Dictionary<GameObject, ShieldProjectileBehavior> m_trackingDictionary = new Dictionary<GameObject, ShieldProjectileBehavior>();

	// Public accessors
	public int ShieldCount { get { return m_projectiles.Count; } }
	public bool ShieldFull { get { return m_projectiles.Count == m_maxProjectiles; } }
    /// <summary>
    /// Uses &lt;= rather than &lt;, so one more target than m_maxHomingProjectiles can be tracked:
    /// with a cap of 2, a third launch is still allowed while two are in flight.
    /// </summary>
    public bool CanAddTargets { get { return m_trackingDictionary.Count <= m_maxHomingProjectiles; } }

	public void Awake()
	{
		SetOwnerTransform();
		SetProjRoot();
	}

	/// <summary>
	/// Awake may already have set both fields; these checks only fill in what is still missing.
	/// </summary>
	public void Start()
	{
		if (!m_ownerTransform)
			SetOwnerTransform();

		if (!m_projectileRoot)
			SetProjRoot();

        if (gameObject.CompareTag(Constants.TAG_MONSTER))
            MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnSwapEvent);
	}

	// Sets the shield owner's transform
	protected void SetOwnerTransform()
	{
		m_ownerTransform = transform;
	}

	// Sets the shield projectile root
	protected void SetProjRoot()
	{
		// The root is a separate scene object, not a child of the owner, so orbiting projectiles
		// do not inherit the owner's rotation; Update moves it to follow the owner's position
		// instead.
		GameObject projRootObject = new GameObject("ShieldProjectileRoot");
		m_projectileRoot = projRootObject.transform;
	}

	// Clear Projectiles on destroy
	public void OnDestroy()
	{
        // Tracked targets are dropped here without unregistering their death callbacks.
        m_trackingDictionary.Clear();
		ClearProjectiles();
		m_ownerTransform = null;
		m_projectileRoot = null;

        if (gameObject.CompareTag(Constants.TAG_MONSTER))
            MonsterClient.Teleporter_UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnSwapEvent);
	}

	// Clear projectiles on disable
	public void OnDisable()
	{
		ClearProjectiles();
	}

	// Attempts to add a projectile to the shield
	public void AddProjectile(ShieldProjectileBehavior projectile)
	{
		if (ShieldFull)
			return;

		// Reparenting to the root makes RepositionProjectiles' local offset measured from the
		// orbit centre.
		projectile.gameObject.transform.parent = m_projectileRoot;
        projectile.Manager = this;
		m_projectiles.Add(projectile);
		RepositionProjectiles();
	}

	// Clears all outstanding shield projectiles
	public void ClearProjectiles()
	{
		foreach (ShieldProjectileBehavior projectile in m_projectiles)
			projectile.CancelProjectile();

        m_projectiles.Clear();
	}

    // Stops tracking a target once it has been hit
    public void OnTargetHit(GameObject a_target)
    {
        if (m_trackingDictionary.ContainsKey(a_target))
        {            
            m_trackingDictionary.Remove(a_target);
            UnRegisterDeathEvent(a_target);
        }
    }

	// Removes an arbitrary projectile from the shield 
	// (use this to launch a projectile at an enemy)
	public ShieldProjectileBehavior RemoveProjectile()
	{
		ShieldProjectileBehavior returnProjectile = null;
		// Returns null on an empty shield; callers must check before launching.
		if (ShieldCount > 0)
		{
            returnProjectile = m_projectiles[0];
			m_projectiles.Remove(returnProjectile);
		}

		return returnProjectile;
	}

	protected void Update()
	{
		if (!m_projectileRoot)
			return;

		// Runs even with no projectiles so the root keeps following the owner; this dereferences
		// m_ownerTransform, which OnDestroy nulls together with the root.
		m_projectileRoot.position = m_ownerTransform.position + m_rotationOffset;

		// rotate around center
		if (m_projectiles.Count == 0)
			return;

		// Each projectile orbits independently by the same angle, so the spacing set by
		// RepositionProjectiles is kept.
		foreach (ShieldProjectileBehavior projectile in m_projectiles)
			projectile.transform.RotateAround(m_projectileRoot.position, Vector3.up, 
			                                  m_rotationSpeed * Time.deltaTime);

        // Search for valid targets, if we are not full
        if (CanAddTargets)
            SearchForTarget();
	}

    // Search for targets
    protected void SearchForTarget()
    {
        // Overlap results come in no guaranteed order, so which in-range actor is chosen first is
        // not defined.
        Collider[] validTargets = Physics.OverlapSphere(m_ownerTransform.position, m_homingRange, Constants.ACTOR_MASK);

        foreach (Collider c in validTargets)
        {
            // Are we full?
            if (!CanAddTargets)
                return;            
            
            if (!c.gameObject || c.isTrigger)
                continue;

            // Only core objects other than ourselves
            GameObject core = CoreObject.GetCoreObject(c.gameObject);
            if (core == null || core == gameObject)
                continue;

            // Not tracking this target already
            if (m_trackingDictionary.ContainsKey(core))
                continue;

            // Check actor data
            DataCacheBehavior data = core.GetComponentInChildren<DataCacheBehavior>();
            // Assumes every core object has a DataCacheBehavior in its children; a core without
            // one throws here.
            if (data.AgentBehavior == null || data.ActorData == null ||
                !data.ActorData.IsAttackable || data.ActorData.IsDead)
                continue;

            // Check valid target type
            if (!m_validTargets.Contains(data.ActorData.m_ActorType))
                continue;

            // Fire homing projectile at target
            FireHomingProjectile(core);
            // At most one launch per frame, so a shield fills its homing slots over several
            // frames.
            return;
        }
    }

	// Reposition projectiles evenly around the root
	protected void RepositionProjectiles()
	{
		// Rebuilds every slot from scratch: each projectile is set to the radius, then turned by
		// an even share of the circle.
		for (int i = 0; i < m_projectiles.Count; ++i)
		{
			Transform projectileTransform = m_projectiles[i].transform;

			// Move projectile to fixed distance
			projectileTransform.localPosition = new Vector3(0, 0, m_rotationRadius);

			// Rotate cool around 
			projectileTransform.RotateAround(m_projectileRoot.position, Vector3.up, 
			                                 i * (360 / m_projectiles.Count));
		}
	}

    // Handles the death of a tracked target
    protected void OnTargetDeath(EventParticipant a_participant, Events a_event)
    {
        if (a_participant != null)
        {
            DeathData data = a_participant.GetDataByType<DeathData>();
            // Releases the slot by the death source looked up from DeathData, which only matches
            // the dictionary key if that source is the tracked target itself.
            if (data != null && data.GetSource())
                OnTargetHit(data.GetSource());
        }
    }

    // Clears the shield when this monster is swapped out
    protected void OnSwapEvent(EventParticipant a_participant, Events a_event)
    {
        if (a_participant != null)
        {
            MonsterSwapData swapData = a_participant.GetDataByType<MonsterSwapData>();
            // Only the monster being swapped out clears its shield; the incoming one keeps its
            // own.
            if (swapData != null && swapData.NewMonster != gameObject && swapData.PreviousMonster == gameObject)
                ClearProjectiles();
        }
    }

    protected void RegisterForDeathEvent(GameObject a_object)
    {
        if (a_object)
        {
            EventManager manager = a_object.GetComponent<EventManager>();
            if (manager)
                manager.RegisterForEvent(Events.EVENT_DEATH, OnTargetDeath);
        }
    }

    protected void UnRegisterDeathEvent(GameObject a_object)
    {
        if (a_object)
        {
            EventManager manager = a_object.GetComponent<EventManager>();
            if (manager)
                manager.UnregisterEvent(Events.EVENT_DEATH, OnTargetDeath);
        }
    }

    // Launches a shield projectile at the target
    protected void FireHomingProjectile(GameObject a_target)
    {
        // No-op when the target is gone or the shield is empty, so no slot is consumed.
        if (!a_target || m_projectiles.Count <= 0)
            return;
            
        // Pick a random projectile at launch
        int projectileIndex = Random.Range(0, m_projectiles.Count);
        ShieldProjectileBehavior homingProjectile = m_projectiles[projectileIndex];
        m_projectiles.Remove(homingProjectile);
        // Detached from the root so it no longer follows the orbit while homing.
        homingProjectile.transform.parent = null;

        homingProjectile.StartShieldHoming(a_target);
        // Add throws on a duplicate key; SearchForTarget checks ContainsKey first.
        m_trackingDictionary.Add(a_target, homingProjectile);

        RegisterForDeathEvent(a_target);
    }
}
