using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// ContextData class used to capture a list of movements and trigger them.
/// </summary>
public class MoveContextData : GameObjectContextData
{
  /// <summary>
  /// Id of the repeating 60 Hz timer created in Start.
  /// </summary>
  private int TimerID { get; set; }
  /// <summary>
  /// Timer time of the previous tick, used to compute each tick's delta.
  /// </summary>
  private float LastTime { get; set; }
  /// <summary>
  /// Bumped by Reset so a timer from an earlier Start ends on its next tick.
  /// </summary>
  private int TimerGeneration { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="global::MoveContextData"/> class.
    /// </summary>
    public MoveContextData()
    {
      // A new instance starts stopped, so the first Start call is allowed to run.
      Stopped = true;
      Moves = new List<MoveAbstract>();
    }

  public bool Stopped { get; private set; }

  private List<MoveAbstract> Moves { get; set; }

  public void Start()
  {
        // Start is ignored while moves are already running, so a second Start cannot add a second
        // timer.
        if (!Stopped)
            return;

        if (GameObject != null)
        {

            // MoveToBehavior is disabled while queued moves run, so the two do not both move the
            // object.
            MoveToBehavior = GameObject.GetComponent<MoveToBehavior>();
            if ( MoveToBehavior != null )
            {
                // Reset is called before disabling so no pending MoveToBehavior move resumes
                // later.
                MoveToBehavior.Reset();
                MoveToBehavior.enabled = false;
            }
        }
        // get rid of all leading 0 time moves
        while (Moves.Count > 0 && Moves[0].Start())
        {
          Moves.RemoveAt(0);
        }
        if ( Moves.Count > 0 )
        {
          // get moving, we are not stopped obviously.
          Stopped = false;
          // capture last time and begin our timer.
          LastTime = TimerWheel.sm_Instance.GetCurrentTime();
          // Recurring tick at 1/60 s. UpdateTick stops it once the queue is empty.
          int generation = TimerGeneration;
          TimerID = TimerWheel.sm_Instance.AddTimer(1.0f / 60.0f, true, false, t =>
          {
            if (generation == TimerGeneration)
              UpdateTick(t);
            else
              t.m_bRecurring = false;
          });
          // Self is held while moving and cleared when the queue empties.
          Self = this;
        }
        else if ( MoveToBehavior != null )
        {
            // Nothing to run, so MoveToBehavior is handed straight back.
            MoveToBehavior.Reset();
            MoveToBehavior.enabled = true;
            MoveToBehavior = null;
        }
  }

  /// <summary>
  /// Clears the queue and restores MoveToBehavior. The timer is not stopped here; its next tick
  /// sees a newer generation and ends.
  /// </summary>
  public void Reset()
  {
    TimerGeneration++;
    Moves.Clear();
    Stopped = true;
    if (MoveToBehavior != null)
    {
        MoveToBehavior.Reset();
        MoveToBehavior.enabled = true;
        MoveToBehavior = null;
    }

    // Self is cleared only when no Owner context holds this data.
    if (Owner == null)
        Self = null;
  }

    private MoveToBehavior MoveToBehavior { get; set; }

  /// <summary>
  /// Updates the tick.
  /// NOTE: timer is started in Start.
  /// </summary>
  /// <param name="a_timer">The a_timer.</param>
  public void UpdateTick(TimerWheel.Timer a_timer)
  {
    float now = TimerWheel.sm_Instance.GetCurrentTime();
    // This reads the clock a second time instead of reusing now, so the delta can be slightly
    // larger than the interval recorded in LastTime.
    float deltaSeconds = TimerWheel.sm_Instance.GetCurrentTime() - LastTime;
    LastTime = now;
    // this will call the moves with their steady change in time.
    while (Moves.Count > 0 && Moves[0].Update(ref deltaSeconds))
    {
      // get rid of the first one.
      Moves.RemoveAt(0);
      // Time left over from a finished move flows into the next move in the same tick, for example
      // 0.01 s left over is applied to the following move.
      while (Moves.Count > 0 && Moves[0].Start())
      {
        Moves.RemoveAt(0);
      }
    }
    if (Moves.Count == 0)
    {
      Stopped = true;
      // Stops the repeating timer once the queue is empty.
      a_timer.m_bRecurring = false;
      Self = null;
      if (MoveToBehavior != null)
      {
          MoveToBehavior.Reset();
          MoveToBehavior.enabled = true;
          MoveToBehavior = null;
      }
    }
  }

    /// <summary>
  /// Adds the move.
  /// </summary>
  /// <param name="a_move">The a_move.</param>
  public void AddMove(MoveAbstract a_move)
  {
    // Each queued move is a clone bound to this context, so the serialized templates are never
    // changed.
    MoveAbstract clonedMove = a_move.Clone();
    clonedMove.Context = this;
    Moves.Add(clonedMove);
  }
}
