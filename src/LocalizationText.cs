using System.Text;
using System;
using L10N;

/// <summary>
/// LocalizationText works with LocalizationTextResource to provide
/// a runtime resolved string. Meant for placing into a text label
/// or sending to a webview.
/// </summary>
[Serializable()]
public partial class LocalizationText
{
	[PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
	public string m_localizationKey;

	[PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
	public string m_localizationSection = LocalizationText.DEFAULT_SECTION;
	
	// NULL string constant
	public const string NO_KEY = "??NO_LOCALIZATION_KEY??";
	public const string DEFAULT_SECTION = "Global";

	/// <summary>
	/// The locale we used to look-up the text for this class.
	/// </summary>
	private string m_locale;

	/// <summary>
	/// The text determine during the last call to GenerateText().
	/// </summary>
	private string m_text;

	/// <summary>
	/// Tracks whether we successfully generated a non-missing string
	/// for this class.
	/// </summary>
	private bool m_resolved;

	/// <summary>
	/// Tracks whether we reversed the string during GenerateText.
	/// </summary>
	private bool m_reversed;

	public LocalizationText()
	{
		m_localizationKey = null;
	}

	public LocalizationText(string section, string key)
	{
		m_localizationSection = section;
		m_localizationKey = key;
	}

	/// <summary>
	/// The key used to get the translated text.
	/// </summary>
	public string Key
	{
		get
		{
			return m_localizationKey;
		}
	}

	/// <summary>
	/// The localization section that should be used to find this
	/// class's text.  This should usually be "Global" unless we 
	/// need to to have features that need to translate key/value
	/// pairs differently across the app.
	/// </summary>
	public string Section
	{
		get
		{
			return m_localizationSection;
		}
	}

	/// <summary>
	/// Gets the section + key for this class.
	/// </summary>
	/// <value>The section key.</value>
	public string SectionKey
	{
		get
		{
			return this.Section + "_" + this.Key;
		}
	}

	/// <summary>
	/// Returns the fully translated and feature modified string that this 
	/// localization class represents at this point in time.
	/// </summary>
	/// <value>The text.</value>
	public string Text
	{
		get
		{
			// A null key returns the NO_KEY marker without any lookup.
			if (m_localizationKey == null)
				return NO_KEY;

			// If we've resolved the string once already, but the thing is
			// is now out of date in terms of locale (whether it's new strings
			// that just got loaded or a user changed the laguage in Options()
			// menu or if we're reversing the localization which is an option
			// that can be changed, then we re-resolve the string.
			if (!m_resolved ||
				IsLocaleOutOfDate ||
				m_reversed != LocalizationTextResource.ReverseStrings)
			{
				GenerateText();
			}

			// Falls back to the key itself when the lookup gives no text.
			return (m_text != null) ? m_text : m_localizationKey;
		}
	}

	private static StringTable StringTable
	{
		get
		{
			return Singleton<StringTable>.Instance();
		}
	}

	public bool IsLocaleOutOfDate
	{
		get
		{
			// The locale string is null before the first GenerateText, so this reports out of date
			// until then.
			return !Singleton< KILocale >.Instance().Name.Equals(this.m_locale);
		}
	}

	public string GetStringWithFormat( L10N.MadlibBlockList a_args )
	{
		return StringTable.FormatString(this.Text, a_args);
	}

	public string GetStringWithFormat( L10N.MadlibBlock a_args )
	{
		return StringTable.FormatString(this.Text, a_args);
	}

	/// <summary>
	/// Resolve m_Text by looking up m_LocalizationKey in the string table
	/// of the current locale.
	/// </summary>
	public void GenerateText()
	{
		// mark data with locale
		m_locale = Singleton < KILocale >.Instance().Name;
		
		STKey theKey = new STKey( this.m_localizationSection, this.m_localizationKey );
		// GetString also sets m_resolved, so a failed lookup is retried on every read of Text.
		this.m_text = StringTable.GetString(theKey, out m_resolved );

		// Only resolved strings are reversed, and the flag is stored so that toggling
		// ReverseStrings triggers regeneration.
		m_reversed = m_resolved && LocalizationTextResource.ReverseStrings;
		if (m_reversed)
		{
			char[] chars = new char[m_text.Length];
			// Swaps characters from both ends toward the middle, and an odd-length middle
			// character is assigned to itself.
			for (int i = 0, j = chars.Length - 1; i <= j; i++, j--)
			{
				chars[i] = m_text[j];
				chars[j] = m_text[i];
			}

			m_text = new string(chars);
		}
	}
}
