/*
 * Serializable base for animation actions with a saved name and priority, read-only accessors, and
 * empty virtual Play, Stop and Initialize hooks for subclasses. Subclasses log through LogAction,
 * which tags each message with the frame count, source object name, action time and concrete type.
 */
using System;

using UnityEngine;
using Platform.Logging;

[Serializable]
public class AnimationAction
{
	protected static string m_subSystem = "AnimationAction";
	
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_sName;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_nPriority;

    public string Name
	{
		get { return m_sName; }
	}
	
	public int Priority
	{
		get { return m_nPriority; }
	}
	
    public virtual void Play( EventParticipant a_participant )
    {
    }
	
	public virtual void Stop( EventParticipant a_participant )
	{
    }
	
	public virtual void Initialize( GameObject a_owner )
	{
	}

	protected virtual void LogAction( LogLevel a_logLevel, object a_sLogData, GameActionContext a_context = null )
	{
		// Without a context, the message shows a time of -1 and an empty owner.
		float time = -1.0f; 
		string owner = string.Empty;
		string type = this.GetType().ToString();
        string frame = Time.frameCount.ToString();

        if (a_context != null)
		{
			// set the time for the action
			time = a_context.CurrentActionTime;
			
			// set the owner
			if( a_context.SourceGameObject )
			{
				owner = a_context.SourceGameObject.name;
			}
		}

        // The placeholders are out of argument order: frame is printed first, and time uses three
        // decimals, so 0.5 becomes 0.500.
        string logMessage = string.Format("Frame:{4}|Owner:{2}|Time:{0}|Type:{3}|Data:{1}",
                                          time.ToString("n3"), a_sLogData.ToString(), owner, type, frame);
		
		Platform.Logging.Logger.LogMessage( m_subSystem, a_logLevel, logMessage );
	}
};
