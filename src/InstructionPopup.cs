using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform;

/// <summary>
/// Tutorial hint shown until one of its close or cancel conditions is satisfied; instances are
/// pooled, so Init resets all state each time.
/// </summary>
public class InstructionPopup : MonoBehaviour
{
	/// <summary>
	/// Every popup between Init and return to the pool or destruction, used by HidePopups and
	/// ShowPopups to toggle them together.
	/// </summary>
	private static List<InstructionPopup> m_popups = new List<InstructionPopup>();
	private static readonly int TG_TUTORIAL_TWEEN = 101;
	private static readonly int TG_TUTORIAL_TWEEN_OFF = 102;

	protected bool m_closing = false;
	private bool m_waiting = true;
	private List<GameObject> m_highlightObjects = new List<GameObject>();
	// Depths of panels that highlighted objects already had before highlighting
	private Dictionary<GameObject, int> m_originalPanelDepths = new Dictionary<GameObject, int>();
	public GameObject m_contents = null;

	// Private variables set in Init for anchoring, placarding, and conditions that track the popup closing
	private UIAnchor m_anchor;
	private Placard m_placard;
	private SerializedList<PopupCondition> m_closeConditions;
	private EventDelegate.Callback m_closeCallback;
	private SerializedList<PopupCondition> m_cancelConditions;
	private EventDelegate.Callback m_cancelCallback;
	// Params from initialization, kept so we can access after animation starts
	InstructionPopupParams m_params;

	public void Init(InstructionPopupParams a_popupParams, GameObject a_parent, EventDelegate.Callback a_closeCallback, EventDelegate.Callback a_cancelCallback)
	{
		// Some popups need to be anchored or placarded, some should be static and remain where they're spawned.
        // We enable the right one here.
		if (m_anchor == null) m_anchor = GetComponent<UIAnchor>();
		if (m_placard == null) m_placard = GetComponent<Placard>();
		// Both start disabled because a pooled instance may still have the other one enabled from
		// an earlier use.
		m_anchor.enabled = false;
		m_placard.enabled = false;
		// Also resets any anchor offset left over from an earlier use; only the anchored branch
		// sets a new one.
		m_contents.transform.localPosition = Vector3.zero;

        if (a_popupParams.m_in3dSpace)
        {
            m_placard.enabled = true;
			m_placard.m_target = a_popupParams.m_objectToTrack.transform;
			m_placard.m_targetOffset = a_popupParams.m_objectOffset;
        }
        else
        {
			m_anchor.enabled = true;
            m_anchor.side = a_popupParams.m_anchor;
			m_contents.transform.localPosition = a_popupParams.m_anchorOffset;
        }

		// Get the depth that the UI panel is going to be altered to and check it against our constant
		int panelDepth = a_popupParams.m_popupDepth;

		// Should the popup be put on a black background?
		if (a_popupParams.m_useBlackBackdrop && panelDepth < UIPopupController.TUTORIAL_PANEL_DEPTH)
		{
			// Change the depth of the popup to be above the constant depth
			panelDepth = UIPopupController.TUTORIAL_PANEL_DEPTH + 1;
		}

		// Set the depth of the UI panel for the popup
		UIPanel panel = GetComponent<UIPanel>();
		// With a black backdrop the panel is lifted to TUTORIAL_PANEL_DEPTH + 1, one above the
		// highlighted objects set in StartAnimation, so the popup draws over them.
		panel.depth = panelDepth;

		// Holder for our popup params to pass on to derived classes
		m_params = a_popupParams;

		// Execute the action and start tracking the conditions
		foreach (DialogAction popAction in a_popupParams.actions)
		{
			// Actions run right away, before the delay passed to Invoke, not when the popup
			// becomes visible.
			popAction.Execute(null);
		}
		foreach (PopupCondition closeCondition in a_popupParams.closeConditions)
		{
			// Conditions are started before Update first polls them, and Init itself calls Update
			// below.
			closeCondition.Start(a_parent);
		}
		foreach (PopupCondition cancelCondition in a_popupParams.cancelConditions)
		{
			cancelCondition.Start(a_parent);
		}
		m_closeConditions = a_popupParams.closeConditions;
		m_closeCallback = a_closeCallback;
		m_cancelConditions = a_popupParams.cancelConditions;
		m_cancelCallback = a_cancelCallback;

		// Attach the popup to an existing object
		if (!string.IsNullOrEmpty(a_popupParams.m_attachTo) && !a_popupParams.m_in3dSpace)
		{
			GameObject target = GameObject.Find(a_popupParams.m_attachTo);
			if (target != null)
			{
				// Once reparented the popup follows the target's transform, so anchor and placard
				// must not move it too.
				m_anchor.enabled = false;
				m_placard.enabled = false;
				UIUtils.SetParentKeepLocalTransform(transform, target.transform);
			}
		}

		// Set some default values
		m_popups.Add(this);
		m_closing = false;
		m_waiting = true;

		OnInit(a_popupParams);

		// Checks the conditions at once, so a popup whose close condition already holds closes
		// while m_waiting is still true and is returned without ever showing.
		Update();

		// Set up the timing of the animation
        Invoke("StartAnimation", a_popupParams.m_delay);
	}

	protected virtual void OnInit(InstructionPopupParams a_popupParams)
	{
	}

	private void OnDestroy()
	{
		OnReturnToPool();
	}

	// Removes the popup from the list of open popups and releases the tracked target
	private void OnReturnToPool()
	{
		// Pooled popups are reset by Init, not destroyed, so this removal is what keeps HidePopups
		// from touching popups that are back in the pool.
		m_popups.Remove(this);
		if (m_placard != null)
		{
		    m_placard.m_target = null;
		}
	}

	private void StartAnimation()
	{
		// Guards against a close that happened before the delayed Invoke fired.
		if (m_closing)
		{
			return;
		}

		OnOpen();

		// From here on CloseWindow must undo the highlighting rather than just discard the popup.
		m_waiting = false;

		// Set the depth of the UI panels for the objects we want highlighted
		if (m_params.m_useBlackBackdrop)
		{
			foreach (string objName in m_params.m_objectsToHighlight)
			{
				GameObject obj = GameObject.Find(objName);
				if (obj)
				{
					UIPanel existingPanel = obj.GetComponent<UIPanel>();
					if (existingPanel != null && !m_originalPanelDepths.ContainsKey(obj))
					{
						m_originalPanelDepths[obj] = existingPanel.depth;
					}
					UIPanel panel = obj.GetOrAddComponent<UIPanel>();
					// Highlighted objects sit at TUTORIAL_PANEL_DEPTH, above the backdrop but
					// below the popup at depth + 1.
					panel.depth = UIPopupController.TUTORIAL_PANEL_DEPTH;
					NGUITools.MarkParentAsChanged(obj);
					// Some autoplaying tween might need to finish playing
					if (m_params.m_activateTweens)
					{
						UIUtils.ReenableTweens(obj, TG_TUTORIAL_TWEEN, false, true, true, false);
					}

					// Cache it off, we'll want to remove it later.
					m_highlightObjects.Add(obj);
				}
			}
		}
	}

	protected virtual void OnOpen()
	{
	}

	private void Update()
	{
		if (m_closing)
		{
			return;
		}

		// Conditions are not checked while a dialog plays, so a popup cannot close underneath it.
		if (MonsterClient.Instance.DialogManager && MonsterClient.Instance.DialogManager.IsDialogPlaying())
		{
			return;
		}

		// Close conditions are tested first, so if both kinds are satisfied in one frame the close
		// callback wins over the cancel one.
		foreach (PopupCondition condition in m_closeConditions)
		{
			if (condition.IsSatisfied())
			{
				CloseWindow();
				return;
			}
		}
		foreach (PopupCondition condition in m_cancelConditions)
		{
			if (condition.IsSatisfied())
			{
				CloseWindow(true);
				return;
			}
		}
    }

	public void CloseWindow(bool a_cancelled = false)
	{
		if (m_closing)
		{
			return;
		}
		// Set before any cleanup so a second call, or Update, does nothing.
		m_closing = true;

		CancelInvoke("StartAnimation");

		foreach (PopupCondition condition in m_closeConditions)
		{
			condition.Cleanup();
		}
		foreach (PopupCondition condition in m_cancelConditions)
		{
			condition.Cleanup();
		}

		// If an instruction hasn't even shown up (since it came after something that was being
		// waited on in closeConditions), just remove the popup immediately
		if (m_waiting)
		{
			DestroyPopup();
		}
		else
		{
			OnClose();

			if (m_params.m_useBlackBackdrop)
			{
				//restore the depth of the object we highlighted
				foreach (GameObject obj in m_highlightObjects)
				{
					if (obj)
					{
						// Removing the panel from the highlighted objects
						UIPanel panel = obj.GetComponent<UIPanel>();
						// Restores the depth of a UIPanel the object already had before
						// highlighting, otherwise removes the added one.
						int originalDepth;
						if (panel != null && m_originalPanelDepths.TryGetValue(obj, out originalDepth))
						{
							panel.depth = originalDepth;
						}
						else
						{
							Destroy(panel);
						}
						if (obj.activeInHierarchy)
						{
							NGUITools.MarkParentAsChanged(obj);
						}

						// Need to clean up the ageing tween if it has one
						if (m_params.m_activateTweens)
						{
							// Stop the displayed tween then sample it on the forward direction to force it back to its starting state
							UIUtils.StopTweens(obj, TG_TUTORIAL_TWEEN, true, true, true, false);
							// Sampling at 0 after stopping puts the tween back at its start before
							// the off tween plays.
							UIUtils.SampleTweens(obj, TG_TUTORIAL_TWEEN, 0, true, false);
							UIUtils.ReenableTweens(obj, TG_TUTORIAL_TWEEN_OFF, true, true, true, false);
						}
					}
				}
				m_highlightObjects.Clear();
				m_originalPanelDepths.Clear();
			}
		}

		if (a_cancelled)
		{
			// The cast check skips callbacks whose target MonoBehaviour has been destroyed, which
			// Unity's overloaded null test reports as null.
			if (m_cancelCallback != null && m_cancelCallback.Target != null && (m_cancelCallback.Target as MonoBehaviour))
			{
				m_cancelCallback();
			}
		}
		else
		{
			if (m_closeCallback != null && m_closeCallback.Target != null && (m_closeCallback.Target as MonoBehaviour))
			{
				m_closeCallback();
			}
		}
	}

	protected virtual void OnClose()
	{
	}

	protected void DestroyPopup()
	{
		// Return the popup to the pool manager instead of destroying it if we can
		if (MonoSingleton<BaseClient>.HasInstance && MonoSingleton<BaseClient>.Instance.PoolManager != null)
		{
			// A pooled object stays alive, so the popup's own OnDestroy does not run here.
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(gameObject);
		}
		else
		{
			// Destroy this object directly if we can't return it to the pool manager
			Destroy(gameObject);
		}
	}

	public static InstructionPopup Open(InstructionPopupParams a_popupParams, GameObject a_parent, EventDelegate.Callback a_closeCallback, 
		EventDelegate.Callback a_cancelCallback)
	{
		string prefab = "UI/UI_InstructionPopup";
		// m_imagePopup takes precedence over m_dialogPopup when both are set.
		if(a_popupParams.m_imagePopup)
		{
			prefab = "UI/UI_GuideHands";
		}
		else if(a_popupParams.m_dialogPopup)
		{
			prefab = "UI/UI_DialogPopup";
		}

		GameObject go = UIUtils.InstantiateFromString(prefab, false);
		go.transform.position = Vector3.zero;
		UIUtils.AttachToUICamera(go.transform);
		InstructionPopup popup = go.GetComponent<InstructionPopup>();
		popup.Init(a_popupParams, a_parent, a_closeCallback, a_cancelCallback);
		return popup;
	}

	// Hides the instruction popups we have currently. Useful if, for example, we want to show the purchase gems message box.
	public static void HidePopups()
	{
		foreach (InstructionPopup popup in m_popups)
		{
			// Setting inactive keeps the popup in m_popups, so ShowPopups can bring it back.
			popup.gameObject.SetActive(false);
		}
	}

	// Opposite of HidePopups, show currently open popups. Useful if, for example, we have closed the purchase message box
	// and want to show the instruction popups again.
	public static void ShowPopups()
	{
		foreach (InstructionPopup popup in m_popups)
		{
			popup.gameObject.SetActive(true);
		}
	}
}
