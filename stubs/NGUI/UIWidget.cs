// Stand-in for the NGUI plug-in: UIWidget, the base of everything drawn in the UI. Nothing is drawn;
// the widget keeps its colour, depth and size, and its rectangle feeds the layout and bounds helpers.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	/// <summary>Set when the geometry or colour changes; cleared at the end of the frame.</summary>
	[System.NonSerialized] public bool mChanged = true;
	[System.NonSerialized] public UIPanel panel;

	/// <summary>What SetAnchor attached this widget to (kept only).</summary>
	[System.NonSerialized] public Transform anchorTarget;

	Transform mTrans;
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public GameObject cachedGameObject { get { return gameObject; } }

	public Color color
	{
		get { return mColor; }
		set { if (!mColor.Equals(value)) { mColor = value; MarkAsChanged(); } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { if (mColor.a != value) { mColor.a = value; MarkAsChanged(); } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { value = Mathf.Max(value, 2); if (mWidth != value) { mWidth = value; MarkAsChanged(); } }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { value = Mathf.Max(value, 2); if (mHeight != value) { mHeight = value; MarkAsChanged(); } }
	}

	public Vector2 localSize { get { return new Vector2(width, height); } }

	/// <summary>Offset of the pivot inside the rectangle: (0,0) bottom-left .. (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * width, y0 = -po.y * height;
			float x1 = x0 + width, y1 = y0 + height;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = cachedTransform.TransformPoint(c[i]);
			return c;
		}
	}

	public virtual void MarkAsChanged() { mChanged = true; }

	public void ResetAndUpdateAnchors() { MarkAsChanged(); }

	public void SetAnchor(GameObject go) { anchorTarget = go != null ? go.transform : null; MarkAsChanged(); }
	public void SetAnchor(Transform t) { anchorTarget = t; MarkAsChanged(); }

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		cachedTransform.localScale = Vector3.one;
	}

	public void SetDimensions(int w, int h) { width = w; height = h; }

	protected void Start() { OnStart(); }
	protected void Update() { OnUpdate(); }
	protected void LateUpdate() { mChanged = false; }

	protected virtual void OnStart() { }
	protected virtual void OnUpdate() { if (panel == null) panel = UIPanel.Find(cachedTransform); }
}
