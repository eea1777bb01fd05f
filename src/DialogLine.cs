using System;
using UnityEngine;

/// <summary>
/// This is the data for a single line of dialog.
/// It contains the text of the line and all the extra data that goes along with it.
/// </summary>
[Serializable]
public class DialogLine
{
	/// <summary>
	/// GameCameraPos ignores newCameraPosition and newCameraRotation, which only the other two
	/// modes use.
	/// </summary>
	public enum CameraMotionType
	{
		FreeMotion,
		SpeakerBased,
		GameCameraPos
	}
	
	/// <summary>If this is true, the speech bubble is hidden. This is useful for
	/// pages of dialog that display their main content on moving backgrounds and don't require a speech box</summary>
	public bool hideTextBox = false;
	
	
	/// <summary>If this is true, a speaker needs to be defined for this line of dialog.
	/// This means the name of the speaker will be displayed and if they have an animation controller
	/// attached, animations can be triggered by this dialog.</summary>
	public bool useSpeaker = false;
	
	///<summary> A wait time to add to the dialog. This is used in addition to enter/exit/hide/show
	///animations defined in the dialog. It just saves time on how quickly you can get to the NEXT 
	///line of dialog so you don't have to add new lines just to handle animation timings </summary>
	public float waitTime = 0.0f;
	
	///<summary>This is the actual line of dialog or text to display</summary>
	public LocalizationText localizedText;
	
	
	/// <summary>If this is true, the dialog causes the camera to move to a new location</summary>
	public bool changeCamera = false;
	
	/// <summary>This specifies the kind of camera motion to use. Camera motion can move to a set 
	/// position or take the position or rotation into account (SpeakerBased). </summary>
	public CameraMotionType cameraType = CameraMotionType.FreeMotion;

	/// <summary>New position for the camera. Only used if cameraType is FreeMotion or SpeakerBased</summary>
	public Vector3 newCameraPosition;
	
	/// <summary>New rotation for the camera. Only used if cameraType is FreeMotion or SpeakerBased</summary>
	public Vector3 newCameraRotation;
	
	/// <summary>If this is specified, the camera will look at a specific speaker as defined in DialogUIData</summary>
	public int speakerToLookAt = 0;
	
	/// <summary>Time for the camera to go from current location to the new one</summary>
	public float transitionTime = 1.0f;
	
	/// <summary> If this is true, the camera will snap to the requested position instead of interpolating</summary>
	public bool snapCameraPosition;
	
	/// <summary> If this is true, the camera will snap to the requested rotation instead of interpolating</summary>
	public bool snapCameraRotation;

	/// <summary>
	/// If set to anthing besides 0, this overrides the camera zoom level for this dialog line.
	/// </summary>
	public float cameraZoom = 0f;
	
	/// <summary>ignore</summary>
	[HideInInspector]
	public int speakerId;
	
	/// <summary>
	/// Dialog actions - things that happen before and/or after the line plays.
	/// </summary>
	public SerializedList dialogActions = new SerializedList(typeof(DialogAction));
	
	/// <summary>
	/// Whether playing this line marks the dialog as seen.
	/// </summary>
	public bool markDialogSeen = false;
}
