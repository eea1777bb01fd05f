using System;

using UnityEngine;

/// <summary>
/// Key frame action. The abstract base class for commands that are run within a command block.
/// </summary>
[Serializable]
public class KeyFrameAction
{
	/// <summary>
	/// A base class that finishes at once with zero duration. Subclasses override RunCommand to
	/// return false when they need more frames.
	/// </summary>
	protected static string m_subSystem = "KeyFrameAction";
	
    [PropertyFlagsAttribute(PropertyFlags.PF_NONE)]
    protected KeyFrame m_parent;
	
	public KeyFrame Parent
	{
		get { return m_parent; }
	}

	protected string KeyframeName
	{
		get 
		{
			if( m_parent != null )
				return m_parent.GetName();
			
			return string.Empty;
		}
	}

	protected string ActionName
	{
		get 
		{
			if( m_parent != null && m_parent.Parent != null )
				return m_parent.Parent.GetName();
			
			return string.Empty;
		}
	}

	/// <summary>
	/// Runs the command.
	/// </summary>
	/// <returns><c>true</c>, if command was run, <c>false</c> otherwise.</returns>
	/// <param name="a_pContext">A context.</param>
	public virtual bool RunCommand( GameActionContext a_pContext )
	{
		// if this method is being used when uninherited, the command will be considered done immediately.
		return true;
	}


	/// <summary>
	/// Stop the specified a_pContext.
	/// </summary>
	/// <param name="a_pContext">A context.</param>
	public virtual void Stop( GameActionContext a_pContext )
	{
		
	}
	
	/// <summary>
	/// Gets the duration.
	/// </summary>
	/// <returns>The duration.</returns>
	/// <param name="a_pContext">A context.</param>
	public virtual float GetDuration( GameActionContext a_pContext )
	{
		return 0;
	}

    public virtual void Reset()
    {
    }

    /// <summary>
    /// Initializes the action.
    /// </summary>
    /// <param name="a_owner">Owner.</param>
    /// <param name="a_parent">Parent.</param>
    public virtual void InitializeAction(UnityEngine.GameObject a_owner, KeyFrame a_parent)
    {
        m_parent = a_parent;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
	{
	}

	/// <summary>
	/// Logs the action.
	/// </summary>
	/// <param name="a_context">A context.</param>
	/// <param name="a_logLevel">A log level.</param>
	/// <param name="a_sLogData">A s log data.</param>
	protected virtual void LogAction( GameActionContext a_context, Platform.Logging.LogLevel a_logLevel, object a_sLogData)
	{
		float time = -1.0f; 
		string owner = string.Empty;
		// The runtime type is logged, so subclasses show their own name.
		string type = this.GetType().ToString();

		if(a_context!=null )
		{
			// set the time for the action
			time = a_context.CurrentActionTime;

			// set the owner
			if( a_context.SourceGameObject)
			{
				owner = a_context.SourceGameObject.name;
			}
		}
	
		string logMessage = string.Format( "Owner:{4}|Frame:{0}|Action:{1}|Time:{2}|Type:{5}|Data:{3}",
                                          KeyframeName, ActionName, time.ToString("n3"), a_sLogData.ToString(), owner, type );
		
		Platform.Logging.Logger.LogMessage( m_subSystem, a_logLevel, logMessage );
	}
};
