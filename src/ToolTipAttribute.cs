using System;

/// <summary>
/// Editor help text for a saved field: [ToolTip("...")].
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public class ToolTipAttribute : Attribute
{
	private string m_text;

	public ToolTipAttribute(string a_text)
	{
		m_text = a_text;
	}

	public string Text
	{
		get { return m_text; }
	}
}
