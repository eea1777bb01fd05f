using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Helpers for the game's NGUI windows: making windows from prefabs, placing them under the UI camera,
/// playing tween groups, and setting labels, sprites and children by name.
/// </summary>
/// <remarks>
/// Tween groups are UITweener.tweenGroup numbers; ALL_TWEEN_GROUPS picks every tween. The tween helpers look
/// at the object's own tweens and, when asked, its children's.
/// </remarks>
public static class UIUtils
{
	public const string SUB_SYSTEM = "UIUtils";
	public const int ALL_TWEEN_GROUPS = -1;

	/* windows ********************************************************************************************************/

	/// <summary>
	/// An instance of the prefab at the asset path (".prefab" may be left out), named as the prefab; null if
	/// there is none (logged when a_logError).
	/// </summary>
	public static GameObject InstantiateFromString(string a_path, bool a_logError = true)
	{
		if (string.IsNullOrEmpty(a_path)) { return null; }
		string sPath = a_path.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) ? a_path : a_path + ".prefab";
		GameObject pPrefab = AssetFactory.Instance().LoadAsset(sPath) as GameObject;
		if (pPrefab == null)
		{
			if (a_logError) { Logger.LogError(SUB_SYSTEM, "InstantiateFromString - no prefab at " + sPath); }
			return null;
		}
		GameObject pObject = (GameObject)UnityEngine.Object.Instantiate(pPrefab);
		pObject.name = pPrefab.name;
		return pObject;
	}

	public static Camera GetUICamera()
	{
		if (BaseClient.HasInstance && BaseClient.Instance.UICamera != null)
		{
			return BaseClient.Instance.UICamera;
		}
		foreach (UICamera pCamera in UICamera.list)
		{
			if (pCamera != null) { return pCamera.GetComponent<Camera>(); }
		}
		return null;
	}

	/// <summary>
	/// Puts the object under the UI camera, keeping its local position, rotation and scale.
	/// </summary>
	public static void AttachToUICamera(Transform a_transform)
	{
		Camera pCamera = GetUICamera();
		if (pCamera == null)
		{
			Logger.LogError(SUB_SYSTEM, "AttachToUICamera - no UI camera for " + a_transform.name);
			return;
		}
		SetParentKeepLocalTransform(a_transform, pCamera.transform);
	}

	public static void SetParentKeepLocalTransform(this Transform a_child, Transform a_parent)
	{
		Vector3 vPosition = a_child.localPosition;
		Quaternion qRotation = a_child.localRotation;
		Vector3 vScale = a_child.localScale;
		a_child.parent = a_parent;
		a_child.localPosition = vPosition;
		a_child.localRotation = qRotation;
		a_child.localScale = vScale;
		if (a_parent != null) { a_child.gameObject.layer = a_parent.gameObject.layer; }
	}

	/// <summary>
	/// Destroys the object once its running tweens have finished (at the end of this frame if none run).
	/// </summary>
	public static void DestroyAfter(GameObject a_object)
	{
		if (a_object == null) { return; }
		UITweener pLast = GetLastTween(a_object, ALL_TWEEN_GROUPS, false, true, true);
		if (pLast == null)
		{
			UnityEngine.Object.Destroy(a_object);
			return;
		}
		EventDelegate.Add(pLast.onFinished, () => UnityEngine.Object.Destroy(a_object), true);
	}

	/// <summary>
	/// Plays a prefab effect under the parent: an instance offset by (x, y), its tweens played, destroyed when they end.
	/// </summary>
	public static GameObject PlayPrefabEffect(string a_prefabPath, GameObject a_parent)
	{
		GameObject pObject = InstantiateFromString(a_prefabPath);
		return pObject != null ? StartEffect(pObject, a_parent != null ? a_parent.transform : null, 0, 0) : null;
	}

	public static GameObject PlayPrefabEffect(GameObject a_prefab, Component a_parent, float a_xOffset = 0, float a_yOffset = 0)
	{
		if (a_prefab == null) { return null; }
		GameObject pObject = (GameObject)UnityEngine.Object.Instantiate(a_prefab);
		pObject.name = a_prefab.name;
		return StartEffect(pObject, a_parent != null ? a_parent.transform : null, a_xOffset, a_yOffset);
	}

	private static GameObject StartEffect(GameObject a_object, Transform a_parent, float a_xOffset, float a_yOffset)
	{
		if (a_parent != null) { SetParentKeepLocalTransform(a_object.transform, a_parent); }
		a_object.transform.localPosition += new Vector3(a_xOffset, a_yOffset, 0);
		a_object.SetActive(true);
		ReenableTweens(a_object);
		DestroyAfter(a_object);
		return a_object;
	}

	/* children by name ***********************************************************************************************/

	private static Transform FindChild(GameObject a_parent, string a_name)
	{
		if (a_parent == null) { return null; }
		foreach (Transform pChild in a_parent.GetComponentsInChildren<Transform>(true))
		{
			if (pChild.name == a_name) { return pChild; }
		}
		Logger.LogError(SUB_SYSTEM, "No child " + a_name + " under " + a_parent.name);
		return null;
	}

	private static T FindComponent<T>(GameObject a_parent, string a_name) where T : Component
	{
		if (a_parent == null) { return null; }
		foreach (T pComponent in a_parent.GetComponentsInChildren<T>(true))
		{
			if (pComponent.name == a_name) { return pComponent; }
		}
		Logger.LogError(SUB_SYSTEM, "No " + typeof(T).Name + " " + a_name + " under " + a_parent.name);
		return null;
	}

	public static void SetLabelText(this GameObject a_parent, string a_labelName, string a_text)
	{
		UILabel pLabel = FindComponent<UILabel>(a_parent, a_labelName);
		if (pLabel != null) { pLabel.text = a_text; }
	}

	public static void SetGameObjectActive(this GameObject a_parent, string a_childName, bool a_active)
	{
		Transform pChild = FindChild(a_parent, a_childName);
		if (pChild != null) { pChild.gameObject.SetActive(a_active); }
	}

	public static void SetMonoBehaviorEnabled<T>(GameObject a_parent, string a_name, bool a_enabled) where T : MonoBehaviour
	{
		T pBehaviour = FindComponent<T>(a_parent, a_name);
		if (pBehaviour != null) { pBehaviour.enabled = a_enabled; }
	}

	public static void SetWidgetColor(GameObject a_parent, string a_name, Color a_color)
	{
		UIWidget pWidget = FindComponent<UIWidget>(a_parent, a_name);
		if (pWidget != null) { pWidget.color = a_color; }
	}

	/* tweens *********************************************************************************************************/

	/// <summary>
	/// The tweens of a group on the object (and its children when a_includeChildren, inactive ones when a_includeInactive).
	/// </summary>
	public static List<UITweener> GetTweens(GameObject a_object, int a_tweenGroup, bool a_includeInactive = false, bool a_includeChildren = true)
	{
		List<UITweener> aTweens = new List<UITweener>();
		if (a_object == null) { return aTweens; }
		UITweener[] aAll = a_includeChildren ? a_object.GetComponentsInChildren<UITweener>(a_includeInactive) : a_object.GetComponents<UITweener>();
		foreach (UITweener pTween in aAll)
		{
			if (a_tweenGroup == ALL_TWEEN_GROUPS || pTween.tweenGroup == a_tweenGroup) { aTweens.Add(pTween); }
		}
		return aTweens;
	}

	public static T GetTweenByGroup<T>(GameObject a_object, int a_tweenGroup) where T : UITweener
	{
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, true, true))
		{
			if (pTween is T) { return (T)pTween; }
		}
		return null;
	}

	/// <summary>
	/// Plays a tween group again from its start (a_resetToBeginning) or from where it is; with
	/// a_forceUpdate the tweens show their first step at once instead of on the next frame.
	/// </summary>
	public static void ReenableTweens(this GameObject a_object, int a_tweenGroup = ALL_TWEEN_GROUPS, bool a_includeInactive = false,
		bool a_includeChildren = true, bool a_resetToBeginning = true, bool a_forceUpdate = false)
	{
		if (a_object == null) { return; }
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, a_includeInactive, a_includeChildren))
		{
			if (a_resetToBeginning) { pTween.ResetToBeginning(); }
			pTween.PlayForward();
			if (a_forceUpdate) { pTween.Sample(pTween.tweenFactor, false); }
		}
	}

	/// <summary>
	/// Stops a tween group where it is; with a_sampleEnd the tweens jump to their end first.
	/// </summary>
	public static void StopTweens(GameObject a_object, int a_tweenGroup, bool a_includeInactive = false,
		bool a_includeChildren = true, bool a_clearCallbacks = true, bool a_sampleEnd = false)
	{
		if (a_object == null) { return; }
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, a_includeInactive, a_includeChildren))
		{
			if (a_sampleEnd) { pTween.Sample(1.0f, true); }
			pTween.enabled = false;
		}
	}

	/// <summary>
	/// Shows a tween group at a point of its run (0 start, 1 end) without playing it.
	/// </summary>
	public static void SampleTweens(GameObject a_object, int a_tweenGroup, float a_factor = 1.0f, bool a_isFinished = false, bool a_includeInactive = true)
	{
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, a_includeInactive, true))
		{
			pTween.tweenFactor = a_factor;
			pTween.Sample(a_factor, a_isFinished);
			pTween.enabled = false;
		}
	}

	public static bool IsTweenPlaying(GameObject a_object, int a_tweenGroup)
	{
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, false, true))
		{
			if (pTween.enabled && pTween.gameObject.activeInHierarchy) { return true; }
		}
		return false;
	}

	/// <summary>
	/// Calls the callback when the group's longest tween (delay plus duration) finishes.
	/// </summary>
	public static void SetLastTweenCallback(GameObject a_object, int a_tweenGroup, EventDelegate.Callback a_callback, bool a_oneShot = false)
	{
		UITweener pLast = GetLastTween(a_object, a_tweenGroup, true, true, false);
		if (pLast == null)
		{
			Logger.LogError(SUB_SYSTEM, "SetLastTweenCallback - no tween in group " + a_tweenGroup + " on " + (a_object != null ? a_object.name : "null"));
			return;
		}
		EventDelegate.Add(pLast.onFinished, a_callback, a_oneShot);
	}

	private static UITweener GetLastTween(GameObject a_object, int a_tweenGroup, bool a_includeInactive, bool a_includeChildren, bool a_runningOnly)
	{
		UITweener pLast = null;
		foreach (UITweener pTween in GetTweens(a_object, a_tweenGroup, a_includeInactive, a_includeChildren))
		{
			if (a_runningOnly && (!pTween.enabled || pTween.style != UITweener.Style.Once)) { continue; }
			if (pLast == null || pTween.delay + pTween.duration >= pLast.delay + pLast.duration) { pLast = pTween; }
		}
		return pLast;
	}

	/* text ***********************************************************************************************************/

	/// <summary>
	/// Turns the written "\n" of localized text into line breaks.
	/// </summary>
	public static string ConvertNewLineCharacters(string a_text)
	{
		return a_text == null ? string.Empty : a_text.Replace("\\n", "\n");
	}

	/// <summary>
	/// Keeps a punctuation mark on the line of the word before it ("Bonjour !" does not wrap before "!").
	/// </summary>
	public static void WrapForPunctuation(UILabel a_label)
	{
		if (a_label == null || string.IsNullOrEmpty(a_label.text)) { return; }
		string sText = a_label.text;
		foreach (char c in "!?:;»")
		{
			sText = sText.Replace(" " + c, "\u00a0" + c);
		}
		a_label.text = sText;
	}

	public static void FitForPunctuation(UILabel a_label)
	{
		WrapForPunctuation(a_label);
	}

	/// <summary>
	/// Lets the label break only between words: text without spaces is left to shrink rather than split.
	/// </summary>
	public static void FitToWords(UILabel a_label)
	{
		if (a_label == null || string.IsNullOrEmpty(a_label.text)) { return; }
		if (a_label.text.IndexOf(' ') < 0) { a_label.overflowMethod = UILabel.Overflow.ShrinkContent; }
	}

	/// <summary>
	/// "m:ss", or "h:mm:ss" when the whole duration is an hour or more.
	/// </summary>
	public static string FormatTime(float a_seconds, float a_duration)
	{
		TimeSpan pTime = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling(a_seconds)));
		if (a_duration >= 3600 || pTime.TotalHours >= 1)
		{
			return string.Format("{0}:{1:00}:{2:00}", (int)pTime.TotalHours, pTime.Minutes, pTime.Seconds);
		}
		return string.Format("{0}:{1:00}", (int)pTime.TotalMinutes, pTime.Seconds);
	}

	/* screen *********************************************************************************************************/

	/// <summary>
	/// True when the screen point is over a UI object (the object NGUI's camera last found under the pointer).
	/// </summary>
	public static bool IsOverUIElement(Vector3 a_screenPosition)
	{
		return UICamera.hoveredObject != null && UICamera.hoveredObject != UICamera.fallThrough;
	}

	public static bool IsWorldPosVisibleToCamera(Vector3 a_worldPosition)
	{
		Camera pCamera = BaseClient.HasInstance ? BaseClient.Instance.GameCamera : Camera.main;
		if (pCamera == null) { return false; }
		Vector3 vViewport = pCamera.WorldToViewportPoint(a_worldPosition);
		return vViewport.z > 0 && vViewport.x >= 0 && vViewport.x <= 1 && vViewport.y >= 0 && vViewport.y <= 1;
	}
}
