using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;

namespace Platform.Leaderboards
{
	/// <summary>
	/// A leaderboard web request. Enqueued requests run one at a time, in order: each one's
	/// OnProcess runs to its end (it sends, waits, parses and calls OnComplete itself) before the
	/// next starts.
	/// </summary>
	public abstract class RequestQueue
	{
		const string RUNNABLE = "LeaderboardRequests";

		private static Queue<RequestQueue> sm_queue = new Queue<RequestQueue>();
		private static bool sm_running = false;

		protected abstract bool IsComplete();
		protected abstract void OnComplete();
		protected abstract IEnumerator OnProcess();

		public void Enqueue()
		{
			sm_queue.Enqueue(this);
			if (!sm_running)
			{
				sm_running = true;
				Runnable.Run(ProcessQueue(), RUNNABLE);
			}
		}

		/// <summary>
		/// Requests waiting or running.
		/// </summary>
		public static int Count { get { return sm_queue.Count; } }

		private static IEnumerator ProcessQueue()
		{
			while (sm_queue.Count > 0)
			{
				RequestQueue request = sm_queue.Peek();
				IEnumerator process = request.OnProcess();
				while (true)
				{
					bool more;
					try
					{
						more = process.MoveNext();
					}
					catch (Exception e)
					{
						Logger.LogError("Leaderboards", request.GetType().Name + " failed: " + e);
						more = false;
					}
					if (!more)
					{
						break;
					}
					yield return process.Current;
				}
				sm_queue.Dequeue();
			}
			sm_running = false;
		}
	}
}
