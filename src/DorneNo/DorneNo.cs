/// <summary>
/// Mute switches for cinematics and the death wall, forwarded to AudioManager.
/// </summary>
public static partial class DorneNo
{
	public static void MuteEverything() { AudioManager.Instance().MuteEverything(); }

	public static void UnmuteEverything() { AudioManager.Instance().UnmuteEverything(); }

	public static void MuteGroup(string a_group) { AudioManager.Instance().MuteGroup(a_group); }

	public static void UnmuteGroup(string a_group) { AudioManager.Instance().UnmuteGroup(a_group); }
}
