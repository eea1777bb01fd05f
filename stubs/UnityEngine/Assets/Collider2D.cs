// Stand-in for the Unity engine: UnityEngine.Collider2D, only what the collider2D shorthand needs (no 2D physics).
namespace UnityEngine
{
	public class Collider2D : Behaviour { }
}
