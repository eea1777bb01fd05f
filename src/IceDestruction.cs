using UnityEngine;
using System.Collections;

/*
 *	Script created to handle various things on our version of ice
 * 	- Our ice departs from demo ice in that it doesn't get run over by monster and destroyed
 *	  instead it exists at its starting position until recieving a message that the monster touched it
 *	  at which point it self destructs. 
 * 	- Thus instead of our core "entity death" messages being occasioned by a health value of zero, the Death message is passed to the
 * 	  animator when the monster touches the ice, and then shifted to the view object.
 * */



public class IceDestruction : MonoBehaviour {

	/// <summary>
	/// Ice stays where it was placed until the monster touches it, then plays its destruction once.
	/// </summary>
	protected DataCacheBehavior 			m_cacheBehavior = null;
	protected IceElement					m_element = null;	
	protected GameObject					m_collisionObject = null;
	protected Transform						m_myTransform = null;
	protected Vector3?						m_lastPosition = null;
	protected Vector3?						m_vDestructionLoc = null;
	public Vector3?							m_vActualDestructLoc = null;
	private bool							m_animationKilled = false;
	private float							m_oldAnimSpeed = 0.0f;
	protected float							m_fTileSize = 10.0f;

	public GameObject 						ElementObject { set; get; }
	public bool 							DestructionStarted { set; get; }
	public bool 							Initialized { set; get; }
	public GameActionContext				Context { set; get; }


	// Tracks movement of the object after destruction starts
	// determines if the monster is colliding with a building, if so
	// clamps the ice such that the monster can collide with the 
	// tile just before it
	void FixedUpdate()
	{
		if (DestructionStarted) return;

		if (!m_animationKilled)
		{
			// kill animation, store the old one
			Animator animator = gameObject.GetComponentInChildren<Animator>();
			if (animator)
			{
				m_oldAnimSpeed = animator.speed;
				animator.speed = 0;
			}

			m_animationKilled = true;
		}

		if (!Initialized) return;

		if (m_lastPosition != null)
		{
			// Get current position 
			Vector3 pos = m_myTransform.position;
			if (pos != (Vector3)m_lastPosition)
			{
				// start
				Vector3 start = (Vector3)m_lastPosition;

				// End
				Vector3 end = (Vector3)pos;

				float fDist = Vector3.Distance(start, end);
				// The check runs only after the ice has moved more than one tile since
				// m_lastPosition; smaller moves accumulate until then.
				if (fDist > m_fTileSize)
				{
					// Check for a monster collision
					Vector3 direction = (end - start).normalized;
					RaycastHit[] hitObjects = Physics.SphereCastAll((Vector3)m_lastPosition, 4.0f, direction, fDist, Constants.ACTOR_MASK);

					if (hitObjects.Length > 0)
					{
						// Monster object is the closest thing we hit
						GameObject buildingObject = null;
						// Buildings farther than 1000 units from the start point are never picked.
						float fClosestDistance = 1000.0f;
						foreach (RaycastHit hitObject in hitObjects)
						{
							if (hitObject.collider.gameObject && hitObject.collider.gameObject != gameObject && hitObject.collider.gameObject.CompareTag(Constants.TAG_BUILDING))
							{
								// Distance from monster
								float fDistance = Vector3.Distance(start, hitObject.collider.gameObject.transform.position);
								if (fDistance < fClosestDistance)
								{
									fClosestDistance = fDistance;
									buildingObject = hitObject.collider.gameObject;
								}
							}
						}

						if (buildingObject)
						{
							Vector3 buildingPos = buildingObject.transform.position;
							float fTotalDist = Vector3.Distance(start, buildingPos);

							// Collision position is fTotalDist away from the ice, we want the
							// ice positioned just 1 tile away from the Monster.
							Vector3 snapPos = start + (direction * (fTotalDist - m_fTileSize));
							gameObject.transform.position = snapPos;
							StartDestruction();
							return;
						}
					}

					// Updated only after a long move with no building hit, so the next check
					// measures from here.
					m_lastPosition = (Vector3)pos;
				}
			}
		}
		else
		{
			// Get current position 
			Vector3 pos = m_myTransform.position;
			m_lastPosition = (Vector3)pos;
		}
	}

	void Start () {
		Initialized = false;
		DestructionStarted = false;
		if (MonsterClient.Instance && MonsterClient.Instance.PoolManager != null)
		{
			Initialize();
		}
		else
		{
			StartCoroutine("WaitForClient");
		}
	}

	protected IEnumerator WaitForClient()
	{
		while (BaseClient.Instance == null)
		{
		 	yield return new WaitForSeconds(1);
		}

		if (MonsterClient.Instance.PoolManager == null)
		{
			StartCoroutine("WaitForPoolManager");
		}
		else
		{
			Initialize();
		}
	}

	protected IEnumerator WaitForPoolManager()
	{
		while (BaseClient.Instance.PoolManager == null)
		{
	 		yield return new WaitForSeconds(1);
		}

		Initialize();
	}
	
	protected IEnumerator WaitForCoreObjectReady()
	{
		bool ready = false;
		while (ready == false)
		{
			CoreObject coreObj = gameObject.GetComponentInChildren<CoreObject>();
			if (coreObj && coreObj.m_addedToWorld)
			{
				ready = true;
			}
			else
			{
				yield return new WaitForSeconds(1);
			}
		}
		
		Initialize();
	}

	protected void StartDestruction(EventParticipant a_particpant, Events a_event)
	{
		StartDestruction();
	}

	public void StartDestruction()
	{
		// Prevent throwing twice
		if (DestructionStarted) return;

		// Start animation again
		Animator animator = gameObject.GetComponentInChildren<Animator>();
		if (animator)
		{
			animator.speed = m_oldAnimSpeed; 
		}
	
		DestructionStarted = true;

		// Snap the ice to the proper tile center, as per playtest request. Does not include the monster, only the wall.
		// --- Retrieve the tile map. ---
		if ( MonsterClient.Instance && MonsterClient.Instance.TileMap )
		{
			// --- Get the tile map and tile coord. --- 
			GameTileMap tileMap = MonsterClient.Instance.TileMap;
			TileCoord coord = tileMap.Template.GetCoordFromMap( gameObject.transform.position );
			if ( coord.IsValid )
			{
				// --- Get the tile info. ---
				GameTileInfo gameTileInfo = tileMap.Template.GetTileInfo( coord );

				// An occupied tile pushes the ice one tile further along the direction taken from
				// its current position toward m_lastPosition.
				if ( gameTileInfo.IsOccupied )
				{
					// Plot our direction by the vector
					if ( m_lastPosition.HasValue )
					{
						// Get our direction.
						Direction tileDir = tileMap.GetDirection(gameObject.transform.position, (Vector3)m_lastPosition);
						// Get adjacent forward
						TileCoord tileCoord = tileMap.GetAdjacent( coord, tileDir, DirectionModification.Forward, 1 );

						if (tileCoord.IsValid)
						{
							// Update
							gameObject.transform.position = tileMap.Template.GetTileCenter( tileCoord );
						}
					}
				}
			}
		}

		// Return the gear
		if (m_collisionObject)
		{
			MonsterClient.Instance.PoolManager.ReturnObject( m_collisionObject );
			m_collisionObject = null;
		}
		
		// m_element must have been found in Initialize; when ElementObject or IceElement is
		// missing this method reaches here with m_element null.
		if (!string.IsNullOrEmpty((m_element.m_moveTimelineID)))
		{
			StopMoveObjectAction stopMoveAction = new StopMoveObjectAction();
			stopMoveAction.m_moveTimelineID = m_element.m_moveTimelineID;
			stopMoveAction.InitializeAction(gameObject, null);
			stopMoveAction.RunCommand(Context);
		}
		
		// ---- Play the eruption particle effect. ----
		if ( m_element.m_iceDestructionPrefab ) 
		{
			ApplyPrefabAction iceAction = new ApplyPrefabAction();
			iceAction.m_effectPrefab = m_element.m_iceDestructionPrefab;
			iceAction.m_effectLifetime = m_element.m_fIceDestructionLifetime;
			iceAction.m_bAttachToParent = true;
			iceAction.InitializeAction(gameObject, null);
			iceAction.RunCommand(Context);
		}
		
		// ---- Apply the element pattern. ----
		if ( m_element.DestructionPattern )
		{
			ApplyElementPatternAction destructionPatternAction = new ApplyElementPatternAction();
			destructionPatternAction.m_destructionPattern = m_element.DestructionPattern;
			destructionPatternAction.m_bPlayEffectAnimations = true;
			destructionPatternAction.InitializeAction(gameObject, null);
			destructionPatternAction.RunCommand(Context);
		}
		
				
		RemoveCollider removeCollders = new RemoveCollider();
		removeCollders.InitializeAction(gameObject, null);
		removeCollders.RunCommand(Context);
		
		
		// ---- Start the cast animation. ----
		ToppleBuilding toppleBuilding = new ToppleBuilding();
		toppleBuilding.InitializeAction( gameObject, null );
		toppleBuilding.RunCommand(Context);
		
		// Play animation variable
		SetAnimationBoolAction animationAction = new SetAnimationBoolAction();
		animationAction.m_value = true;
		animationAction.m_variableName = "Death";
		animationAction.InitializeAction(gameObject, null);
		animationAction.RunCommand(Context);
		
		ApplyAoeAction aoeDamageAction = new ApplyAoeAction();
		aoeDamageAction.m_applyToOwner = false;
		aoeDamageAction.m_applyToTarget = true;
		aoeDamageAction.m_fDuration = m_element.m_destructionAOEDuration;
		aoeDamageAction.m_AreaEffect = m_element.m_destructionAOE;
		aoeDamageAction.InitializeAction(gameObject, null);
		aoeDamageAction.RunCommand(Context);
		
		ElementalComboAction combo = new ElementalComboAction();
		combo.patternObject = m_element.DestructionPattern;
		combo.m_fDamageAmount = m_element.m_fComboDamageAmount;
		combo.m_eDamageFlags = m_element.m_eComboDamageFlags;
		combo.m_bAlwaysApplyPattern = true;
		combo.InitializeAction(gameObject, null);
		combo.RunCommand(Context);

		// Kept only for the yellow gizmo drawn in the editor.
		m_vDestructionLoc = (Vector3)gameObject.transform.position;
	}

	/// <summary>
	/// Can be called from Start or a coroutine; it defers itself until the core object is in the
	/// world and only sets Initialized once everything is set up.
	/// </summary>
	public void Initialize()
	{
		m_myTransform = gameObject.transform;

		// Check pre-conditions
		if (!ElementObject)
			return;

		CoreObject coreObj = gameObject.GetComponentInChildren<CoreObject>();
		if (!coreObj || coreObj.m_addedToWorld == false)
		{
			StartCoroutine("WaitForCoreObjectReady");
			return;
		}

		m_cacheBehavior = gameObject.GetComponentInChildren<DataCacheBehavior>();
		if (m_cacheBehavior && m_cacheBehavior.EventMgr)
		{
			// Register for collision event, should this be adjusted to touching the ice?
			m_cacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_COLLISION, StartDestruction);
		}
		
		// Get accompanying element and apply the prefab
		m_element = ElementObject.GetComponent<IceElement>();

		// Check objects aren't null
		if (m_element == null)
			return;
		
		if (m_element.m_iceCollisionPrefab != null)
		{
			m_collisionObject = MonsterClient.Instance.PoolManager.RequestObject(m_element.m_iceCollisionPrefab, gameObject.transform, null);
			if (m_collisionObject)
			{
				// Ice collision should be on top of the monster
				m_collisionObject.transform.position = gameObject.transform.position;
			}
		}
	
		// Get the tilesize in the instance
		if (MonsterClient.Instance && MonsterClient.Instance.TileMap)
		{
			// Until this runs the tile size stays at 10, which also sets how far the ice is
			// snapped back.
			m_fTileSize = MonsterClient.Instance.TileMap.TileSize;
		}

		Initialized = true;
	}

	public void OnDrawGizmos() {

		if (m_vDestructionLoc != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere((Vector3)m_vDestructionLoc, 2);
		}

		if (m_vActualDestructLoc != null)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere((Vector3)m_vActualDestructLoc, 2);
		}
	}
}
