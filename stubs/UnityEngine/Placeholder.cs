// Stand-in for the Unity engine (namespace UnityEngine): filled by the engine stand-in work.
namespace UnityEngine
{
}
