using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class InstructionPopupParams
{
	public bool m_dialogPopup = false;
	public bool m_imagePopup = false;
	public LocalizationText text;

	public InstructionPopupType GetPopupType()
	{
		// Sprite wins over Dialog when both flags are set; neither set means Text.
		return m_imagePopup ? InstructionPopupType.Sprite : m_dialogPopup ? InstructionPopupType.Dialog : InstructionPopupType.Text;
	}

	/// <summary>
	/// Sets both flags so that GetPopupType returns the given type; Text clears both.
	/// </summary>
	public void SetPopupType(InstructionPopupType a_type)
	{
		m_imagePopup = (a_type == InstructionPopupType.Sprite);
		m_dialogPopup = (a_type == InstructionPopupType.Dialog);
	}

	public InstructionPopupSprites m_spriteToUse;
	// in degrees
	public Vector3 m_spriteRotation;
	public InstructionPopupArrowDirection m_arrowDirection;
	public bool m_in3dSpace;
	public GameObject m_objectToTrack;
	public Vector3 m_objectOffset;
	public UIAnchor.Side m_anchor;
	public Vector2 m_anchorOffset;
    public string m_attachTo;
	public float m_delay = 0.0f;
	public float m_spriteScale = 1.0f;
	public bool m_closable = true;
	// depth is offset based off a UIPanel depth
	public int m_popupDepth = 3;
	public bool m_waitOnCancel = false;
	/// <summary>
	/// -1 is the default here; it applies with m_waitOnCancel.
	/// </summary>
	public int m_stepToResumeOnCancel = -1;
	public bool m_markTutorialAsComplete = false;
	public List<string> m_objectsToHighlight = new List<string>();

	// Use a black backdrop behind the popup.
	public bool m_useBlackBackdrop = false;

	public bool m_activateTweens = false;
    //fairly deprecated: Serialized list of DialogActions.
    //Use actions for proper actions in the tutorial/scripting
    public SerializedList actions = new SerializedList(typeof(DialogAction));
	public SerializedList closeConditions = new SerializedList(typeof(PopupCondition));
	public SerializedList cancelConditions = new SerializedList(typeof(PopupCondition));
}
