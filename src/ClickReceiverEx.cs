/*
 * Works like ClickReceiver, but passes m_parameter to the named method as its argument.
 */
using UnityEngine;

public class ClickReceiverEx : ClickReceiver
{
	public string m_parameter;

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

		m_listener.SendMessage(m_functionName, m_parameter);  
	}
}
