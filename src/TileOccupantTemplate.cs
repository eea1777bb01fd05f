using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tile data of an occupant prefab: its footprint in tiles (before turning), the movement
/// layers it blocks, and the pattern shown when it is targeted.
/// </summary>
[AddComponentMenu("Game/Templates/TileOccupantTemplate")]
public class TileOccupantTemplate : MonoBehaviour
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_footprintWidth = 1;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_footprintHeight = 1;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_blockedLayers = MoveToBehaviorTemplate.MovementLayer.Ground | MoveToBehaviorTemplate.MovementLayer.Underground | MoveToBehaviorTemplate.MovementLayer.Roller;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_indicatorPatternObject;

	public bool IsMultiTile
	{
		get { return m_footprintWidth * m_footprintHeight > 1; }
	}

	public bool BlocksLayer(MoveToBehaviorTemplate.MovementLayer a_layer)
	{
		return (m_blockedLayers & a_layer) != 0;
	}

	/// <summary>
	/// Width and height in tiles after turning by a_orientation (a quarter turn swaps them).
	/// </summary>
	public void GetSize(TileOrientation a_orientation, out int a_width, out int a_height)
	{
		bool swap = a_orientation == TileOrientation.Rotate90 || a_orientation == TileOrientation.Rotate270;
		a_width = Mathf.Max(1, swap ? m_footprintHeight : m_footprintWidth);
		a_height = Mathf.Max(1, swap ? m_footprintWidth : m_footprintHeight);
	}

	/// <summary>
	/// The tiles covered when the footprint's lower-left tile is a_origin. Tiles off the map are
	/// left out.
	/// </summary>
	public List<GameTileInfo> GetFootprints(GameTileMapTemplate a_map, TileCoord a_origin, TileOrientation a_orientation)
	{
		List<GameTileInfo> footprints = new List<GameTileInfo>();
		if (a_map == null || a_origin == null || !a_origin.IsValid)
		{
			return footprints;
		}
		int width, height;
		GetSize(a_orientation, out width, out height);
		for (int x = 0; x < width; ++x)
		{
			for (int y = 0; y < height; ++y)
			{
				GameTileInfo tile = a_map.GetTileInfo(a_map.GetCoordFromXY(a_origin.X + x, a_origin.Y + y));
				if (tile != null)
				{
					footprints.Add(tile);
				}
			}
		}
		return footprints;
	}
}
