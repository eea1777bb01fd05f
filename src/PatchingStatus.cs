/*
 * Static hub for patching progress events. Callers send an EventType and PatchEventArgs, which are
 * routed to the matching static event and raised synchronously on the caller's thread. Subscribers
 * receive the args as EventArgs and must cast them to PatchEventArgs.
 */
using System;
using UnityEngine;

public static class PatchingStatus
{
	public enum EventType : int
	{
		Complete = 0,
		Error,
		FileProgress,
		Progress,
		Started,
	};
	
	public class PatchEventArgs : EventArgs
	{
		public long		m_downloadKB				= 0;
		public long		m_totalDownloadSizeKB		= 0;
		public uint		m_elapsedSeconds			= 0;
		public uint		m_fileProgressPercent		= 0;
		public uint		m_progressPercent			= 0;
		public string	m_errorCode					= String.Empty;
		public string	m_patchingFile				= String.Empty;
	}

	/// <summary>
	/// Returns the event's current delegate, which is null while the event has no subscribers or
	/// for an unlisted EventType value.
	/// </summary>
	public static EventHandler GetHandler(EventType a_event)
	{
		EventType index = a_event;
		switch (index)
		{
			case EventType.Complete:
				return PatchingComplete;
			case EventType.Error:
				return PatchingError;
			case EventType.FileProgress:
				return PatchingFileProgress;
			case EventType.Progress:
				return PatchingProgress;
			case EventType.Started:
				return PatchingStarted;
		}
		return null;
	}

	public static void SendEvent(object a_sender, EventType a_event, PatchEventArgs a_args)
	{
		SendEvent(a_sender, GetHandler(a_event), a_args);
	}

	public static void SendEvent(object a_sender, EventHandler a_handler, PatchEventArgs a_args)
	{
		// If the handler is missing or the args are null, nothing is raised and no error occurs.
		if (a_handler != null && a_args != null)
		{
			a_handler(a_sender, a_args);
		}
	}

	public static event EventHandler PatchingComplete;
	public static event EventHandler PatchingError;
	public static event EventHandler PatchingFileProgress;
	public static event EventHandler PatchingProgress;
	public static event EventHandler PatchingStarted;
}
