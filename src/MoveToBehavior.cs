/*
 * Moves an actor across a quad navigation tree: walking along computed paths, following moving
 * targets, and jumping, being knocked back or being pushed. The nested Path asks QuadPath for a
 * route and stores it as points with cumulative distances, so a position can be sampled by
 * distance travelled. Each frame, Update runs UpdateMovement to advance the logical position
 * m_vCurrentPos and recompute paths on a throttle, then UpdateCollisions to separate from nearby
 * actors, then UpdateSmoother to filter toward that position, then UpdateCharacter to drive the
 * CharacterController and rotation. Every movement command first fires any pending completion
 * delegate and then installs its own. That delegate fires once, when the move ends, is reset, or
 * the actor dies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/MoveToBehavior")]
public class MoveToBehavior : BehaviorInstance
{
	/// <summary>
	/// Route holder whose two lists come from static pools shared by all instances. Dispose returns
	/// them cleared, so the lists from GetPositions must not be kept after Dispose.
	/// </summary>
	public class Path : IDisposable
	{
		protected Vector3 m_vStart;

		protected Vector3 m_vEnd;

		protected bool m_bLinearPath;

		protected float m_fPathDistance;

		/// <summary>
		/// Cumulative distance from m_vStart to each entry of m_vPath, index for index; entry 0 is
		/// always 0.
		/// </summary>
		protected List<float> m_fPathSteps;

		protected List<Vector3> m_vPath;

		/// <summary>
		/// Ground height found by the downward raycast in FindPath. If no collider is hit it keeps
		/// its previous value.
		/// </summary>
		protected float m_fY;

		protected Vector3 m_vLinearDir;

		protected QuadPath m_pPath;

		/// <summary>
		/// Only sm_listVectorStack is locked and its count checked. This works because Dispose
		/// pushes to both stacks and the constructor pops from both, so the two stacks always hold
		/// the same number of lists.
		/// </summary>
		private static readonly Stack<List<float>> sm_listFloatStack = new Stack<List<float>>();

		private static readonly Stack<List<Vector3>> sm_listVectorStack = new Stack<List<Vector3>>();

		/// <summary>
		/// Time.time of the last FindPath call, whether or not it succeeded. UpdateMovement uses it
		/// to throttle recalculation.
		/// </summary>
		public float WhenCalculated { get; private set; }

		public Path()
		{
			m_pPath = new QuadPath();
			m_vLinearDir = Vector3.zero;
			lock (sm_listVectorStack)
			{
				if (sm_listVectorStack.Count == 0)
				{
					m_fPathSteps = new List<float>(100);
					m_vPath = new List<Vector3>(100);
					return;
				}
				m_fPathSteps = sm_listFloatStack.Pop();
				m_vPath = sm_listVectorStack.Pop();
			}
		}

		public void Dispose()
		{
			lock (sm_listVectorStack)
			{
				m_fPathSteps.Clear();
				sm_listFloatStack.Push(m_fPathSteps);
				m_vPath.Clear();
				sm_listVectorStack.Push(m_vPath);
			}
		}

		/// <summary>
		/// Fills m_vPath and m_fPathSteps from a QuadPath search and returns whether a valid route
		/// exists. The first TravelList point is replaced by m_vStart, and each later point adds
		/// its segment length to the running total. For example, start (0,0,0) followed by (3,0,4)
		/// and (3,0,10) gives steps 0, 5, 11 and a distance of 11.
		/// </summary>
		public bool FindPath(QuadNavTree a_quad, Vector3 a_vStart, Vector3 a_vEnd, bool a_bPathEndToStart, NodeFlags a_eFlags = NodeFlags.All, float a_radius = 0f)
		{
			WhenCalculated = Time.time;
			m_vStart = a_vStart;
			m_vEnd = a_vEnd;
			// Casts from 100 units above the start straight down for 200 units, so ground up to
			// 100 units above or below the start is found. The first non-trigger hit in the
			// returned array sets m_fY.
			Ray ray = new Ray(new Vector3(a_vStart.x, a_vStart.y + 100f, a_vStart.z), new Vector3(0f, -1f, 0f));
			RaycastHit[] array = Physics.RaycastAll(ray, 200f, (int)Constants.COLLIDER_MASK);
			if (array.Length > 0)
			{
				RaycastHit[] array2 = array;
				foreach (RaycastHit raycastHit in array2)
				{
					if ((bool)raycastHit.collider && !raycastHit.collider.isTrigger)
					{
						m_fY = raycastHit.point.y;
						break;
					}
				}
			}
			if (a_quad == null)
			{
				return false;
			}
			// A radius of half a tile or more is dropped to 0. With a tile size of 10, any radius
			// of 5 or more searches as a point.
			if ((double)a_radius >= (double)MonsterClient.Instance.TileMap.TileSize / 2.0)
			{
				a_radius = 0f;
			}
			m_pPath.FindPath(a_quad, m_vStart, m_vEnd, a_bPathEndToStart, a_eFlags, a_radius, m_fY);
			// An invalid search returns false, as a missing quad does.
			// m_fPathDistance and the lists keep their previous contents.
			if (!m_pPath.IsValid)
			{
				return false;
			}
			m_fPathDistance = 0f;
			m_fPathSteps.Clear();
			m_fPathSteps.Add(m_fPathDistance);
			Vector3 vector = m_vStart;
			m_vPath.Clear();
			m_vPath.Add(vector);
			// Skips the first travel point because m_vStart is already stored at index 0.
			bool flag = true;
			foreach (Vector3 travel in m_pPath.TravelList)
			{
				if (flag)
				{
					flag = false;
					continue;
				}
				m_vPath.Add(travel);
				float magnitude = (travel - vector).magnitude;
				vector = travel;
				m_fPathDistance += magnitude;
				m_fPathSteps.Add(m_fPathDistance);
			}
			return true;
		}

		/// <summary>
		/// Returns the point lying a_fDistance along the route, interpolating inside the segment
		/// that contains it. Distances of 0 or less give the start, and distances at or past the
		/// total give the last point.
		/// </summary>
		public Vector3 GetPointOnPath(float a_fDistance)
		{
			if ((double)a_fDistance <= 0.0)
			{
				return m_vStart;
			}
			if (!m_bLinearPath)
			{
				if (m_pPath == null || m_vPath == null || m_vPath.Count == 0)
				{
					return m_vStart;
				}
				if ((double)a_fDistance >= (double)m_fPathDistance)
				{
					return m_vPath[m_vPath.Count - 1];
				}
				int i;
				// Finds the first index whose cumulative step exceeds the distance. Step 0 is 0
				// and the distance here is above 0 and below the total, so i ends between 1 and
				// Count-1. Using the 0,5,11 table, a distance of 8 gives i = 2.
				for (i = 0; i < m_fPathSteps.Count && !((double)a_fDistance < (double)m_fPathSteps[i]); i++)
				{
				}
				Vector3 vector = ((i <= 0) ? m_vStart : m_vPath[i - 1]);
				Vector3 vector2 = m_vPath[i];
				Vector3 vector3 = vector2 - vector;
				float magnitude = vector3.magnitude;
				if ((double)magnitude > 0.0)
				{
					if (i > 0)
					{
						// Makes the distance local to the segment. For 8 this gives 8-5 = 3, and
						// 3/6 = 0.5 places the point halfway from (3,0,4) to (3,0,10), at (3,0,7).
						a_fDistance -= m_fPathSteps[i - 1];
					}
					float num = a_fDistance / magnitude;
					return vector + vector3 * num;
				}
				// A zero-length segment, from duplicate points, returns its end point instead of
				// dividing by zero.
				return vector2;
			}
			if ((double)a_fDistance >= (double)m_fPathDistance)
			{
				return m_vEnd;
			}
			// Straight-line branch: offsets from the start along m_vLinearDir, capped at m_vEnd
			// once past the total distance.
			return m_vStart + m_vLinearDir * a_fDistance;
		}

		public float GetPathDistance()
		{
			return m_fPathDistance;
		}

		public bool PathValid()
		{
			return m_pPath != null && m_pPath.IsValid;
		}

		public List<Vector3> GetPositions()
		{
			return m_vPath;
		}

		public Vector3 GetLastPointOnPath(Vector3 defaultPoint)
		{
			if (m_vPath == null || m_vPath.Count == 0)
			{
				return defaultPoint;
			}
			return m_vPath[m_vPath.Count - 1];
		}
	}

	/// <summary>
	/// Called when a move finishes or is replaced. newLocation is true only when MoveTo(Vector2)
	/// replaces a pending move; damageActionType reports how a jump or knockback ended (DAT_DEATH
	/// is the default).
	/// </summary>
	public delegate void MoveDoneDelegate(GameObject a_movingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH);

	/// <summary>
	/// Decides per touched actor whether the contact counts. Returning false skips both knockback
	/// and separation for that actor.
	/// </summary>
	public delegate bool CollisionDelegate(GameObject a_pCollider);

	/// <summary>
	/// Smoothing time passed to VectorSmoother.Update. The drawn position trails the logical one by
	/// roughly this long.
	/// </summary>
	public static readonly float SMOOTHER_TIME = 0.1f;

	/// <summary>
	/// Extra reach added to the actor's own radius for the OverlapSphere query, so larger
	/// neighbours inside it are also found.
	/// </summary>
	public static readonly float MAX_RADIUS = 15f;

	/// <summary>
	/// Minimum distance, in world units, that counts as a change: for new MoveTo targets, for
	/// overlap depth, and for a remote move settling.
	/// </summary>
	public static readonly float MOVE_EPSILON = 0.1f;

	/// <summary>
	/// Minimum seconds between MoveToCurrentTarget refreshes.
	/// </summary>
	public static readonly float MOVETO_TARGET_INTERVAL = 0.25f;

	/// <summary>
	/// Spacing in world units between probe points in GetChargeDestination.
	/// </summary>
	public static readonly float CHARGE_PATH_STEP = 2f;

	private bool m_bRemoteMove;

	private bool m_bLocalMove;

	/// <summary>
	/// Time sample from the previous UpdateMovement; the difference to the current sample is the
	/// frame's elapsed time.
	/// </summary>
	private float m_fTime;

	/// <summary>
	/// Logical position that movement advances. The transform follows it only through the smoother
	/// and the CharacterController.
	/// </summary>
	private Vector3 m_vCurrentPos = Vector3.zero;

	private Vector3 m_vEndPos = Vector3.zero;

	private DataCacheBehavior m_endTargetData;

	/// <summary>
	/// Fixed location to move to instead of the target's transform position, when one was given.
	/// </summary>
	private Nullable<Vector3> m_pEndTargetLocation;

	private Direction m_endTargetDirection = Direction.Invalid;

	private bool m_forcePathRecalculation;

	private Path m_pPath = new Path();

	/// <summary>
	/// Progress of the current move: distance along the path when walking, and elapsed seconds when
	/// jumping or knocked back.
	/// </summary>
	private float m_fDistance;

	/// <summary>
	/// Which side to sidestep first when blocked by another actor. It starts random and flips when
	/// that side fails.
	/// </summary>
	private bool m_bLeftHanded;

	/// <summary>
	/// When the whole path is no longer than this, the ground target indicator is removed.
	/// </summary>
	private float m_fIndicatorPinRemoveDistance = 20f;

	protected MoveToBehaviorTemplate.MovementLayer m_activeMovementLayer = MoveToBehaviorTemplate.MovementLayer.Ground;

	protected MoveToBehaviorTemplate.MovementLayer m_alternateMovementLayer = MoveToBehaviorTemplate.MovementLayer.Ground;

	private MoveDoneDelegate m_MoveDoneDelegate;

	private object m_MoveDoneDataObject;

	private float m_navigationRange;

	/// <summary>
	/// Offset added to the end position while following a monster, so followers spread around it.
	/// Zero otherwise.
	/// </summary>
	private Vector3 m_monsterFollowOffset;

	private NodeFlags m_eValidNodeTypes = NodeFlags.All;

	private CollisionDelegate m_pCollisionDelegate;

	public Vector3 m_vLastCollisionCheck = Vector3.zero;

	public bool m_bJumping;

	public bool m_bKnockedBack;

	public Vector3 m_vJumpStart = Vector3.zero;

	public float m_fJumpTime;

	public float m_fJumpHeight;

	public float m_fKnockBack;

	/// <summary>
	/// Damage still carried by a knockback. While positive, the actor can smash through occupants
	/// instead of stopping.
	/// </summary>
	public int m_remainingKnockbackDamage;

	public bool m_bLookingAt;

	public bool m_bLockRotation;

	public Vector3 m_vLookAtPos = Vector3.zero;

	private DataCacheBehavior m_dataCache;

	public float m_fSlerpSpeed = 10f;

	private float m_fLastMoveToTarget;

	private float m_fMyRadius;

	private float m_fMyPathingRadius;

	private VectorSmoother m_vSmoothedPosition;

	/// <summary>
	/// Frame number of the last successful path recalculation by any instance. It limits how many
	/// actors get short recalculation intervals in one frame.
	/// </summary>
	private static int sm_lastFrameCountForFindPath;

	/// <summary>
	/// Built lazily the first time it is needed and reused by every instance.
	/// </summary>
	private static GameTileMap.TileMapSearchCriteria sm_buildingCollisionCriteria;

	public MoveToBehaviorTemplate.MovementLayer ActiveMovementLayer
	{
		get
		{
			return m_activeMovementLayer;
		}
	}

	public bool IgnoreQuad { get; set; }

	public float SlerpSpeed
	{
		get
		{
			return m_fSlerpSpeed;
		}
		set
		{
			m_fSlerpSpeed = value;
		}
	}

	public bool IsMoving()
	{
		return m_bLocalMove || m_bRemoteMove;
	}

	public bool IsJumping()
	{
		return m_bJumping;
	}

	public bool IsKnockedBack()
	{
		return m_bKnockedBack;
	}

	public bool IsLooking()
	{
		return m_bLookingAt;
	}

	public float GetRadius()
	{
		return m_fMyRadius;
	}

	public float GetNavigationRange()
	{
		return m_navigationRange;
	}

	public Vector3 GetFollowOffset()
	{
		return m_monsterFollowOffset;
	}

	public Vector3 GetCurrentPosition()
	{
		return m_vCurrentPos;
	}

	public Vector3 GetEndPosition()
	{
		return m_vEndPos;
	}

	public NodeFlags GetNodeFlags()
	{
		return m_eValidNodeTypes;
	}

	public Path GetPath()
	{
		return m_pPath;
	}

	public float GetPathDistance()
	{
		return m_pPath.GetPathDistance();
	}

	public void SetRotationLock(bool a_bLockRotation)
	{
		m_bLockRotation = a_bLockRotation;
	}

	/// <summary>
	/// Compares horizontal positions only. The transform's height is replaced by the end position's
	/// before measuring, and anything within 0.5 units counts as arrived.
	/// </summary>
	public bool IsAtEndPosition()
	{
		if ((bool)m_dataCache && (bool)m_dataCache.Transform)
		{
			Vector3 position = m_dataCache.Transform.position;
			position.y = m_vEndPos.y;
			if ((double)Vector3.Distance(m_vEndPos, position) <= 0.5)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adjusts a_position so a circle of the pathing radius can stand there. It does nothing when
	/// the radius is 0 or less, or when the tile map or transform is missing.
	/// </summary>
	public void GetValidPosition(ref Vector3 a_position)
	{
		if ((double)m_fMyPathingRadius <= 0.0 || MonsterClient.Instance == null || MonsterClient.Instance.TileMap == null || !m_dataCache || !m_dataCache.Transform)
		{
			return;
		}
		QuadNavTree quad = Quad;
		if (quad != null)
		{
			GameTileInfo tileInfo = MonsterClient.Instance.TileMap.Template.GetTileInfo(a_position);
			// When the target tile is blocked or unreachable, walks the node line from the current
			// position. The point is pulled back by the radius from the first blocked node, then
			// pushed out of obstacles.
			if (tileInfo == null || tileInfo.IsMovementBlocked(m_activeMovementLayer) || !MonsterClient.Instance.TileMap.CanNavigateBetween(quad, m_dataCache.Transform.position, a_position))
			{
				QueueList<QuadNavTree.NodeStep> lineOfNodes = quad.GetLineOfNodes(null, m_dataCache.Transform.position, a_position);
				for (int i = 0; i < lineOfNodes.Count; i++)
				{
					QuadNavTree.NodeStep nodeStep = lineOfNodes[i];
					if (!nodeStep.Blocked)
					{
						continue;
					}
					a_position = nodeStep.Point - nodeStep.Direction * m_fMyPathingRadius;
					Vector3 a_vPush;
					if (quad.CalculateObstaclePushVector(m_fMyPathingRadius, a_position, out a_vPush))
					{
						a_position = a_position + a_vPush;
					}
					break;
				}
			}
			QuadNode leafNode = quad.GetLeafNode(a_position);
			if (leafNode == null || leafNode.Blocked != QuadNode.BlockState.Open)
			{
				return;
			}
			// Per-axis correction counters. Each axis is corrected at most twice, which also
			// bounds the loop.
			int num = 0;
			int num2 = 0;
			bool flag;
			do
			{
				flag = false;
				// If the circle crosses an edge of the open leaf and the node beyond is blocked or
				// missing, the point moves inward by the overlap. For example, with radius 2, leaf
				// min.x 10 and x 11, a blocked left neighbour moves x to 11 + (2 - 1) = 12.
				if (num < 2 && (double)(a_position.x - m_fMyPathingRadius) < (double)leafNode.Bounds.min.x)
				{
					QuadNode leafNode2 = quad.GetLeafNode(new Vector3(a_position.x - m_fMyPathingRadius, a_position.y, a_position.z));
					if (leafNode2 == null || (leafNode2.Blocked != QuadNode.BlockState.Open))
					{
						a_position.x += m_fMyPathingRadius - (float)Math.Abs((double)a_position.x - (double)leafNode.Bounds.min.x);
						num++;
					}
				}
				if (num < 2 && (double)(a_position.x + m_fMyPathingRadius) > (double)leafNode.Bounds.max.x)
				{
					QuadNode leafNode3 = quad.GetLeafNode(new Vector3(a_position.x + m_fMyPathingRadius, a_position.y, a_position.z));
					if (leafNode3 == null || (leafNode3.Blocked != QuadNode.BlockState.Open))
					{
						a_position.x -= m_fMyPathingRadius - (float)Math.Abs((double)leafNode.Bounds.max.x - (double)a_position.x);
						flag = true;
						num++;
					}
				}
				if (num2 < 2 && (double)(a_position.z - m_fMyPathingRadius) < (double)leafNode.Bounds.min.z)
				{
					QuadNode leafNode4 = quad.GetLeafNode(new Vector3(a_position.x, a_position.y, a_position.z - m_fMyPathingRadius));
					if (leafNode4 == null || (leafNode4.Blocked != QuadNode.BlockState.Open))
					{
						a_position.z += m_fMyPathingRadius - (float)Math.Abs((double)a_position.z - (double)leafNode.Bounds.min.z);
						flag = true;
						num2++;
					}
				}
				if (num2 < 2 && (double)(a_position.z + m_fMyPathingRadius) > (double)leafNode.Bounds.max.z)
				{
					QuadNode leafNode5 = quad.GetLeafNode(new Vector3(a_position.x, a_position.y, a_position.z + m_fMyPathingRadius));
					if (leafNode5 == null || (leafNode5.Blocked != QuadNode.BlockState.Open))
					{
						a_position.z -= m_fMyPathingRadius - (float)Math.Abs((double)leafNode.Bounds.max.z - (double)a_position.z);
						flag = true;
						num2++;
					}
				}
			}
			while (flag);
		}
	}

	/// <summary>
	/// Reads sizes and layers from the template, then calls Reset so the positions start at the
	/// current transform.
	/// </summary>
	public override void OnAddToWorld()
	{
		m_dataCache = base.gameObject.GetComponent<DataCacheBehavior>();
		CharacterController component = base.gameObject.GetComponent<CharacterController>();
		// Falls back to a radius of 5 when there is no CharacterController.
		m_fMyRadius = ((!(component != null)) ? 5f : component.radius);
		MoveToBehaviorTemplate moveToBehaviorTemplate = m_pTemplate as MoveToBehaviorTemplate;
		if (moveToBehaviorTemplate != null)
		{
			m_fMyPathingRadius = moveToBehaviorTemplate.m_fPathingRadius;
			m_eValidNodeTypes = moveToBehaviorTemplate.m_eValidNodes;
			m_fIndicatorPinRemoveDistance = moveToBehaviorTemplate.m_fIndicatorPinRemoveDistance;
			m_activeMovementLayer = moveToBehaviorTemplate.m_movementLayer;
			m_alternateMovementLayer = moveToBehaviorTemplate.m_alternateMovementLayer;
			m_fSlerpSpeed = moveToBehaviorTemplate.m_fSlerpSpeed;
		}
		Reset();
		m_bLeftHanded = Convert.ToBoolean(UnityEngine.Random.Range(0, 2));
		// Buildings keep the component but disabled, so Update does not run for them.
		if (CompareTag(Constants.TAG_BUILDING))
		{
			base.enabled = false;
		}
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
	}

	/// <summary>
	/// Re-syncs the logical position, the collision sweep origin and the smoother after the
	/// transform was moved from outside. Otherwise the next frame would sweep or smooth across the
	/// jump.
	/// </summary>
	public override void OnUpdateTransform()
	{
		if ((bool)m_dataCache && (bool)m_dataCache.Transform)
		{
			m_vCurrentPos = m_dataCache.Transform.position;
		}
		m_vLastCollisionCheck = m_vCurrentPos;
		if (m_vSmoothedPosition != null)
		{
			m_vSmoothedPosition.SetValue(m_vCurrentPos);
		}
	}

	public QuadNavTree Quad
	{
		get
		{
			return SetRequiredQuad();
		}
	}

	/// <summary>
	/// Looks up the navigation tree for the active movement layer. It returns null without a client
	/// or tile map, and nothing is cached, so the Quad property repeats the lookup on each access.
	/// </summary>
	public QuadNavTree SetRequiredQuad()
	{
		if (MonsterClient.Instance == null || MonsterClient.Instance.TileMap == null)
		{
			return null;
		}
		return MonsterClient.Instance.TileMap.GetQuad(m_activeMovementLayer);
	}

	public bool MoveTo(Vector3 a_vPosition, MoveDoneDelegate a_MoveDoneDelegate, object a_MoveDoneDataObject = null)
	{
		return MoveTo(ConvertToVector2(a_vPosition), a_MoveDoneDelegate, a_MoveDoneDataObject);
	}

	public bool MoveTo_V3(Vector3 a_vPosition, MoveDoneDelegate a_MoveDoneDelegate, object a_MoveDoneDataObject = null)
	{
		return MoveTo(ConvertToVector2(a_vPosition), a_MoveDoneDelegate, a_MoveDoneDataObject);
	}

	public bool MoveTo(Vector3 a_vPosition)
	{
		return MoveTo(ConvertToVector2(a_vPosition), null, null);
	}

	public bool MoveTo(Vector2 a_vPosition)
	{
		return MoveTo(a_vPosition, null, null);
	}

	/// <summary>
	/// Starts a path walk to a ground-level point. Returns false if the point is within 0.1 units
	/// of the current end position, or if no path exists, in which case the actor is reset.
	/// </summary>
	public bool MoveTo(Vector2 a_vPosition, MoveDoneDelegate a_MoveDoneDelegate, object a_MoveDoneDataObject = null)
	{
		if ((double)(a_vPosition - ConvertToVector2(m_vEndPos)).magnitude < (double)MOVE_EPSILON)
		{
			return false;
		}
		if (m_MoveDoneDelegate != null)
		{
			// The replaced move's delegate is told newLocation = true before the new move is set
			// up.
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, true, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_bLocalMove = true;
		m_bJumping = false;
		m_bKnockedBack = false;
		m_bLookingAt = false;
		m_vEndPos = ConvertToVector3(a_vPosition);
		m_endTargetData = null;
		m_fDistance = 0f;
		// The path is searched before the new delegate is stored, so a failed search never reports
		// to the new caller.
		if (!m_pPath.FindPath(Quad, m_vCurrentPos, m_vEndPos, false, m_eValidNodeTypes, m_fMyPathingRadius))
		{
			Reset();
			return false;
		}
		m_forcePathRecalculation = false;
		m_pCollisionDelegate = null;
		m_MoveDoneDelegate = a_MoveDoneDelegate;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		return true;
	}

	/// <summary>
	/// Starts or keeps following a target actor. UpdateMovement recomputes the end position every
	/// frame from the target's transform or the fixed location, plus the direction offset and
	/// follow offset.
	/// </summary>
	public bool MoveToTarget(DataCacheBehavior a_targetDataCache, Nullable<Vector3> a_targetLocation = null, Direction a_direction = Direction.Invalid, MoveDoneDelegate a_MoveDoneDelegate = null, TileCoord a_coord = null, object a_MoveDoneDataObject = null)
	{
		if (MonsterClient.Instance == null || MonsterClient.Instance.TileMap == null)
		{
			return false;
		}
		if (a_targetDataCache == null || a_targetDataCache.m_pCoreObject == null)
		{
			return false;
		}
		if (a_targetDataCache.gameObject.CompareTag(Constants.TAG_MONSTER))
		{
			// Minions and mind-controlled actors following a monster pick one random spot 12 to 20
			// units away by turning their own transform. This happens only while no offset is set,
			// so the spot stays fixed for later calls.
			if ((CompareTag(Constants.TAG_MINION) || ((bool)m_dataCache.AcquireTargetBehavior && m_dataCache.AcquireTargetBehavior.m_LogicType == AcquireTargetBehaviorTemplate.AcquireTargetLogicType.HUMAN_MIND_CONTROL_LOGIC)) && m_monsterFollowOffset == Vector3.zero)
			{
				m_dataCache.Transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f));
				m_monsterFollowOffset = m_dataCache.Transform.forward * (12f + UnityEngine.Random.Range(0f, 8f));
				m_navigationRange = GetRadius();
			}
		}
		else
		{
			m_monsterFollowOffset = Vector3.zero;
		}
		// Same target and direction: the running move continues untouched and reports success.
		if (m_endTargetData == a_targetDataCache && m_endTargetDirection == a_direction)
		{
			return true;
		}
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_vEndPos = (a_targetLocation.HasValue ? a_targetLocation.Value : a_targetDataCache.Transform.position) + GetTargetDirectionOffset(a_direction);
		m_vEndPos.y = MonsterClient.Instance.GroundHeight;
		m_vEndPos += m_monsterFollowOffset;
		// When the target is unreachable, non-monsters stop. Monsters instead send themselves a
		// move event to the clamped reachable point and drop the target highlight, and the call
		// still returns false.
		if (!MonsterClient.Instance.TileMap.CanNavigateBetween(Quad, m_vCurrentPos, m_vEndPos) || !m_pPath.FindPath(Quad, m_vCurrentPos, m_vEndPos, false, m_eValidNodeTypes, m_fMyPathingRadius))
		{
			if (!base.gameObject.CompareTag(Constants.TAG_MONSTER))
			{
				Reset();
				return false;
			}
			Vector3 a_endPosition = MonsterClient.Instance.TileMap.ClampMoveTo(m_dataCache.Transform.position, m_vEndPos);
			MoveData moveData = new MoveData();
			moveData.SetTargetLocation(a_endPosition);
			EventParticipant eventParticipant = new EventParticipant();
			eventParticipant.AddData(moveData);
			m_dataCache.AgentBehavior.OnEventMoveTo(eventParticipant, Events.EVENT_MOVE);
			m_dataCache.AcquireTargetBehavior.UnHighlightTarget(a_targetDataCache.gameObject);
			return false;
		}
		m_bLocalMove = true;
		m_bJumping = false;
		m_bKnockedBack = false;
		m_bLookingAt = false;
		m_endTargetData = a_targetDataCache;
		m_pEndTargetLocation = a_targetLocation;
		m_endTargetDirection = a_direction;
		m_fDistance = 0f;
		m_forcePathRecalculation = false;
		m_MoveDoneDelegate = a_MoveDoneDelegate;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		m_pCollisionDelegate = null;
		return true;
	}

	/// <summary>
	/// Starts a jump to a fixed point. Progress is timed by a_fJumpTime rather than by speed, and
	/// a_fKnockBackForce is used by UpdateCollisions to knock back actors touched on the way.
	/// </summary>
	public bool JumpTo(Vector3 a_vPosition, float a_fJumpTime, float a_fJumpHeight, float a_fKnockBackForce = 0f, MoveDoneDelegate a_MoveDone = null, CollisionDelegate a_CollsionDelegate = null, object a_MoveDoneDataObject = null)
	{
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_bLocalMove = true;
		m_bJumping = true;
		m_bKnockedBack = false;
		m_bLookingAt = false;
		m_vEndPos = a_vPosition;
		m_vEndPos.y = MonsterClient.Instance.GroundHeight;
		m_endTargetData = null;
		m_fDistance = 0f;
		m_vJumpStart = m_vCurrentPos;
		m_fJumpTime = a_fJumpTime;
		// The apex height is at least 1.
		m_fJumpHeight = Mathf.Clamp(a_fJumpHeight, 1f, float.MaxValue);
		m_fKnockBack = a_fKnockBackForce;
		m_MoveDoneDelegate = a_MoveDone;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		m_pCollisionDelegate = a_CollsionDelegate;
		return true;
	}

	/// <summary>
	/// Starts a knockback arc toward a ground point. With a_bVerifyOpenLanding, a blocked or
	/// out-of-sight landing is moved to the first obstacle hit. It is then pulled back by the
	/// pathing radius if the flight is longer than that radius and the pulled-back tile is open.
	/// </summary>
	public bool KnockBack(Vector2 a_vPosition, float a_fJumpTime, float a_fJumpHeight, bool a_bVerifyOpenLanding, int m_knockBackDamage = 0, MoveDoneDelegate a_MoveDone = null, CollisionDelegate a_CollsionDelegate = null, object a_MoveDoneDataObject = null)
	{
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_bLocalMove = true;
		m_bJumping = false;
		m_bKnockedBack = true;
		m_bLookingAt = false;
		m_vEndPos = ConvertToVector3(a_vPosition);
		m_endTargetData = null;
		QuadNavTree quad = Quad;
		if (quad != null)
		{
			if (a_bVerifyOpenLanding)
			{
				GameTileInfo tileInfo = MonsterClient.Instance.TileMap.Template.GetTileInfo(m_vEndPos);
				if ((tileInfo != null && tileInfo.IsMovementBlocked(ActiveMovementLayer)) || !quad.IsLineOfSight(m_dataCache.Transform.position, m_vEndPos))
				{
					Vector3 a_vHitPoint;
					bool flag = quad.IsLineOfSight(m_dataCache.Transform.position, m_vEndPos, out a_vHitPoint);
					if (!flag)
					{
						Vector3 vector = m_vEndPos - m_dataCache.Transform.position;
						Vector3 vector2 = vector.normalized * m_fMyPathingRadius;
						Vector3 vector3 = a_vHitPoint - vector2;
						m_vEndPos = a_vHitPoint;
						m_vEndPos.y = MonsterClient.Instance.GroundHeight;
						if (vector.sqrMagnitude > vector2.sqrMagnitude)
						{
							tileInfo = MonsterClient.Instance.TileMap.Template.GetTileInfo(vector3);
							if (tileInfo != null && !tileInfo.IsMovementBlocked(ActiveMovementLayer))
							{
								m_vEndPos = vector3;
								m_vEndPos.y = MonsterClient.Instance.GroundHeight;
							}
						}
					}
				}
			}
		}
		m_fDistance = 0f;
		m_vJumpStart = m_vCurrentPos;
		m_fJumpTime = a_fJumpTime;
		m_fJumpHeight = Mathf.Clamp(a_fJumpHeight, 1f, float.MaxValue);
		// Knocked-back actors do not knock back others in turn.
		m_fKnockBack = 0f;
		m_remainingKnockbackDamage = m_knockBackDamage;
		m_MoveDoneDelegate = a_MoveDone;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		m_pCollisionDelegate = a_CollsionDelegate;
		return true;
	}

	/// <summary>
	/// Sets both the jumping and knocked-back flags. UpdateMovement then treats this as an arc, and
	/// UpdateCollisions stops sweeping for its whole duration.
	/// </summary>
	public bool Push(Vector3 a_vPosition, float a_fJumpTime, float a_fJumpHeight, MoveDoneDelegate a_MoveDone = null, CollisionDelegate a_CollsionDelegate = null, object a_MoveDoneDataObject = null)
	{
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_bLocalMove = true;
		m_bJumping = true;
		m_bKnockedBack = true;
		m_bLookingAt = false;
		m_vEndPos = a_vPosition;
		m_vEndPos.y = MonsterClient.Instance.GroundHeight;
		m_endTargetData = null;
		m_fDistance = 0f;
		m_vJumpStart = m_vCurrentPos;
		m_fJumpTime = a_fJumpTime;
		m_fJumpHeight = Mathf.Clamp(a_fJumpHeight, 1f, float.MaxValue);
		m_fKnockBack = 0f;
		m_MoveDoneDelegate = a_MoveDone;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		m_pCollisionDelegate = a_CollsionDelegate;
		return true;
	}

	/// <summary>
	/// Like JumpTo, but lands on the target's current position plus the follow offset. The target
	/// is stored as the end target, so the landing point tracks it while airborne.
	/// </summary>
	public bool JumpToTarget(GameObject a_pTarget, float a_fJumpTime, float a_fJumpHeight, float a_fKnockBackForce = 0f, MoveDoneDelegate a_MoveDone = null, CollisionDelegate a_CollsionDelegate = null, object a_MoveDoneDataObject = null)
	{
		DataCacheBehavior component = a_pTarget.GetComponent<DataCacheBehavior>();
		if (component == null || component.m_pCoreObject == null)
		{
			return false;
		}
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_bLocalMove = true;
		m_bJumping = true;
		m_bKnockedBack = false;
		m_bLookingAt = false;
		m_vEndPos = component.Transform.position;
		m_vEndPos.y = MonsterClient.Instance.GroundHeight;
		m_vEndPos += m_monsterFollowOffset;
		m_endTargetData = component;
		m_fDistance = 0f;
		m_vJumpStart = m_vCurrentPos;
		m_fJumpTime = a_fJumpTime;
		m_fJumpHeight = Mathf.Clamp(a_fJumpHeight, 1f, float.MaxValue);
		m_fKnockBack = a_fKnockBackForce;
		m_MoveDoneDelegate = a_MoveDone;
		m_MoveDoneDataObject = a_MoveDoneDataObject;
		m_pCollisionDelegate = a_CollsionDelegate;
		return true;
	}

	/// <summary>
	/// Turns toward a point. With a_bUpdateNow the rotation is set at once; otherwise
	/// UpdateCharacter turns gradually, and only while not jumping, locked or knocked back.
	/// </summary>
	public void LookAt(Vector3 a_vPosition, bool a_bUpdateNow = false)
	{
		m_bLookingAt = true;
		m_vLookAtPos = a_vPosition;
		if (a_bUpdateNow && (bool)m_dataCache && (bool)m_dataCache.Transform)
		{
			Vector3 vector = m_vLookAtPos - m_dataCache.Transform.position;
			vector.y = 0f;
			vector.Normalize();
			Quaternion rotation = default(Quaternion);
			rotation.SetLookRotation(vector, Vector3.up);
			m_dataCache.Transform.rotation = rotation;
		}
	}

	/// <summary>
	/// Probes points every CHARGE_PATH_STEP along the direction and returns the farthest one whose
	/// path is no longer than a_fMaxDistance. Unreachable probes are skipped, and the search stops
	/// at the first path that is too long. It reuses the movement Path, so the actor's current
	/// route is replaced.
	/// </summary>
	public Vector3 GetChargeDestination(Vector3 a_vStartPosition, Vector3 a_vDirection, float a_fMaxDistance)
	{
		float num = CHARGE_PATH_STEP;
		Vector3 result = a_vStartPosition;
		while (!((double)num > (double)a_fMaxDistance))
		{
			Vector3 vector = a_vStartPosition + num * a_vDirection;
			bool flag = m_pPath.FindPath(Quad, a_vStartPosition, vector, false, m_eValidNodeTypes, m_fMyPathingRadius);
			if (flag)
			{
				if ((double)m_pPath.GetPathDistance() > (double)a_fMaxDistance)
				{
					break;
				}
				result = vector;
			}
			num += CHARGE_PATH_STEP;
		}
		return result;
	}

	/// <summary>
	/// Re-targets the acquired target at most every 0.25 seconds and returns true between
	/// refreshes. Without a target, only the timer advances.
	/// </summary>
	public bool MoveToCurrentTarget()
	{
		bool result = true;
		if (Time.time >= m_fLastMoveToTarget + MOVETO_TARGET_INTERVAL)
		{
			GameObject targetObject = m_dataCache.AcquireTargetBehavior.TargetObject;
			if (targetObject != null)
			{
				DataCacheBehavior component = targetObject.GetComponent<DataCacheBehavior>();
				if ((bool)component)
				{
					result = MoveToTarget(component, m_dataCache.AcquireTargetBehavior.TargetLocation, m_dataCache.AcquireTargetBehavior.TargetDirection);
				}
			}
			m_fLastMoveToTarget = Time.time;
		}
		return result;
	}

	/// <summary>
	/// A delegate passed here is stored and then fired at once by Reset with newLocation false.
	/// </summary>
	public bool Stop(MoveDoneDelegate a_MoveDone = null, object a_MoveDoneDataObject = null)
	{
		if (a_MoveDone != null)
		{
			m_MoveDoneDelegate = a_MoveDone;
			m_MoveDoneDataObject = a_MoveDoneDataObject;
		}
		Reset();
		return true;
	}

	/// <summary>
	/// Ends every kind of movement, fires any pending delegate and clears the target. Dropping the
	/// smoother makes the next UpdateSmoother rebuild it at the transform, and resetting m_fTime
	/// means no elapsed time is carried into the next move.
	/// </summary>
	public void Reset()
	{
		m_bLocalMove = (m_bJumping = (m_bKnockedBack = (m_bLookingAt = false)));
		if ((bool)m_dataCache && (bool)m_dataCache.Transform)
		{
			m_vLastCollisionCheck = (m_vCurrentPos = (m_vEndPos = m_dataCache.Transform.position));
		}
		else
		{
			m_vLastCollisionCheck = (m_vCurrentPos = (m_vEndPos = base.transform.position));
		}
		if (m_MoveDoneDelegate != null)
		{
			m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
			m_MoveDoneDataObject = null;
			m_MoveDoneDelegate = null;
		}
		m_endTargetData = null;
		m_endTargetDirection = Direction.Invalid;
		Nullable<Vector3> nullable = default(Nullable<Vector3>);
		m_pEndTargetLocation = nullable;
		m_bLockRotation = false;
		m_vSmoothedPosition = null;
		m_fTime = GetCurrentTime();
		IgnoreQuad = false;
	}

	public void ResetMovementLayers()
	{
		MoveToBehaviorTemplate moveToBehaviorTemplate = m_pTemplate as MoveToBehaviorTemplate;
		if (moveToBehaviorTemplate != null)
		{
			m_activeMovementLayer = moveToBehaviorTemplate.m_movementLayer;
			m_alternateMovementLayer = moveToBehaviorTemplate.m_alternateMovementLayer;
		}
	}

	/// <summary>
	/// Teleports the transform and cancels any movement.
	/// </summary>
	public void SetCurrentPosition(Vector3 a_vCurrentPos)
	{
		m_dataCache.Transform.position = a_vCurrentPos;
		Reset();
	}

	/// <summary>
	/// Swaps the active and alternate layers when they differ. It then moves the actor off a tile
	/// that is blocked on the new layer and cancels abilities aimed at it.
	/// </summary>
	public void SwitchMovementLayer()
	{
		if (m_alternateMovementLayer != m_activeMovementLayer)
		{
			MoveToBehaviorTemplate.MovementLayer activeMovementLayer = m_activeMovementLayer;
			m_activeMovementLayer = m_alternateMovementLayer;
			m_alternateMovementLayer = activeMovementLayer;
			MonsterClient.Instance.MonsterTeleporter.ChangeLayer(m_activeMovementLayer.ToLayer());
			SetRequiredQuad();
			PushToOpenTile();
			m_dataCache.AcquireTargetBehavior.CancelAbilitiesTargettingMe();
		}
	}

	/// <summary>
	/// If the current tile blocks the active layer, teleports to the centre of the nearest open
	/// tile in the surrounding ring of radius 1, measured by squared distance. It stays put if none
	/// is open.
	/// </summary>
	public void PushToOpenTile()
	{
		Vector3 position = m_dataCache.Transform.position;
		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		GameTileInfo tileInfo = tileMap.Template.GetTileInfo(position);
		if (tileInfo == null || !tileInfo.IsMovementBlocked(ActiveMovementLayer))
		{
			return;
		}
		TileCoord tileCoord = null;
		float num = 0f;
		foreach (TileCoord surrounding in tileMap.GetSurrounding(tileInfo.Coord, 1))
		{
			if (!tileMap.Template.GetTileInfo(surrounding).IsMovementBlocked(ActiveMovementLayer))
			{
				float num2 = Vector3.SqrMagnitude(position - tileMap.Template.GetTileCenter(surrounding));
				if (tileCoord == null || num > num2)
				{
					tileCoord = surrounding;
					num = num2;
				}
			}
		}
		if (tileCoord != null)
		{
			SetCurrentPosition(tileMap.Template.GetTileCenter(tileCoord));
		}
	}

	/// <summary>
	/// Prefers the timer wheel's clock when it exists, so movement follows that timer.
	/// </summary>
	protected float GetCurrentTime()
	{
		if (TimerWheel.sm_Instance != null)
		{
			return TimerWheel.sm_Instance.GetCurrentTime();
		}
		return Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// Negative speeds are treated as 0, so a path walk stalls rather than running backward.
	/// </summary>
	protected float GetCurrentSpeed()
	{
		float movementDistancePerSecond = m_dataCache.ActorData.MovementDistancePerSecond;
		if ((double)movementDistancePerSecond < 0.0)
		{
			movementDistancePerSecond = 0f;
		}
		return movementDistancePerSecond;
	}

	/// <summary>
	/// Dead actors or ones without ActorData stop moving and get their delegate fired once.
	/// </summary>
	protected void Update()
	{
		if (MonsterClient.Instance == null || m_dataCache == null)
		{
			return;
		}
		if (!m_dataCache.ActorData || m_dataCache.ActorData.IsDead)
		{
			if (m_bLocalMove)
			{
				m_bLocalMove = (m_bJumping = (m_bKnockedBack = false));
				if (m_MoveDoneDelegate != null)
				{
					m_MoveDoneDelegate.Invoke(base.gameObject, m_MoveDoneDataObject, false, DamageActionTypes.DAT_DEATH);
					m_MoveDoneDataObject = null;
					m_MoveDoneDelegate = null;
				}
				m_pCollisionDelegate = null;
			}
		}
		else
		{
			float deltaTime = Time.deltaTime;
			// Captured before UpdateMovement, which can clear m_bKnockedBack on landing, so
			// rotation is still suppressed on the landing frame.
			bool bKnockedBack = m_bKnockedBack;
			if ((bool)m_dataCache && (bool)m_dataCache.CharacterController && (bool)m_dataCache.ActorData && (bool)m_dataCache.AgentBehavior)
			{
				UpdateMovement();
				UpdateCollisions();
				UpdateSmoother(deltaTime);
				UpdateCharacter(deltaTime, bKnockedBack);
			}
		}
	}

	protected void UpdateMovement()
	{
		float num = GetCurrentTime();
		if (m_bLocalMove && m_dataCache.CharacterController.enabled)
		{
			if ((bool)m_endTargetData && (bool)m_endTargetData.Transform)
			{
				m_vEndPos = (m_pEndTargetLocation.HasValue ? m_pEndTargetLocation.Value : m_endTargetData.Transform.position) + GetTargetDirectionOffset(m_endTargetDirection);
				m_vEndPos.y = MonsterClient.Instance.GroundHeight;
				m_vEndPos += m_monsterFollowOffset;
			}
			// Recalculation interval: 0.7 s for monsters and 4 s by default. Within 140 units,
			// when no recalculation has run yet this frame, it scales from 0.7 up. At 70 units the
			// squared distance is 4900, giving 0.7 + 0.25*3.3 = 1.525 s.
			if (!m_bJumping && !m_bKnockedBack && (m_pPath != null || m_forcePathRecalculation))
			{
				float sqrMagnitude = (m_vCurrentPos - m_vEndPos).sqrMagnitude;
				float num2 = 4f;
				if (base.CompareTag(Constants.TAG_MONSTER))
				{
					num2 = 0.7f;
				}
				else if (sm_lastFrameCountForFindPath != Time.frameCount && (double)sqrMagnitude < 19600.0)
				{
					num2 = 0.7f + sqrMagnitude / 19600f * 3.3f;
				}
				if (m_pPath != null && (double)(m_pPath.WhenCalculated + num2) < (double)Time.time)
				{
					if (!m_pPath.FindPath(Quad, m_vCurrentPos, m_vEndPos, false, m_eValidNodeTypes, m_fMyPathingRadius))
					{
						Reset();
						return;
					}
					sm_lastFrameCountForFindPath = Time.frameCount;
					m_forcePathRecalculation = false;
					m_fDistance = 0f;
				}
			}
			float num3 = num - m_fTime;
			DamageActionTypes damageActionTypes = DamageActionTypes.DAT_DEATH;
			if (num3 > 0f)
			{
				if (m_bJumping || m_bKnockedBack)
				{
					// For arcs, progress is time, so the curve position depends only on elapsed
					// seconds.
					m_fDistance += num3;
					Vector3 pointOnJump = GetPointOnJump(m_fDistance);
					if (damageActionTypes != DamageActionTypes.DAT_KNOCKWALL)
					{
						float a_fRadius = m_fMyPathingRadius;
						if (m_bJumping)
						{
							a_fRadius = 0.1f;
						}
						// Jumps test a 0.1 radius and knockbacks the full pathing radius. A
						// blocked sample counts only if the tile is blocked or an occupant stops
						// the flight.
						bool flag = !Quad.Root.CanStep(pointOnJump) || Quad.IsAreaBlocked(a_fRadius, pointOnJump);
						if (!IgnoreQuad && flag)
						{
							GameTileMap tileMap = MonsterClient.Instance.TileMap;
							TileCoord coord = tileMap.GetCoord(pointOnJump);
							GameTileInfo tileInfo = MonsterClient.Instance.TileMap.Template.GetTileInfo(coord);
							bool flag2 = tileInfo == null || tileInfo.IsMovementBlocked(ActiveMovementLayer, true);
							if (m_bKnockedBack)
							{
								GameObject occupant = MonsterClient.Instance.TileMap.GetOccupant(coord);
								if ((bool)occupant && m_remainingKnockbackDamage >= 0)
								{
									ActorData component = occupant.GetComponent<ActorData>();
									if ((bool)component)
									{
										// Health before the hit is subtracted from the carried
										// damage. With 50 damage against 30 health the occupant
										// dies and 20 remains, so the flight continues. A
										// survivor, or damage running out, makes the occupant
										// count as a wall.
										int num4 = (int)component.Health;
										if (m_remainingKnockbackDamage > 0)
										{
											MonsterClientUtility.DamageObject(base.gameObject, occupant, m_remainingKnockbackDamage, DamageFlag.DF_COMBO);
											m_remainingKnockbackDamage = Mathf.Max(0, m_remainingKnockbackDamage - num4);
											if (!component.IsDead)
											{
												m_remainingKnockbackDamage = 0;
											}
										}
										if (m_remainingKnockbackDamage <= 0)
										{
											flag2 = true;
										}
									}
								}
							}
							if (flag2)
							{
								damageActionTypes = DamageActionTypes.DAT_KNOCKWALL;
								m_vCurrentPos = new Vector3(m_dataCache.Transform.position.x, m_dataCache.Transform.position.y * m_fTime, m_dataCache.Transform.position.z);
								// On hitting a wall the landing point becomes the nearest valid
								// spot at ground height.
								Vector3 a_position = new Vector3(m_vCurrentPos.x, MonsterClient.Instance.GroundHeight, m_vCurrentPos.z);
								GetValidPosition(ref a_position);
								m_vEndPos = a_position;
							}
						}
					}
					if (damageActionTypes == DamageActionTypes.DAT_KNOCKWALL)
					{
						// After a wall hit, only the height keeps following the arc; the
						// horizontal position stays where the hit happened.
						m_vCurrentPos = new Vector3(m_vCurrentPos.x, pointOnJump.y, m_vCurrentPos.z);
					}
					else
					{
						m_vCurrentPos = pointOnJump;
					}
					// Touching the ground ends the arc early and reports DAT_KNOCKGROUND unless a
					// wall was already hit.
					if ((double)pointOnJump.y <= (double)MonsterClient.Instance.GroundHeight)
					{
						m_fDistance = m_fJumpTime;
						if (damageActionTypes != DamageActionTypes.DAT_KNOCKWALL)
						{
							damageActionTypes = DamageActionTypes.DAT_KNOCKGROUND;
						}
					}
					if (m_fDistance >= m_fJumpTime)
					{
						m_bJumping = (m_bKnockedBack = (m_bLocalMove = false));
						if (m_bLockRotation)
						{
							if (m_vSmoothedPosition != null)
							{
								m_vSmoothedPosition.SetValue(m_vCurrentPos);
								m_vSmoothedPosition.SetVelocity(Vector3.zero);
							}
							if ((bool)m_dataCache && (bool)m_dataCache.Transform)
							{
								m_dataCache.Transform.position = m_vCurrentPos;
							}
							m_vLastCollisionCheck = m_vCurrentPos;
						}
					}
				}
				else
				{
					if (m_pPath == null)
					{
						throw new Exception("m_bLocalMove is true but path is null!");
					}
					// Moves by the difference between two path samples instead of jumping to the
					// sample. Offsets from pushes and collisions are kept, and the step is
					// refused, resetting the actor, if it lands on a blocked tile.
					Vector3 pointOnPath = m_pPath.GetPointOnPath(m_fDistance);
					m_fDistance += num3 * GetCurrentSpeed();
					Vector3 pointOnPath2 = m_pPath.GetPointOnPath(m_fDistance);
					GameTileInfo tileInfo2 = MonsterClient.Instance.TileMap.Template.GetTileInfo(pointOnPath2);
					if ((IgnoreQuad || Quad.Root.CanStep(pointOnPath2)) && tileInfo2 != null && !tileInfo2.IsMovementBlocked(ActiveMovementLayer, true))
					{
						m_vCurrentPos += pointOnPath2 - pointOnPath;
					}
					else
					{
						Reset();
						return;
					}
					if (m_fDistance >= m_pPath.GetPathDistance())
					{
						m_bLocalMove = false;
						float sqrMagnitude2 = (m_vCurrentPos - m_vEndPos).sqrMagnitude;
						// If the walk ended more than about 2.65 units (square root of 7) from the
						// end, for example because the path stopped short, the actor is turned to
						// face the end.
						if (sqrMagnitude2 > 7f)
						{
							LookAt(m_vEndPos, true);
						}
					}
					if (m_fIndicatorPinRemoveDistance >= m_pPath.GetPathDistance())
					{
						m_dataCache.AcquireTargetBehavior.RemoveGroundTargetLocation(true);
					}
				}
			}
			// The completion delegate and target are cleared in the same frame the move ends.
			if (!m_bLocalMove)
			{
				if (m_MoveDoneDelegate != null)
				{
					m_MoveDoneDelegate(base.gameObject, m_MoveDoneDataObject, false, damageActionTypes);
					m_MoveDoneDataObject = null;
					m_MoveDoneDelegate = null;
				}
				m_pCollisionDelegate = null;
				m_endTargetData = null;
			}
		}
		else if (m_bRemoteMove && m_vSmoothedPosition != null && (m_vSmoothedPosition.GetValue() - m_vCurrentPos).sqrMagnitude < MOVE_EPSILON * MOVE_EPSILON)
		{
			m_bRemoteMove = false;
		}
		m_fTime = num;
	}

	protected bool UpdateSmoother(float a_fDeltaTime)
	{
		if (m_vSmoothedPosition == null)
		{
			m_vSmoothedPosition = new VectorSmoother(m_dataCache.Transform.position, Vector3.zero);
		}
		m_vSmoothedPosition.Update(m_vCurrentPos, SMOOTHER_TIME, a_fDeltaTime);
		return true;
	}

	/// <summary>
	/// Sweeps from the last checked position to the current one in steps of half the own radius, or
	/// the whole distance if shorter, and separates from overlapping actors at each sample. It
	/// returns true if any contact was accepted.
	/// </summary>
	protected bool UpdateCollisions()
	{
		Vector3 vector = m_vCurrentPos;
		bool result = false;
		Vector3 vector2 = vector - m_vLastCollisionCheck;
		float num = vector2.magnitude;
		vector2.Normalize();
		List<GameObject> list = new List<GameObject>();
		float num2 = Mathf.Min(m_fMyRadius * 0.5f, num);
		float num3 = 0f;
		bool flag = false;
		while ((double)num3 <= (double)num && !flag)
		{
			if ((double)num3 >= (double)num)
			{
				num3 = num;
				flag = true;
			}
			Vector3 vector3 = m_vLastCollisionCheck + vector2 * num3;
			// Jumping actors skip collisions entirely and leave m_vLastCollisionCheck unchanged,
			// so the first sweep after landing starts at the take-off point.
			if (m_bJumping)
			{
				return false;
			}
			if (base.gameObject.layer != Constants.UNDERGROUND_LAYER && base.gameObject.layer != Constants.AERIAL_LAYER)
			{
				Collider[] array = Physics.OverlapSphere(vector3, m_fMyRadius + MAX_RADIUS, (int)Constants.ACTOR_MASK);
				Collider[] array2 = array;
				foreach (Collider collider in array2)
				{
					GameObject gameObject = collider.gameObject;
					if (gameObject == null || gameObject == base.gameObject || list.Contains(gameObject))
					{
						continue;
					}
					DataCacheBehavior component = gameObject.GetComponent<DataCacheBehavior>();
					if (component == null || component.AgentBehavior == null || component.Transform == null)
					{
						continue;
					}
					Vector3 position = component.Transform.position;
					Vector3 vector4 = position - vector3;
					vector4.y = 0f;
					float magnitude = vector4.magnitude;
					// Overlap depth uses horizontal distance only. It must exceed 0.1 units to
					// count, and each actor is handled at most once per call.
					float num4 = m_fMyRadius + component.AgentBehavior.GetRadius() - magnitude;
					if (!((double)num4 > (double)MOVE_EPSILON))
					{
						continue;
					}
					if ((double)magnitude > 0.0)
					{
						vector4.Normalize();
					}
					else
					{
						vector4 = new Vector3(0f, 1f, 0f);
					}
					list.Add(gameObject);
					if (m_pCollisionDelegate != null && !m_pCollisionDelegate(gameObject))
					{
						continue;
					}
					result = true;
					if ((double)m_fKnockBack > 0.0 && !component.AgentBehavior.IsKnockedBack())
					{
						Vector3 v = vector4 * (component.AgentBehavior.GetRadius() + GetRadius() + m_fKnockBack);
						Vector3 vector5 = component.Transform.position + v;
						component.AgentBehavior.KnockBack(new Vector2(vector5.x, vector5.z), m_fKnockBack * 0.3f, m_fJumpHeight * 0.5f * m_fKnockBack, true, base.gameObject);
					}
					bool flag2 = false;
					// First tries to shove the other actor straight away, then to either side. If
					// it cannot be moved, this actor steps back and sidesteps instead, trying the
					// other side and flipping handedness when the preferred side is blocked.
					if (m_dataCache.AgentBehavior.CanShove(component.AgentBehavior) && component.MoveBehavior != null)
					{
						flag2 = component.MoveBehavior.Push(vector4 * num4);
						if (!flag2)
						{
							Vector3 vector6 = Vector3.Cross(vector4, Vector3.up) * num4;
							flag2 = component.MoveBehavior.Push(vector6) || component.MoveBehavior.Push(-vector6);
						}
					}
					if (flag2)
					{
						continue;
					}
					Push(-vector4 * num4);
					Vector3 vector8 = Vector3.Cross(vector4, Vector3.up);
					vector8 = Vector3.ClampMagnitude(vector8, num4);
					if (!m_bLeftHanded)
					{
						vector8 = -vector8;
					}
					if (!Push(vector8))
					{
						Push(-vector8);
						m_bLeftHanded = !m_bLeftHanded;
					}
				}
			}
			// Combo and turret buildings also push enemy soldiers and minions found by the
			// tile-map search.
			if ((bool)m_dataCache.ActorData && (m_dataCache.ActorData.IsComboBuilding || m_dataCache.ActorData.IsTurretBuilding))
			{
				UpdateCollisionsWithBuilding(Time.deltaTime, vector, vector3);
			}
			num3 += num2;
		}
		m_vLastCollisionCheck = m_vCurrentPos;
		return result;
	}

	/// <summary>
	/// Pushes each found actor directly away from a_ourPosition by its overlap with this actor's
	/// radius. Actors not overlapping are left alone.
	/// </summary>
	private void UpdateCollisionsWithBuilding(float a_deltaTime, Vector3 a_ourPosition, Vector3 a_collisionCenter)
	{
		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		Vector3 center = a_collisionCenter;
		if (sm_buildingCollisionCriteria == null)
		{
			sm_buildingCollisionCriteria = new GameTileMap.TileMapSearchCriteria((GameObject actor) => GameTileMap.ActorIsType(actor, new ActorType[] { ActorType.AT_Enemy_Soldier, ActorType.AT_Minion }));
		}
		List<GameObject> list = tileMap.FindActors(center, sm_buildingCollisionCriteria);
		foreach (GameObject current in list)
		{
			DataCacheBehavior component = current.GetComponent<DataCacheBehavior>();
			if (!(component == null))
			{
				Vector3 position = component.Transform.position;
				Vector3 vector = position - a_ourPosition;
				float magnitude = vector.magnitude;
				float num = m_fMyRadius + component.AgentBehavior.GetRadius() - magnitude;
				if (component.MoveBehavior != null && num > 0f)
				{
					component.MoveBehavior.Push(vector.normalized * num);
				}
			}
		}
	}

	/// <summary>
	/// Shifts the logical position by at most speed times delta time, at ground height, if that
	/// spot can be stepped on. The smoothed value moves by the same amount so the visual does not
	/// lag, and a path recalculation is requested. It fails when the smoother does not exist yet.
	/// </summary>
	protected bool Push(Vector3 a_vPush)
	{
		a_vPush = Vector3.ClampMagnitude(a_vPush, GetCurrentSpeed() * Time.deltaTime);
		if (m_vSmoothedPosition == null)
		{
			return false;
		}
		Vector3 vector = m_vCurrentPos + a_vPush;
		vector.y = MonsterClient.Instance.GroundHeight;
		if (!IgnoreQuad && !Quad.Root.CanStep(vector))
		{
			return false;
		}
		m_vCurrentPos = vector;
		ForcePathRecalculation();
		if (m_vSmoothedPosition != null)
		{
			m_vSmoothedPosition.SetValue(m_vSmoothedPosition.GetValue() + a_vPush);
		}
		return true;
	}

	public void ForcePathRecalculation()
	{
		m_forcePathRecalculation = true;
	}

	protected bool UpdateCharacter(float a_fDeltaTime, bool a_bKnockedBack)
	{
		Vector3 position = m_dataCache.Transform.position;
		Vector3 value = m_vSmoothedPosition.GetValue();
		Vector3 motion = value - position;
		// Collision detection is off during the Move calls so this actor's own moves do not
		// register against other controllers.
		m_dataCache.CharacterController.detectCollisions = false;
		float magnitude = motion.magnitude;
		if ((double)magnitude > 0.05000000074505806 && m_dataCache.CharacterController.enabled && (IgnoreQuad || Quad.Root.CanStep(value)))
		{
			m_dataCache.CharacterController.Move(motion);
		}
		m_dataCache.CharacterController.detectCollisions = true;
		if (!m_bJumping && !m_bLockRotation && !a_bKnockedBack)
		{
			value = m_dataCache.Transform.position;
			// Heights within 10 units of the ground are snapped to it; anything farther, such as
			// an arc apex, is left alone.
			if ((double)Math.Abs(value.y - MonsterClient.Instance.GroundHeight) <= 10.0)
			{
				value.y = MonsterClient.Instance.GroundHeight;
			}
			motion = value - m_dataCache.Transform.position;
			magnitude = motion.magnitude;
			if ((double)magnitude > 0.05000000074505806 && m_dataCache.CharacterController.enabled && (IgnoreQuad || Quad.Root.CanStep(value)))
			{
				m_dataCache.CharacterController.Move(motion);
			}
			if (!m_bLookingAt)
			{
				Vector3 vector = m_dataCache.Transform.position - position;
				vector.y = 0f;
				float magnitude2 = vector.magnitude;
				if ((double)magnitude2 > 0.009999999776482582)
				{
					vector *= 1f / magnitude2;
					Quaternion rotation = default(Quaternion);
					rotation.SetLookRotation(vector, Vector3.up);
					// Faces the direction actually moved, blending by deltaTime times the slerp
					// speed clamped to 0..1. A speed of 10 at 0.016 s blends 16% per frame.
					m_dataCache.Transform.rotation = Quaternion.Slerp(m_dataCache.Transform.rotation, rotation, Mathf.Clamp(a_fDeltaTime * m_fSlerpSpeed, 0f, 1f));
				}
			}
			else
			{
				Vector3 vector2 = m_vLookAtPos - m_dataCache.Transform.position;
				vector2.y = 0f;
				vector2.Normalize();
				if (vector2 != Vector3.zero)
				{
					Quaternion rotation2 = default(Quaternion);
					rotation2.SetLookRotation(vector2, Vector3.up);
					// RotateTowards limits the turn to m_fSlerpSpeed degrees per second toward the
					// look point.
					m_dataCache.Transform.rotation = Quaternion.RotateTowards(m_dataCache.Transform.rotation, rotation2, m_fSlerpSpeed * a_fDeltaTime);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the arc position at a_fTime: a straight line up to an apex above the midpoint at
	/// ground height plus m_fJumpHeight, then a straight line down to the end. With a jump time of
	/// 1, time 0.25 is halfway to the apex. It throws unless a jump or knockback is active.
	/// </summary>
	public Vector3 GetPointOnJump(float a_fTime)
	{
		if (!m_bJumping && !m_bKnockedBack)
		{
			throw new Exception("GetPointOnJump() called when not in jumping state!");
		}
		if ((double)a_fTime <= 0.0)
		{
			return m_vJumpStart;
		}
		if ((double)a_fTime >= (double)m_fJumpTime)
		{
			return m_vEndPos;
		}
		Vector3 a = Vector3.Lerp(m_vJumpStart, m_vEndPos, 0.5f);
		a.y = MonsterClient.Instance.GroundHeight + m_fJumpHeight;
		float num = m_fJumpTime * 0.5f;
		if ((double)a_fTime < (double)num)
		{
			return Vector3.Lerp(m_vJumpStart, a, a_fTime / num);
		}
		return Vector3.Lerp(a, m_vEndPos, (a_fTime - num) / num);
	}

	protected void OnMonsterSwap(EventParticipant a_participant, Events a_event)
	{
	}

	public static Vector2 ConvertToVector2(Vector3 a_vPosition)
	{
		return new Vector2(a_vPosition.x, a_vPosition.z);
	}

	private static Vector3 ConvertToVector3(Vector2 a_vPosition)
	{
		return new Vector3(a_vPosition.x, MonsterClient.Instance.GroundHeight, a_vPosition.y);
	}

	/// <summary>
	/// Quantizes 0..max into 0..255. With max 10, 5 becomes 128, and ByteToFloat turns 128 back
	/// into 5, each step being max/256.
	/// </summary>
	private static byte FloatToByte(float a_fValue, float a_fMaxValue)
	{
		return (byte)Mathf.Clamp((int)(a_fValue * (256f / a_fMaxValue)), 0, 255);
	}

	private static float ByteToFloat(byte a_nValue, float a_fMaxValue)
	{
		return (float)(int)a_nValue / (256f / a_fMaxValue);
	}

	/// <summary>
	/// Offset of one tile in the given direction, shortened to the basic attack range when longer.
	/// It is zero for Invalid or when there is no ability behaviour.
	/// </summary>
	public Vector3 GetTargetDirectionOffset(Direction a_direction)
	{
		if (a_direction == Direction.Invalid || m_dataCache == null || m_dataCache.AbilityBehavior == null)
		{
			return Vector3.zero;
		}
		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		Vector3 directionVector = tileMap.GetDirectionVector(a_direction);
		float tileSize = tileMap.Template.m_tileSize;
		Vector3 vector = tileSize * directionVector;
		float basicAttackRange = m_dataCache.AbilityBehavior.BasicAttackRange;
		if ((double)vector.magnitude > (double)basicAttackRange)
		{
			vector = vector.normalized * basicAttackRange;
		}
		return vector;
	}
}
