/*
 * Spreads a volt elemental effect from the context's source object to the targets VoltElement
 * finds in its pattern, counting chain steps in the context's ElementActionData. The constructor
 * and InitializeAction both force the effect to volt type, limited duration and multi-stacking;
 * InitializeAction also initializes it. RunCommand needs attack data with an attacker, element
 * data holding a VoltElement, and a chain count below the maximum; on the first application it
 * generates an effect id and sets the duration to the element's chain immune time. Each target
 * then gets the effect through SpreadToTarget.
 */
using System.Collections.Generic;
using UnityEngine;


public class SpreadVoltElementAction : KeyFrameAction {

    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public MonsterElementalEffect m_elementEffect = new MonsterElementalEffect();

    /// <summary>
    /// Attacker from the last RunCommand; a null attacker ends the run before any spread.
    /// </summary>
    protected GameObject m_effectOwner;
    /// <summary>
    /// Set by RunCommand and read by SpreadToTarget, so SpreadToTarget depends on a prior
    /// RunCommand having set it.
    /// </summary>
    protected VoltElement m_voltElement;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SpreadVoltElementAction() {
        // Initialize...
        if ( m_elementEffect != null ) {
            m_elementEffect.m_eElementType = ElementType.ELEMENT_VOLT;
            m_elementEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
            m_elementEffect.StackType = MonsterEffect.StackingType.STACKING_MULTI;
        }
    }


    // ***********************************************************************
    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent ) {
        // A missing owner or parent returns before base setup, leaving the effect uninitialized.
        if ( !a_owner )
        {
            return;
        }

        if ( a_parent == null )
        {
            return;
        }

        base.InitializeAction( a_owner, a_parent );

        if ( m_elementEffect != null )
        {
            m_elementEffect.m_eElementType = ElementType.ELEMENT_VOLT;
            m_elementEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
            m_elementEffect.StackType = MonsterEffect.StackingType.STACKING_MULTI;
            m_elementEffect.Initialize();
        }
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand(GameActionContext a_pContext)
    {
        if ( a_pContext == null ) {
            return false;
        }
    
        GameObject owner = a_pContext.SourceGameObject;
        if ( owner == null )
        {
            return true;
        }

        CommandAttackData aData = a_pContext.GetDataByType< CommandAttackData >();
        if ( aData == null )
        {
            return true;
        }

        m_effectOwner = aData.GetAttacker();
        if ( m_effectOwner == null )
        {
            return true;
        }

        if ( m_elementEffect == null )
        {
            return true;
        }
        if ( m_elementEffect.m_eElementType != ElementType.ELEMENT_VOLT )
        {
            return true;
        }

        ElementActionData elementData = a_pContext.GetDataByType< ElementActionData >();
        if ( elementData == null )
        {
            return true;
        }

        // The explicit cast throws if the element is some other type; a null element passes
        // through and is caught by the check below.
        m_voltElement = (VoltElement) elementData.Element;
        if ( !m_voltElement )
        {
            return true;
        }

        //
        // Check for max chains
        //
        if ( m_voltElement.m_iMaxApplications > 0 && elementData.NumApplications >= m_voltElement.m_iMaxApplications )
        {
            return true;
        }

        //
        // First spread, initialize the element effect data
        //
        ++elementData.NumApplications;
        if ( elementData.NumApplications == 1 ) {
            // Only the first application generates an id; later chain steps reuse it, and it is
            // also passed to GetObjectsInPattern.
            m_elementEffect.GenId( true );

            // Set the chain immune time of the ORIGINAL object that we're spreading from.
            m_elementEffect.m_fMaxDuration = m_voltElement.m_fChainImmuneTime;
            m_elementEffect.Duration = m_voltElement.m_fChainImmuneTime;
        }

        m_elementEffect.ApplicationCount = elementData.NumApplications;

        List< GameObject > targets = VoltElement.GetObjectsInPattern( a_pContext.SourceGameObject, m_elementEffect.EffectId );
        foreach ( GameObject go in targets ) {
            // The source object, not m_effectOwner, is passed as the owner.
            SpreadToTarget( go, owner );
        }

        return true;
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public void SpreadToTarget( GameObject a_target, GameObject a_owner )
    {
        // Uses the element and effect cached by RunCommand.
        VoltElement.SpreadToTarget( a_target, a_owner, m_voltElement, m_elementEffect, null, 0.25f );
    }
}
