// Stand-in for the NGUI plug-in: UIButton (click -> onClick list with UIButton.current set, state
// sprite and colour kept), UIButtonScale (plain) and UIEventListener (per-object event delegates).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	/// <summary>The button whose onClick list is running.</summary>
	public static UIButton current;

	public GameObject tweenTarget;
	Color mDefaultColor = Color.white;
	bool mColorInit;

	/// <summary>Colour of the normal state; taken from the target widget until set.</summary>
	public Color defaultColor
	{
		get { InitColor(); return mDefaultColor; }
		set { InitColor(); mDefaultColor = value; }
	}

	void InitColor()
	{
		if (mColorInit) return;
		mColorInit = true;
		UIWidget w = targetWidget;
		if (w != null) mDefaultColor = w.color;
	}
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;
	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	[SerializeField] string mNormalSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	State mState = State.Normal;
	public State state { get { return mState; } set { SetState(value, false); } }

	UISprite targetSprite
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UISprite>();
		}
	}

	UIWidget targetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	/// <summary>Sprite shown in the normal state; setting it shows it at once when the button is normal.</summary>
	public string normalSprite
	{
		get
		{
			if (string.IsNullOrEmpty(mNormalSprite))
			{
				UISprite sp = targetSprite;
				if (sp != null) mNormalSprite = sp.spriteName;
			}
			return mNormalSprite;
		}
		set
		{
			mNormalSprite = value;
			UISprite sp = targetSprite;
			if (sp != null && mState == State.Normal) sp.spriteName = value;
		}
	}

	/// <summary>Enabled and its collider (if any) on; clicks reach it only then.</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, true);
		}
	}

	public void SetState(State s, bool immediate)
	{
		mState = s;
		UISprite sp = targetSprite;
		if (sp != null)
		{
			string name = null;
			switch (s)
			{
				case State.Normal: name = mNormalSprite; break;
				case State.Hover: name = hoverSprite; break;
				case State.Pressed: name = pressedSprite; break;
				case State.Disabled: name = disabledSprite; break;
			}
			if (string.IsNullOrEmpty(name)) name = mNormalSprite;
			if (!string.IsNullOrEmpty(name)) sp.spriteName = name;
		}
		UpdateColor(immediate);
	}

	/// <summary>Gives the target widget the colour of the current state.</summary>
	public void UpdateColor(bool instant)
	{
		UIWidget w = targetWidget;
		if (w == null) return;
		InitColor();
		switch (mState)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = defaultColor; break;
		}
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		SetState(shouldBeEnabled ? State.Normal : State.Disabled, immediate);
	}

	protected virtual void OnEnable() { if (mNormalSprite == null) { UISprite sp = targetSprite; if (sp != null) mNormalSprite = sp.spriteName; } }

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		SetState(isOver ? State.Hover : State.Normal, false);
	}

	/// <summary>Runs the onClick list with UIButton.current set to this button.</summary>
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

/// <summary>
/// This stub only holds settings and nothing scales on hover or press, while NGUI's UIButtonScale
/// tweens tweenTarget's scale to hover or pressed over duration.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;
}

/// <summary>Delegates for one object's UI events; UICamera's messages reach it as a component of the object.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	[System.NonSerialized] public object parameter;

	[System.NonSerialized] public VoidDelegate onSubmit;
	[System.NonSerialized] public VoidDelegate onClick;
	[System.NonSerialized] public VoidDelegate onDoubleClick;
	[System.NonSerialized] public BoolDelegate onHover;
	[System.NonSerialized] public BoolDelegate onPress;
	[System.NonSerialized] public BoolDelegate onSelect;
	[System.NonSerialized] public FloatDelegate onScroll;
	[System.NonSerialized] public VoidDelegate onDragStart;
	[System.NonSerialized] public VectorDelegate onDrag;
	[System.NonSerialized] public VoidDelegate onDragEnd;
	[System.NonSerialized] public ObjectDelegate onDrop;

	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	/// <summary>The object's listener, added when it has none.</summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
