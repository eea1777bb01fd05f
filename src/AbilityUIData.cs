using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One entry per ability slot, giving where its button animates from and to.
/// </summary>
[System.Serializable]
public class AbilitySlotData
{
    public Vector2 m_fromPosition;      //The starting position of the animation.
    public Vector2 m_toPosition;        //The ending position of the animation.
}


public class AbilityUIData : MonoBehaviour
{
    public List<AbilitySlotData> m_abilitySlotPositions = new List<AbilitySlotData>();
}
