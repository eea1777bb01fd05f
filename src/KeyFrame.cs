using System;
using System.Collections.Generic;

using UnityEngine;
using Platform.Logging;

/// <summary>
/// Keyframe. The container for the command blocks that are executed within a gameAction at a certain time.
/// </summary>
[Serializable]
public class KeyFrame
{
    /// <summary>
    /// Gets the parent action.
    /// </summary>
    /// <value>The parent action.</value>
    public GameAction Parent
    {
        get
        {
            return m_parent;
        }
    }
    
    /// <summary>
    /// Called after the key frame is loaded.
    /// </summary>
    public void OnPostLoad()
    {
        m_gameObjectCommands.SetListType( typeof( KeyFrameAction ) );
        m_gameObjectCommands.LoadList();
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>The name.</returns>
    public string GetName()
    {
        return m_sName;
    }

    /// <summary>
    /// Gets the time.
    /// </summary>
    /// <returns>The time.</returns>
    public float GetTime()
    {
        return m_fTime;
    }

    /// <summary>
    /// Gets the spawn unit actions.
    /// </summary>
    /// <returns>The spawn unit actions.</returns>
    public List< SpawnUnitAction > GetSpawnUnitActions()
    {
        List< SpawnUnitAction > actionList = new List< SpawnUnitAction >();

        SerializedList.Iterator< SpawnUnitAction > iterator = m_gameObjectCommands.GetIterator< SpawnUnitAction >();

        while( iterator.MoveNextNotNull() )
        {
            actionList.Add( iterator.Item );
        }
        return actionList;
    }

    /// <summary>
    /// Gets the duration.
    /// </summary>
    /// <returns>The duration.</returns>
    /// <param name="a_context">Context.</param>
    public float GetDuration( GameActionContext a_context )
    {
        float duration = 0;

        SerializedList.Iterator< KeyFrameAction > iterator = m_gameObjectCommands.GetIterator< KeyFrameAction >();

        while( iterator.MoveNextNotNull() )
        {
            duration += iterator.Item.GetDuration( a_context );
        }
        return duration;
    }

    /// <summary>
    /// The instance list holds the same command objects as the serialized list, not copies, so
    /// state set by InitializeAction lives on the shared commands.
    /// </summary>
    public void Initialize( UnityEngine.GameObject a_owner, GameAction a_parentAction )
    {
        // make a copy of the serialized list of commands
        if (m_commandInstances != null)
        {
            m_commandInstances.Clear();
        }
        else
        {
            m_commandInstances = new System.Collections.Generic.List<KeyFrameAction>();
        }

        m_parent = a_parentAction;

        SerializedList.Iterator< KeyFrameAction > iterator = m_gameObjectCommands.GetIterator< KeyFrameAction >();

        while( iterator.MoveNextNotNull() )
        {
            iterator.Item.InitializeAction( a_owner, this );
            m_commandInstances.Add( iterator.Item );
        }
    }
   
	/// <summary>
	/// Executes the commands.
	/// </summary>
	/// <returns><c>true</c>, if commands were executed, <c>false</c> otherwise.</returns>
	/// <param name="a_context">Context.</param>
    public bool ExecuteCommands(GameActionContext a_context)
    {
        // if there's no action context, stop processing immediately
        if (a_context == null)
        {
            // Returns true so a bad context is treated as handled and not retried.
            Platform.Logging.Logger.LogError("KeyFrame", "ExecuteCommands called with an invalid context" );
            return true;
        }
        else if (Parent == null)
        {
            Platform.Logging.Logger.LogError("KeyFrame", string.Format("Parent GameAction is NULL for action being run by {0}.  Context's action name:  {1}", 
                                                                         a_context.SourceGameObject == null ? string.Empty : a_context.SourceGameObject.name,
                                                                         a_context.GetAction() == null ? string.Empty : a_context.GetAction().GetName()));
            return true;
        }

        // if this keyframe is at a time past all others, mark the max run time
        if (m_fTime > Parent.MaxRunTime)
        {
            Parent.MaxRunTime = m_fTime;
        }

        if (m_gameObjectCommands != null)
        {
            SerializedList.Iterator<KeyFrameAction> iterator = m_gameObjectCommands.GetIterator<KeyFrameAction>();

            // Unlike the other loops this one uses MoveNext, so null entries get logged instead of
            // skipped silently.
            while (iterator.MoveNext())
            {
                // Checked before each command, so a command that deactivates the context stops the
                // rest of this frame.
                if (!a_context.IsActive())
                {
                    break;
                }

                KeyFrameAction nextCommand = iterator.Item;
                if (nextCommand == null)
                {
                    Platform.Logging.Logger.LogError("KeyFrame", string.Format("m_gameObjectCommands[{0}] is invalid", iterator.Index));
                    continue;
                }

                if (nextCommand.RunCommand(a_context) == false)
                {
                    // if the actionCommand cannot run completely in one frame
                    // it is added to a buffer and another function
                    // is going to run it until it completes.
                    a_context.AddCommandToBuffer(this, nextCommand);
                }
            }
        }

        return true;
    }

	public void Reset()
	{
        SerializedList.Iterator< KeyFrameAction > iterator = m_gameObjectCommands.GetIterator< KeyFrameAction >();

        while( iterator.MoveNextNotNull() )
        {
            iterator.Item.Reset();
        }
	}
	
	/// <summary>
	/// Stop the specified a_context.
	/// </summary>
	/// <param name="a_context">A context.</param>
	public void Stop( GameActionContext a_context )
	{
        SerializedList.Iterator< KeyFrameAction > iterator = m_gameObjectCommands.GetIterator< KeyFrameAction >();

        while( iterator.MoveNextNotNull() )
        {
            iterator.Item.Stop( a_context );
        }
	}

    // The name of the key frame
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string m_sName;
	
    // The time for the keyframe
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fTime;
	
	// List of commands that are being executed on relavent GameObjects within this keyframe
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public SerializedList m_gameObjectCommands = new SerializedList(typeof(KeyFrameAction));

    /// <summary>
    /// A copy of the serialized command set that is used instead of the one in the client
    /// so the serialized clients aren't overwritten or changed.
    /// </summary>
    private System.Collections.Generic.List<KeyFrameAction> m_commandInstances;

    protected GameAction m_parent = null;
}
