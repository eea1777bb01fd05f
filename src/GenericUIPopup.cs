/*
 * Shows a timed text popup built from a prefab. CreatePopup instantiates it, parents it with an
 * offset and hooks the end of its close tweens to OnClose. Open sets the text, restarts the timer
 * and plays the open tween group. Update calls Close once m_popupTotalTime seconds pass since the
 * last RefreshTimer, and OnClose then clears both the open and closing flags.
 */
using UnityEngine;
using Platform.Logging;

public class GenericUIPopup : MonoBehaviour {
	
	// Tweens
	private static readonly int TG_OPEN_POPUP = 1;
	private static readonly int TG_CLOSE_POPUP = 2;
	
	public bool IsOpen {get;set;}
	public bool IsClosing {get; set;}
	
	public UILabel m_popupLabel;
	public float m_popupTotalTime = 5;
	private float m_popupStartTime;
	
	public static GenericUIPopup CreatePopup(Transform a_parent, Vector3 a_offset)
	{
		GameObject genericPopupObject = UIUtils.InstantiateFromString("UI/UI_GenericPopup", false);
		
		if(genericPopupObject == null)
		{
			Logger.LogError("GenericUIPopup","Unable to create instance from prefab name - UI/UI_GenericPopup");
			return null;
		}
		
		GenericUIPopup popup = genericPopupObject.GetComponent<GenericUIPopup>();
		if(popup == null)
		{
			Logger.LogError("GenericUIPopup","Unable to get GenericUIPopup script from - "+genericPopupObject);
			return null;
		}
		
		UIUtils.SetParentKeepLocalTransform(genericPopupObject.transform, a_parent);
		genericPopupObject.transform.localPosition += a_offset;
		
		// Without this callback, IsClosing would stay true after the close tweens finish, and
		// Update would never run the timer again.
		UIUtils.SetLastTweenCallback(genericPopupObject, TG_CLOSE_POPUP, new EventDelegate.Callback(popup.OnClose), false);
		
		return popup;
	}
	
	// Update is called once per frame
	public void Update () 
	{
		if(IsClosing || IsOpen == false)
			return;
		
		// With the default of 5 seconds, a popup opened at time 10 starts closing on the first
		// frame after time 15.
		if(Time.time - m_popupStartTime > m_popupTotalTime)
		{
			Close();
		}
	}
	
	public void Open(string a_popupString)
	{
		// Stop the close tweens
		UIUtils.StopTweens(this.gameObject, TG_CLOSE_POPUP, false, true, true, false);
		
		m_popupLabel.text = a_popupString;
		
		IsClosing = false;
		IsOpen = true;
		RefreshTimer();
		UIUtils.ReenableTweens(this.gameObject, TG_OPEN_POPUP, false, true, true, false);
	}
	
	public void Close()
	{
		// Repeated Close calls while the close tweens are still running are ignored.
		if(IsClosing)
			return;
		
		IsClosing = true;
		
		// Stop the open tweens
		UIUtils.StopTweens(this.gameObject, TG_OPEN_POPUP, false, true, true, false);
		
		UIUtils.ReenableTweens(this.gameObject, TG_CLOSE_POPUP, false, true, true, false);
	}
	
	public void RefreshTimer()
	{
		// Calling this on an open popup pushes its automatic close back by a full
		// m_popupTotalTime.
		m_popupStartTime = Time.time;
	}
	
	public void MovePopup(Transform a_newParent, Vector3 a_newOffset)
	{
		UIUtils.SetParentKeepLocalTransform(this.transform, a_newParent);
		this.transform.localPosition = a_newOffset;
	}
	
	private void OnClose()
	{
		IsClosing = false;
		IsOpen = false;
	}
}
