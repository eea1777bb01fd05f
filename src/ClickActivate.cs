/*
 * On click, sets the target's active state and, when toggle is set, flips state so the next click
 * does the opposite.
 */
using UnityEngine;

public class ClickActivate : MonoBehaviour
{
	public GameObject target;
	public bool toggle;
	public bool state = true;
	
	void OnClick ()
	{
		if(target != null)
			NGUITools.SetActive(target, state);
		
		if(toggle)
			state = !state;
	}
}
