using UnityEngine;
using Platform.Logging;

/**
 * Class Name:  ApplyElementalDamageModifier
 * Description: This class sets and applies an elemental damage modifier delta dependent upon the owner's
 *              elemental data.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyElementalDamageModifier : ApplyDamageModifierAction
{
    protected Element       m_element;

    public ApplyElementalDamageModifier()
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
        // If the owner has no ElementBehavior with an Element, m_element stays null.
        base.InitializeAction(a_owner, a_parent);

        // Acquire the element data.
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element != null)
                m_element = element.Element;
        }
    }

    /// <summary>
    /// The element's duration overrides any configured m_duration on every run when m_element
    /// was set by InitializeAction.
    /// </summary>
    public override bool RunCommand(GameActionContext a_pContext)
    {
        // Update the duration time.
        if (m_element != null)
            m_duration = m_element.Duration;

        // Handoff control to the super class.
        return base.RunCommand(a_pContext);
    }
}
