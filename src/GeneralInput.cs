/*
 * Turns Unity touch and mouse state into InputSystem calls in two passes each frame. The first
 * pass forwards raw per-phase callbacks for a single touch and for the left and right mouse
 * buttons. The second builds one InputEvent, preferring a lone touch, then the left button, then
 * the right, and only uses the mouse when no finger is down; that event drives the drag tracking,
 * which reports movement through Dragging and finishes with DraggingEnd.
 */
using UnityEngine;

public class GeneralInput : MonoBehaviour
{
	/// <summary>
	/// Position of the previous frame's event, used as the base for each drag delta.
	/// </summary>
	private Vector2 lastPos;
	private bool dragging = false;
	/// <summary>
	/// Set once a press or a held frame has recorded a start position, so the next held frame can
	/// measure movement.
	/// </summary>
	private bool draggingInitiated = false;

	bool CheckOverUI(Vector3 a_pos)
	{
		return UIUtils.IsOverUIElement(a_pos);
	}
	bool CheckOverUI(Vector2 a_pos)
	{
		Vector3 pos = new Vector3(a_pos.x, a_pos.y, 0);
		return CheckOverUI(pos);
	}
	
	void Update()
	{
		if(Input.touchCount == 1)
		{
			int i = 0;
			foreach(Touch touch in Input.touches)
			{
				if(touch.phase == TouchPhase.Began)
				{
					InputSystem.OnTouchDown(touch.position);
				}
				else if(touch.phase == TouchPhase.Ended)
				{
					InputSystem.OnTouchUp(touch.position);
				}
				else
				{
					InputSystem.OnTouch(touch.position);
				}
				i++;
			}
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			InputSystem.OnMouse1Down(Input.mousePosition);
		}
		else if(Input.GetMouseButtonUp(0))
		{
			InputSystem.OnMouse1Up(Input.mousePosition);
		}
		else if(Input.GetMouseButton(0))
		{
			InputSystem.OnMouse1(Input.mousePosition);
		}
		
		if(Input.GetMouseButtonDown(1))
		{
			InputSystem.OnMouse2Down(Input.mousePosition);
		}
		else if(Input.GetMouseButtonUp(1))
		{
			InputSystem.OnMouse2Up(Input.mousePosition);
		}
		else if(Input.GetMouseButton(1))
		{
			InputSystem.OnMouse2(Input.mousePosition);
		}

		InputEvent inputEvent = new InputEvent();

		if(Input.touchCount == 1)
		{
			Touch touch = Input.touches[0];
			_InputState state;
			
			if(touch.phase == TouchPhase.Began)
			{
				state = _InputState.Down;
			}
			else if(touch.phase == TouchPhase.Ended)
			{
				state = _InputState.Up;
			}
			else
			{
				state = _InputState.On;
			}

			inputEvent = new InputEvent(touch.position, _InputType.Touch, state);
		}
		else if(Input.touchCount == 0)
		{
			if(Input.GetMouseButtonDown(0))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse1, _InputState.Down);
			}
			else if(Input.GetMouseButton(0))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse1, _InputState.On);
			}
			else if(Input.GetMouseButtonUp(0))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse1, _InputState.Up);
			}
			else if(Input.GetMouseButtonDown(1))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse2, _InputState.Down);
			}
			else if(Input.GetMouseButton(1))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse2, _InputState.On);
			}
			else if(Input.GetMouseButtonUp(1))
			{
				inputEvent = new InputEvent(Input.mousePosition, _InputType.Mouse2, _InputState.Up);
			}
		}

		if(inputEvent.inputType != _InputType.None)
		{
			if(inputEvent.inputState == _InputState.Down)
			{
				lastPos = inputEvent.pos;
				draggingInitiated = true;
			}
			
			if(inputEvent.inputState == _InputState.On)
			{
				Vector2 currPos = inputEvent.pos;
				
				// The first held frame without a prior press only records its position, so no
				// delta is sent yet.
				if(draggingInitiated == false)
				{
					draggingInitiated = true;
				}
				else
				{
					Vector2 diff = currPos - lastPos;
					// Any non-zero movement reports a drag with type 0 for touch, 1 for left and 2
					// for right button. A still frame clears draggingInitiated, so the next moving
					// frame only re-arms and the one after sends the delta.
					if(Mathf.Abs(diff.magnitude) > 0)
					{
						dragging = true;
						
						int draggingType = 0;
						if(inputEvent.inputType == _InputType.Mouse1)
						{
							draggingType = 1;
						}
						else if(inputEvent.inputType == _InputType.Mouse2)
						{
							draggingType = 2;
						}
						
						DragInfo dragInfo = new DragInfo(draggingType, currPos, diff);
						InputSystem.Dragging(dragInfo);
					}
					else
					{
						draggingInitiated = false;
					}
				}
				
				lastPos = inputEvent.pos;
			}
			
			if(inputEvent.inputState == _InputState.Up)
			{
				if(dragging)
				{
					dragging = false;
					InputSystem.DraggingEnd(inputEvent.pos);
				}
				if(draggingInitiated)
				{
					draggingInitiated = false;
				}
			}
		}
		else
		{
			// No usable event, such as two or more touches, ends any drag in progress.
			if(dragging)
			{
				dragging = false;
				InputSystem.DraggingEnd(inputEvent.pos);
			}
			if(draggingInitiated)
			{
				draggingInitiated = false;
			}
		}
	}
}
