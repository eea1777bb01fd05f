using System;
using System.Reflection;
using System.Text;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The customer-support console's commands. DebugManager registers each entry of the CSR command
/// list: the entry's function name picks a method of this class taking the argument array and
/// returning a CommandResult, which CommandProcessor then runs under the entry's command word.
/// </summary>
public class MonsterCSRCommands
{
	public int CommandCount { get; private set; }

	public bool RegisterCommand(CSRCommandEntry a_entry)
	{
		if (a_entry == null || string.IsNullOrEmpty(a_entry.m_command) || string.IsNullOrEmpty(a_entry.m_functionName))
		{
			return false;
		}
		MethodInfo method = GetType().GetMethod(a_entry.m_functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string[]) }, null);
		if (method == null || method.ReturnType != typeof(CommandResult))
		{
			Logger.LogError("MonsterCSRCommands", "No command function " + a_entry.m_functionName + " for " + a_entry.m_command);
			return false;
		}
		CommandProcessor.RegisterCommand(a_entry.m_command, (CommandDelegate)Delegate.CreateDelegate(typeof(CommandDelegate), this, method), a_entry.m_helpText);
		++CommandCount;
		return true;
	}

	/// <summary>
	/// Lists every registered command with its help text.
	/// </summary>
	public CommandResult Help(string[] a_args)
	{
		StringBuilder text = new StringBuilder();
		foreach (Command command in CommandProcessor.CommandMap.Values)
		{
			text.AppendLine(command.m_command + " - " + command.m_usage);
		}
		return new CommandResult { m_returnType = CommandReturnType.SUCCESS, m_result = text.ToString() };
	}
}
