using UnityEngine;

/// <summary>
/// A message box for when a persistence conflict occurs.
/// </summary>
class PersistenceConflictBox : MonoBehaviour
{
	/// <summary>
	/// The title label.
	/// </summary>
	public UILabel m_messageTitle = null;
	
	/// <summary>
	/// The message body label.
	/// </summary>
	public UILabel m_messageBody = null;
	
	/// <summary>
	/// The server button.
	/// </summary>
	public UIButton m_serverButton = null;
	
	/// <summary>
	/// The local button.
	/// </summary>
	public UIButton m_localButton = null;
	
	/// <summary>
	/// Exits (destroys) the message box.
	/// </summary>
	public void OnButton()
	{
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Open the Persistence Conflict Message Box.
	/// </summary>
	/// <returns>The conflict message box.</returns>
	public static PersistenceConflictBox OpenConflictBox(string title, string message, Transform anchor)
	{	
		PersistenceConflictBox messageBox = CreateMessageBox(title, message, anchor);

		// Listeners are added to the prefab's buttons here, so both choices close the box; the
		// choice has no other effect here.
		messageBox.m_serverButton.onClick.Add(new EventDelegate(messageBox.OnServerButton));
		messageBox.m_localButton.onClick.Add(new EventDelegate(messageBox.OnLocalButton));
		// The buttons are enabled here because CreateMessageBox alone does not activate them.
		messageBox.m_serverButton.gameObject.SetActive(true);
		messageBox.m_localButton.gameObject.SetActive(true);

		return messageBox;
	}
	
	/// <summary>
	/// Deletes the message box.
	/// </summary>
	public void OnLocalButton()
	{	
		DestroyObject (gameObject);
	}
	
	/// <summary>
	/// Deletes the message box.
	/// </summary>
	public void OnServerButton()
	{
		DestroyObject (gameObject);
	}
	
	/// <summary>
	/// Creates the message box.
	/// </summary>
	/// <returns>The message box.</returns>
	/// <param name="title">Title.</param>
	/// <param name="message">Message.</param>
	private static PersistenceConflictBox CreateMessageBox(string title, string message, Transform anchor)
	{
		GameObject prefab = UIUtils.InstantiateFromString("UI/UI_PersistenceConflictBox");
				
		// With no anchor the box goes under the UI camera; otherwise it keeps its local transform
		// under the given parent.
		if(anchor == null)
		{
			UIUtils.AttachToUICamera(prefab.transform);
		}
		else
		{
			UIUtils.SetParentKeepLocalTransform(prefab.transform, anchor);
		}

		PersistenceConflictBox messageBox = prefab.GetComponent<PersistenceConflictBox>();
		messageBox.m_messageTitle.text = title;
		messageBox.m_messageBody.text = message;
		
		return messageBox;
	}
}
