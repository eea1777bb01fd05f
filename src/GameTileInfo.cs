/*
 * Holds saved pathing data for one tile: its coordinate, allowed movement layers as bit flags, a
 * blocked flag, a random-building flag and a set id, plus an occupant that is not saved.
 * IsMovementBlocked checks the tile's own state first, then the occupant. Tiles sort by
 * coordinate.
 */
using System;
using UnityEngine;

[Serializable]
public class GameTileInfo : IComparable<GameTileInfo>
{
	[UnityEngine.SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private TileCoord m_coord;
	[UnityEngine.SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private MoveToBehaviorTemplate.MovementLayer m_layer = (MoveToBehaviorTemplate.MovementLayer)int.MaxValue;
	[UnityEngine.SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private bool m_blocked;
	[UnityEngine.SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private bool m_randomBuilding;
	[UnityEngine.SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_setID;

	/// <summary>
	/// Not saved, so after loading it is null and the tile reads as unoccupied until reassigned.
	/// </summary>
	[NonSerialized]
	private GameOccupantInfo m_occupantInfo;

	public GameTileInfo() {}

	public TileCoord Coord {
		get {
			return m_coord;
		}
		set {
			m_coord = value;
		}
	}

	public MoveToBehaviorTemplate.MovementLayer MovementLayerAllowed {
		get {
			return m_layer;
		}
		set {
			m_layer = value;
		}
	}

	public bool IsBlocked {
		get {
			return m_blocked;
		}
		set {
			m_blocked = value;
		}
	}
	public bool IsRandomBuilding {
		get {
			return m_randomBuilding;
		}
		set {
			m_randomBuilding = value;
		}
	}
	public int SetID {
		get {
			return m_setID;
		}
		set {
			m_setID = value;
		}
	}
	public bool IsInSet {
		get {
			// A set id of 0 means the tile belongs to no set.
			return m_setID != 0;
		}
	}

	public GameOccupantInfo OccupantInfo {
		get {
			return m_occupantInfo;
		}
		set {
			m_occupantInfo = value;
		}
	}

	public bool IsOccupied {
		get {
			return OccupantInfo != null && OccupantInfo.IsOccupied;
		}
	}

	public bool IsMovementBlocked(MoveToBehaviorTemplate.MovementLayer a_layer, bool a_ignoreOccupant = false) {
		// Every requested layer bit must be allowed: allowed 0b01 with requested 0b11 gives 0b01,
		// not 0b11, so the tile is blocked.
		if (IsBlocked || (MovementLayerAllowed & a_layer) != a_layer) {
			return true;
		}
		if (!a_ignoreOccupant && IsOccupied && OccupantInfo.IsMovementBlocker(a_layer)) {
			return true;
		}
		return false;
	}

	public void ClearOccupant() {
		OccupantInfo = null;
	}

	public int CompareTo(GameTileInfo other) {
		return Coord.CompareTo(other.Coord);
	}
}
