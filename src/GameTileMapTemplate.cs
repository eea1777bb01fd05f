using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's tile grid: m_width columns along world x and m_height rows along world z, each
/// m_tileSize wide, with tile (0,0) at the object's position (its lower-left corner). Holds the
/// saved tiles and the occupants placed on them.
/// </summary>
[AddComponentMenu("Game/Templates/GameTileMapTemplate")]
public class GameTileMapTemplate : MonoBehaviour
{
	private static readonly int[] sm_stepX = { 0, 1, 1, 1, 0, -1, -1, -1 };
	private static readonly int[] sm_stepY = { 1, 1, 0, -1, -1, -1, 0, 1 };

	private static GameTileMapTemplate sm_active;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_tileSize = 10f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_width = 1;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_height = 1;
	/// <summary>Saved tiles; tiles missing from the list are open ground.</summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<GameTileInfo> m_tiles = new List<GameTileInfo>();
	/// <summary>Occupants the level places when the map is built.</summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<GameOccupantInfo> m_occupants = new List<GameOccupantInfo>();

	private GameTileInfo[,] m_grid;
	private readonly Dictionary<int, GameOccupantInfo> m_occupantsById = new Dictionary<int, GameOccupantInfo>();

	public Vector3 Origin
	{
		get { return transform.position; }
	}

	public Vector3 Center
	{
		get { return Origin + new Vector3(m_width * m_tileSize * 0.5f, 0f, m_height * m_tileSize * 0.5f); }
	}

	public Vector3 RotationAxis
	{
		get { return Vector3.up; }
	}

	void Awake()
	{
		sm_active = this;
	}

	void OnDestroy()
	{
		if (sm_active == this)
		{
			sm_active = null;
		}
	}

	/// <summary>
	/// Builds the grid from the saved tiles (once) and makes this the map that
	/// IsPointOverSolidGround answers for.
	/// </summary>
	public void BuildGrid()
	{
		sm_active = this;
		if (m_grid != null)
		{
			return;
		}
		m_grid = new GameTileInfo[Mathf.Max(1, m_width), Mathf.Max(1, m_height)];
		foreach (GameTileInfo tile in m_tiles)
		{
			if (tile != null && tile.Coord != null && InRange(tile.Coord.X, tile.Coord.Y))
			{
				m_grid[tile.Coord.X, tile.Coord.Y] = tile;
			}
		}
		for (int x = 0; x < m_width; ++x)
		{
			for (int y = 0; y < m_height; ++y)
			{
				if (m_grid[x, y] == null)
				{
					m_grid[x, y] = new GameTileInfo { Coord = new TileCoord(x, y) };
				}
			}
		}
		m_occupantsById.Clear();
		foreach (GameOccupantInfo info in m_occupants)
		{
			AddOccupantInfo(info);
		}
	}

	public void AddOccupantInfo(GameOccupantInfo a_info)
	{
		if (a_info != null)
		{
			m_occupantsById[a_info.GameOccupantId] = a_info;
		}
	}

	public GameOccupantInfo GetOccupantInfo(int a_gameOccupantId)
	{
		GameOccupantInfo info;
		return m_occupantsById.TryGetValue(a_gameOccupantId, out info) ? info : null;
	}

	private bool InRange(int a_x, int a_y)
	{
		return a_x >= 0 && a_y >= 0 && a_x < m_width && a_y < m_height;
	}

	public TileCoord GetCoordFromXY(int a_x, int a_y)
	{
		return InRange(a_x, a_y) ? new TileCoord(a_x, a_y) : TileCoord.Invalid;
	}

	public TileCoord GetCoordFromMap(Vector3 a_position)
	{
		Vector3 local = a_position - Origin;
		return GetCoordFromXY(Mathf.FloorToInt(local.x / m_tileSize), Mathf.FloorToInt(local.z / m_tileSize));
	}

	public GameTileInfo GetTileInfo(TileCoord a_coord)
	{
		if (a_coord == null || !InRange(a_coord.X, a_coord.Y))
		{
			return null;
		}
		BuildGrid();
		return m_grid[a_coord.X, a_coord.Y];
	}

	public GameTileInfo GetTileInfo(Vector3 a_position)
	{
		return GetTileInfo(GetCoordFromMap(a_position));
	}

	public Vector3 GetTileCenter(TileCoord a_coord)
	{
		if (a_coord == null)
		{
			return Origin;
		}
		return Origin + new Vector3((a_coord.X + 0.5f) * m_tileSize, 0f, (a_coord.Y + 0.5f) * m_tileSize);
	}

	/// <summary>
	/// The tile a_distance steps from a_coord toward a_facing turned by a_modification (North is
	/// +z, East +x); Invalid when that is off the map.
	/// </summary>
	public TileCoord GetAdjacent(TileCoord a_coord, Direction a_facing, DirectionModification a_modification, int a_distance)
	{
		if (a_coord == null || !a_coord.IsValid)
		{
			return TileCoord.Invalid;
		}
		Direction direction = a_facing.Modify(a_modification);
		if (direction == Direction.Invalid || a_distance == 0)
		{
			return a_coord;
		}
		return GetCoordFromXY(a_coord.X + sm_stepX[(int)direction] * a_distance, a_coord.Y + sm_stepY[(int)direction] * a_distance);
	}

	public static Vector3 GetStep(Direction a_direction)
	{
		if (a_direction == Direction.Invalid)
		{
			return Vector3.zero;
		}
		return new Vector3(sm_stepX[(int)a_direction], 0f, sm_stepY[(int)a_direction]);
	}

	/// <summary>
	/// True when a_point lies over a tile of the current map; the padding the navigation tree adds
	/// around the map is not ground.
	/// </summary>
	public static bool IsPointOverSolidGround(Vector3 a_point)
	{
		return sm_active != null && sm_active.GetTileInfo(a_point) != null;
	}
}
