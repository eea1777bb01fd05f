/*
 * Binds console command words to methods of this class by reflection, and implements those
 * methods. RegisterCommand looks up a method by the entry's function name and registers a delegate
 * to it with CommandProcessor. Each command method later receives the whole argument array, with
 * the command word at index 0. Flag commands parse their argument through ReadFlag, and failures
 * build a usage message from CommandProcessor.CommandMap through Error.
 */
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
		// The method must be an instance method, public or not, with exactly one string[]
		// parameter and a CommandResult return. Anything else is logged and rejected, and
		// CommandCount counts only the entries that got through.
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
		// Commands appear in the dictionary's enumeration order, not sorted.
		foreach (Command command in CommandProcessor.CommandMap.Values)
		{
			text.AppendLine(command.m_command + " - " + command.m_usage);
		}
		return new CommandResult { m_returnType = CommandReturnType.SUCCESS, m_result = text.ToString() };
	}

	public CommandResult SkipDialogs(string[] a_args)
	{
		bool value;
		if (!ReadFlag(a_args, DebugManager.Instance.AlwaysSkipDialogs, out value))
		{
			return Error(a_args);
		}
		DebugManager.Instance.AlwaysSkipDialogs = value;
		return Success("AlwaysSkipDialogs = " + value);
	}

	public CommandResult RepeatDialogs(string[] a_args)
	{
		bool value;
		if (!ReadFlag(a_args, DebugManager.Instance.AlwaysRepeatDialogs, out value))
		{
			return Error(a_args);
		}
		DebugManager.Instance.AlwaysRepeatDialogs = value;
		return Success("AlwaysRepeatDialogs = " + value);
	}

	public CommandResult SkipTutorials(string[] a_args)
	{
		bool value;
		if (!ReadFlag(a_args, DebugManager.Instance.SkipTutorials, out value))
		{
			return Error(a_args);
		}
		DebugManager.Instance.SkipTutorials = value;
		return Success("SkipTutorials = " + value);
	}

	public CommandResult LogDamage(string[] a_args)
	{
		bool value;
		if (!ReadFlag(a_args, DebugManager.Instance.LogDamage, out value))
		{
			return Error(a_args);
		}
		DebugManager.Instance.LogDamage = value;
		return Success("LogDamage = " + value);
	}

	public CommandResult DebugLog(string[] a_args)
	{
		return Success("DebugLogging = " + DebugManager.Instance.ToggleDebugLogging());
	}

	/// <summary>
	/// Sets a balance to an exact count through PlayerDataManager.SetResourceCount (logged with the
	/// CSR reason) and saves it.
	/// </summary>
	public CommandResult SetResource(string[] a_args)
	{
		PlayerDataManager.ResourceType type;
		int count;
		PlayerDataManager playerData = MonsterClient.Instance.PlayerDataManager;
		// Argument checks come before the player data check, so a malformed command gets a usage
		// error even when data is not loaded. Enum.TryParse ignores case and also accepts a
		// numeric value, and negative counts are rejected.
		if (a_args.Length < 3 || !Enum.TryParse(a_args[1], true, out type) || !int.TryParse(a_args[2], out count) || count < 0)
		{
			return Error(a_args);
		}
		if (playerData == null || !playerData.PlayerDataManagerReady)
		{
			return new CommandResult { m_returnType = CommandReturnType.WARNING, m_result = "Player data is not loaded" };
		}
		playerData.SetResourceCount(type, count);
		playerData.SaveResourceData(type);
		// The reply reads the count back from PlayerDataManager after saving.
		return Success(type + " = " + playerData.GetResourceCount(type));
	}

	public CommandResult LoadScene(string[] a_args)
	{
		if (a_args.Length < 2)
		{
			return Error(a_args);
		}
		// The zone name is passed on unchecked, and success is reported once StartZone returns.
		MonsterClient.Instance.StartZone(a_args[1]);
		return Success("Loading " + a_args[1]);
	}

	/// <summary>
	/// No argument toggles a_current; otherwise true/false (or on/off, 1/0).
	/// </summary>
	private static bool ReadFlag(string[] a_args, bool a_current, out bool a_value)
	{
		// Toggling is the default: with the current value true and no argument, the result is
		// false. An argument is lowercased, so "ON" gives true. An argument such as "maybe" sets
		// false and returns false, which the callers turn into a usage error.
		a_value = !a_current;
		if (a_args.Length < 2)
		{
			return true;
		}
		string arg = a_args[1].ToLowerInvariant();
		a_value = arg == "true" || arg == "on" || arg == "1";
		return a_value || arg == "false" || arg == "off" || arg == "0";
	}

	private static CommandResult Success(string a_text)
	{
		return new CommandResult { m_returnType = CommandReturnType.SUCCESS, m_result = a_text };
	}

	private static CommandResult Error(string[] a_args)
	{
		Command command;
		// The usage text is looked up under the lowercased command word.
		CommandProcessor.CommandMap.TryGetValue(a_args[0].ToLower(), out command);
		return new CommandResult { m_returnType = CommandReturnType.ERROR, m_result = "Usage: " + command.m_usage };
	}
}
