using UnityEngine;

/// <summary>
/// One step of a drag: the device (0 touch, 1 first mouse button, 2 second), the pointer position
/// and how far it moved since the last step, in screen pixels.
/// </summary>
public struct DragInfo
{
	public int draggingType;
	public Vector2 pos;
	public Vector2 delta;

	public DragInfo(int a_draggingType, Vector2 a_pos, Vector2 a_delta)
	{
		draggingType = a_draggingType;
		pos = a_pos;
		delta = a_delta;
	}
}
