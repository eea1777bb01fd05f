/*
 * Collects debug text in one static string shared by all instances, and sets up an upper-left
 * aligned GUI style when the component starts.
 */
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
	#region Static Functions

	private static string m_windowText = string.Empty;

	public static void PrintConsoleString(string newString)
	{
		// New text is prepended, so the latest message reads first.
		m_windowText = newString + "\n" + m_windowText;
	}

	#endregion

	#region Unity Functions

	private void Start()
	{
		m_debugBoxStyle = new GUIStyle();
		m_debugBoxStyle.alignment = TextAnchor.UpperLeft;
		m_leftSide = 220.0f;
	}

	#endregion

	#region Member Variables

	private GUIStyle m_debugBoxStyle;

	public bool m_debugIsOn = true;

	private float m_leftSide;
	private float m_windowPosition = -480.0f;
	private int m_positionCheck = 2;
	private Vector2 m_scrollViewVector = Vector2.zero;

	private float m_debugWidth = 600.0f;

	public Color m_defaultTextColor = Color.white;

	#endregion
}
