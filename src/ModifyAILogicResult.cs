/*
 * Enables or disables AI logic, movement or both on the owner of the participant's
 * EffectEventData, and remembers that behavior so UndoResult can apply the opposite setting.
 */
using UnityEngine;
using System;

[Serializable]
public class ModifyAILogicResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_enabled;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_modifyMovement = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_modifyLogic = false;

    /// <summary>
    /// Set by RunResult and read by UndoResult, so undo acts on the last behavior found; if one
    /// instance runs on two targets, undo reaches only the second.
    /// </summary>
    protected AILogicBehavior LogicBehavior { get; set; }

    public ModifyAILogicResult() { }

    public override MonsterResult Clone()
    {
        // Copies only the saved settings; the clone has no remembered behavior until it runs.
        ModifyAILogicResult res = new ModifyAILogicResult();
        res.m_enabled = this.m_enabled;
        res.m_modifyLogic = this.m_modifyLogic;
        res.m_modifyMovement = this.m_modifyMovement;

        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (a_participant == null)
        {
            return false;
        }
        // Returns false before changing anything when conditions fail, leaving LogicBehavior from
        // any earlier run in place.
        if (!TestConditions(a_participant))
        {
            return false;
        }
        EffectEventData effectEvent = a_participant.GetDataByType<EffectEventData>();
        if (effectEvent == null)
        {
            return false;
        }
        GameObject targetGame = effectEvent.GetOwner();
        if (targetGame == null)
        {
            return false;
        }
        LogicBehavior = targetGame.GetComponent<AILogicBehavior>();
        if (LogicBehavior == null)
        {
            return false;
        }
        if (m_modifyLogic)
        {
            LogicBehavior.EnableLogic(m_enabled);
        }
        if (m_modifyMovement)
        {
            LogicBehavior.EnableMovement(m_enabled);
        }
        return true;
    }
    
    public override bool UndoResult()
    {
        if (LogicBehavior != null)
        {
            if (m_modifyLogic)
            {
                LogicBehavior.EnableLogic(!m_enabled);
            }
            if (m_modifyMovement)
            {
                LogicBehavior.EnableMovement(!m_enabled);
            }
        }
        // Reports success even when nothing was undone, for example when no run has succeeded yet.
        return true;
    }
}
