/*
 * Starts the cooldown of one of the source object's abilities, chosen through the AbilityTemplate
 * on a saved template object. InitializeAction resolves the template's AbilityId once; RunCommand
 * finds the matching AbilityInstance through the source's DataCacheBehavior and starts its
 * cooldown with the override, or with 0 when no positive override is set. An id of 0 makes
 * RunCommand do nothing, and every path returns true.
 */
using UnityEngine;


public class StartAbilityCooldownAction : KeyFrameAction
{
    [ToolTipAttribute("Ability on which the cooldown will be set")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_AbilityTemplate;
    /// <summary>
    /// Stays 0 when there is no template object or it has no AbilityTemplate component.
    /// </summary>
    protected int m_abilityId;

    /// <summary>
    /// Only values above zero are passed on; zero or negative pass 0.0f instead.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_fCooldownOverride;

    // ***********************************************************************
    // 
    // ***********************************************************************
    public StartAbilityCooldownAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        base.InitializeAction( a_owner, a_parent );

        if ( m_AbilityTemplate )
        {
            AbilityTemplate taTemplate = m_AbilityTemplate.GetComponent<AbilityTemplate>();
            if ( taTemplate )
            {
                m_abilityId = taTemplate.AbilityId;
            }
        }
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            return true;
        }

        GameObject goSource = a_pContext.SourceGameObject;
        if ( !goSource )
        {
            return true;
        }

        if ( m_abilityId != 0 )
        {
            // GetComponent checks only the source object, not its children.
            DataCacheBehavior dataCache = goSource.GetComponent<DataCacheBehavior>();
            if ( dataCache && dataCache.AbilityBehavior )
            {
                // A null result, when the source has no ability with this id, skips the cooldown.
                AbilityInstance ai = dataCache.AbilityBehavior.GetAbilityById( m_abilityId );
                if ( ai != null )
                {
                    StartCoolDown( ai );
                }
            }
        }

        return true;
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected void StartCoolDown( AbilityInstance instance )
    {
        if ( instance != null )
        {
            // E.g. override 4 calls StartCoolDown(4); override 0 or -1 calls StartCoolDown(0.0f).
            if ( m_fCooldownOverride > 0.0f )
            {
                instance.StartCoolDown( m_fCooldownOverride );
            }
            else
            {
                instance.StartCoolDown( 0.0f );
            }
        }
    }

}
