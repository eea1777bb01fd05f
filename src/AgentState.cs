/// <summary>
/// Agent activity states, one at a time, from Idle at 0 to Confused.
/// </summary>
public enum AgentState
{
	Idle,
	Blocked,
	Moving,
	MovingToTarget,
	Attacking,
	Ability,
	Dead,
	Celebrating,
	Failing,
	KnockedBack,
	Jumping,
	Stunned,
	Confused
}
