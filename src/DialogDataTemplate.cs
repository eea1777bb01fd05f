using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Template for designing configurable dialog data.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DialogDataTemplate : MonoBehaviour
{
	/// <summary>Should this page of dialog pause the game.</summary>
	public bool 	m_pauseGame = false;
	
	/// <summary>
	/// Should this page of dialog be marked instructional such that 
	/// the tutorial prompts show when its done.
	/// </summary>
	public bool 	m_instructionalDialog = false;
	/// <summary>
	/// By default is 'true'. If a Designer wants dialog to be non-skippable when there are ~multiple pages and lines of dialog, designers can set this to false.
	/// </summary>
	public bool 	m_dialogSkippable = true;
	
	/// <summary>
	/// Lines play in list order; an empty list gives a page with no lines.
	/// </summary>
	public List<DialogLine> m_lines = new List<DialogLine>();
}
