/*
 * Wraps the PF_SAVE-flagged entry list that DebugManager parses from its command file.
 */
using System.Collections.Generic;

[System.Serializable]
public class CSRCommandList
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<CSRCommandEntry> m_csrCommands = new List<CSRCommandEntry>();
}
