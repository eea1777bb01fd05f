using UnityEngine;

/// <summary>
/// Element Node Behavior Template class
/// Used to store data that doesn't need to be animated for the ElementalNodeBehavior
/// </summary>
public class ElementalNodeBehaviorTemplate : BehaviorTemplate
{
    /// <summary>
    /// Radius floor used in place of max * modifier whenever that product is smaller.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fMinExplosionRadius = 10f; // If the radius drops below this value, then this value will be used for the radius of area effect

    /// <summary>
    /// Multiplied by the animator float, so a parameter value of 1 gives exactly this radius.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fMaxExplosionRadius = 50f; // Radius of area effect when the animation parameter is at full range

    [PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Chance, between 0 and 1, that the node will enter Critical mass, where 0 = 0% and 1 = 100%")]
    public float m_fCriticalMassChance = 0.1f;
    /// <summary>
    /// Seconds handed to the timer wheel before critical mass switches off.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Amount of time that the node will stay at critical mass once it enters the state")]
    public float m_fCriticalMassTime = 5f;
    [PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Size of the critical mass explosion")]
    public float m_fCriticalMassRadius = 100f;

    [PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Float parameter in the animator that specifies the percentage of the AOE Range to use when the node explodes")]
    public string m_sAnimationParameter = "AOERange";
    [ToolTip("Boolean parameter in the animator that should be set when the node goes into critical mass")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sCriticalMassAnimParameter = "CriticalMass";

    /// <summary>
    /// Rolls only happen once the animator float reaches this value and has changed since the
    /// previous frame.
    /// </summary>
    [ToolTip("The value at which the Animation Parameter must be to perform the check for critical mass")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fCriticalMassCheckValue = 1f;

    #region Methods
    /// <summary>
    /// Returns the type of behavior for this template
    /// </summary>
    /// <returns>The behavior type as a string</returns>
    public override string BehaviorName()
    {       
        // Must match the behavior class name exactly.
        return "ElementalNodeBehavior";
    }
    #endregion
}
