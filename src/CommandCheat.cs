/// <summary>
/// Command Activated by CommandManager
/// </summary>
public struct Command
{
public string m_command;
public string m_usage;
public CommandDelegate m_delegate;
}

/// <summary>
/// Handler signature: it receives the command's argument strings and returns a CommandResult
/// holding a severity and a message.
/// </summary>
public delegate CommandResult CommandDelegate(string[] a_args);

    public struct CommandResult
    {
        public CommandReturnType m_returnType;
        public string m_result;
    }
    /// <summary>
    /// Severity of a command result.
    /// </summary>
    public enum CommandReturnType
    {
        SUCCESS,
        WARNING,
        ERROR
    }
