// Stand-in for the Unity engine: UnityEngine.Input (mouse, touches, keys), Touch, TouchPhase, KeyCode, Event,
// EventType and Screen. There is no device: the host feeds input through the Feed*/Set*/PressKey methods,
// and each Host.Frame takes what was fed since the previous frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
	}

	/// <summary>The GUI event that OnGUI handlers read through Event.current.</summary>
	public sealed class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
	}

	public static class Input
	{
		static Vector3 sm_mousePosition;
		static readonly bool[] sm_mouse = new bool[3], sm_mousePrev = new bool[3], sm_mouseFeed = new bool[3];
		static HashSet<KeyCode> sm_keys = new HashSet<KeyCode>(), sm_keysPrev = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sm_keysFeed = new HashSet<KeyCode>();
		static readonly List<KeyCode> sm_releaseNext = new List<KeyCode>();
		static Touch[] sm_touches = new Touch[0];
		static readonly List<Touch> sm_touchFeed = new List<Touch>();
		static readonly List<Event> sm_events = new List<Event>();

		//--- what the game reads ----------------------------------------------

		public static Vector3 mousePosition { get { return sm_mousePosition; } }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && sm_mouse[button]; }
		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && !sm_mousePrev[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && !sm_mouse[button] && sm_mousePrev[button]; }
		public static int touchCount { get { return sm_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])sm_touches.Clone(); } }
		public static Touch GetTouch(int index) { return sm_touches[index]; }
		public static bool GetKey(KeyCode key) { return sm_keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sm_keys.Contains(key) && !sm_keysPrev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !sm_keys.Contains(key) && sm_keysPrev.Contains(key); }

		//--- what the host feeds ----------------------------------------------

		/// <summary>Moves the mouse (screen pixels, origin bottom-left).</summary>
		public static void SetMousePosition(Vector3 a_position) { sm_mousePosition = a_position; }

		/// <summary>Holds or releases a mouse button from the next frame on.</summary>
		public static void SetMouseButton(int a_button, bool a_pressed) { sm_mouseFeed[a_button] = a_pressed; }

		/// <summary>Adds a touch that the next frame reports (one call per finger per frame).</summary>
		public static void FeedTouch(int a_fingerId, Vector2 a_position, TouchPhase a_phase)
		{
			sm_touchFeed.Add(new Touch { fingerId = a_fingerId, position = a_position, phase = a_phase, tapCount = 1, deltaTime = Host.FrameTime });
		}

		/// <summary>Holds or releases a key from the next frame on.</summary>
		public static void SetKey(KeyCode a_key, bool a_pressed)
		{
			if (a_pressed)
			{
				sm_keysFeed.Add(a_key);
			}
			else
			{
				sm_keysFeed.Remove(a_key);
			}
		}

		/// <summary>Presses a key for one frame: GetKeyDown in the next frame, and a KeyDown event for OnGUI.</summary>
		public static void PressKey(KeyCode a_key, char a_character = '\0')
		{
			sm_keysFeed.Add(a_key);
			sm_releaseNext.Add(a_key);
			sm_events.Add(new Event { type = EventType.KeyDown, keyCode = a_key, character = a_character });
		}

		/// <summary>Called at the start of each frame: fed input becomes the frame's input.</summary>
		internal static void BeginFrame()
		{
			for (int i = 0; i < 3; i++)
			{
				sm_mousePrev[i] = sm_mouse[i];
				sm_mouse[i] = sm_mouseFeed[i];
			}
			sm_keysPrev = sm_keys;
			sm_keys = new HashSet<KeyCode>(sm_keysFeed);
			foreach (KeyCode k in sm_releaseNext)
			{
				sm_keysFeed.Remove(k);
			}
			sm_releaseNext.Clear();
			sm_touches = sm_touchFeed.ToArray();
			sm_touchFeed.Clear();
			// Unity simulates the mouse with the first touch (Input.simulateMouseWithTouches, on by default).
			if (sm_touches.Length > 0)
			{
				sm_mousePosition = sm_touches[0].position;
				sm_mouse[0] = sm_touches[0].phase != TouchPhase.Ended && sm_touches[0].phase != TouchPhase.Canceled;
			}
		}

		internal static List<Event> TakeEvents()
		{
			List<Event> list = new List<Event>(sm_events);
			sm_events.Clear();
			return list;
		}

		internal static void Reset()
		{
			sm_mousePosition = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				sm_mouse[i] = sm_mousePrev[i] = sm_mouseFeed[i] = false;
			}
			sm_keys.Clear();
			sm_keysPrev.Clear();
			sm_keysFeed.Clear();
			sm_releaseNext.Clear();
			sm_touches = new Touch[0];
			sm_touchFeed.Clear();
			sm_events.Clear();
		}
	}

	/// <summary>The screen: a fixed size the host may change.</summary>
	public static class Screen
	{
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
		public static float dpi { get; internal set; } = 320f;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}
}
