/*
 * Forwards a click by SendMessage to the named method on the listener, unless disabled or unset.
 */
using UnityEngine;

public class ClickReceiver : MonoBehaviour
{
	public GameObject m_listener;        
	public string m_functionName;

	void Start()
	{
	}

	void OnClick()
	{
	    if (!enabled)
	    {
	        return;
	    }

		if ((m_listener == null) || (m_functionName == null))
		
		{
			return;
		}

		m_listener.SendMessage(m_functionName);  
	}
}
