/// <summary>
/// Stat kinds an actor carries: attack, health, speed, agility and defense.
/// </summary>
public enum ActorStats
{
	Attack,
	MaxHealth,
	Speed,
	Agility,
	Defense,
}
