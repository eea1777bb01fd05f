// Stand-in for the NGUI plug-in: UIDragDropItem, the base of draggable items. UICamera's OnPress,
// OnDragStart, OnDrag and OnDragEnd drive it; subclasses override OnDragDropStart/Move/Release.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	public Restriction restriction = Restriction.None;
	public bool cloneOnClick = false;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	/// <summary>The touch driving the drag; int.MinValue while none is.</summary>
	protected int mTouchID = int.MinValue;
	protected bool mPressed = false;
	protected bool mDragging = false;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mButton = GetComponent<UIButton>();
	}

	protected virtual void OnPress(bool isPressed) { mPressed = isPressed; }

	protected virtual void OnDragStart()
	{
		if (!enabled || mTouchID != int.MinValue || mDragging) return;
		if (mTrans == null) mTrans = transform;
		mDragging = true;
		OnDragDropStart();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!mDragging || !enabled || mTouchID != UICamera.currentTouchID) return;
		float adjust = mRoot != null ? mRoot.pixelSizeAdjustment : 1f;
		OnDragDropMove(delta * adjust);
	}

	protected virtual void OnDragEnd()
	{
		if (!enabled || mTouchID != UICamera.currentTouchID) return;
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>Ends the drag over surface (the object under the pointer, or null).</summary>
	public void StopDragging(GameObject surface)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(surface);
	}

	/// <summary>By default the item itself moves under the drag root while it is dragged.</summary>
	protected virtual void OnDragDropStart()
	{
		mTouchID = UICamera.currentTouchID;
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
		NGUITools.MarkParentAsChanged(gameObject);
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
	}

	/// <summary>By default the item goes back to its parent, which lays it out again.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouchID = int.MinValue;
		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		if (mParent != null) mTrans.parent = mParent;
		if (mGrid != null) mGrid.repositionNow = true;
		if (mTable != null) mTable.repositionNow = true;
		NGUITools.MarkParentAsChanged(gameObject);
	}
}
