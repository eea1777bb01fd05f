/*
 * Walks a straight run of tiles from the owner's tile, collects actors of the listed types and
 * replaces the ability's command target list with them. The step direction comes from the owner's
 * facing combined with the configured modification. The owner's own tile is not searched, because
 * each step moves to the adjacent tile before searching. If the owner stands on no valid tile, the
 * existing target list is left unchanged.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class GatherTargetsOnTilesAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_iNumTiles = 5;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DirectionModification m_Direction;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ActorType> m_ActorsToGather = new List<ActorType>();

	public GatherTargetsOnTilesAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No EventParticipant");
			return;
		}

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No MonsterAnimationEventData");
			return;
		}

		if (eventAction.AbilityInstance == null)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No AbilityInstance");
			return;
		}

		GameActionContext context = eventAction.AbilityInstance.Context;
		if (context == null)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No GameActionContext");
			return;
		}

		CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
		if (targetData == null)
		{
			Platform.Logging.Logger.LogWarning("AnimAction", "GatherTargetsOnTilesAnimAction -- No CommandTargetData");
			return;
		}

		GameObject owner = context.SourceGameObject;
		if (!owner)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No owner found for context");
			return;
		}

		Transform ownerTransform = owner.transform;
		if (!ownerTransform)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No transform found on owner");
			return;
		}

		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		if (!tileMap)
		{
			Platform.Logging.Logger.LogError("AnimAction", "GatherTargetsOnTilesAnimAction -- No GameTileMap");
			return;
		}

		TileCoord currentCoord = tileMap.GetCoord(ownerTransform.position);
		// Facing comes from the owner's yaw; GetAdjacent combines it with m_Direction at every
		// step.
		Direction currentDir = tileMap.GetDirection(ownerTransform.rotation.eulerAngles.y);
		List<GameObject> foundActors = new List<GameObject>();

		if (currentCoord != TileCoord.Invalid)
		{
			for (int i = 0; i < m_iNumTiles; ++i)
			{
				TileCoord newCoord = tileMap.GetAdjacent(currentCoord, currentDir, m_Direction);
				// Leaving the map ends the walk early and keeps the actors already found; for
				// example, with 5 tiles and the map edge 3 tiles away, only 3 tiles are searched.
				if (newCoord == TileCoord.Invalid)
					break;

				List<GameObject> actorsOnTile = tileMap.FindActors(newCoord, new GameTileMap.TileMapSearchCriteria(
					actor =>
					{
						return GameTileMap.ActorIsType(actor, m_ActorsToGather.ToArray());
					})
				);

				foundActors.AddRange(actorsOnTile);
				currentCoord = newCoord;
			}

			// Null entries are dropped, and Distinct removes any actor found on more than one
			// tile, so each actor appears once in the new list.
			foundActors.RemoveAll(item => item == null);
			targetData.SetList(foundActors.Distinct().ToList());
		}
	}
}
