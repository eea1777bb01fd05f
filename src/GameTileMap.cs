using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The live tile map of a level (the "TileMap" object, beside its GameTileMapTemplate): places
/// the occupants, keeps which tile each covers, answers the tile queries of actions and
/// targeting, and keeps one navigation tree per movement layer in step with the blocked tiles.
/// </summary>
[AddComponentMenu("Game/Behaviors/GameTileMap")]
public class GameTileMap : MonoBehaviour
{
	private const string SUB_SYSTEM = "GameTileMap";

	public delegate bool TileMapSearchCriteria(GameObject a_actor);

	private static readonly MoveToBehaviorTemplate.MovementLayer[] sm_layers =
	{
		MoveToBehaviorTemplate.MovementLayer.Underground,
		MoveToBehaviorTemplate.MovementLayer.Ground,
		MoveToBehaviorTemplate.MovementLayer.Aerial,
		MoveToBehaviorTemplate.MovementLayer.Roller
	};

	private GameTileMapTemplate m_template;
	private readonly Dictionary<MoveToBehaviorTemplate.MovementLayer, QuadNavTree> m_navTrees = new Dictionary<MoveToBehaviorTemplate.MovementLayer, QuadNavTree>();
	private readonly List<GameOccupantInfo> m_registered = new List<GameOccupantInfo>();
	private readonly List<Action<GameTileMap>> m_mapReadyCallbacks = new List<Action<GameTileMap>>();

	public bool IsMapReady { get; private set; }

	public GameTileMapTemplate Template
	{
		get
		{
			if (m_template == null)
			{
				m_template = GetComponent<GameTileMapTemplate>();
			}
			return m_template;
		}
	}

	public float TileSize
	{
		get { return Template != null ? Template.m_tileSize : 0f; }
	}

	public QuadNavTree GroundNavTree
	{
		get { return GetQuad(MoveToBehaviorTemplate.MovementLayer.Ground); }
	}

	void Start()
	{
		BuildMap();
	}

	/// <summary>
	/// Places the template's occupants and the occupants already in the scene, builds the
	/// navigation trees and tells everyone waiting that the map is ready.
	/// </summary>
	public void BuildMap()
	{
		if (IsMapReady || Template == null)
		{
			return;
		}
		Template.BuildGrid();

		foreach (GameOccupantInfo info in Template.m_occupants)
		{
			if (info == null || info.IsOccupied || info.TileOccupantTemplateID == 0)
			{
				continue;
			}
			GameObject instance = CoreObjectFactory.cofSingleton.InstantiateByID(info.TileOccupantTemplateID);
			TileOccupant occupant = instance != null ? instance.GetComponentInChildren<TileOccupant>() : null;
			if (occupant == null)
			{
				Logger.LogError(SUB_SYSTEM, "No TileOccupant for template " + info.TileOccupantTemplateID);
				continue;
			}
			RegisterOccupant(occupant, info, true);
		}

		foreach (TileOccupant occupant in UnityEngine.Object.FindObjectsOfType<TileOccupant>())
		{
			if (occupant.OccupantInfo != null)
			{
				continue;
			}
			TemplateID templateID = occupant.GetComponentInParent<TemplateID>();
			GameOccupantInfo info = new GameOccupantInfo
			{
				Coord = GetCoord(occupant.transform.position),
				TileOccupantTemplateID = templateID != null ? (int)templateID : 0,
				Orientation = TileOrientation.NoRotation,
				GameOccupantId = GameUtils.GetUniqueId()
			};
			if (info.Coord.IsValid)
			{
				RegisterOccupant(occupant, info, false);
			}
		}

		RebuildQuadNavTrees();
		IsMapReady = true;
		foreach (Action<GameTileMap> callback in m_mapReadyCallbacks.ToArray())
		{
			callback(this);
		}
	}

	/// <summary>
	/// a_callback runs once the map is built, straight away when it already is.
	/// </summary>
	public void RegisterForMapReady(Action<GameTileMap> a_callback)
	{
		if (a_callback == null)
		{
			return;
		}
		m_mapReadyCallbacks.Add(a_callback);
		if (IsMapReady)
		{
			a_callback(this);
		}
	}

	public void UnregisterMapReady(Action<GameTileMap> a_callback)
	{
		m_mapReadyCallbacks.Remove(a_callback);
	}

	#region Occupants

	public List<GameTileInfo> GetFootprints(GameOccupantInfo a_info)
	{
		TileOccupantTemplate template = a_info.Template;
		if (template != null)
		{
			return template.GetFootprints(Template, a_info.Coord, a_info.Orientation);
		}
		List<GameTileInfo> single = new List<GameTileInfo>();
		GameTileInfo tile = Template.GetTileInfo(a_info.Coord);
		if (tile != null)
		{
			single.Add(tile);
		}
		return single;
	}

	/// <summary>
	/// Puts a_occupant on the map at a_info's tile and turning, centred on its footprint. Fails
	/// when a tile is off the map or held by a different occupant (one with the same
	/// GameOccupantId is replaced, as an upgrade does). a_attachToMap parents it to the map.
	/// </summary>
	public bool RegisterOccupant(TileOccupant a_occupant, GameOccupantInfo a_info, bool a_attachToMap = false)
	{
		if (a_occupant == null || a_info == null || Template == null)
		{
			return false;
		}
		TileOccupant previousInstance = a_info.InGameInstance;
		a_info.InGameInstance = a_occupant;
		List<GameTileInfo> footprints = GetFootprints(a_info);
		int width = 1, height = 1;
		if (a_occupant.Template != null)
		{
			a_occupant.Template.GetSize(a_info.Orientation, out width, out height);
		}
		bool fits = footprints.Count == width * height;
		foreach (GameTileInfo tile in footprints)
		{
			GameOccupantInfo other = tile.OccupantInfo;
			if (other != null && other != a_info && other.IsOccupied && other.GameOccupantId != a_info.GameOccupantId)
			{
				fits = false;
			}
		}
		if (!fits)
		{
			a_info.InGameInstance = previousInstance;
			Logger.LogError(SUB_SYSTEM, "Cannot place " + a_occupant.name + " at " + a_info.Coord);
			return false;
		}

		foreach (GameTileInfo tile in footprints)
		{
			GameOccupantInfo other = tile.OccupantInfo;
			if (other != null && other != a_info)
			{
				m_registered.Remove(other);
			}
			tile.OccupantInfo = a_info;
		}
		a_info.TileMap = this;
		a_occupant.OccupantInfo = a_info;
		if (!m_registered.Contains(a_info))
		{
			m_registered.Add(a_info);
		}
		Template.AddOccupantInfo(a_info);

		Transform occupantTransform = a_occupant.transform;
		if (a_attachToMap)
		{
			occupantTransform.parent = transform;
		}
		occupantTransform.position = FootprintCenter(a_info.Coord, width, height);
		occupantTransform.rotation = Template.transform.rotation * Quaternion.Euler(0f, 90f * (int)a_info.Orientation, 0f);

		UpdateNavigation(footprints, false);
		a_occupant.Initialize(this);
		return true;
	}

	private Vector3 FootprintCenter(TileCoord a_origin, int a_width, int a_height)
	{
		return Template.GetTileCenter(a_origin) + new Vector3((a_width - 1) * 0.5f * TileSize, 0f, (a_height - 1) * 0.5f * TileSize);
	}

	/// <summary>
	/// Moves a_info's footprint so its lower-left tile is a_newTile.
	/// </summary>
	public void MoveOccupant(GameOccupantInfo a_info, GameTileInfo a_newTile)
	{
		List<GameTileInfo> changed = ClearFootprints(a_info);
		a_info.Coord = a_newTile.Coord;
		foreach (GameTileInfo tile in GetFootprints(a_info))
		{
			tile.OccupantInfo = a_info;
			changed.Add(tile);
		}
		UpdateNavigation(changed, false);
		if (a_info.InGameInstance != null)
		{
			a_info.InGameInstance.Initialize(this);
		}
	}

	/// <summary>
	/// Frees the tiles a_info covers; the object stays listed among the map's objects.
	/// </summary>
	public void ClearOccupant(GameOccupantInfo a_info)
	{
		UpdateNavigation(ClearFootprints(a_info), false);
	}

	private List<GameTileInfo> ClearFootprints(GameOccupantInfo a_info)
	{
		List<GameTileInfo> cleared = new List<GameTileInfo>();
		foreach (GameTileInfo tile in GetFootprints(a_info))
		{
			if (tile.OccupantInfo == a_info)
			{
				tile.ClearOccupant();
				cleared.Add(tile);
			}
		}
		return cleared;
	}

	public GameObject GetOccupant(TileCoord a_coord)
	{
		GameTileInfo tile = Template != null ? Template.GetTileInfo(a_coord) : null;
		if (tile == null || !tile.IsOccupied)
		{
			return null;
		}
		return tile.OccupantInfo.InGameInstance.gameObject;
	}

	/// <summary>
	/// Every object registered on the map that still exists, dead or alive.
	/// </summary>
	public List<GameObject> GetAllTileObjects()
	{
		List<GameObject> objects = new List<GameObject>();
		m_registered.RemoveAll(info => info.InGameInstance == null);
		foreach (GameOccupantInfo info in m_registered)
		{
			objects.Add(info.InGameInstance.gameObject);
		}
		return objects;
	}

	/// <summary>
	/// The actors standing on a_coord (its occupant included) that pass a_criteria.
	/// </summary>
	public List<GameObject> FindActors(TileCoord a_coord, TileMapSearchCriteria a_criteria)
	{
		List<GameObject> found = new List<GameObject>();
		if (Template == null || a_coord == null || !a_coord.IsValid)
		{
			return found;
		}
		GameObject occupant = GetOccupant(a_coord);
		if (occupant != null && occupant.activeInHierarchy && (a_criteria == null || a_criteria(occupant)))
		{
			found.Add(occupant);
		}
		foreach (ActorData actor in UnityEngine.Object.FindObjectsOfType<ActorData>())
		{
			GameObject actorObject = actor.gameObject;
			if (actorObject == occupant || !actorObject.activeInHierarchy)
			{
				continue;
			}
			if (Template.GetCoordFromMap(actorObject.transform.position) == a_coord && (a_criteria == null || a_criteria(actorObject)))
			{
				found.Add(actorObject);
			}
		}
		return found;
	}

	public List<GameObject> FindActors(Vector3 a_position, TileMapSearchCriteria a_criteria)
	{
		return FindActors(GetCoord(a_position), a_criteria);
	}

	public static bool ActorIsType(GameObject a_actor, ActorType[] a_types)
	{
		ActorData data = a_actor != null ? a_actor.GetComponent<ActorData>() : null;
		return data != null && a_types != null && Array.IndexOf(a_types, data.m_ActorType) >= 0;
	}

	public static bool ActorHasTag(GameObject a_actor, params string[] a_tags)
	{
		return a_actor != null && a_tags != null && Array.IndexOf(a_tags, a_actor.tag) >= 0;
	}

	#endregion

	#region Tiles

	public TileCoord GetCoord(Vector3 a_position)
	{
		return Template != null ? Template.GetCoordFromMap(a_position) : TileCoord.Invalid;
	}

	public TileCoord GetAdjacent(TileCoord a_coord, Direction a_facing, DirectionModification a_modification = DirectionModification.Forward, int a_distance = 1)
	{
		return Template.GetAdjacent(a_coord, a_facing, a_modification, a_distance);
	}

	/// <summary>
	/// The valid tiles within a_radius steps of a_coord, a_coord itself left out.
	/// </summary>
	public List<TileCoord> GetSurrounding(TileCoord a_coord, int a_radius)
	{
		List<TileCoord> surrounding = new List<TileCoord>();
		for (int y = -a_radius; y <= a_radius; ++y)
		{
			for (int x = -a_radius; x <= a_radius; ++x)
			{
				TileCoord coord = Template.GetCoordFromXY(a_coord.X + x, a_coord.Y + y);
				if ((x != 0 || y != 0) && coord.IsValid)
				{
					surrounding.Add(coord);
				}
			}
		}
		return surrounding;
	}

	/// <summary>
	/// The tiles a straight line from a_start to a_end crosses, in order; Invalid for a stretch
	/// off the map.
	/// </summary>
	public List<TileCoord> GetTilesBetween(Vector3 a_start, Vector3 a_end)
	{
		List<TileCoord> tiles = new List<TileCoord>();
		Vector3 line = a_end - a_start;
		line.y = 0f;
		int steps = Mathf.Max(1, Mathf.CeilToInt(line.magnitude / (TileSize * 0.25f)));
		for (int i = 0; i <= steps; ++i)
		{
			TileCoord coord = GetCoord(a_start + line * ((float)i / steps));
			if (tiles.Count == 0 || tiles[tiles.Count - 1] != coord)
			{
				tiles.Add(coord);
			}
		}
		return tiles;
	}

	public bool IsTileWalkable(TileCoord a_coord)
	{
		GameTileInfo tile = Template.GetTileInfo(a_coord);
		return tile != null && !tile.IsMovementBlocked(MoveToBehaviorTemplate.MovementLayer.Ground);
	}

	public void BlockTile(TileCoord a_coord, bool a_rebuildZonesNow)
	{
		SetTileBlocked(a_coord, true, a_rebuildZonesNow);
	}

	public void UnblockTile(TileCoord a_coord, bool a_rebuildZonesNow)
	{
		SetTileBlocked(a_coord, false, a_rebuildZonesNow);
	}

	private void SetTileBlocked(TileCoord a_coord, bool a_blocked, bool a_rebuildZonesNow)
	{
		GameTileInfo tile = Template.GetTileInfo(a_coord);
		if (tile != null)
		{
			tile.IsBlocked = a_blocked;
			UpdateNavigation(new List<GameTileInfo> { tile }, a_rebuildZonesNow);
		}
	}

	/// <summary>
	/// Direction of the flat vector from a_from to a_to, to the nearest eighth of a turn.
	/// </summary>
	public Direction GetDirection(Vector3 a_from, Vector3 a_to)
	{
		Vector3 delta = a_to - a_from;
		if (Mathf.Abs(delta.x) < 0.0001f && Mathf.Abs(delta.z) < 0.0001f)
		{
			return Direction.Invalid;
		}
		return GetDirection(Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg);
	}

	/// <summary>
	/// Direction of a heading in degrees about y (0 faces +z, North; 90 faces +x, East).
	/// </summary>
	public Direction GetDirection(float a_yaw)
	{
		int step = Mathf.RoundToInt(a_yaw / 45f) % 8;
		return (Direction)(step < 0 ? step + 8 : step);
	}

	/// <summary>
	/// One tile step toward a_direction in tiles (diagonals are (±1, 0, ±1)).
	/// </summary>
	public Vector3 GetDirectionVector(Direction a_direction)
	{
		return GameTileMapTemplate.GetStep(a_direction);
	}

	/// <summary>
	/// Keeps a_to on the map, half a tile in from its edge.
	/// </summary>
	public Vector3 ClampMoveTo(Vector3 a_from, Vector3 a_to)
	{
		if (Template == null)
		{
			return a_to;
		}
		Vector3 origin = Template.Origin;
		float margin = TileSize * 0.5f;
		a_to.x = Mathf.Clamp(a_to.x, origin.x + margin, origin.x + Template.m_width * TileSize - margin);
		a_to.z = Mathf.Clamp(a_to.z, origin.z + margin, origin.z + Template.m_height * TileSize - margin);
		return a_to;
	}

	#endregion

	#region Navigation

	public QuadNavTree GetQuad(MoveToBehaviorTemplate.MovementLayer a_layer)
	{
		QuadNavTree tree;
		return m_navTrees.TryGetValue(a_layer, out tree) ? tree : null;
	}

	public bool CanNavigateBetween(QuadNavTree a_quad, Vector3 a_from, Vector3 a_to)
	{
		return a_quad != null && a_quad.CanNavigateBetween(a_from, a_to);
	}

	/// <summary>
	/// Builds every layer's tree again from the tiles.
	/// </summary>
	public void RebuildQuadNavTrees()
	{
		if (Template == null)
		{
			return;
		}
		Template.BuildGrid();
		Bounds bounds = new Bounds(Template.Center, new Vector3(Template.m_width * TileSize, 0f, Template.m_height * TileSize));
		foreach (MoveToBehaviorTemplate.MovementLayer layer in sm_layers)
		{
			QuadNavTree tree = GetQuad(layer);
			if (tree == null)
			{
				GameObject treeObject = new GameObject("NavTree_" + layer);
				treeObject.transform.parent = transform;
				tree = treeObject.AddComponent<QuadNavTree>();
				m_navTrees[layer] = tree;
			}
			tree.Zones.Clear();
			tree.Initialize(bounds, false, TileSize, Template.m_width, Template.m_height);
			for (int x = 0; x < Template.m_width; ++x)
			{
				for (int y = 0; y < Template.m_height; ++y)
				{
					GameTileInfo tile = Template.GetTileInfo(Template.GetCoordFromXY(x, y));
					tree.Root.InsertTile(Template.GetTileCenter(tile.Coord), tile.IsMovementBlocked(layer));
				}
			}
			tree.PostInitialize();
			tree.RebuildZones();
		}
	}

	/// <summary>
	/// Brings the trees in line with a_oldTile and a_newTile (either may be null) and with the
	/// whole footprint of whatever occupies them.
	/// </summary>
	public void ClearAndSetQuad(GameTileInfo a_oldTile, GameTileInfo a_newTile, bool a_rebuildZonesNow = true)
	{
		List<GameTileInfo> tiles = new List<GameTileInfo>();
		foreach (GameTileInfo tile in new[] { a_oldTile, a_newTile })
		{
			if (tile == null)
			{
				continue;
			}
			tiles.Add(tile);
			if (tile.IsOccupied)
			{
				tiles.AddRange(GetFootprints(tile.OccupantInfo));
			}
		}
		UpdateNavigation(tiles, a_rebuildZonesNow);
	}

	private void UpdateNavigation(List<GameTileInfo> a_tiles, bool a_rebuildZonesNow)
	{
		foreach (KeyValuePair<MoveToBehaviorTemplate.MovementLayer, QuadNavTree> pair in m_navTrees)
		{
			QuadNavTree tree = pair.Value;
			foreach (GameTileInfo tile in a_tiles)
			{
				tree.Root.InsertTile(Template.GetTileCenter(tile.Coord), tile.IsMovementBlocked(pair.Key));
			}
			if (a_rebuildZonesNow)
			{
				tree.RebuildZones();
			}
			else
			{
				tree.ZonesAreDirty = true;
			}
		}
	}

	#endregion
}
