/*
 * Decides whether the point in the context's CommandPositionData can be reached from its player
 * position, by asking the game's tile map for one movement-layer quad tree. The layer is either
 * fixed by m_quadToCheck or taken from the source object's MoveToBehavior when m_bUseCurrentQuad
 * is set. m_checkType then chooses between a navigation query and a line-of-sight query on that
 * quad. A missing context, position data, map, source object, behavior or quad makes the condition
 * false.
 */
using UnityEngine;
using Platform.Logging;

public class CanPathToPoint : ActionCondition {
	public enum PathCheckType
	{
		LINE_OF_SIGHT = 0,
		/// <summary>
		/// CAN_NAVIGATE takes the implicit value 1; the saved m_checkType selects which quad query
		/// Evaluate runs.
		/// </summary>
		CAN_NAVIGATE,
	};

	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public PathCheckType m_checkType = PathCheckType.LINE_OF_SIGHT;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bUseCurrentQuad = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_quadToCheck = MoveToBehaviorTemplate.MovementLayer.Ground;
	#endregion Member Variables

	#region Functions
	private static string SUBSYSTEM = "CanPathToPoint";
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		CommandPositionData positionData = a_context.GetDataByType<CommandPositionData>();

		if(positionData != null)
		{
			Vector3 targetPosition = positionData.TargetPosition;
			Vector3 playerPosition = positionData.PlayerPosition;

			GameTileMap map = MonsterClient.Instance.TileMap;
			if(map)
			{
				QuadNavTree quad = null;
				// When set, m_quadToCheck is ignored and the layer follows whatever layer the
				// source's MoveToBehavior is currently on.
				if(m_bUseCurrentQuad)
				{
					GameObject go = a_context.SourceGameObject;
					if(!go)
					{
						return false;
					}
					MoveToBehavior behavior = go.GetComponent<MoveToBehavior>();
					if(!behavior)
					{
						return false;
					}
					quad = map.GetQuad(behavior.ActiveMovementLayer);
				}
				else
				{
					quad = map.GetQuad(m_quadToCheck);
				}
				if(quad)
				{
					if(m_checkType == PathCheckType.CAN_NAVIGATE)
					{
						return quad.CanNavigateBetween(playerPosition,targetPosition);
					}
					else if(m_checkType == PathCheckType.LINE_OF_SIGHT)
					{
						return quad.IsLineOfSight(playerPosition,targetPosition,null);
					}
				}
			}
		}
		return false;
	}
	#endregion Functions
}
