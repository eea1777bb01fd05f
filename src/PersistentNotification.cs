using System;

/// <summary>
/// A notification that doesn't rely on OS services (such as iOS's UILocalNotification) to persist
/// through the app being shut down.
/// </summary>
[Serializable]
public class PersistentNotification : IComparable<PersistentNotification>
{
	/// <summary>
	/// Only fields marked for saving persist; title and text are stored already resolved, not as
	/// localization keys.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string		m_notificationTitle;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string		m_notificationText;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool			m_bForceNotification;

	/// <summary>
	/// Wraps the saved field, which stays public so that it is written by the save system.
	/// </summary>
	public int			NotificationId
	{
		get
		{
			return m_notificationId;
		}
		set
		{
			m_notificationId = value;
		}
	}
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_notificationId;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DateTime		m_notificationTime;

	/// <summary>
	/// Initializes a new instance of the <see cref="PersistentNotification"/> class.
	/// </summary>
	/// <param name="a_notificationId">Unique ID for the notificiation; it can later be cancelled using this ID.</param>
	/// <param name="a_notificationTime">The time to deliver the notification.</param>
	/// <param name="a_notificationTitle">The title of the notification.</param>
	/// <param name="a_notificationText">The message of the notification.</param>
	/// <param name="a_bForceNotification">Whether the notification is scheduled regardless of nearby notifications.</param>
	public PersistentNotification(int a_notificationId, DateTime a_notificationTime, string a_notificationTitle, string a_notificationText, bool a_bForceNotification)
	{
		NotificationId = a_notificationId;
		m_notificationTime = a_notificationTime;
		m_notificationTitle = a_notificationTitle;
		m_notificationText = a_notificationText;
		m_bForceNotification = a_bForceNotification;
	}

	/// <summary>
	/// Needed for deserializing. Do not use.
	/// </summary>
	public PersistentNotification() {}

	/// <summary>
	/// Sorts notifications by date.
	/// </summary>
	/// <param name="other">The <see cref="PersistentNotification"/> to compare with this instance.</param>
	public int CompareTo(PersistentNotification other)
	{
		// Ordering uses only the delivery time, so two notifications due at the same moment
		// compare as equal whatever their ids.
		return m_notificationTime.CompareTo(other.m_notificationTime);
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current <see cref="PersistentNotification"/>
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents the current <see cref="PersistentNotification"/></returns>
	public override string ToString() 
	{
		// The "s" format gives a sortable ISO-style timestamp, so logged entries can be compared
		// by time as text.
		return m_notificationId + " " + m_notificationTime.ToString("s") + " " + m_notificationTitle + " " + m_notificationText;
	}
}
