/*
 * Holds the CSR debug options that DebugManager takes from the DebugSettings prefab and passes to
 * CSRInputController.ApplySettings once CSR is enabled. The options are default commands, a log
 * line cap, a tablet log setting and tutorial ids to mark as seen.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DebugManagerSettings : MonoBehaviour
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<string> m_csrDefaultCommands = new List<string>();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_csrLogMaxLines = 500;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_csrTabletInitialDebugLogSetting = true;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<int> m_tutorialIdsToMarkAsSeen = new List<int>();
}
