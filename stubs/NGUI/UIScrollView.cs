// Stand-in for the NGUI plug-in: UIScrollView, UIDragScrollView and the progress bars (UIProgressBar,
// UISlider, UIScrollBar). The scroll view moves its content by moving its transform and keeps its
// horizontal/vertical bars and its panel's clip offset in step; bars and sliders keep their value and fire
// onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
	public enum DragEffect { None, Momentum, MomentumAndSpring }
	public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }
	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	public float momentumAmount = 35f;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	[System.NonSerialized] public OnDragNotification onDragStarted;
	[System.NonSerialized] public OnDragNotification onDragFinished;
	public Vector3 currentMomentum = Vector3.zero;

	bool mHasStart;
	Vector3 mStartPos;
	bool mPressed;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	public bool isDragging { get { return mPressed; } }

	/// <summary>Bounds of the content's widgets, in the scroll view's own space.</summary>
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	void RememberStart()
	{
		if (mHasStart) return;
		mHasStart = true;
		mStartPos = transform.localPosition;
	}

	void Start() { RememberStart(); UpdateScrollbars(true); }

	Vector2 ViewSize()
	{
		UIPanel p = panel;
		return p != null ? p.GetViewSize() : new Vector2(Screen.width, Screen.height);
	}

	/// <summary>Back to the start of the content.</summary>
	public void ResetPosition()
	{
		RememberStart();
		SetPosition(mStartPos);
		currentMomentum = Vector3.zero;
		UpdateScrollbars(true);
	}

	public void MoveRelative(Vector3 relative)
	{
		RememberStart();
		SetPosition(transform.localPosition + relative);
		UpdateScrollbars(false);
	}

	/// <summary>Moves the content; the panel's clip offset moves the other way, so the clip region stays in place.</summary>
	void SetPosition(Vector3 pos)
	{
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(pos.x - transform.localPosition.x, pos.y - transform.localPosition.y);
		transform.localPosition = pos;
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Transform parent = transform.parent;
		Vector3 a = parent != null ? parent.InverseTransformPoint(absolute) : absolute;
		Vector3 b = parent != null ? parent.InverseTransformPoint(Vector3.zero) : Vector3.zero;
		MoveRelative(a - b);
	}

	/// <summary>Nothing springs back here: returns false (no correction made).</summary>
	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical) { return false; }

	/// <summary>Sets the bars' size and value from the content size and how far it has moved.</summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (horizontalScrollBar == null && verticalScrollBar == null) return;
		Bounds b = bounds;
		Vector2 view = ViewSize();
		Vector3 moved = mStartPos - transform.localPosition;
		Set(horizontalScrollBar, b.size.x, view.x, moved.x);
		Set(verticalScrollBar, b.size.y, view.y, -moved.y);
	}

	static void Set(UIProgressBar bar, float content, float view, float moved)
	{
		if (bar == null) return;
		UIScrollBar sb = bar as UIScrollBar;
		if (sb != null) sb.barSize = content > 0f ? Mathf.Clamp01(view / content) : 1f;
		bar.SetValueNoNotify(content > view ? Mathf.Clamp01(moved / (content - view)) : 0f);
	}

	/// <summary>Moves the content to a fraction (0..1) of its scrollable range.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		RememberStart();
		Bounds b = bounds;
		Vector2 view = ViewSize();
		Vector3 pos = mStartPos;
		if (b.size.x > view.x) pos.x -= x * (b.size.x - view.x);
		if (b.size.y > view.y) pos.y += y * (b.size.y - view.y);
		SetPosition(pos);
		if (updateScrollbars) UpdateScrollbars(false);
	}

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed && onDragStarted != null) onDragStarted();
		if (!pressed && onDragFinished != null) onDragFinished();
	}

	/// <summary>Moves the content by a drag, along the axes the movement allows.</summary>
	public void Drag(Vector2 delta)
	{
		Vector3 move;
		switch (movement)
		{
			case Movement.Horizontal: move = new Vector3(delta.x, 0f, 0f); break;
			case Movement.Vertical: move = new Vector3(0f, delta.y, 0f); break;
			case Movement.Custom: move = new Vector3(delta.x * customMovement.x, delta.y * customMovement.y, 0f); break;
			default: move = new Vector3(delta.x, delta.y, 0f); break;
		}
		MoveRelative(move);
	}

	public void Scroll(float delta) { }
}

/// <summary>Lets a child of a scroll view drag the view.</summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	/// <summary>With none set, the scroll view it lies under, as the plug-in finds it.</summary>
	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(transform);
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Drag(delta);
	}

	void OnScroll(float delta)
	{
		if (scrollView != null && enabled) scrollView.Scroll(delta);
	}
}

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

	/// <summary>The bar whose onChange list is running.</summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	public int numberOfSteps = 0;

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			ForceUpdate();
			if (current == null)
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	public float alpha
	{
		get { return foregroundWidget != null ? foregroundWidget.alpha : 1f; }
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	public void SetValueNoNotify(float v) { mValue = Mathf.Clamp01(v); ForceUpdate(); }

	/// <summary>A filled foreground sprite shows the value as its fill.</summary>
	public virtual void ForceUpdate()
	{
		UISprite sp = foregroundWidget as UISprite;
		if (sp != null && sp.type == UISprite.Type.Filled) sp.fillAmount = value;
	}
}

public class UISlider : UIProgressBar
{
	public float sliderValue { get { return value; } set { this.value = value; } }
}

public class UIScrollBar : UIProgressBar
{
	[SerializeField] protected float mSize = 1f;

	/// <summary>The visible fraction of the scrolled content (0..1).</summary>
	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
	public float scrollValue { get { return value; } set { this.value = value; } }
}
