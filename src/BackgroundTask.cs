using System.Collections;

/// <summary>
/// Derived tasks must take care to only perform operations which are valid off the main thread.
/// Basically, anything requiring a UnityEngine object.
/// Further, the derived task should store all data and pass them to its members at construction.
/// </summary>
public abstract class BackgroundTask
{

    /// <summary>
    /// This is a readonly version (from a public standpoint) of the task's completion state.
    /// Never manually set this value!
    /// </summary>
    public bool IsComplete
    {
        get;
        private set;
    }


    /// <summary>
    /// This is the main worker function.  This function is run within a sub-thread as such that it cannot process
    /// UI-related tasks and must be used sparingly as if it did process for extended periods of time it would thwart
    /// the effect of Runnable.BACKGROUND_RUN.
    /// Only override this if your process contains heavy-lifting for which the BACKGROUND_RUN Macro is truly required.
    /// </summary>
    public abstract void Process();

    /// <summary>
    /// This function will be called once the above "Process()" function is finished.  This function is run
    /// within the main-thread as such it can safely manipulate UI-related operations.
    /// </summary>
    /// <returns></returns>
    public abstract IEnumerator Complete();

    /// <summary>
    /// PreProcess must only be called from the main-thread.
    /// Anyone overrideing this function must take care to implement any of the setup which Process() relies upon and that Complete() expects to have happened
    /// by the time Process() is called.
    /// </summary>
    public virtual void PreProcess()
    {}
	
    public BackgroundTask()
    {
        IsComplete = false;
    }

    /// <summary>
    /// This function will allow the task to finish completely (data errors aside) 
    /// so long as the thread runner isn't deconstructed before it completes.
    /// </summary>
    public void Finish()
    {
        // The coroutine is started and not awaited; callers poll IsComplete.
        Runnable.Run( FinishCR() );
    }

    IEnumerator FinishCR()
    {
        // IsComplete becomes true only after the whole Complete coroutine has finished. If
        // Complete throws, IsComplete never turns true.
        yield return Runnable.Run( Complete() );
        IsComplete = true;
    }

}
