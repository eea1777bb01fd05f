using System.Diagnostics;

namespace Platform.Logging
{
	/// <summary>
	/// Logs named checkpoints of a long process with the time since the previous checkpoint and
	/// since the logger was made.
	/// </summary>
	public class CheckpointLogger
	{
		private readonly string m_subsystem;
		private readonly Stopwatch m_watch = Stopwatch.StartNew();
		private double m_last;

		public CheckpointLogger(string a_subsystem)
		{
			m_subsystem = a_subsystem;
		}

		public void Checkpoint(string a_label)
		{
			double now = m_watch.Elapsed.TotalSeconds;
			Logger.LogStatus(m_subsystem, string.Format("{0} (+{1:0.000}s, total {2:0.000}s)", a_label, now - m_last, now));
			m_last = now;
		}
	}
}
