/*
 * Applies a 7x7 grid pattern around an object. Each selected tile of the pattern template is
 * turned into a map coordinate for the given facing, and the caller's action is run on it. The
 * optional resource callback fires unless the hits included a turret or combo building without the
 * HQ.
 */
using UnityEngine;

public static class GridPatternBehavior
{
	public delegate ActorType GridPatternAction(GameObject a_source, GameObject a_patternOrigin, TileCoord a_coord, int a_recursionDepth);
	public delegate void DropResourceDel(GameObject a_patternOrigin);

	public static void ApplyPattern(GameObject a_source, GameObject a_patternOrigin, GameObject a_pattern, Direction a_facing, GridPatternAction a_action, DropResourceDel a_resourceAction = null, int a_recursionDepth = 0)
	{
		GameTileMapTemplate map = MonsterClient.Instance.TileMap.Template;

		if (a_pattern == null)
		{
			return;
		}

		GridPatternBehaviorTemplate patternTemplate = a_pattern.GetComponent<GridPatternBehaviorTemplate>();

		if (patternTemplate == null)
		{
			return;
		}

		TileCoord origin = map.GetCoordFromMap(a_patternOrigin.transform.position);
		Direction facingToUse = patternTemplate.directionIndependent ? Direction.North : a_facing;

		bool hitTurret = false;
		bool hitHQ = false;

		foreach (int tileID in patternTemplate.selectedTiles)
		{
			// Calculate coordinate from tile ID
			int x = tileID % GridPatternBehaviorTemplate.PATTERN_WIDTH;
			// Tile IDs are row-major, so ID 24 gives x 3, y 3, the pattern centre, which maps to
			// the origin tile itself.
			int y = tileID / GridPatternBehaviorTemplate.PATTERN_WIDTH;

			TileCoord c = GridPatternBehaviorTemplate.CalculatePatternTargetCoord(map, origin, x, y, facingToUse);

			ActorType type = a_action(a_source, a_patternOrigin, c, a_recursionDepth);

			if (type == ActorType.AT_HQBuilding)
			{
				hitHQ = true;
			}
			else if (type == ActorType.AT_ComboBuilding || type == ActorType.AT_TurretBuilding)
			{
				hitTurret = true;
			}
		}

		// Resources drop when the HQ was hit, or when no turret or combo building was hit.
		if (hitHQ || !hitTurret)
		{
			if (a_resourceAction != null)
			{
				a_resourceAction(a_patternOrigin);
			}
		}
	}
}
