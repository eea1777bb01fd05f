using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs BackgroundTasks one after another on a worker thread: PreProcess on the caller's (main)
/// thread when the task is added, Process on the worker, then Complete back on the main thread
/// through the task's Finish, after which the task's IsComplete turns true.
/// </summary>
public class TaskProcessor
{
	private readonly Queue<BackgroundTask> m_waiting = new Queue<BackgroundTask>();
	private readonly List<BackgroundTask> m_processed = new List<BackgroundTask>();
	private readonly AutoResetEvent m_signal = new AutoResetEvent(false);
	private volatile bool m_active;

	public bool IsActive
	{
		get { return m_active; }
	}

	public void Start()
	{
		if (m_active)
		{
			return;
		}
		m_active = true;
		Thread worker = new Thread(Work);
		worker.IsBackground = true;
		worker.Name = "TaskProcessor";
		worker.Start();
		Runnable.Run(FinishProcessed());
	}

	/// <summary>
	/// The worker ends after the task it is running; tasks still waiting are dropped.
	/// </summary>
	public void Stop()
	{
		m_active = false;
		lock (m_waiting)
		{
			m_waiting.Clear();
		}
		m_signal.Set();
	}

	public void AddTask(BackgroundTask a_task)
	{
		a_task.PreProcess();
		lock (m_waiting)
		{
			m_waiting.Enqueue(a_task);
		}
		m_signal.Set();
	}

	private void Work()
	{
		while (m_active)
		{
			BackgroundTask task = null;
			lock (m_waiting)
			{
				if (m_waiting.Count > 0)
				{
					task = m_waiting.Dequeue();
				}
			}
			if (task == null)
			{
				m_signal.WaitOne(100);
				continue;
			}
			try
			{
				task.Process();
			}
			catch (Exception e)
			{
				Platform.Logging.Logger.LogError("TaskProcessor", task.GetType().Name + " failed: " + e);
			}
			lock (m_processed)
			{
				m_processed.Add(task);
			}
		}
	}

	/// <summary>
	/// Main-thread side: hands each processed task to its Complete step, once a frame.
	/// </summary>
	private IEnumerator FinishProcessed()
	{
		while (true)
		{
			List<BackgroundTask> done = null;
			lock (m_processed)
			{
				if (m_processed.Count > 0)
				{
					done = new List<BackgroundTask>(m_processed);
					m_processed.Clear();
				}
			}
			if (done != null)
			{
				foreach (BackgroundTask task in done)
				{
					task.Finish();
				}
			}
			else if (!m_active)
			{
				yield break;
			}
			yield return null;
		}
	}
}
