// turn this on when doing testing to enable extraneous analytics logs
#define VERBOSE_LOGGING

using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
	/// <summary>
	/// Analytics.Queue - a simple behaviour to submit queued analytic events
	/// </summary>
	public class Queue : MonoBehaviour
	{		
		// how long to wait (in seconds) between submitting queued event batches
		private const float SUBMIT_INTERVAL = 60;
		// how many events to send per request
		private const int BATCH_SIZE = 25;
		// the type of the marker event used when transitioning to and from offline backup
		private const string OFFLINE_EVENT = "OFFLINETRANSITION";

		private EventFormats m_formats = null;
		private BackupFile m_backup = new BackupFile();
		private bool m_stopped = true;
		private bool m_quitting = false;
		private bool m_submitting = false;
		private List<Event> m_active = new List<Event>();
		private List<Event> m_pending = new List<Event>();
		private Batch m_inFlight = null;
		private ServerConnection m_connection = null;
					
		// are we currently able to contact the analytics server?
		private bool ConnectionStatus { get { return (m_connection) ? m_connection : false; } }
					
		// called to set our connection to the analytics server
		public void InitConnection(ServerConnection a_connection)
		{
			m_connection = a_connection;
			if (m_connection != null)
			{
				// Submission only begins after the first reachability result. With no connection
				// it starts immediately, and the backup path is used.
				m_connection.CheckStatus(StartSubmission);
			}
			else
				StartSubmission();
		}
		
		// called to set our allowed event types
		public void InitFormats(EventFormats a_formats)
		{
			m_formats = a_formats;
		}		
		
		// called when we have no more events to submit and do not need to continue submission
		public void Shutdown()
		{
			m_quitting = true;
			StopSubmission();
			
			// Stopping the coroutines can abandon a batch mid-request. That batch, and anything
			// still queued in either list, is then saved to the backup below.
			StopAllCoroutines();
			
			if(m_inFlight != null)
			{
				m_backup.Save(m_inFlight.m_originalBatch);
				m_inFlight = null;
			}
			
			// save off any remaining events that have not been submitted
			if(m_active.Count > 0)
			{
				m_backup.Save(m_active);
				m_active.Clear();
			}
			
			if(m_pending.Count > 0)
			{
				m_backup.Save(m_pending);
				m_pending.Clear();
			}
		}

		// when Application.Quit is called
		private void OnApplicationQuit()
		{
			Shutdown();
		}	
		
		// record a new analytics event
		public void AddEvent(string a_type, params object[] a_params)
		{
			// don't add any more events after we've begun to shutdown
			if(m_quitting)
				return;
			
			// early out if this is not a valid type to record
			if(!m_formats.VerifyEvent(a_type, a_params))
			{
				Logger.LogError("Analytics", "Invalid Event Format: " + a_type);
				
				return;
			}
			
			// create the event and queue it for recording
			Event evt = CreateEvent(a_type, m_formats[a_type], a_params);
			
			// While SubmitQueue is running, m_active belongs to it. New events are diverted to
			// m_pending, which becomes the next active queue.
			if(m_submitting)
			{
				// if we are in the middle of submitting batches, we will queue this up to
				// be added to the queue when the submission finishes
				m_pending.Add(evt);
			}
			else
			{
				// otherwise it is safe to just add the event, we won't touch the active queue
				// until submission starts again
				m_active.Add(evt);
			}
		}
		
		// just a base constructor, all the work will be done in the other functions
		protected Event CreateEvent(string a_type)
		{
			return CreateEvent(a_type, null);
		}
		
		// create a new event with parameters defined by parameter types, and might also contain special 
		// parameters added in the base constructor (see other overload) - this works because we will
		// assume arguments match the types that were specified in our allowed events file, because
		// we previously verified that the passed in format of the event is OK (see AddEvent)
		protected Event CreateEvent(string a_type, List<EventFormats.FieldDef> a_defs, params object[] a_params)
		{
			JObject data = new JObject();
			
			// if we have params, we want to do some special setup with them
			if(a_params != null && a_defs != null)
			{
				// This assumes a_defs has at least as many entries as a_params. VerifyEvent in
				// AddEvent is relied on to guarantee that.
				for(int i = 0; i < a_params.Length; ++i)
				{					
					try
					{
						// parameters are converted from what was sent to the server formats from container file
						data.Add(new JProperty(a_defs[i].m_name, System.Convert.ChangeType(a_params[i], a_defs[i].m_type)));
					}
					catch(System.InvalidCastException)
					{
						// if a conversion throws an exception, just pass the parameter along unchanged
						data.Add(new JProperty(a_defs[i].m_name, a_params[i]));
					}
				}
			}
													
			// now we're finally ready to create our event
			return new Event(a_type, data, Event.Source.InitialCreation);
		}
					
		// used to mark when we transitioned to true offline backup or back to online submission
		protected Event CreateOfflineTransitionEvent(bool a_events_now_live)
		{
			return CreateEvent(OFFLINE_EVENT, m_formats[OFFLINE_EVENT], new object[]{a_events_now_live});
		}	
						
		// start submitting event batches queued by AddEvent()
		public void StartSubmission()
		{
			// The guard prevents a second Submit coroutine from being started while one is already
			// running.
			if(m_stopped)
			{
				m_stopped = false;
				StartCoroutine(Submit());
			}
		}
		
		// stop attempting to submit event batches
		public void StopSubmission()
		{
			m_stopped = true;
		}
		
		// submit a nearly complete batched right away
		public void SubmitImmediate()
		{
			if(m_active.Count > 0 && !m_submitting && !m_stopped)
			{
				// This flag must be set before the coroutine starts, so that AddEvent routes new
				// events to m_pending while SubmitQueue consumes m_active.
				m_submitting = true;
				StartCoroutine(SubmitQueue());
			}
		}		
		
		// clear all active and pending event data
		private void Flush()
		{
			m_active.Clear();
			m_pending.Clear();
		}
				
		private void LogSubmission(List<Event> a_events, bool a_local)
		{
			string msg = a_local ? "Saving event to local storage: " : "Submitted analytics event: ";
			foreach(Event evt in a_events)
				Logger.LogTrace("Analytics", msg + evt.m_formatType + evt.GetJsonDataString());
		}
		
		// the main coroutine for submitting analytic events as batches to our server
		private System.Collections.IEnumerator Submit()
		{
			while(!m_stopped)
			{
				// wait for any array modification from AddEvent() to finish
				while(m_submitting) yield return new WaitForSeconds(0.5f);
				
				// refresh our backup of cached events if we are likely to get online and start submitting
				if(ConnectionStatus)
				{
					// Backups are only loaded when online. Reloaded events are placed ahead of
					// newer ones so that the send order stays chronological.
					List<Event> backups = m_backup.Load();
					if(backups != null && backups.Count > 0)
					{
						// we want to insert these events in chronological order relative to the rest of the events
						// meaning that they should go to the front of the queue they'd be submitted on
						if(m_submitting)
							m_pending.InsertRange(0, backups);
						else
							m_active.InsertRange(0, backups);
					}
				}
						
				// This does nothing when the queue is empty, when a submission is already running,
				// or when submission has been stopped.
				SubmitImmediate();
						
				// wait for a fixed interval until we start submitting again
				if(!m_quitting) yield return new WaitForSeconds(SUBMIT_INTERVAL);
			}
		}
		
		private class Batch
		{
			public List<Event> m_submissionBatch = new List<Event>();
			public List<Event> m_originalBatch = new List<Event>();
		}
		
		// some events can still come through from the backup file after we come back online
		// filtering for these events does two things: 
		// first, we mark all backup events with an offline message so we know when they were submitted
		// second, we want to group events from and to backup mode so when they are sorted on the server
		// they will appear in the correct order along with the other events they happened after
		// see GDC-62 for more details
		private Batch GetBatch()
		{
			// Takes at most BATCH_SIZE events from the front. For example, 60 queued events give
			// batches of 25, 25 and 10.
			int count = m_active.Count < BATCH_SIZE ? m_active.Count : BATCH_SIZE;
			
			Batch batch = new Batch();
			
			batch.m_originalBatch = m_active.GetRange(0,count);
			// Events leave m_active here, before any send attempt. If sending fails, they survive
			// only through the backup save in SubmitQueue.
			m_active.RemoveRange(0,count);
			
			string lastTime = string.Empty;
			bool isBackup = false;
			
			foreach(Event evt in batch.m_originalBatch)
			{
				bool wasBackup = isBackup;
				bool newBackup = evt.m_source == Event.Source.BackupFile;
				
				Event transitionEvent = null;
				
				// are we switching between online and offline backup modes?
				if(newBackup != wasBackup)
				{
					// if it is the last offline event then it happened at the current live time
					transitionEvent = CreateOfflineTransitionEvent(!newBackup);
					// Entering backup mode stamps the marker with the first backup event's time;
					// leaving it stamps the marker with the last backup event's time, since
					// lastTime is only kept while in backup mode.
					transitionEvent.m_timeStamp = newBackup ? evt.m_timeStamp : lastTime;
				}
				
				// Only backup events carry their time forward, so a later live event gets a
				// transition stamped with the final offline event. For example, backup events at
				// t1 and t2 followed by a live event yield [offline@t1, e1, e2, online@t2, live].
				lastTime = newBackup ? evt.m_timeStamp : string.Empty;
				isBackup = newBackup;
				
				if(transitionEvent != null)
					batch.m_submissionBatch.Add(transitionEvent);
				
				batch.m_submissionBatch.Add(evt);
			}
			
			// mark the end of any offline backup event by transitioning back online at the end of the batch
			if(isBackup)
			{
				// A batch that ends inside backup mode is closed with a back-online marker at the
				// last backup time, so each batch is self-contained on the server.
				Event backEvent = CreateOfflineTransitionEvent(true);
				backEvent.m_timeStamp = lastTime;
				batch.m_submissionBatch.Add(backEvent);
			}
			
			return batch;
		}
		
		// submit as many batches as we can until the queue is empty
		private System.Collections.IEnumerator SubmitQueue()
		{
			while(m_active.Count > 0)
			{
				// make a batch from what we have queued
				Batch batch = GetBatch();
				m_inFlight = batch;
				
				// attempt to submit the batch to the server
				if(ConnectionStatus)
				{
					KIWWW.Request request = m_connection.CreateRequest(batch.m_submissionBatch);
					if(request != null)
					{
						while(!request.isDone) yield return null;
											
						if(m_connection.HandleResponse(request))
							LogSubmission(batch.m_submissionBatch, false);
					}
				}
				m_inFlight = null;
				
				// if we didn't submit it (probably because we failed to connect to the server),
				// we will back up the submission batch locally
				// this always means that we could not submit, because if local backup fails we will not remove
				// the batch from the queue and wait for another batch attempt to pass through
				if(!ConnectionStatus)
				{
					// The original batch is saved without its transition markers, because GetBatch
					// regenerates them when the events are reloaded from the backup file.
					if(m_backup.Save(batch.m_originalBatch))
						LogSubmission(batch.m_originalBatch, true);
					
					// don't spin wait after submitting if we have no pending events
					// and we don't want to unnecessarily stress other coroutines until quitting
					if(!m_quitting)
						yield return null;
				}
			}
			
			// now that we've sent everything in the queue, swap to the pending queue
			// to continue receiving new events as we wait for submission to resume
			m_active = m_pending;
			// Events added during submission went to m_pending and become the new active queue.
			// The old active list is empty at this point, so nothing is lost by the swap.
			m_pending = new List<Event>();
			
			// clear book keeping
			m_submitting = false;
			
			// if we are completely done and shutting down, stop submitting
			if(m_quitting && m_active.Count == 0)
				StopSubmission();
		}
	}
}
