using UnityEngine;
using System;
 
public partial class LocalizationText
{
	public class Data
	{
		public bool IsDirty = false;
		public bool IsAddMode = false;
		public string NewSection;
		public string NewKey;
		public string PendingText;
		public string HoldSection;
		public string HoldKey;
	}
	public Data EditData { get; set; }
}

public class LocalizationTextResource : Singleton<LocalizationTextResource>
{
   public LocalizationTextResource()
	{
		// Setting this static flag inside an instance constructor resets it to true for the whole
		// process each time an instance is created.
		UseLocalizationFiles = true;
	}

	public static bool UseLocalizationFiles
	{
		get;
		set;
	}

	/// <summary>
	/// Toggle to check localization strings resolve correctly.
	/// Reverses strings to prove they are being pulled from external
	/// loc file vs. hardcoded in prefab.
	/// </summary>
	/// <value><c>true</c> if reverse strings; otherwise, <c>false</c>.</value>
	public static bool ReverseStrings
	{
		// This is a static toggle, and LocalizationText compares it with its cached state on each
		// read.
		get;
		set;
	}

	/// <summary>
	/// Generic delegate that other classes can use to return text
	/// using their means of editing text.
	/// </summary>
	/// <returns>The editor text.</returns>
	/// <param name="locText">Locale text.</param>
	public virtual string GetEditorText( LocalizationText locText )
	{
		// The base version returns null, so text resolution is left to callers unless a subclass
		// overrides this.
		return null;
	}
}
