/*
 * Drives an in-game command console. Typed or picked commands are saved in a history list, run
 * through CommandProcessor, and echoed with a colour prefix into a static output log. The log and
 * the history are static, so they outlive this component. Each live instance subscribes to
 * sm_onNewLogMessage and turns every new log line into a ChatView table entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CSRInputController : MonoBehaviour
{
	/// <summary>
	/// NGUI colour markup put in front of log lines; cm_ERROR switches back to white after its tag.
	/// </summary>
	private const string cm_WHITE = "[FFFFFF]";
	private const string cm_RED = "[FF0000]";
	private const string cm_YELLOW = "[FFFF00]";
	private const string cm_GREEN = "[00FF00]";
	private const string cm_ERROR = "[FF0000][ERROR][FFFFFF]";

	public delegate void OnNewLogMessage(string message);
	public static OnNewLogMessage sm_onNewLogMessage;

	public UIInput m_input;
	public ChatView m_chatView;
	public GameObject m_entryPrefab;
	public UIPopupList m_inputList;

	/// <summary>
	/// The popup list's items are set to this list after DelayedInit, so submitted commands land
	/// here.
	/// </summary>
	private static List<string> sm_previousCommands = new List<string>();
	private static List<string> sm_outputLog = new List<string>();
	private static int sm_outputLogMaxMessages = 500;
	private static bool sm_loggingDebug = false;

	/// <summary>
	/// Position in the popup history while browsing with the arrow keys; -1 means not browsing and
	/// 0 is the newest command.
	/// </summary>
	private int m_prevComIndex = -1;
	public static bool UseAutocomplete = false;
	private KeyCode m_lastKey;
	private List<string> m_commands;

	void Start()
	{
		EventDelegate.Add(m_input.onSubmit,   new EventDelegate.Callback(this.OnSubmit));
		EventDelegate.Add(m_inputList.onChange,   new EventDelegate.Callback(this.OnSelectionChange));
  		EventDelegate.Add(m_input.onChange,   new EventDelegate.Callback(this.OnTextChanged));

  		sm_onNewLogMessage += CreateNewTableEntry;

		// Replays lines logged before this instance existed, so the view shows the whole retained
		// log.
		foreach(string str in sm_outputLog)
	    {
	    	CreateNewTableEntry(str);
	    }

  		Invoke("DelayedInit", 0.1f);
	}

	void OnDestroy()
	{
		EventDelegate.Remove(m_input.onSubmit, new EventDelegate.Callback(this.OnSubmit));
		EventDelegate.Remove(m_inputList.onChange, new EventDelegate.Callback(this.OnSelectionChange));
		EventDelegate.Remove(m_input.onChange, new EventDelegate.Callback(this.OnTextChanged));

		sm_onNewLogMessage -= CreateNewTableEntry;
	}
	
	void OnGUI()
	{
		if(Event.current != null) 
		{
			if(Event.current.type == EventType.KeyDown)
			{
				m_lastKey = Event.current.keyCode;

				// Pressing Return while the field is unfocused refocuses it 0.1 s later through
				// EnableTextInput.
				if(!m_input.isSelected)
				{
					if(Event.current.keyCode == KeyCode.Return)
					{
						Invoke("EnableTextInput", 0.1f);
					}
				}
				else
				{
					switch(Event.current.keyCode)
					{
						case KeyCode.UpArrow:
							// Up steps toward older entries and stops at the last one; from -1,
							// the first press shows items[0], the newest.
							if(m_inputList.items.Count != 0 && m_prevComIndex!= m_inputList.items.Count-1)                    
							{
								m_input.value = m_inputList.items[++m_prevComIndex];
							}
							break;
						case KeyCode.DownArrow:
							// Down steps back toward newer entries; from index 0 or below it
							// leaves history mode and clears the field.
							if(m_inputList.items.Count != 0 && m_prevComIndex > 0)
							{
								m_input.value = m_inputList.items[--m_prevComIndex];
							}
							else
							{
								m_prevComIndex = -1;
								m_input.value = string.Empty;
							}
							break;	
					}
				}
			}
		}
	}
	public void OnTextChanged()
	{
		// Built once from the CommandProcessor.CommandMap keys and sorted, so the first prefix
		// match is the alphabetically first one.
		if(m_commands == null)
		{
			m_commands = new List<string>();
			m_commands.AddRange(CommandProcessor.CommandMap.Keys);
			m_commands.Sort();
        }

        if(UseAutocomplete && m_input.value.Length > 1 && m_lastKey != KeyCode.Backspace)
        {
         	int curPosition = m_input.cursorPosition;

         	if(m_input.value.StartsWith("/"))
         	{
	         	// The text between the slash and the cursor, lowercased; for example, "/he" with
	         	// the cursor at 3 gives "he", which is completed to "/" plus the first sorted
	         	// match.
	         	string baseStr = m_input.value.Substring(1, m_input.cursorPosition-1).ToLower();
	         	foreach(string command in m_commands)
	         	{
	         		if(command.StartsWith(baseStr))
	         		{
	         			m_input.value = '/'+command;
	         			m_input.cursorPosition = curPosition;
	         			break;
	         		}
	         	}
	        }
	        else
	        {
	        	foreach(string command in m_commands)
	         	{
	         		if(command.StartsWith(m_input.value))
	         		{
	         			m_input.value = command;
	         			m_input.cursorPosition = curPosition;
	         			break;
	         		}
	         	}
	        }
    	}
	}
	
	public void OnSubmit()
	{
		OnSubmitCommand(UIInput.current.value);
	}

	public void OnSubmitCommand(string a_string)
	{
		m_prevComIndex = 0;

		// Remove previous entry if found
		if(m_inputList.items.Count>0 &&  m_inputList.items.Contains(a_string))
		{
			m_inputList.items.Remove(a_string);
		}

		// Add the new entry to the top of the history
		m_inputList.items.Insert(0, a_string);

		m_prevComIndex = -1;
		AddToCSRLog(a_string);
		
		// Both the command and its result go to the log; the result's colour comes from the return
		// type, and any other type gets no prefix.
		CommandResult commandResult = CommandProcessor.ProcessCommand(a_string);
		string commandPrefix = string.Empty;
		
		switch(commandResult.m_returnType)
		{
			case CommandReturnType.SUCCESS:
				commandPrefix = cm_GREEN;
				break;
			case CommandReturnType.WARNING:
				commandPrefix = cm_YELLOW;
				break;
			case CommandReturnType.ERROR:
				commandPrefix = cm_ERROR;
				break;
		}

		AddToCSRLog(commandPrefix + commandResult.m_result);
		m_input.value = m_input.defaultText;
	}
	
	public void OnSelectionChange()
	{
		// Picking a history entry from the popup runs it again at once and moves it to the top.
		OnSubmitCommand(UIPopupList.current.value);
	}

	private void ServerCommandResult(string a_result)
	{
		// A result that starts with '1' counts as a server success; anything else, including null
		// or empty, is reported as an error.
		if( !string.IsNullOrEmpty(a_result) &&
			a_result[0] == '1')
		{
			a_result =  "[00FF00]Server Success - " + a_result;
		}
		else
		{
			a_result =  "[FF0000][ERROR][FFFFFF]Command error from server. " + a_result;
		}

		AddToCSRLog("ServerCommandResult = " + a_result);
	}

	private void DelayedInit()
	{
		// Assigns the static list itself, not a copy, so history edits persist in
		// sm_previousCommands.
		m_inputList.items = sm_previousCommands;
		EnableTextInput();
	}

	private void EnableTextInput()
	{
		m_input.isSelected = true;
	}

	private void CreateNewTableEntry(string a_labelText)
	{
		// Each log line becomes a new prefab instance whose UILabel shows the text, and ChatView
		// places it in the table.
		GameObject gameObject = Instantiate(m_entryPrefab) as GameObject;
	
		if(gameObject == null)
			return;

		UILabel uiLabel = gameObject.GetComponentInChildren<UILabel>();

		if(uiLabel != null)
		{
			uiLabel.text = a_labelText;
			a_labelText = uiLabel.processedText;
		}

		m_chatView.PlaceEntryInTable(gameObject);
	}

	public static void ApplySettings(DebugManagerSettings settings)
	{
		if(settings == null)
			return;

		sm_previousCommands = new List<string>(settings.m_csrDefaultCommands);
		
		sm_outputLogMaxMessages = settings.m_csrLogMaxLines;
		
		// Flips the current state rather than setting it, so debug logging ends up on only if it
		// was off.
		if(settings.m_csrTabletInitialDebugLogSetting == true)
		{
			ToggleDebugLogging();
		}
	}

	public static void AddToCSRLog(string message)
	{
		// Keeps at most sm_outputLogMaxMessages lines; with 500 stored, the oldest is removed
		// before the new one is added.
		if(sm_outputLog.Count == sm_outputLogMaxMessages)
		{
			sm_outputLog.RemoveAt(0);
		}

		sm_outputLog.Add(message);

		if(sm_onNewLogMessage != null)
		{
			sm_onNewLogMessage(message);
		}
	}

	public static bool ToggleDebugLogging()
	{
		sm_loggingDebug = !sm_loggingDebug;

		if(sm_loggingDebug)
		{
			Application.RegisterLogCallback(OnDebugMessage);
		}
		else
		{
			Application.RegisterLogCallback(null);
		}

		return sm_loggingDebug;
	}

	public static void OnDebugMessage(string logString, string stackTrace, LogType type)
	{
		string prefix;
		// Errors, asserts and exceptions get the error tag, warnings get yellow and everything
		// else gets green; the stack trace is not logged.
		switch (type)
		{
			case LogType.Error:
			case LogType.Assert:
			case LogType.Exception:
				prefix = cm_ERROR;
				break;
			case LogType.Warning:
				prefix = cm_YELLOW;
				break;
			default:
				prefix = cm_GREEN;
				break;
		}

		AddToCSRLog(prefix+logString);
	}
}
