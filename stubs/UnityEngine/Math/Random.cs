// Stand-in for the Unity engine: UnityEngine.Random (one shared generator).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random sm_random = new System.Random();
		static int sm_seed;

		public static int seed
		{
			get { return sm_seed; }
			set { sm_seed = value; sm_random = new System.Random(value); }
		}

		// Float range includes max; int range excludes max (returns min when max <= min).
		public static float Range(float min, float max) { return min + (max - min) * (float)sm_random.NextDouble(); }
		public static int Range(int min, int max) { return max <= min ? min : sm_random.Next(min, max); }
		public static float value { get { return (float)sm_random.NextDouble(); } }
	}
}
