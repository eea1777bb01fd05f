using System;
using UnityEngine;
using Platform.Logging;

/**
 * Class Name:  ApplyElementalPrefabAction
 * Description: This class spawns a prefab using the element data's prefabs as the criteria.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyElementalPrefabAction : ApplyPrefabAction
{
    protected Element m_element;

    public ApplyElementalPrefabAction()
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
        // m_element stays null when the owner or its ElementBehavior is missing.
        base.InitializeAction(a_owner, a_parent);

        // Acquire the element data.
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element != null)
                m_element = element.Element;
        }
    }

    /**
     * @fn      RunCommand
     * @brief   This function executes the action
     * @param   a_pContext      Game Action Context used to run the command.
     * @return  BOOL
     */
    public override bool RunCommand(GameActionContext a_pContext)
    {
        // Acquire the duration of the action.
        if (m_element != null)
            m_effectLifetime = m_element.Duration;

        // Handoff to the superclass.
        return base.RunCommand(a_pContext);
    }
}
