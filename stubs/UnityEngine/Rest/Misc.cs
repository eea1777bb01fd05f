// Stand-in for the Unity engine: Gizmos (draws nothing), SystemInfo, SystemLanguage, GUIStyle and
// TextAnchor, ScriptableObject.
using System;

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// Draws nothing here, unlike Unity, which draws this in the Scene view during gizmo
		/// callbacks.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	/// <summary>A mid-range device; the values can be changed for a test.</summary>
	public static class SystemInfo
	{
		/// <summary>
		/// These values are fixed and settable here; Unity's SystemInfo properties are read-only
		/// and report the actual device.
		/// </summary>
		public static int systemMemorySize { get; set; } = 2048;
		public static string graphicsDeviceVersion { get; set; } = "OpenGL ES 2.0";
		public static bool supportsImageEffects { get; set; } = true;
		public static bool supportsShadows { get; set; } = true;
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
		Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
		Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
		Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
		SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
		Ukrainian = 38, Vietnamese = 39, Unknown = 40, Hungarian = 18,
	}

	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public class GUIStyle
	{
		public GUIStyle() { }

		public TextAnchor alignment { get; set; }
	}

	public class ScriptableObject : Object
	{
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			o.name = "";
			return o;
		}
	}
}
