using UnityEngine;
using System;

/// <summary>
/// Template behavior for dialog display, holds the data/text of a dialog and the speaker placements
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DialogManagerBehaviorTemplate : BehaviorTemplate
{
    public GameObject m_levelStartDialog;             //The dialog prefab that is executed when the level starts
    public GameObject m_levelEndDialog;               //The dialog prefab that is executed when the level ends

    public override string BehaviorName()
    {
        // String form of the paired instance class name; keep it in step if that class is renamed.
        return "DialogManagerBehavior";
    }
}
