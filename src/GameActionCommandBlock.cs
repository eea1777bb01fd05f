/*
 * Holds a saved list of key-frame actions and runs them as one block on behalf of a source object.
 * Its duration is the sum of its actions' durations, and Stop forwards the caller's context to
 * every action.
 */
using UnityEngine;
using Platform.Logging;
using System;

[System.Serializable]
public class GameActionCommandBlock
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public SerializedList m_commandList = new SerializedList(typeof(KeyFrameAction));

    public void OnPostLoad()
    {
        m_commandList.SetListType(typeof(KeyFrameAction));
        m_commandList.LoadList();
    }
	
	public virtual float GetDuration( GameActionContext a_pContext )
	{
		float returnTime = 0;
		
		foreach ( KeyFrameAction keyAction in m_commandList )
		{
			returnTime += keyAction.GetDuration( a_pContext );
		}
		
		return returnTime;
	}

    public SerializedList GetCommandList()
    {
        return m_commandList;
    }
	
	public bool ExecuteCommands( GameActionContext a_pContext, GameAction a_pAction, CoreObject a_pSource )
	{
		// With no source object nothing runs, but the block still reports success.
		if ( !a_pSource )
		{
			return true;
		}

        // Copy the context first.
        //	this prevents the same command being run by multiple objects
        //	at the same time.
        GameActionContext context = new GameActionContext();
        context.SetSource(a_pSource);
        // SetData stores the caller's list itself rather than a copy, so data these commands add
        // is also visible to the caller.
        context.SetData(a_pContext.GetCommandDataList());

        // Create a local copy of m_commandList.
        KeyFrameAction[] commandArray = new KeyFrameAction[m_commandList.Count];
        // The commands run from an array snapshot of the list, and null entries are skipped.
        int i = 0;
        foreach (KeyFrameAction action in m_commandList)
        {
            commandArray[i] = action;
            i++;
        }

        // Run each command.
        for (i = 0; i < commandArray.Length; ++i)
        {
            KeyFrameAction keyAction = commandArray[i];
            if (keyAction != null)
            {
                // The result of RunCommand is ignored, so an unfinished command is not buffered,
                // and the method always returns true.
                keyAction.RunCommand(context);
            }
        }

        return true;
    }

    public virtual void Stop( GameActionContext a_pContext )
	{
		foreach ( KeyFrameAction keyAction in m_commandList )
		{
			keyAction.Stop( a_pContext );
		}
	}
}
