/*
 * Schedules local push notifications through the client's push service and keeps a static
 * registry, keyed by id, of the ones it has scheduled, so they can later be looked up, cancelled
 * or rescheduled. Every Schedule overload ends in Schedule(string, string). The MadlibBlock
 * overloads first build the strings from the localized Android title and text. The id/time
 * overloads first set the id and delay. A request is refused when the notification is disabled,
 * push is off, the id is already registered, or, unless forced, another registered notification
 * fires too close to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

[Serializable]
public class MonsterNotification
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText m_androidNotificationTitle = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText	m_androidNotificationText = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText	m_iosNotificationText = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool				m_bForceNotification = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool				m_bEnabled = true; 
	protected DateTime		m_triggerTime;
	protected int			m_iNotificationId;
	/// <summary>
	/// Delay in seconds, counted from the moment Schedule runs, since it is only ever passed to
	/// DateTime.Now.AddSeconds.
	/// </summary>
	protected int			m_iNotificationTime;

	#region Debugging
	private static readonly string SUBSYSTEM = "MONSTERNOTIFICATION";
	#endregion
	#region Internal data
	/// <summary>
	/// Shared by all instances and holds Clone copies, not the caller's objects. Nothing here
	/// removes an entry when its trigger time passes; only Cancel does.
	/// </summary>
	protected static Dictionary<int,MonsterNotification> m_notifications = new Dictionary<int,MonsterNotification>();
	public DateTime				TriggerTime			{ get { return m_triggerTime; } }
	/// <summary>
	/// Gets or sets the id used to schedule the notification.  Can't simply call it Id because
	/// that conflicts with the scheduling system in MonsterContentDataTable
	/// </summary>
	public int TimerId							{ get { return m_iNotificationId; }
		set { m_iNotificationId = value; }
	}
	public int NotificationTime					{ get { return m_iNotificationTime; }
		set { m_iNotificationTime = value; }
	}

	public string Title							{ get; set; }
	public string Text							{ get; set; }

	public MonsterNotification()
	{
		Title = string.Empty;
		Text = string.Empty;
	}

	#endregion

	#region Constructor (copy constructor)
	/// <summary>
	/// Fields are assigned by reference, so the copy points at the same LocalizationText objects as
	/// the original.
	/// </summary>
	public MonsterNotification( MonsterNotification a_origNotification )
	{
		m_androidNotificationText = a_origNotification.m_androidNotificationText;
		m_androidNotificationTitle = a_origNotification.m_androidNotificationTitle;
		m_iosNotificationText = a_origNotification.m_iosNotificationText;
		m_bForceNotification = a_origNotification.m_bForceNotification;
		m_bEnabled = a_origNotification.m_bEnabled;
		m_iNotificationId = a_origNotification.m_iNotificationId;
		m_iNotificationTime = a_origNotification.m_iNotificationTime;
		m_triggerTime = a_origNotification.m_triggerTime;
		Title = a_origNotification.Title;
		Text = a_origNotification.Text;
	}

	public MonsterNotification Clone()
	{
		return new MonsterNotification( this );
	}
	#endregion

	#region Re-scheduling
	/// <summary>
	/// Reschedules the notification to notify the user at the specified absolute time.
	/// </summary>
	/// <param name="a_iNotificationTime"></param>
	public void Reschedule(int a_iNotificationTime)
	{
		// Cancel must run first because it removes this id from the registry; otherwise Schedule
		// would see the id and refuse.
		Cancel();
		m_iNotificationTime = a_iNotificationTime;

		// After a successful Schedule, Title and Text hold the resolved strings, so they are
		// reused as they are. If both are still empty, the strings are rebuilt from the localized
		// text without formatting.
		if( Title != string.Empty || Text != string.Empty )
		{
			Schedule( this.Title, this.Text );
		}
		else
		{
			// The casts select the MadlibBlock overload; two bare nulls would be ambiguous with
			// Schedule(string, string).
			Schedule( (L10N.MadlibBlock)null, (L10N.MadlibBlock)null );
		}
	}
	#endregion

	#region Schedulers
	protected bool CanSchedule()
	{		
		foreach ( KeyValuePair<int, MonsterNotification> kvPair in m_notifications )
		{
			// The entry with this notification's own id is skipped, so it never blocks itself.
			if ( kvPair.Value.m_iNotificationId != m_iNotificationId )
			{
				// Example: another notification fires at now+100s and this one is due at now+130s.
				// The difference is 30 seconds, so it is rejected if the client limit is 60.
				// Math.Abs makes the check symmetric, so an earlier or later neighbour counts the
				// same.
				TimeSpan timeElapsedDiff = kvPair.Value.m_triggerTime - DateTime.Now.AddSeconds( m_iNotificationTime );
				
				int secondDiff = (int)Math.Abs( timeElapsedDiff.TotalSeconds );
				
				if ( secondDiff <= MonsterClient.Instance.ClientConstants.m_iNotificationLimit )
				{
					Logger.LogStatus(SUBSYSTEM, "Rejecting Notification ID " + m_iNotificationId + " due to time diff of " + secondDiff + " seconds ");
						
					return false;
				}
			}
		}

		return true;
	}

	public bool Schedule(string a_title, string a_text)
	{
		if ( m_notifications == null || !m_bEnabled || MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null || !MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled )
		{
			return false;
		}

		//If a notification already exists with the same id, cancel out
		if( m_notifications.ContainsKey( m_iNotificationId ) )
		{
			Logger.LogError(SUBSYSTEM, "A notification with id " + m_iNotificationId + " is already scheduled.  Cancel this notification first or reschedule it.");
			return false;
		}		

		// The trigger time is stored before cloning, so the registry copy carries it for later
		// proximity checks against other notifications.
		m_triggerTime = DateTime.Now.AddSeconds(m_iNotificationTime);
		// Forced notifications skip the proximity check but still need a free id.
		if ( !m_bForceNotification && !CanSchedule() )
		{
			return false;
		}

		if ( MonsterClient.Instance != null && MonsterClient.Instance.PushNotification != null )
		{
			// Title and Text are set before Clone so that the registry copy and a later Reschedule
			// reuse the same strings.
			this.Title = a_title;
			this.Text = a_text;

			//Add this to our common notification list so if we schedule notifications far apart, we can cancel them out
			m_notifications.Add( m_iNotificationId, (MonsterNotification)this.Clone() );		

			//Now push it to local notifications
			MonsterClient.Instance.PushNotification.CreateLocalNotification( a_title, a_text, m_iNotificationTime, m_iNotificationId, false );

			return true;
		}

		return false;
	}

	public bool Schedule( L10N.MadlibBlock a_titleMadlibBlock = null,
						  L10N.MadlibBlock a_textMadlibBlock = null )
	{
		string title = string.Empty;
		string body = string.Empty;

		// Only the Android title and text are used to build the strings here, so both must be set.
		if( m_androidNotificationText == null || m_androidNotificationTitle == null )
		{
			Logger.LogError(SUBSYSTEM, "Failed to schedule notification because Notification Text or Title is null!");
			return false;
		}

		if( a_titleMadlibBlock != null )
		{
			title = m_androidNotificationTitle.GetStringWithFormat( a_titleMadlibBlock );
		}
		else
		{
			title = m_androidNotificationTitle.Text;
		}

		if( a_textMadlibBlock != null )
		{
			body = m_androidNotificationText.GetStringWithFormat( a_textMadlibBlock );
		}
		else
		{
			body = m_androidNotificationText.Text;
		}

		return Schedule( title, body );
	}

	public bool Schedule( int a_iTimerId, int a_iNotificationTime, string a_title, string a_text)
	{
		// The id and delay stay changed on this instance even if scheduling then fails.
		m_iNotificationId = a_iTimerId;
		m_iNotificationTime = a_iNotificationTime;

		return Schedule( a_title, a_text );
	}

	public bool Schedule( int a_iTimerId,
						  int a_iNotificationTime,
						  L10N.MadlibBlock a_titleMadlibBlock = null,
						  L10N.MadlibBlock a_textMadlibBlock = null)
	{
		m_iNotificationId = a_iTimerId;
		m_iNotificationTime = a_iNotificationTime;

		return Schedule( a_titleMadlibBlock, a_textMadlibBlock );
	}
	#endregion

	#region Cancellation
	public void Cancel()
	{
		if ( MonsterClient.Instance != null && MonsterClient.Instance.PushNotification != null )
		{
			// The registry entry is removed only when the push service exists; otherwise the id
			// stays registered. Removing an absent id does nothing.
			MonsterClient.Instance.PushNotification.CancelLocalNotification( m_iNotificationId );

			m_notifications.Remove( this.TimerId );
		}
	}

	/// <summary>
	/// Cancel the specified notification.
	/// </summary>
	/// <param name="a_iNotificationId">
	/// A notification Id to cancel.
	/// </param>
	public static void Cancel( int a_iNotificationId )
	{
		if ( MonsterClient.Instance != null && MonsterClient.Instance.PushNotification != null )
		{
			MonsterClient.Instance.PushNotification.CancelLocalNotification( a_iNotificationId );

			m_notifications.Remove( a_iNotificationId );
		}
	}

	#endregion

	#region Lookups
	public static MonsterNotification GetNotificationById( int a_iNotificationID )
	{
		if ( m_notifications.ContainsKey( a_iNotificationID ) )
		{
			// Returns the registry copy, not the instance that Schedule was called on.
			return m_notifications[ a_iNotificationID ];
		}

		return null;
	}
	#endregion

	#region Quick static helpers
	public static void Reschedule( int a_iNotificationId, int a_iNotificationTime )
	{
		MonsterNotification data;

		if ( m_notifications.TryGetValue( a_iNotificationId, out data ) )
		{
			// data is the registry copy. Its Reschedule cancels it and then adds a fresh clone
			// under the same id with the new delay.
			data.Reschedule( a_iNotificationTime );
		}
	}

	public static bool IsScheduled( int a_iNotificationId )
	{
		return m_notifications.ContainsKey( a_iNotificationId );
	}
	#endregion
}
