/*
 * A serializable localized loading tip, saved together with its minimum and maximum display
 * levels.
 */
using System;
using UnityEngine;

[Serializable] 
public class LoadingTip 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText m_tip;	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_minDisplayLevel;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_maxDisplayLevel;
}
