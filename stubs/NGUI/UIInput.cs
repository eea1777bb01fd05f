// Stand-in for the NGUI plug-in: UIInput (an editable text field) and UIPopupList (a choice list).
// Both keep their value and run onChange (and UIInput onSubmit) with their static current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, AutoCorrect, Password }
	public enum Validation { None, Integer, Float, Alphanumeric, Username, Name }

	/// <summary>The input whose onSubmit/onChange list is running.</summary>
	public static UIInput current;
	/// <summary>The input that has the keyboard focus.</summary>
	public static UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";
	int mCursor;

	/// <summary>What the field shows while it is empty.</summary>
	public string defaultText
	{
		get { return mDefaultText; }
		set { mDefaultText = value ?? ""; UpdateLabel(); }
	}

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			mCursor = value.Length;
			UpdateLabel();
			Run(onChange);
		}
	}

	public int cursorPosition
	{
		get { return isSelected ? Mathf.Clamp(mCursor, 0, mValue.Length) : mValue.Length; }
		set { mCursor = Mathf.Clamp(value, 0, mValue.Length); }
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value) { if (selection == this) selection = null; }
			else selection = this;
		}
	}

	void Awake() { UpdateLabel(); }

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = null; }
	}

	/// <summary>Submits the value: runs onSubmit with UIInput.current set to this field.</summary>
	public void Submit() { Run(onSubmit); }

	void OnSelect(bool selected) { isSelected = selected; }

	void OnSubmit() { Submit(); }

	public void RemoveFocus() { isSelected = false; }
}

public class UIPopupList : MonoBehaviour
{
	/// <summary>The list whose onChange list is running.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public UILabel textLabel;

	[SerializeField] protected string mSelectedItem;

	public bool isOpen { get { return false; } }

	/// <summary>The chosen item; choosing another runs onChange with UIPopupList.current set.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (textLabel != null) textLabel.text = value;
			if (current != null) return;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}

	public string selection { get { return value; } set { this.value = value; } }

	public void AddItem(string text) { items.Add(text); }
	public void Clear() { items.Clear(); }
	public void Close() { }
}
