/*
 * Stores a 7x7 tile pattern as a list of selected tile IDs and turns pattern cells into map
 * coordinates relative to a start tile and a facing. The indexer reads and edits the selection by
 * cell, and GetPatternCoords yields the map coordinate of every selected cell.
 * CalculatePatternTargetCoord does the mapping by stepping diagonally first, then straight along
 * each axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GridPatternBehaviorTemplate : BehaviorTemplate
{
	const int PATTERN_TILE_RANGE = 3;
	public const int CENTER_INDEX = 3;
	/// <summary>
	/// Three cells on each side of the centre, plus the centre itself, gives 7.
	/// </summary>
	public const int PATTERN_WIDTH = PATTERN_TILE_RANGE * 2 + 1;
	/// <summary>
	/// When set, facing is ignored and North is used.
	/// </summary>
	public bool directionIndependent = false;

	// List to contain only the tiles in the editor that are selected (so that serialization will only hold what's needed)
	[HideInInspector]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<int> selectedTiles = new List<int>();

	public override string BehaviorName() { return "GridPatternBehavior"; }

	public bool this[int x, int y]
	{
		get
		{
			return selectedTiles.Contains(GetTileID(x, y));
		}

		// Adding skips IDs already present, and removing is only tried when the ID is present, so
		// the list holds each ID at most once.
		set
		{
			int tileID = GetTileID(x, y);
			bool tileSelected = selectedTiles.Contains(tileID);
			if (value && !tileSelected)
			{
				selectedTiles.Add(tileID);
			}
			else if (!value)
			{
				if (tileSelected)
				{
					selectedTiles.Remove(tileID);
				}
			}
		}
	}

	private int GetTileID(int x, int y)
	{
		return y * PATTERN_WIDTH + x;
	}

	public IEnumerable<TileCoord> GetPatternCoords(GameTileMapTemplate a_map, TileCoord startCoord, Direction a_facing)
	{
		Direction facingToUse = directionIndependent ? Direction.North : a_facing;
		
		// Walks x in the outer loop and y in the inner loop, so the yield order can differ from
		// the order of selectedTiles.
		for (int x = 0; x < 7; ++x)
		{
			for (int y = 0; y < 7; ++y)
			{
				if (this[x,y])
				{
					yield return CalculatePatternTargetCoord(a_map, startCoord, x, y, facingToUse);
				}
			}
		}
	}

	public static TileCoord CalculatePatternTargetCoord(GameTileMapTemplate a_map, TileCoord startCoord, int x, int y, Direction facingToUse)
	{
		// Trace for x 6, y 2: xDist is 3, yDist is 1 and diagDist is 1, giving one ForwardRight
		// step, then 2 Right steps and 0 Forward steps, all relative to facingToUse.
		int xDist = Mathf.Abs(CENTER_INDEX - x);
		int yDist = Mathf.Abs(CENTER_INDEX - y);

		int diagDist = Mathf.Min(xDist, yDist);

		// Cells on the centre row or column count as Right or Back, but their distance on that
		// axis is 0, so no step is taken that way.
		DirectionModification forwardXMod = x >= CENTER_INDEX ? DirectionModification.Right : DirectionModification.Left;
		DirectionModification forwardYMod = y >= CENTER_INDEX ? DirectionModification.Back : DirectionModification.Forward;

		TileCoord targetCoord = startCoord;
		targetCoord = a_map.GetAdjacent(targetCoord, facingToUse, GetDiagonal(forwardXMod, forwardYMod), diagDist);    // Get Diagonal Coord
		targetCoord = a_map.GetAdjacent(targetCoord, facingToUse, forwardXMod, xDist - diagDist);                          // Get Cardinal X Coord
		targetCoord = a_map.GetAdjacent(targetCoord, facingToUse, forwardYMod, yDist - diagDist);                          // Get Cardinal Y Coord

		return targetCoord;
	}

	public static DirectionModification GetDiagonal(DirectionModification xDirection, DirectionModification yDirection)
	{
		switch (yDirection)
		{
			case DirectionModification.Back:
			{
				if (xDirection == DirectionModification.Left)
				{
					return DirectionModification.BackLeft;
				}

				if (xDirection == DirectionModification.Right)
				{
					return DirectionModification.BackRight;
				}
				break;
			}

			case DirectionModification.Forward:
			{
				if (xDirection == DirectionModification.Left)
				{
					return DirectionModification.ForwardLeft;
				}

				if (xDirection == DirectionModification.Right)
				{
					return DirectionModification.ForwardRight;
				}

				break;
			}
		}

		// Reached only for pairs other than Left/Right with Forward/Back, which
		// CalculatePatternTargetCoord never passes.
		return DirectionModification.ForwardRight;
	}
}
