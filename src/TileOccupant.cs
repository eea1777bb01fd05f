using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts an object on the tile map. Its record (OccupantInfo) says where it stands; a multi-tile
/// occupant also keeps the points it can be attacked from, one per open side of each tile.
/// </summary>
[AddComponentMenu("Game/Behaviors/TileOccupant")]
public class TileOccupant : MonoBehaviour
{
	public struct AttackPointInfo
	{
		/// <summary>The occupant's tile that is attacked.</summary>
		public GameTileInfo TargetTile;
		/// <summary>From that tile toward the tile the attacker stands on.</summary>
		public Direction Direction;
	}

	/// <summary>
	/// Keyed by the middle of the tile edge the attack comes over.
	/// </summary>
	public Dictionary<Vector3, AttackPointInfo> m_attackPoints = new Dictionary<Vector3, AttackPointInfo>();

	private TileOccupantTemplate m_template;

	public GameOccupantInfo OccupantInfo { get; set; }

	public Direction LastAttackedDirection { get; set; }

	public TileOccupantTemplate Template
	{
		get
		{
			if (m_template == null)
			{
				m_template = GetComponent<TileOccupantTemplate>();
			}
			return m_template;
		}
	}

	public TileCoord Coord
	{
		get { return OccupantInfo != null ? OccupantInfo.Coord : null; }
	}

	public TileOrientation Orientation
	{
		get { return OccupantInfo != null ? OccupantInfo.Orientation : TileOrientation.NoRotation; }
	}

	/// <summary>
	/// Works out the attack points from the tiles the occupant covers on a_tileMap. Only the four
	/// straight sides count, and sides that face another of its own tiles are skipped.
	/// </summary>
	public void Initialize(GameTileMap a_tileMap)
	{
		m_attackPoints.Clear();
		if (a_tileMap == null || a_tileMap.Template == null || OccupantInfo == null)
		{
			return;
		}
		GameTileMapTemplate map = a_tileMap.Template;
		List<GameTileInfo> footprints = a_tileMap.GetFootprints(OccupantInfo);
		foreach (GameTileInfo tile in footprints)
		{
			for (Direction direction = Direction.North; direction <= Direction.NorthWest; direction += 2)
			{
				TileCoord adjacent = map.GetAdjacent(tile.Coord, direction, DirectionModification.Forward, 1);
				GameTileInfo adjacentTile = map.GetTileInfo(adjacent);
				if (adjacentTile == null || footprints.Contains(adjacentTile))
				{
					continue;
				}
				Vector3 edge = (map.GetTileCenter(tile.Coord) + map.GetTileCenter(adjacent)) * 0.5f;
				m_attackPoints[edge] = new AttackPointInfo { TargetTile = tile, Direction = direction };
			}
		}
	}

	/// <summary>
	/// Frees the tiles this occupant covers (when it dies), leaving the object itself alone.
	/// </summary>
	public void UnblockTile()
	{
		if (OccupantInfo != null)
		{
			OccupantInfo.UnblockTileMap(OccupantInfo.TileMap);
		}
	}
}
