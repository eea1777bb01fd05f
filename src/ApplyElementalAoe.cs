using System;
using UnityEngine;
using Platform.Logging;

/**
 * Class Name:  ApplyElementalAoe
 * Description: This class applies an AoE debuff effect driven off the aoe used to apply the
 *              effect and elemental data to guide its behavior.  Essentially this class will
 *              take force over the duration of the area of effect.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyElementalAoe : ApplyAoeAction
{
    protected Element       m_element;
    
    /// <summary>
    /// The parameterless constructor is kept so keyframe data can create the action.
    /// </summary>
    public ApplyElementalAoe()
    {
    }

    /**
     * @fn      InitializeAction
     * @brief   This is called when the node is selected and initializes the action.
     * @param   a_owner         The owner of the node using this action.
     * @param   a_parent        The parent node using this action.
     * @return  VOID
     */
    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        // The base class initializes first so its fields are ready before the element lookup.
        base.InitializeAction(a_owner, a_parent);

        // Acquire the element data.
        if (a_owner)
        {
            // Searches children too, so the element may sit on a child object. If none is found,
            // m_element stays null and RunCommand does nothing.
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element != null)
                m_element = element.Element;
        }
    }

    /**
     * @fn          RunCommand
     * @brief       This function executes the action
     * @param       a_pContext      Game Action Context used to run the command.
     * @return      BOOL
     */
    public override bool RunCommand(GameActionContext a_pContext)
    {
        // Do we have element data?
        if (m_element == null)
            return true;    // nothing to work off of.

        // Do we apply the aoe debuff?
        if (!m_element.ApplyAoeDebuff)
            return true;

        // If the aoe effect is limited, update the duration based on our element's data.
        if (m_aoeEffect != null && m_aoeEffect.DurType == MonsterEffect.DurationType.DT_LIMITED)
            m_aoeEffect.Duration = m_element.Duration;

        // Handoff control to the super class to handle.
        return base.RunCommand(a_pContext);
    }
}
