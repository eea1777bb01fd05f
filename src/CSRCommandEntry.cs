/*
 * Holds one CSR command record of command text, function name and help text, and ToString formats
 * all three into one line.
 */
using UnityEngine;

[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class CSRCommandEntry
{
    public string m_command = null;
    public string m_functionName = null;
    public string m_helpText = null;

    public override string ToString()
    {
        return string.Format( "CSRCommandEntry = Command[{0}] ; FunctionName[{1}] ; HelpText[{2}]", m_command, m_functionName, m_helpText );
    }
}
