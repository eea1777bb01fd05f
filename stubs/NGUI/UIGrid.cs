// Stand-in for the NGUI plug-in: UIGrid and UITable, which lay their children (only the active ones when hideInactive
// is set, UITable's default) out in rows and columns when Reposition() runs (at Start, and on the next Update after
// repositionNow is set).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }
	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	/// <summary>Cells a line holds before the next line starts; 0 keeps everything on one line.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = false;
	public bool keepWithinPanel = false;
	[System.NonSerialized] public OnReposition onReposition;
	[System.NonSerialized] public System.Comparison<Transform> onCustomSort;

	bool mReposition;

	public bool sorted { get { return sorting == Sorting.Alphabetic; } set { sorting = value ? Sorting.Alphabetic : Sorting.None; } }
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	protected virtual void Start() { Reposition(); }

	protected virtual void Update() { if (mReposition) Reposition(); }

	/// <summary>The children that take a cell: active ones (all when hideInactive is off), in layout order.</summary>
	public List<Transform> GetChildList() { return ChildList(transform, hideInactive, sorting, onCustomSort); }

	/// <summary>The grid's and the table's child list: a_parent's (active) children sorted by a_sorting.</summary>
	internal static List<Transform> ChildList(Transform a_parent, bool a_hideInactive, Sorting a_sorting, System.Comparison<Transform> a_customSort)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < a_parent.childCount; ++i)
		{
			Transform t = a_parent.GetChild(i);
			if (!a_hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}
		switch (a_sorting)
		{
			case Sorting.Alphabetic: list.Sort((a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
			case Sorting.Vertical: list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
			case Sorting.Custom: if (a_customSort != null) list.Sort(a_customSort); break;
		}
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public int GetIndex(Transform trans) { return GetChildList().IndexOf(trans); }

	public void AddChild(Transform trans) { AddChild(trans, true); }

	public void AddChild(Transform trans, bool sort)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	/// <summary>Lays the others out without the child (it stays parented); false when it was not in the grid.</summary>
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = GetChildList();
		if (!list.Remove(t)) return false;
		ResetPosition(list);
		return true;
	}

	public virtual void Reposition()
	{
		mReposition = false;
		ResetPosition(GetChildList());
		if (onReposition != null) onReposition();
	}

	protected void ResetPosition(List<Transform> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
		}
	}
}

public class UITable : MonoBehaviour
{
	public enum Direction { Down, Up }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }
	public delegate void OnReposition();

	/// <summary>Columns per row; 0 puts every child in one column.</summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;
	[System.NonSerialized] public OnReposition onReposition;
	[System.NonSerialized] public System.Comparison<Transform> onCustomSort;

	bool mReposition;

	public bool sorted { get { return sorting == Sorting.Alphabetic; } set { sorting = value ? Sorting.Alphabetic : Sorting.None; } }
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	protected virtual void Start() { Reposition(); }

	protected virtual void LateUpdate() { if (mReposition) Reposition(); }

	/// <summary>UIGrid's child list; the two Sorting enums have the same members.</summary>
	public List<Transform> GetChildList() { return UIGrid.ChildList(transform, hideInactive, (UIGrid.Sorting)sorting, onCustomSort); }

	/// <summary>
	/// Places each child by the widget bounds of its content: each column as wide as its widest cell,
	/// each row as tall as its tallest, padding around every cell, rows going down (or up).
	/// </summary>
	public virtual void Reposition()
	{
		mReposition = false;
		Transform myTrans = transform;
		List<Transform> list = GetChildList();
		int count = list.Count;
		if (count == 0) { if (onReposition != null) onReposition(); return; }

		int cols = columns > 0 ? columns : 1;
		int rows = (count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < count; ++i)
		{
			Transform t = list[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(myTrans, t, !hideInactive);
			b.center -= t.localPosition;
			bounds[i] = b;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
		}

		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols; ++c)
			{
				int i = r * cols + c;
				if (i >= count) break;
				Transform t = list[i];
				Bounds b = bounds[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - b.min.x;
				pos.y = direction == Direction.Down ? -(y + padding.y) - b.max.y : (y + padding.y) - b.min.y;
				t.localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}
