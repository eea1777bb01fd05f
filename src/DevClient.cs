/// <summary>
/// Subclasses MonsterClient without adding or overriding any members.
/// </summary>
public class DevClient : MonsterClient
{
}
