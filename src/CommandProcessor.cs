using System;
using System.Collections.Generic;

public static class CommandProcessor
{
    static Dictionary<string, Command> m_commandMap = new Dictionary<string, Command>();
    public static Dictionary<string, Command> CommandMap { get { return m_commandMap; } }

    public static void RegisterCommand(string a_command, CommandDelegate a_delegate, string a_usage)
    {
        string key = a_command.ToLower();
        // A repeated name keeps the first registration; the new delegate and usage are dropped
        // silently.
        if(m_commandMap.ContainsKey(key))
            return;

        Command cmd = new Command();
        cmd.m_command = a_command;
        cmd.m_delegate = a_delegate;
        cmd.m_usage = a_usage;
        m_commandMap[key] = cmd;
    }

    public static void UnregisterCommand(string a_command)
    {
        string key = a_command.ToLower();
        m_commandMap.Remove(key);
    }

    public static void UnregisterAllCommands()
    {
        m_commandMap.Clear();
    }

    public static CommandResult ProcessCommand(string a_string)
    {
        if(string.IsNullOrEmpty(a_string))
            return new CommandResult { m_returnType = CommandReturnType.ERROR, m_result = "Null or Empty string" };

        // pull out the command from the string
        // We use this super sketchy wizardry to deal with commands
        // as quoted strings also. For example "-pan login" vs "-pan "login 1234""
        int currentCharPtr = 0;
        List<string> argList = new List<string>();
        while(currentCharPtr < a_string.Length)
        {
            // skip white space
            if(a_string[currentCharPtr] == ' ')
            {
                ++currentCharPtr;
                continue;
            }

            char quoteChar = ' ';

            // Strip out " at start and end if string starts with "
            if(a_string[currentCharPtr] == '"')
            {
                ++currentCharPtr;
                quoteChar = '"';
            }

            // Searches from currentCharPtr + 1, so a quoted argument with nothing after its
            // opening quote runs to the end of the line, and a closing quote right after the
            // opening one is not matched.
            int endIdx = a_string.IndexOf(quoteChar, Math.Min(currentCharPtr + 1, a_string.Length));
            string arg = endIdx == -1 ? a_string.Substring(currentCharPtr) : a_string.Substring(currentCharPtr, endIdx - currentCharPtr);
            argList.Add(arg);
            // The + 1 skips the closing quote or space; with no terminator this only has to pass
            // the end of the string to end the loop.
            currentCharPtr += arg.Length + 1;
        }

        string[] arguments = argList.ToArray();
        if(arguments.Length == 0)
            return new CommandResult { m_returnType = CommandReturnType.ERROR, m_result = "Null or Empty string" };

        // if string starts in / then trim the front of the string
        if(arguments[0].StartsWith("/"))
            arguments[0] = arguments[0].TrimStart(new char[] { '/'} );

        // find the command
        Command cmd;
        // Keys are lowercased on register and lookup, so command names match case-insensitively.
        if(!m_commandMap.TryGetValue(arguments[0].ToLower(), out cmd))
            return new CommandResult { m_returnType = CommandReturnType.ERROR, m_result = "No command for arg - " + arguments[0] };

        // execute the command delegate
        if(cmd.m_delegate == null)
            return new CommandResult { m_returnType = CommandReturnType.ERROR, m_result = "Delegate for command not set" };

        // The delegate gets the whole argument array with the command name at index 0, slashes
        // already trimmed.
        CommandResult result = cmd.m_delegate( arguments );
        return result;
    }
}
