/*
 * A named, prioritized action made of time-stamped key frames. After loading, the key frames are
 * sorted by time. UpdateAction is then called with a context whose action time advances, and each
 * key frame fires once its scaled time falls into the window since the last update. Stop and Reset
 * forward to the key frames and zero m_fMaxRunTime.
 */
using UnityEngine;
using System;

[Serializable]
public class GameAction
{
    [PropertyFlags( PropertyFlags.PF_SAVE ) ]
    public string      m_sName;
    [PropertyFlags( PropertyFlags.PF_SAVE ) ]
    public int         m_nPriorityLevel;
    [PropertyFlags( PropertyFlags.PF_SAVE ) ]
    public bool        m_bQueueAction;
    [PropertyFlags( PropertyFlags.PF_SAVE ) ]
    public bool        m_bForceRunImmediately;
    /// <summary>
    /// Computed in OnPostLoad as the latest key frame time and only ever raised there.
    /// </summary>
    protected float    m_fLastKeyFrameTime;
    /// <summary>
    /// Zeroed by Initialize, Reset and Stop. Stop treats it as a minimum end time.
    /// </summary>
    protected float    m_fMaxRunTime;
    
    [PropertyFlags( PropertyFlags.PF_SAVE ) ]
    public SerializedList m_keyFrames = new SerializedList( typeof( KeyFrame ) );

    public float MaxRunTime
    {
        get { return m_fMaxRunTime; }
        set { m_fMaxRunTime = value; }
    }

    public int PriorityLevel
    {
        get { return m_nPriorityLevel; }
        set { m_nPriorityLevel = value; }
    }

    public bool QueueAction
    {
        get { return m_bQueueAction; }
        set { m_bQueueAction = value; }
    }

    public bool HasKeyFrames
    {
        get { return m_keyFrames.Count > 0; }
    }

    /// <summary>
    /// The sum of all key frame durations plus the latest key frame time. Example: key frames at
    /// times 0 and 2 with durations 1 and 0.5 give 1.5 + 2 = 3.5. Null entries are skipped.
    /// </summary>
    public float GetDuration( GameActionContext a_pContext )
    {
        float fTotalTime = 0.0f;
        float fLastTime = 0.0f;
        SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while( iter.MoveNextNotNull() )
        {
            KeyFrame kf = iter.Item;
            fLastTime = MathUtility.Max( fLastTime, kf.GetTime() );
            fTotalTime += kf.GetDuration( a_pContext );
        }

        fTotalTime += fLastTime;
        
        return fTotalTime;
    }

    /// <summary>
    /// Returns the first key frame whose name matches exactly, or null.
    /// </summary>
    public KeyFrame FindKeyFrame( string a_sKeyFrame )
    {
        SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while( iter.MoveNextNotNull() )
        {
            KeyFrame kf = iter.Item;
            if( kf.GetName() == a_sKeyFrame )
            {
                return kf;
            }
        }
        
        return null;
    }
    
    public SerializedList GetKeyFrames()
    {
        return m_keyFrames;
    }
    
    public float GetLastKeyFrameTime()
    {
        return m_fLastKeyFrameTime;
    }
    
    public string GetName()
    {
        return m_sName;
    }

    public void Initialize( GameObject a_owner )
    {
        SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while( iter.MoveNextNotNull() )
        {
            iter.Item.Initialize( a_owner, this );
        }

        m_fMaxRunTime = 0.0f;
    }

    /// <summary>
    /// Sorting comes first, so that the later operations, including the reverse walk in Stop, see
    /// key frames in time order.
    /// </summary>
    public virtual void OnPostLoad()
    {
        if( m_keyFrames != null )
        {
            m_keyFrames.SetListType( typeof( KeyFrame ) );
            m_keyFrames.LoadList();

            // Sort the keys before anything else to ensure all operations are on sorted keys.
            SortKeys();

            // Track the last key frame time.
            SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
            while( iter.MoveNextNotNull() )
            {
                KeyFrame kf = iter.Item;
                if( kf.GetTime() > m_fLastKeyFrameTime )
                {
                    m_fLastKeyFrameTime = kf.GetTime();
                }
            }
        }
    }

    public void Reset()
    {
        SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while( iter.MoveNextNotNull() )
        {
            iter.Item.Reset();
        }

        m_fMaxRunTime = 0.0f;
    }

    public void SortKeys()
    {
        if( m_keyFrames.Count <= 1 )
        {
            return;
        }

        QuickSort( m_keyFrames, 0, m_keyFrames.Count-1 );
    }

    private static KeyFrame GetKeyFrame( object a_object )
    {
        return a_object as KeyFrame;
    }

    /// <summary>
    /// Recursive in-place quicksort by key frame time. It uses the middle element as pivot and
    /// swaps elements on either side of it. Entries are assumed to be non-null KeyFrame objects.
    /// </summary>
    public void QuickSort( SerializedList a_keyList, int a_left, int a_right )
    {
        // Checks the whole list's size, not the range, and only stops trivial lists. Recursion
        // ends through the a_left < j and i < a_right tests.
        if( a_keyList.Count <= 1 )
        {
            return;
        }

        int i = a_left;
        int j = a_right;
        float fVal = GetKeyFrame( a_keyList[(i+j)/2] ).GetTime();

        while( i <= j )
        {
            while( GetKeyFrame( a_keyList[i] ).GetTime().CompareTo(fVal) < 0 )
            {
                i++;
            }
            while( GetKeyFrame( a_keyList[j] ).GetTime().CompareTo(fVal) > 0 )
            {
                j--;
            }

            if( i <= j )
            {
                System.Object temp = a_keyList[i];
                a_keyList[i] = a_keyList[j];
                a_keyList[j] = temp;
                i++;
                j--;
            }
        }

        if( a_left < j )
        {
            QuickSort( a_keyList, a_left, j );
        }
        if( i < a_right )
        {
            QuickSort( a_keyList, i, a_right );
        }
    }

    /// <summary>
    /// The end time is the later of the current time and m_fMaxRunTime. Walking from the last key
    /// frame back, only key frames at or before that time are stopped, so key frames that have not
    /// been reached are left alone.
    /// </summary>
    public void Stop( GameActionContext a_pContext, float a_fCurrentTime )
    {
        if( m_keyFrames.Count > 0 )
        {
            float fEndTime = a_fCurrentTime;

            if( m_fMaxRunTime > a_fCurrentTime )
            {
                fEndTime = m_fMaxRunTime;
            }

            SerializedList.ReverseIterator<KeyFrame> iter = m_keyFrames.GetReverseIterator<KeyFrame>();
            while( iter.MoveNextNotNull() )
            {
                KeyFrame kf = iter.Item;
                if (kf.GetTime() <= fEndTime)
                {
                    kf.Stop(a_pContext);
                }
            }
        }

        m_fMaxRunTime = 0.0f;
    }

    /// <summary>
    /// Returns true when the action has finished, and a null context counts as finished. First, a
    /// target key frame set on the context runs once and is skipped in the loop. Then every other
    /// key frame whose scaled time lies in the window (LastActionTime, CurrentActionTime] executes,
    /// and any key frame still ahead keeps the action running.
    /// </summary>
    public bool UpdateAction( GameActionContext a_pContext )
    {
        if( a_pContext == null )
        {
            return true;
        }

        KeyFrame targetKF = a_pContext.GetTargetKeyFrame();
        if( targetKF != null )
        {
            // The target is cleared before it runs, so a new target set while its commands execute
            // is kept for the next update.
            a_pContext.SetTargetKeyFrame( null );
            targetKF.ExecuteCommands( a_pContext );
        }
        
        bool bRunning = false;
        SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while( iter.MoveNextNotNull() )
        {
            KeyFrame kf = iter.Item;
            if( ( kf == targetKF) )
            {
                continue;
            }

            // Example: with a duration scale of 2, a key frame at 1.5 fires at 3.0. It runs on the
            // update where LastActionTime is 2.5 and CurrentActionTime is 3.1.
            float fKeyTime = kf.GetTime() * a_pContext.GetDurationScale();
            if( fKeyTime > a_pContext.CurrentActionTime )
            {
                bRunning = true;
            }
            else if( fKeyTime > a_pContext.LastActionTime )
            {
                kf.ExecuteCommands( a_pContext );
            }
        }

        return !bRunning;
    }
}
