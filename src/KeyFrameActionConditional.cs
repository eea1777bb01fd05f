using System;

using UnityEngine;

/// <summary>
/// Key frame action is an abstract base class for conditional command blocks that are run within a command block.
/// </summary>
[Serializable]
public class KeyFrameActionConditional : KeyFrameAction
{
	/// <summary>
  	/// Adds a a_pCondition to the list.
    /// </summary>
    /// <param name="a_pCondition">A different condition.</param>
  	public void AddCondition( ActionCondition a_pCondition )
    {
    	m_pConditions.AddCondition( a_pCondition );
    }
	
	/// <summary>
	/// Gets the duration.
	/// </summary>
	/// <returns>The duration.</returns>
	/// <param name="a_pContext">A context.</param>
	public override float GetDuration( GameActionContext a_pContext )
	{
		// A missing source gives 0 without evaluating conditions.
		float fDuration = 0.0f;
		
        CoreObject source = a_pContext.GetSource();

        if (!source)
        {
            return fDuration;
        }

		if ( m_pConditions.Evaluate( a_pContext ) == true )
		{
			return m_pPassCommandBlock.GetDuration( a_pContext ); 
		}
		
		return m_pFailCommandBlock.GetDuration( a_pContext ); 

	}
	
	/// <summary>
	/// Runs the command: Either either a success or fail command block.
	/// </summary>
	/// <returns><c>true</c>, if command was run, <c>false</c> otherwise.</returns>
	/// <param name="a_pContext">A context.</param>
    public override bool RunCommand( GameActionContext a_pContext )
    {
		if ( a_pContext == null )
        {
            return true;
        }
		
        CoreObject source = a_pContext.GetSource();

        if (!source)
        {
            return true;
        }

        if (m_pConditions == null)
        {
            return true;
        }

        bool passed = true;
		
    	// Data is keyed by this command as owner, so each conditional keeps its own result in a
    	// shared data list.
    	CommandConditionalData conditionalData = a_pContext.GetDataByType< CommandConditionalData >( this );
		
		// if there's no data, create and add it.
		if( conditionalData == null )
		{
			conditionalData = new CommandConditionalData();
			a_pContext.AddData( conditionalData, this );
		}
		
		// evaluate the conditional
		conditionalData.SetPassed( m_pConditions.Evaluate( a_pContext ) );

        if (conditionalData.IsPassed() == true)
        {
            // Always true, as the block's ExecuteCommands is.
            passed &= m_pPassCommandBlock.ExecuteCommands(a_pContext, a_pContext.GetAction(), source);
        }
		else
		{
        	passed &= m_pFailCommandBlock.ExecuteCommands( a_pContext, a_pContext.GetAction(), source );
		}

		return passed;
    }
	
	public override void Stop( GameActionContext a_pContext )
    {
		// if there's no action context
        if ( a_pContext == null )
        {
			// then return
            return;
        }
		
        // Stops only the branch chosen at the last evaluation. Without recorded data neither
        // branch is stopped.
        CommandConditionalData conditionalData =
            a_pContext.GetDataByType< CommandConditionalData >( this );
		
		// if the conditional isn't valid
		if( conditionalData == null )
		{
			// return
			return;
		}
		
		// if the conditional passed
		if ( conditionalData.IsPassed() == true)
		{
			// stop the pass block
			m_pPassCommandBlock.Stop( a_pContext );
		}
		// otherwise
		else
		{
			// stop the fail block
			m_pFailCommandBlock.Stop( a_pContext );
		}

    }
	
	/// <summary>
	/// Initializes the action.
	/// </summary>
	/// <param name="a_owner">A owner.</param>
	/// <param name="a_parent">A parent.</param>
	public override void InitializeAction( UnityEngine.GameObject a_owner, KeyFrame a_parent )
    {
		base.InitializeAction( a_owner, a_parent );
		
		// Both branches are initialized up front, because which one runs is only known at run
		// time.
		if( m_pPassCommandBlock != null )
			m_pPassCommandBlock.InitializeAction( a_owner, a_parent );
		
		if( m_pFailCommandBlock != null )
			m_pFailCommandBlock.InitializeAction( a_owner, a_parent );

        if (m_pConditions != null)
        {
            m_pConditions.Initialize();
        }
    }
	

    // A condition that must pass or fail for a command to be executed
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public ActionConditionList m_pConditions = new ActionConditionList();
	
	// The commands to be run if the conditional passes
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ActionCommandBlock m_pPassCommandBlock = new ActionCommandBlock();
	
	// The commands to be run if the conditional does not pass
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ActionCommandBlock m_pFailCommandBlock = new ActionCommandBlock();
}
