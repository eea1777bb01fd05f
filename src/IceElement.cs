/*
 * Extends Element with ice-specific saved settings: prefabs and a lifetime for ice destruction and
 * collision, a move timeline ID, a destruction area effect with its duration, and a combo damage
 * amount whose default flags combine DF_COMBO and DF_PERCENTAGE. It holds data only and adds no
 * behavior.
 */
using UnityEngine;
using Platform;

public class IceElement : Element 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_iceDestructionPrefab = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_iceCollisionPrefab = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fIceDestructionLifetime = 4.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_moveTimelineID = "ICE_MOVE";
	[PropertyFlags(PropertyFlags.PF_SAVE)] public AreaEffects m_destructionAOE = new AreaEffects();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_destructionAOEDuration = 1.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fComboDamageAmount = 1000.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public DamageFlag m_eComboDamageFlags = (DamageFlag.DF_COMBO | DamageFlag.DF_PERCENTAGE);
}
