// Stand-in for the NGUI plug-in: UICamera, the UI event dispatcher. Each frame the first UI camera
// reads the mouse (or the first touch) from Input, ray-casts the UI colliders under it (highest widget
// depth wins) and sends OnPress/OnSelect/OnClick/OnDragStart/OnDrag/OnDrop/OnDragEnd by SendMessage as
// the plug-in does (reaching UIButton, UIEventListener and the game's own handlers), keeping the
// statics the game reads (currentTouch, currentTouchID, lastHit, hoveredObject ...). The host can also
// act on an object directly: Click, Press, Hover, DragTo, Submit, and Click(path).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum EventType { World_3D, UI_3D, World_2D, UI_2D }

	/// <summary>One pointer: the mouse or a finger.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime;
		public float clickTime;
		public bool touchBegan = true;
		public bool pressStarted;
		public bool dragStarted;
	}

	/// <summary>Touch id used for the host's clicks: the left mouse button, as in the plug-in.</summary>
	public const int MouseTouchID = -1;

	public static List<UICamera> list = new List<UICamera>();
	public static UICamera current;
	static Camera sCurrentCamera;
	/// <summary>The camera of the last event (the UI camera until one has been sent).</summary>
	public static Camera currentCamera
	{
		get { return sCurrentCamera != null ? sCurrentCamera : mainCamera; }
		set { sCurrentCamera = value; }
	}
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static RaycastHit lastHit;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static GameObject hoveredObject;
	public static GameObject fallThrough;
	public static GameObject genericEventHandler;
	public static bool isDragging;
	public static bool inputHasFocus;

	static GameObject sSelected;
	static MouseOrTouch sMouse = new MouseOrTouch();

	public EventType eventType = EventType.UI_3D;
	public bool useMouse = true;
	public bool useTouch = true;
	public bool useKeyboard = true;
	public bool useController = true;
	public float mouseDragThreshold = 4f;
	public float touchDragThreshold = 40f;

	Camera mCam;
	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	/// <summary>The first UI camera's camera, else the main camera.</summary>
	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera c in list)
			{
				if (c != null && c.cachedCamera != null) return c.cachedCamera;
			}
			return Camera.main;
		}
	}

	public static UICamera first { get { return list.Count > 0 ? list[0] : null; } }

	/// <summary>The selected object: it gets OnSelect(false) when another is selected.</summary>
	public static GameObject selectedObject
	{
		get { return sSelected; }
		set
		{
			if (sSelected == value) return;
			GameObject old = sSelected;
			sSelected = value;
			if (old != null) Notify(old, "OnSelect", false);
			if (value != null) Notify(value, "OnSelect", true);
		}
	}

	void Awake() { if (!list.Contains(this)) list.Add(this); }

	/// <summary>The first enabled UI camera turns this frame's pointer input into events.</summary>
	void Update()
	{
		if (first != this) return;
		Vector2 pos;
		bool down, held, up;
		int id;
		if (useTouch && Input.touchCount > 0)
		{
			Touch t = Input.GetTouch(0);
			pos = t.position;
			id = t.fingerId;
			down = t.phase == TouchPhase.Began;
			up = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			held = !up;
		}
		else if (useMouse)
		{
			pos = Input.mousePosition;
			id = MouseTouchID;
			down = Input.GetMouseButtonDown(0);
			up = Input.GetMouseButtonUp(0);
			held = Input.GetMouseButton(0);
		}
		else return;
		if (!down && !held && !up) return;

		current = this;
		currentTouchID = id;
		currentTouch = sMouse;
		sMouse.lastPos = sMouse.pos;
		sMouse.pos = pos;
		lastTouchPosition = pos;
		GameObject hit = Raycast(pos);
		try
		{
			if (down)
			{
				sMouse.delta = Vector2.zero;
				sMouse.totalDelta = Vector2.zero;
				sMouse.dragStarted = false;
				sMouse.pressed = hit;
				sMouse.pressTime = Time.realtimeSinceStartup;
				if (hit != null)
				{
					Notify(hit, "OnPress", true);
					selectedObject = hit;
				}
			}
			else if (sMouse.pressed != null)
			{
				sMouse.delta = pos - sMouse.lastPos;
				sMouse.totalDelta += sMouse.delta;
				float threshold = id == MouseTouchID ? mouseDragThreshold : touchDragThreshold;
				if (!sMouse.dragStarted && sMouse.totalDelta.magnitude > threshold)
				{
					sMouse.dragStarted = true;
					isDragging = true;
					sMouse.dragged = sMouse.pressed;
					Notify(sMouse.dragged, "OnDragStart", null);
				}
				if (sMouse.dragStarted && sMouse.delta != Vector2.zero) Notify(sMouse.dragged, "OnDrag", sMouse.delta);
			}
			if (up && sMouse.pressed != null)
			{
				GameObject pressed = sMouse.pressed;
				if (sMouse.dragStarted)
				{
					if (hit != null && hit != pressed) Notify(hit, "OnDrop", pressed);
					Notify(pressed, "OnDragEnd", null);
				}
				Notify(pressed, "OnPress", false);
				if (!sMouse.dragStarted && hit == pressed)
				{
					sMouse.clickTime = Time.realtimeSinceStartup;
					Notify(pressed, "OnClick", null);
				}
				sMouse.pressed = null;
				sMouse.dragged = null;
				sMouse.dragStarted = false;
				isDragging = false;
			}
		}
		finally { EndEvent(); }
	}

	/// <summary>
	/// The UI object under a screen point: the UI colliders (under a UIPanel or a UI camera) the ray of
	/// each UI camera hits, the one with the highest panel and widget depth first, then the nearest; a hit
	/// outside its panel's clip region, or on a widget or panel faded out (alpha 0), is skipped.
	/// Sets lastHit, lastWorldPosition, hoveredObject and currentCamera when something is hit.
	/// </summary>
	public static GameObject Raycast(Vector3 screenPos)
	{
		foreach (UICamera uc in list)
		{
			if (uc == null || !uc.enabled || !uc.gameObject.activeInHierarchy) continue;
			Camera cam = uc.cachedCamera;
			if (cam == null) continue;
			RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(screenPos), cam.farClipPlane, cam.cullingMask);
			bool found = false;
			RaycastHit best = new RaycastHit();
			int bestDepth = int.MinValue;
			foreach (RaycastHit h in hits)
			{
				Collider col = h.collider;
				if (col == null || !col.enabled) continue;
				Transform t = col.transform;
				UIPanel panel = UIPanel.Find(t);
				if (panel == null && !t.IsChildOf(uc.transform)) continue;
				if (panel != null && !panel.IsVisible(h.point)) continue;
				UIWidget w = NGUITools.FindInParents<UIWidget>(t);
				if ((w != null ? w.alpha : 1f) * (panel != null ? panel.alpha : 1f) < 0.001f) continue;
				int depth = (panel != null ? panel.depth * 1000 : 0) + (w != null ? w.depth : 0);
				if (!found || depth > bestDepth || (depth == bestDepth && h.distance < best.distance))
				{
					found = true;
					best = h;
					bestDepth = depth;
				}
			}
			if (found)
			{
				lastHit = best;
				lastWorldPosition = best.point;
				hoveredObject = best.collider.gameObject;
				currentCamera = cam;
				return hoveredObject;
			}
		}
		hoveredObject = null;
		return null;
	}
	void OnDestroy() { list.Remove(this); }

	/// <summary>Sends an event to one object (and the generic handler), as the plug-in does.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
		{
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>True when the object can take input: active, and its collider (if any) enabled.</summary>
	public static bool IsInteractable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		return col == null || col.enabled;
	}

	/// <summary>Begins an event from the host on the object: sets the pointer statics.</summary>
	static void BeginEvent(GameObject go)
	{
		current = first;
		currentCamera = mainCamera;
		currentTouchID = MouseTouchID;
		currentTouch = sMouse;
		sMouse.current = go;
		sMouse.delta = Vector2.zero;
		SetHitOn(go);
	}

	/// <summary>lastHit/lastWorldPosition on the object: its collider's centre seen from the camera.</summary>
	static void SetHitOn(GameObject go)
	{
		lastWorldPosition = go.transform.position;
		RaycastHit hit = new RaycastHit();
		hit.point = lastWorldPosition;
		Collider col = go.GetComponent<Collider>();
		Camera cam = mainCamera;
		if (col != null)
		{
			Vector3 centre = col.bounds.center;
			Vector3 dir = cam != null ? cam.transform.forward : Vector3.forward;
			RaycastHit h;
			if (col.Raycast(new Ray(centre - dir * 10000f, dir), out h, 20000f)) hit = h;
			lastWorldPosition = hit.point;
		}
		lastHit = hit;
	}

	static void EndEvent()
	{
		currentTouch = null;
		currentTouchID = -100;
		current = null;
	}

	/// <summary>Hovers the pointer over the object: OnHover(false) to the old one, OnHover(true) to it.</summary>
	public static void Hover(GameObject go)
	{
		if (hoveredObject == go) return;
		if (hoveredObject != null) Notify(hoveredObject, "OnHover", false);
		hoveredObject = go;
		if (go != null) Notify(go, "OnHover", true);
	}

	/// <summary>Presses (true) or releases (false) the pointer on the object.</summary>
	public static bool Press(GameObject go, bool pressed)
	{
		if (!IsInteractable(go)) return false;
		BeginEvent(go);
		try
		{
			if (pressed)
			{
				sMouse.pressed = go;
				sMouse.pressTime = Time.realtimeSinceStartup;
				sMouse.totalDelta = Vector2.zero;
				sMouse.dragStarted = false;
				hoveredObject = go;
				Notify(go, "OnPress", true);
				selectedObject = go;
			}
			else
			{
				Notify(go, "OnPress", false);
				sMouse.pressed = null;
			}
		}
		finally { EndEvent(); }
		return true;
	}

	/// <summary>
	/// Clicks the object as a tap on it does: press, release, then OnClick. False when the object is
	/// missing, inactive or its collider is off.
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (!IsInteractable(go)) return false;
		Press(go, true);
		if (!IsInteractable(go)) return true;
		BeginEvent(go);
		try
		{
			Notify(go, "OnPress", false);
			sMouse.pressed = null;
			if (go != null && go.activeInHierarchy)
			{
				sMouse.clickTime = Time.realtimeSinceStartup;
				Notify(go, "OnClick", null);
			}
		}
		finally { EndEvent(); }
		return true;
	}

	/// <summary>Clicks the active object at a hierarchy path (see FindByPath).</summary>
	public static bool Click(string path) { return Click(FindByPath(path)); }

	/// <summary>
	/// Drags the object by delta and drops it on target: OnPress, OnDragStart, OnDrag, OnDrop (to the
	/// target, with the dragged object), OnDragEnd, release.
	/// </summary>
	public static bool DragTo(GameObject go, GameObject target, Vector2 delta)
	{
		if (!IsInteractable(go)) return false;
		Press(go, true);
		BeginEvent(go);
		try
		{
			isDragging = true;
			sMouse.dragged = go;
			sMouse.dragStarted = true;
			Notify(go, "OnDragStart", null);
			sMouse.delta = delta;
			sMouse.totalDelta += delta;
			Notify(go, "OnDrag", delta);
			hoveredObject = target;
			if (target != null)
			{
				SetHitOn(target);
				Notify(target, "OnDrop", go);
			}
			Notify(go, "OnDragEnd", null);
			Notify(go, "OnPress", false);
		}
		finally
		{
			isDragging = false;
			sMouse.dragged = null;
			sMouse.pressed = null;
			EndEvent();
		}
		return true;
	}

	/// <summary>Sends OnSubmit to the object (the return key on a selected input).</summary>
	public static bool Submit(GameObject go)
	{
		if (!IsInteractable(go)) return false;
		BeginEvent(go);
		try { Notify(go, "OnSubmit", null); }
		finally { EndEvent(); }
		return true;
	}

	/// <summary>
	/// The active object at a hierarchy path: a full path from a root ("UICamera/UI_X/Close"), or the
	/// end of one ("UI_X/Close"); the first found when several match.
	/// </summary>
	public static GameObject FindByPath(string path)
	{
		if (string.IsNullOrEmpty(path)) return null;
		path = path.Trim().Trim('/');
		GameObject found = GameObject.Find(path);
		if (found != null) return found;
		string[] parts = path.Split('/');
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			if (t.name != parts[parts.Length - 1] || !t.gameObject.activeInHierarchy) continue;
			Transform p = t;
			int i = parts.Length - 1;
			while (i >= 0 && p != null && p.name == parts[i])
			{
				p = p.parent;
				--i;
			}
			if (i < 0) return t.gameObject;
		}
		return null;
	}

	/// <summary>The path of an object from its root, as FindByPath reads it.</summary>
	public static string GetPath(Transform t)
	{
		string path = t.name;
		for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
		return path;
	}
}
