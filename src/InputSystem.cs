using System;
using UnityEngine;

/// <summary>
/// The game's input hub. GeneralInput passes each frame's touch and mouse input in; listeners
/// subscribe to the static events. The hub itself watches two-finger touches on the engine's
/// Input and reports pinches (the change in finger distance each frame, in pixels: closing is
/// negative) and their end.
/// </summary>
public class InputSystem : MonoBehaviour
{
	public static event Action onAnyInput;
	public static event Action<float, Vector2> onPinchE;
	public static event Action onPinchEnd;
	public static event Action<Vector2> onTouchDown;
	public static event Action<Vector2> onTouch;
	public static event Action<Vector2> onTouchUp;
	public static event Action<DragInfo> onDrag;
	public static event Action<Vector2> onDragEnd;

	private bool m_pinching;
	private float m_lastPinchDistance;

	void Update()
	{
		if (Input.touchCount == 2)
		{
			Touch first = Input.GetTouch(0);
			Touch second = Input.GetTouch(1);
			float distance = Vector2.Distance(first.position, second.position);
			Vector2 center = (first.position + second.position) * 0.5f;
			if (m_pinching)
			{
				RaiseAnyInput();
				if (onPinchE != null)
				{
					onPinchE(distance - m_lastPinchDistance, center);
				}
			}
			m_pinching = true;
			m_lastPinchDistance = distance;
		}
		else if (m_pinching)
		{
			m_pinching = false;
			if (onPinchEnd != null)
			{
				onPinchEnd();
			}
		}
	}

	private static void RaiseAnyInput()
	{
		if (onAnyInput != null)
		{
			onAnyInput();
		}
	}

	private static void Raise(Action<Vector2> a_event, Vector2 a_pos)
	{
		RaiseAnyInput();
		if (a_event != null)
		{
			a_event(a_pos);
		}
	}

	public static void OnTouchDown(Vector2 a_pos) { Raise(onTouchDown, a_pos); }

	public static void OnTouch(Vector2 a_pos) { Raise(onTouch, a_pos); }

	public static void OnTouchUp(Vector2 a_pos) { Raise(onTouchUp, a_pos); }

	/// <summary>
	/// The first mouse button acts as a touch.
	/// </summary>
	public static void OnMouse1Down(Vector2 a_pos) { OnTouchDown(a_pos); }

	public static void OnMouse1(Vector2 a_pos) { OnTouch(a_pos); }

	public static void OnMouse1Up(Vector2 a_pos) { OnTouchUp(a_pos); }

	public static void OnMouse2Down(Vector2 a_pos) { RaiseAnyInput(); }

	public static void OnMouse2(Vector2 a_pos) { RaiseAnyInput(); }

	public static void OnMouse2Up(Vector2 a_pos) { RaiseAnyInput(); }

	public static void Dragging(DragInfo a_dragInfo)
	{
		RaiseAnyInput();
		if (onDrag != null)
		{
			onDrag(a_dragInfo);
		}
	}

	public static void DraggingEnd(Vector2 a_pos) { Raise(onDragEnd, a_pos); }
}
