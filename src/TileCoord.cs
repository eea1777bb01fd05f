using System;
using UnityEngine;

/// <summary>
/// A tile's column (X, along world x) and row (Y, along world z) on the tile map. Compared by
/// value; Invalid (-1, -1) stands for a coordinate off the map.
/// </summary>
[Serializable]
public class TileCoord : IComparable<TileCoord>
{
	public static readonly TileCoord Invalid = new TileCoord(-1, -1);

	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_x = -1;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_y = -1;

	public TileCoord() {}

	public TileCoord(int a_x, int a_y)
	{
		m_x = a_x;
		m_y = a_y;
	}

	public int X { get { return m_x; } }
	public int Y { get { return m_y; } }

	public bool IsValid
	{
		get { return m_x >= 0 && m_y >= 0; }
	}

	/// <summary>
	/// Orders by row, then column.
	/// </summary>
	public int CompareTo(TileCoord a_other)
	{
		if (ReferenceEquals(a_other, null))
		{
			return 1;
		}
		return m_y != a_other.m_y ? m_y.CompareTo(a_other.m_y) : m_x.CompareTo(a_other.m_x);
	}

	public override bool Equals(object a_other)
	{
		TileCoord other = a_other as TileCoord;
		return !ReferenceEquals(other, null) && other.m_x == m_x && other.m_y == m_y;
	}

	public override int GetHashCode()
	{
		return (m_y << 16) ^ m_x;
	}

	public static bool operator ==(TileCoord a_left, TileCoord a_right)
	{
		if (ReferenceEquals(a_left, null))
		{
			return ReferenceEquals(a_right, null);
		}
		return a_left.Equals(a_right);
	}

	public static bool operator !=(TileCoord a_left, TileCoord a_right)
	{
		return !(a_left == a_right);
	}

	public override string ToString()
	{
		return string.Format("({0},{1})", m_x, m_y);
	}
}
