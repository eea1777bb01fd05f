using UnityEngine;

/// <summary>
/// One frame's pointer input: where, from which device, and whether it went down, is held or
/// went up. The default has input type None.
/// </summary>
public struct InputEvent
{
	public Vector2 pos;
	public _InputType inputType;
	public _InputState inputState;

	public InputEvent(Vector2 a_pos, _InputType a_inputType, _InputState a_inputState)
	{
		pos = a_pos;
		inputType = a_inputType;
		inputState = a_inputState;
	}
}
