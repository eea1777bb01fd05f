/*
 * Spawns pooled markers for targeting: a single ground marker at a chosen location, and chain
 * markers on tiles laid out by GridPatternBehavior. A lazily created singleton component maps each
 * marker type to a prefab loaded by asset path and reloads the map on every level load. Static
 * fields track the current ground marker and the frame it was placed, plus one marker per tile
 * coordinate. RemoveChainMarkers relies on those entries to return markers to the pool and
 * unhighlight occupants.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Miscellaneous/TargetMarker")]
public class TargetMarker : MonoBehaviour
{
	private Dictionary<MarkerType, GameObject> m_markerPrefabs;

	public enum MarkerType
	{
		None = 0,
		Arrow,
		Ground,
		ChainTile
	}

	/// <summary>
	/// Includes None, which the loops over this array skip.
	/// </summary>
	public static readonly MarkerType[] MarkerTypes = System.Enum.GetValues(typeof(MarkerType)) as MarkerType[];

	/// <summary>
	/// Reuses a scene object named TargetMarker or creates one, and marks it DontSave. It adds the
	/// component if missing and runs Init whenever the cached instance is null.
	/// </summary>
	public static TargetMarker Instance
	{
		get
		{
			if (sm_instance == null)
			{
				GameObject targetMarker = GameObject.Find("TargetMarker");
				if (targetMarker == null)
				{
					targetMarker = new GameObject("TargetMarker");
				}

				targetMarker.hideFlags |= HideFlags.DontSave;
				sm_instance = targetMarker.GetComponent<TargetMarker>() ?? targetMarker.AddComponent<TargetMarker>();
				sm_instance.Init();
			}
			return sm_instance;
		}
	}

	public static bool CanPlaceTargetMarker(GameObject a_gameObject)
	{
		return a_gameObject != null && a_gameObject.CompareTag(Constants.TAG_MONSTER);
	}

	/// <summary>
	/// The Clear is needed because SetPrefab uses Dictionary.Add, which throws on a duplicate key,
	/// and Init runs again on every level load. Arrow gets no prefab, so the indexer returns null
	/// for it.
	/// </summary>
	private void Init()
	{
		if (m_markerPrefabs == null)
		{
			m_markerPrefabs = new Dictionary<MarkerType, GameObject>();
		}
		m_markerPrefabs.Clear();

		SetPrefab(MarkerType.Ground, "UI/Indicator_Pin_Blue.prefab");
		SetPrefab(MarkerType.ChainTile, "UI/Chain_Indicator.prefab");
	}

	public void OnLevelWasLoaded()
	{
		Init();
	}

	public void SetPrefab(MarkerType a_type, string a_name)
	{
		if (a_type == MarkerType.None)
			return;

		GameObject gameObject = AssetFactory.Instance().LoadAsset(a_name) as GameObject;

		m_markerPrefabs.Add(a_type, gameObject);
	}

	/// <summary>
	/// TryGetValue leaves found null for a type with no prefab.
	/// </summary>
	public GameObject this[MarkerType a_type]
	{
		get
		{
			GameObject found;

			m_markerPrefabs.TryGetValue(a_type, out found);

			return found;
		}
	}

	/// <summary>
	/// Sets the showing flag before the pool request, so it stays set even if the request fails.
	/// The new marker replaces the previous one, which goes back to the pool, so at most one ground
	/// marker exists. The placement frame drives the buffer in RemoveGroundTargetMarker.
	/// </summary>
	public static void AddGroundTargetMarker(Vector3 a_location)
	{
		m_isShowingGroundMarker = true;
		GameObject prefab = Instance[MarkerType.Ground];
		var targetMarker = BaseClient.Instance.PoolManager.RequestObject(prefab, default(Transform), null) as GameObject;
		if (targetMarker == null)
		{
			return ;
		}

		targetMarker.SetActive(true);
		m_previousGroundFrame = Time.frameCount;
		Animator animator = targetMarker.GetComponentInChildren<Animator>();
		animator.SetBool("Loop", true);

		// Optimization: moved this assignment earlier so we don't cause the prefab to play it's Start method
		// twice.  The second time, from applying the target position.  This also avoids pop-in which looks
		// junky.
		targetMarker.transform.position = a_location;

		if (m_previousGroundMarker)
		{
			BaseClient.Instance.PoolManager.ReturnObject(m_previousGroundMarker);
		}

		m_previousGroundMarker = targetMarker;
		AudioManager.Instance().Play(MonsterClient.Instance.SectorConstants.m_waypointSelectSound.m_soundGroup, 0);
	}

	/// <summary>
	/// With animate, the marker stays in place and is kept as the previous marker; it stops looping
	/// only if more than 10 frames have passed. Placed at frame 100, a removal at frame 111 stops
	/// the loop and one at frame 110 does not. Without animate, the marker goes back to the pool at
	/// once.
	/// </summary>
	public static void RemoveGroundTargetMarker(bool animate)
	{
		if (m_previousGroundMarker != null)
		{
			m_isShowingGroundMarker = false;
			if (animate)
			{
				// HACK: This is a bit of a hack.  Ideally we would want to have an "end"
				// animation to play, so the marker wouldn't disappear upon the tap ending.
				// Unfortunately there's not an ability to do smooth attach/detaching, so this
				// is a good enough solution for now.
				const int k_buffer = 10;
				if (m_previousGroundFrame + k_buffer < Time.frameCount)
				{
					Animator animator = m_previousGroundMarker.GetComponentInChildren<Animator>();
					if (animator)
					{
						animator.SetBool("Loop", false);
					}
				}
			}
			else
			{
				BaseClient.Instance.PoolManager.ReturnObject(m_previousGroundMarker);
				m_previousGroundMarker = null;
			}
		}
	}

	public static bool IsShowingGroundMarker()
	{
		return m_isShowingGroundMarker;
	}

	public static void PlaceChainMarkers(GameObject a_target, Vector3? a_targetPosition, Direction a_direction,
		GameObject a_patternObject, int a_recursionDepth, Material a_material = null)
	{
		if (a_patternObject)
		{
			GridPatternBehavior.ApplyPattern(null, a_target, a_patternObject, a_direction.Modify(DirectionModification.Back), PatternBehaviorCallback, null, a_recursionDepth);
		}
	}

	/// <summary>
	/// Recurses into an occupant's own indicator pattern before the duplicate check, lowering the
	/// depth each time so recursion ends at 0. Each coordinate gets at most one marker, and the
	/// occupant, which may be null, is highlighted. The result is always AT_Undefined.
	/// </summary>
	public static ActorType PatternBehaviorCallback(GameObject a_source, GameObject a_patternOrigin, TileCoord a_coord, int a_recursionDepth)
	{
		Vector3 targetPosition = MonsterClient.Instance.TileMap.Template.GetTileCenter(a_coord);

		GameObject occupant = MonsterClient.Instance.TileMap.GetOccupant(a_coord);

		if (a_recursionDepth > 0 && occupant)
		{
			var tileOccupant = occupant.GetComponent<TileOccupant>();

			if (tileOccupant.Template.m_indicatorPatternObject)
			{
				PlaceChainMarkers(occupant, targetPosition, MonsterClient.Instance.TileMap.GetDirection(targetPosition, a_patternOrigin.transform.position), tileOccupant.Template.m_indicatorPatternObject, a_recursionDepth - 1);
			}
		}

		if (m_tileMarkers.ContainsKey(a_coord))
		{
			return ActorType.AT_Undefined;
		}

		GameObject marker = BaseClient.Instance.PoolManager.RequestObject(Instance[MarkerType.ChainTile]);
		marker.transform.position = targetPosition;
		m_tileMarkers.Add(a_coord, marker);

		AcquireTargetBehavior acquireTargetBehavior = null;
		if (MonsterClient.Instance.CurrentMonster != null)
		{
			acquireTargetBehavior = MonsterClient.Instance.CurrentMonster.AcquireTargetBehavior;
		}

		if (acquireTargetBehavior)
		{
			acquireTargetBehavior.HighlightTarget(occupant, true);
		}

		return ActorType.AT_Undefined;
	}

	/// <summary>
	/// Skips entries whose marker is null, and finds each occupant again from the marker's position
	/// to unhighlight it. The table is then emptied.
	/// </summary>
	public static void RemoveChainMarkers()
	{
		AcquireTargetBehavior acquireTargetBehavior = null;
		if (m_tileMarkers.Count > 0 && MonsterClient.Instance.CurrentMonster != null)
		{
			acquireTargetBehavior = MonsterClient.Instance.CurrentMonster.AcquireTargetBehavior;
		}

		foreach (GameObject marker in m_tileMarkers.Values)
		{
			if (marker == null)
			{
				continue;
			}

			BaseClient.Instance.PoolManager.ReturnObject(marker);

			if (acquireTargetBehavior)
			{
				var coord = MonsterClient.Instance.TileMap.GetCoord(marker.transform.position);
				var occupant = MonsterClient.Instance.TileMap.GetOccupant(coord);
				acquireTargetBehavior.UnHighlightTarget(occupant);
			}
		}

		m_tileMarkers.Clear();
	}

	/// <summary>
	/// Prefabs that are null, such as Arrow's, end the inner loop at once.
	/// </summary>
	public static bool IsTargetMarker(GameObject a_object)
	{
		// Loop through all the types.  If a_object is a pooled copy of the given marker type, or a
		// child of one, return true.
		for (int i = 0; i < MarkerTypes.Length; ++i)
		{
			MarkerType type = MarkerTypes[i];
			if (type == MarkerType.None)
			{
				continue;
			}

			GameObject prefab = Instance[type];
			for (Transform parent = a_object.transform; prefab && parent != null; parent = parent.parent)
			{
				if (BaseClient.Instance.PoolManager.GetPrefab(parent.gameObject) == prefab)
				{
					return true;
				}
			}
		}

		return false;
	}

	private static GameObject m_previousGroundMarker = null;
	private static bool m_isShowingGroundMarker = false;
	private static int m_previousGroundFrame = 0;
	private static Dictionary<TileCoord, GameObject> m_tileMarkers = new Dictionary<TileCoord, GameObject>();
	private static TargetMarker sm_instance;

}
