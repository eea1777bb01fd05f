/*
 * Tracks one running GameAction for one source object: its elapsed time, the command data shared
 * by its key-frame actions, extended data keyed by ID, and a buffer of actions that did not finish
 * in a single pass. Callers use Start, then Update on each tick until it returns true, or Stop to
 * end early. Both paths fire the completion callback, which is cleared once fired, and then call
 * CleanUp. Update takes time from TimerWheel, reruns buffered commands, lets the action update,
 * and decides completion. A target key frame pins the clock to that frame's time.
 */
using UnityEngine;
using System;
using Platform.Logging;
using System.Collections.Generic;

public class GameActionContext
{
    /// <summary>
    /// The flag is true when the context ended through Stop and false when Update completed it.
    /// </summary>
    public delegate void Del(GameActionContext a_pActionContext, bool a_bWasStopped );

    public GameActionContext()
    {
    }

    public GameActionContext(CoreObject a_pSource, GameAction a_pAction, CommandActionData a_pData, Del a_pCallBack = null )
    {
        m_pSource = a_pSource;

        if ( m_pSource )
        {
            m_sourceObject = m_pSource.gameObject;
        }

        if (a_pCallBack != null)
        {
            m_pCallback = a_pCallBack;
        }

        // Data passed in is added without an owner key-frame action.
        if(a_pData != null)
        {
            AddData(a_pData, null);
        }

        m_pCurrentAction = a_pAction;
    }

    public virtual GameAction Action
    {
        get
        {
            return m_pCurrentAction;
        }
    }

    public virtual bool Atomic
    {
        get
        {
            return m_bAtomic;
        }

        set
        {
            m_bAtomic = value;
        }
    }

    public virtual UnityEngine.GameObject SourceGameObject
    {
        get
        {
            return m_sourceObject;
        }
    }

    public float LastActionTime
    {
        get
        {
            return m_lastActionTime;
        }
        set
        {
            m_lastActionTime = value;
        }
    }

    public float CurrentActionTime
    {
        get
        {
            return m_currentActionTime;
        }
    }

    /// <summary>
    /// Each extended entry is cleared before the dictionary is emptied, whereas ClearExtendedData
    /// keeps the entries.
    /// </summary>
    public void CleanUp()
    {
        foreach( KeyValuePair< int, ExtendedContextData > pair in m_extendedData )
        {
            pair.Value.Clear();
        }

        m_extendedData.Clear();
    }

	/// <summary>
	/// Actions are grouped by key frame, and the same action can be added to a group more than
	/// once.
	/// </summary>
	public void AddCommandToBuffer( KeyFrame a_keyFrame, KeyFrameAction a_action )
	{
		if( a_keyFrame == null || a_action == null )
			return;
		
		List< KeyFrameAction > actionList;
		
		if( m_commandBuffer.ContainsKey( a_keyFrame ) == false )
		{
			actionList = new List< KeyFrameAction >();
			m_commandBuffer.Add( a_keyFrame, actionList );
		}
		else
		{
			actionList = m_commandBuffer[a_keyFrame];
		}
		
		actionList.Add( a_action );
	}
	
	/// <summary>
	/// a_pData must not be null, because its owner is set before it is stored.
	/// </summary>
	public void AddData( CommandActionData a_pData, KeyFrameAction a_pOwner = null )
	{
		a_pData.SetOwner( a_pOwner );
		
		m_data.Add( a_pData );
	}

	/// <summary>
	/// The callback is nulled after it runs, so a later Stop or Update does not fire it again.
	/// </summary>
	public void CallDelegate(bool a_wasStopped = false)
	{
		if ( m_pCallback != null )
		{
			m_pCallback( this, a_wasStopped );
			m_pCallback = null;
		}
	}
	
	public List<CommandActionData> GetCommandDataList()
	{
		return m_data;
	}
	
	public GameAction GetAction()
	{
		return m_pCurrentAction;
	}

	public float GetDurationScale()
	{
		return m_fDurationScale;
	}

    /// <summary>
    /// Returns the first match in insertion order; because it uses "as", subclasses of T also
    /// match.
    /// </summary>
    public T GetDataByType<T>(KeyFrameAction a_pOwner = null) where T : CommandActionData
    {
        for (int i = 0; i < m_data.Count; i++)
        {
            T data = m_data[i] as T;
            if (data != null && data.IsOwner(a_pOwner))
            {
                return data;
            }
        }

        return null;
    }
		
	/// <summary>
	/// Appends every match to pResults without clearing the list first.
	/// </summary>
	public void GetDataByType<T>( List<T> pResults, KeyFrameAction a_pOwner ) where T : CommandActionData
	{
		for ( int i = 0; i < m_data.Count; ++i )
		{
			T data = m_data[ i ] as T;
			if ( data != null && data.IsOwner( a_pOwner ) )
			{
				pResults.Add( data );
			}
		}
	}

    /// <summary>
    /// When no ownerless match exists, a new instance is created and added without an owner, so
    /// repeated calls return that same instance.
    /// </summary>
    public T GetRequiredDataByType<T>() where T : CommandActionData, new()
    {
        T data = GetDataByType<T>(null);
        if (data == null)
        {
            data = new T();
            AddData(data, null);
        }

        return data;
    }

	/// <summary>
	/// Null is ignored. An existing entry with the same ID is replaced, and the old entry is not
	/// cleared.
	/// </summary>
	public void AddExtendedData( int a_ID, ExtendedContextData a_data )
	{
		if ( a_data == null )
		{
			return;
		}

		a_data.Owner = this;
		a_data.ID = a_ID;

		if ( m_extendedData.ContainsKey( a_ID ) == true )
		{
			m_extendedData[ a_ID ] = a_data;
		}
		else
		{
			m_extendedData.Add( a_ID, a_data );
		}
	}
	
	public void AddExtendedData( string a_ID, ExtendedContextData a_data )
	{
		AddExtendedData( ExtendedContextData.GenerateID( a_ID ), a_data );
	}

	/// <summary>
	/// Returns null if the ID is missing or the stored entry is not a T.
	/// </summary>
	public T GetExtendedDataByType< T >( int a_ID ) where T : ExtendedContextData
	{
        T data = null;
		
		ExtendedContextData extendedData;
		if ( m_extendedData.TryGetValue( a_ID, out extendedData ) == true && extendedData is T )
		{
			data = extendedData as T;
		}

		return data;
	}

    public void ClearExtendedData()
    {
        foreach (KeyValuePair< int, ExtendedContextData > pair in m_extendedData )
        {
            pair.Value.Clear();
        }
    }

	public CoreObject GetSource()
	{
		return m_pSource;
	}

    public KeyFrame GetTargetKeyFrame()
    {
        return m_pTargetKeyFrame;
    }

	public bool IsActive()
	{
		return m_bActive;
	}

	public void RemoveData( CommandActionData a_pData )
	{
        m_data.Remove( a_pData );
	}
	
	/// <summary>
	/// Only an exact type match counts. Returning right after Remove means enumeration never
	/// continues over the changed list.
	/// </summary>
	public bool RemoveDataByType< T >() where T : EventData
	{
		foreach ( CommandActionData data in m_data )
		{
			if ( data.GetType() == typeof( T ) )
			{
				m_data.Remove( data );
				return true;
			}
		}
		
		return false;
	}

	public void SetAction( GameAction a_Action )
	{
		m_pCurrentAction = a_Action;
	}

	/// <summary>
	/// A change of state requires a non-null key frame. The current time becomes that frame's time.
	/// </summary>
	public void SetActive( KeyFrame a_pKeyFrame, bool a_bActive )
	{
        if (m_bActive == a_bActive)
        {
            return;
        }

        m_bActive = a_bActive;

        // just went active, so set times to the frame's time
        m_currentActionTime = a_pKeyFrame.GetTime();

        // The start time is set back so that elapsed time continues from the frame. For example, a
        // frame at 2.0 with the timer at 10.5 gives a start of 8.5, and Update at 10.6 then yields
        // 2.1.
        m_fStartTime = TimerWheel.sm_Instance.GetCurrentTime() - m_currentActionTime;
	}

	public void SetCallback( Del a_pCallback )
	{
		m_pCallback = a_pCallback;
	}

	public void SetData( List<CommandActionData> a_data )
	{
		m_data = a_data;
	}
	
	public void SetDurationScale( float a_fScale )
	{
		m_fDurationScale = a_fScale;
	}
	
	public void SetSource( CoreObject a_pSource )
	{
		m_pSource = a_pSource;

		if ( m_pSource == null )
		{
			m_sourceObject = null;
		}
		else
		{
			m_sourceObject = m_pSource.gameObject;
		}
	}
	
	public void SetSourceGameObject( UnityEngine.GameObject a_source )
	{
		m_sourceObject = a_source;
		
		if ( a_source == null )
		{
			m_pSource = null;
		}
		else
		{
			m_pSource = a_source.GetComponent< CoreObject >();
		}
	}
	
	public void SetStopValue( bool a_bShouldStop )
	{
		m_bStopAction = a_bShouldStop;
	}
	
	/// <summary>
	/// A null frame clears the target without changing any times.
	/// </summary>
	public void SetTargetKeyFrame( KeyFrame a_pKeyFrame )
	{
		m_pTargetKeyFrame = a_pKeyFrame;

        if (a_pKeyFrame != null)
        {
            m_currentActionTime = m_lastActionTime = m_pTargetKeyFrame.GetTime();

            m_fStartTime = TimerWheel.sm_Instance.GetCurrentTime() - m_currentActionTime;
        }
	}

	public bool Start()
	{
		if ( m_pCurrentAction == null )
        {
            return false;
        }

        // the game action is about to begin - set up counters
        m_fStartTime = -1.0f;
        m_lastActionTime = -1.0f;

        m_pCurrentAction.Reset();

        // An atomic context runs its first Update right away, inside Start.
        if ( m_bAtomic == true )
        {
            Update();
        }

        return true;
    }


	/// <summary>
	/// m_bStopAction controls whether the action and its buffered commands get Stop calls. The
	/// buffer is emptied either way, and the method always returns true.
	/// </summary>
	public bool Stop()
	{
		if ( m_pCurrentAction != null && m_bStopAction == true )
        {
            m_pCurrentAction.Stop( this, m_currentActionTime );
        }

        if ( m_commandBuffer.Count > 0)
        {
            // Stop the commands.

            if ( m_bStopAction == true )
            {
                foreach( KeyValuePair< KeyFrame, List< KeyFrameAction > > pair in m_commandBuffer )
                {
                    List< KeyFrameAction > actionList = pair.Value;
                    foreach( KeyFrameAction nextAction in actionList )
                        nextAction.Stop( this );

                    actionList.Clear();
                }
            }

			m_commandBuffer.Clear();
        }

        // now we no longer update
        m_bActive = false;

        CallDelegate(true);

        m_pCurrentAction = null;

        CleanUp();              // free any outstanding references
		
		return true;
	}
	

	/// <summary>
	/// Returns true when there is no action. Otherwise the result is true only when the buffer
	/// drains, the action reports done, and no target frame is set.
	/// </summary>
	public bool Update()
	{
        if ( m_pCurrentAction == null)
        {
            return true;
        }

        // now update the command buffer
        bool complete = UpdateCommandBuffer();

        if (m_bActive == true)
        {
            // this needs to be done so that keyframeActions
            // that start/end frames, but don't have time to execute
            // will still run
            if (m_bAtomic == true)
            {
                // For objects that don't have framerate to do all the progressive moving between frames
                // all commands are run at once.
                m_currentActionTime = m_pCurrentAction.GetLastKeyFrameTime();
            }
            else
            {
                // A start time of -1, set by Start, is replaced on the first tick. With the timer
                // at 5.0 the start becomes 5.0, and at 5.25 the current time is 0.25.
                if (m_fStartTime < 0.0f)
                {
                    m_fStartTime = TimerWheel.sm_Instance.GetCurrentTime();
                }

                m_currentActionTime = TimerWheel.sm_Instance.GetCurrentTime() - m_fStartTime;
            }
        }

        if (m_bActive == true)
        {
            // the command buffer needs to be complete, or else the action shouldn't end
            // yet.
            if ( m_pCurrentAction.UpdateAction( this ) == false || m_commandBuffer.Count != 0 )
            {
                complete = false;
            }

            // While a target frame is set, the action cannot complete, and each tick the clock is
            // reset to that frame's time.
            if ( m_pTargetKeyFrame != null )
            {
                complete = false;

                // if there is a targeted key frame, run that command
                m_currentActionTime = m_lastActionTime = m_pTargetKeyFrame.GetTime();

                m_fStartTime = TimerWheel.sm_Instance.GetCurrentTime() - m_currentActionTime;
            }
            else
            {
                m_lastActionTime = m_currentActionTime;
            }
        }

		// Completion fires the callback with false and then releases extended data.
		if ( complete == true )
		{
			CallDelegate();

			CleanUp();      // free any outstanding references
		}
        
        return complete;
    }
	
	/// <summary>
	/// Each buffered action is run again; those that return true are removed, as is any key frame
	/// whose list becomes empty.
	/// </summary>
	public bool UpdateCommandBuffer()
	{
		if( m_commandBuffer.Count == 0 )
			return true;
		
		List< KeyFrame > removeKeySet = new List< KeyFrame >();
		
		foreach( KeyValuePair< KeyFrame, List< KeyFrameAction > > pair in m_commandBuffer )
		{
			List< KeyFrameAction > actionList = pair.Value;
			List< KeyFrameAction > removeSet = new List< KeyFrameAction >();
			
			foreach( KeyFrameAction nextAction in actionList )
			{
				if( nextAction.RunCommand( this ) == true )
					removeSet.Add( nextAction );
			}
			
			// Removals are collected first and applied after each loop, because changing a
			// collection while enumerating it throws.
			foreach( KeyFrameAction toRemove in removeSet )
				actionList.Remove( toRemove );
			
			removeSet.Clear();
			
			if( actionList.Count == 0 )
				removeKeySet.Add( pair.Key );
		}
		
		if( removeKeySet.Count > 0 )
		{
			foreach( KeyFrame toRemove in removeKeySet )
				m_commandBuffer.Remove( toRemove );
		}

		return m_commandBuffer.Count == 0;
	}

	// Used at various levels
	protected float m_fStartTime;
	protected float m_currentActionTime;
	/// <summary>
	/// -1 marks "no time yet", and Start sets it back to -1.
	/// </summary>
	protected float m_lastActionTime = -1.0f;
	protected GameAction m_pCurrentAction = null;
	protected List< CommandActionData > m_data = new List< CommandActionData >();
	protected KeyFrame m_pTargetKeyFrame = null;
	protected CoreObject m_pSource = null;
	protected UnityEngine.GameObject m_sourceObject = null;
    /// <summary>
    /// Contexts start active, so a first SetActive(frame, true) changes nothing.
    /// </summary>
    protected bool m_bActive = true;
    protected int m_nPriorityLevel;
	protected float m_fDurationScale = 1.0f;
	protected bool m_bStopAction = true;
	protected bool m_bAtomic = false;
    protected Dictionary< int, ExtendedContextData > m_extendedData 
        = new Dictionary< int, ExtendedContextData >();

	private Del m_pCallback;
	
	protected Dictionary< KeyFrame, List< KeyFrameAction > > m_commandBuffer 
		= new Dictionary< KeyFrame, List< KeyFrameAction > >();
}
