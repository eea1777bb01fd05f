using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tile-map record of one occupant (a building, mine, door...): where it stands, how it is
/// turned, which prefab it is, and the ids of the occupants it observes or is observed by. The
/// live object is attached when the map registers it.
/// </summary>
[Serializable]
public class GameOccupantInfo
{
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private TileCoord m_coord = TileCoord.Invalid;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_tileOccupantTemplateID;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private TileOrientation m_orientation = TileOrientation.NoRotation;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_gameOccupantId;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private List<int> m_observingOccupants = new List<int>();
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private List<int> m_observerOccupants = new List<int>();

	[NonSerialized]
	private TileOccupant m_inGameInstance;
	[NonSerialized]
	private GameTileMap m_tileMap;

	public TileCoord Coord { get { return m_coord; } set { m_coord = value; } }
	public int TileOccupantTemplateID { get { return m_tileOccupantTemplateID; } set { m_tileOccupantTemplateID = value; } }
	public TileOrientation Orientation { get { return m_orientation; } set { m_orientation = value; } }
	public int GameOccupantId { get { return m_gameOccupantId; } set { m_gameOccupantId = value; } }
	public List<int> ObservingOccupants { get { return m_observingOccupants; } set { m_observingOccupants = value; } }
	public List<int> ObserverOccupants { get { return m_observerOccupants; } set { m_observerOccupants = value; } }

	public TileOccupant InGameInstance { get { return m_inGameInstance; } set { m_inGameInstance = value; } }

	/// <summary>
	/// The map this record is registered on; set by GameTileMap.RegisterOccupant.
	/// </summary>
	public GameTileMap TileMap { get { return m_tileMap; } set { m_tileMap = value; } }

	public TileOccupantTemplate Template
	{
		get { return m_inGameInstance != null ? m_inGameInstance.Template : null; }
	}

	public bool IsOccupied
	{
		get { return m_inGameInstance != null; }
	}

	/// <summary>
	/// An occupant without a template blocks every layer.
	/// </summary>
	public bool IsMovementBlocker(MoveToBehaviorTemplate.MovementLayer a_layer)
	{
		TileOccupantTemplate template = Template;
		return template == null || template.BlocksLayer(a_layer);
	}

	/// <summary>
	/// Moves this occupant to a_newTile on its map (the caller moves the object itself).
	/// </summary>
	public void ChangeTile(GameTileInfo a_newTile)
	{
		if (a_newTile == null)
		{
			return;
		}
		if (m_tileMap != null)
		{
			m_tileMap.MoveOccupant(this, a_newTile);
		}
		else
		{
			m_coord = a_newTile.Coord;
		}
	}

	/// <summary>
	/// Frees the tiles this occupant covers on a_tileMap, so units can walk there again.
	/// </summary>
	public void UnblockTileMap(GameTileMap a_tileMap)
	{
		GameTileMap tileMap = a_tileMap != null ? a_tileMap : m_tileMap;
		if (tileMap != null)
		{
			tileMap.ClearOccupant(this);
		}
	}

	/// <summary>
	/// The live objects of the occupants this one observes; ids with no live object are skipped.
	/// </summary>
	public List<GameObject> GetObserving(GameTileMapTemplate a_template)
	{
		List<GameObject> observing = new List<GameObject>();
		if (m_observingOccupants == null || a_template == null)
		{
			return observing;
		}
		foreach (int id in m_observingOccupants)
		{
			GameOccupantInfo info = a_template.GetOccupantInfo(id);
			if (info != null && info.InGameInstance != null)
			{
				observing.Add(info.InGameInstance.gameObject);
			}
		}
		return observing;
	}
}
