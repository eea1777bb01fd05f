// Stand-in for the NGUI plug-in: UILabel. Keeps its text and the settings the game reads back; the
// printed size is an estimate from the character count and font size (no font is rendered).
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	public enum Effect { None, Shadow, Outline }

	[SerializeField] string mText = "";
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mFontSize = 16;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;

	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;

	public string text
	{
		get { return mText; }
		set
		{
			value = value ?? "";
			if (mText == value) return;
			mText = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { if (mOverflow != value) { mOverflow = value; ProcessText(); MarkAsChanged(); } }
	}

	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(1, value); ProcessText(); MarkAsChanged(); } }
	public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
	public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }

	/// <summary>The text as printed (colour and url markup removed when encoding is on).</summary>
	public string processedText { get { return mText; } }

	public Vector2 printedSize
	{
		get
		{
			string plain = mEncoding ? NGUIText.StripSymbols(mText) : mText;
			string[] lines = plain.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			float charW = mFontSize * 0.5f;
			if (mOverflow == Overflow.ResizeFreely) return new Vector2(longest * charW, lines.Length * mFontSize);
			// Wrapped to the widget width.
			int perLine = Mathf.Max(1, Mathf.FloorToInt(width / charW));
			int count = 0;
			foreach (string l in lines) count += Mathf.Max(1, (l.Length + perLine - 1) / perLine);
			return new Vector2(Mathf.Min(width, longest * charW), count * mFontSize);
		}
	}

	/// <summary>Applies the overflow rule: resizing overflows take the printed size.</summary>
	public void ProcessText()
	{
		if (mOverflow == Overflow.ResizeFreely)
		{
			Vector2 s = printedSize;
			mWidth = Mathf.Max(2, Mathf.CeilToInt(s.x));
			mHeight = Mathf.Max(2, Mathf.CeilToInt(s.y));
		}
		else if (mOverflow == Overflow.ResizeHeight)
		{
			mHeight = Mathf.Max(2, Mathf.CeilToInt(printedSize.y));
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		ProcessText();
	}

	/// <summary>No glyph layout exists, so the first [url=...] link of the text is the one under any point.</summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match m = Regex.Match(mText ?? "", @"\[url=([^\]]*)\]");
		return m.Success ? m.Groups[1].Value : null;
	}

	public string GetUrlAtPosition(Vector2 localPos) { return GetUrlAtPosition((Vector3)localPos); }
}
