/// <summary>
/// Kinds of actor in play: monsters, minions, enemy units, several building types and props.
/// </summary>
public enum ActorType
{
	AT_Undefined,
	AT_Monster,
	AT_ComboBuilding,
	AT_FodderBuilding,
	AT_Enemy_Soldier,
    AT_Minion,
    AT_HQBuilding,
    AT_TurretBuilding,
    AT_FodderHealthBuilding,
	AT_Prop,
	AT_Enemy_Goliath,
	AT_Enemy_Armored,
	AT_Enemy_Flying,
	AT_TreasureBuilding
}
