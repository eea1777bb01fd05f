/*
 * Starts the configured reinforcement wave on the client's wave behavior and, when the door option
 * is set, closes all doors right afterwards.
 */
using UnityEngine;

[System.Serializable]
public class ReinforcementWaveAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_openCloseDoorsDuringWave;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ReinforcementWave m_reinforcementWave = new ReinforcementWave();

    /// <summary>
    /// Returns false for a null context or a missing wave behavior, and true once the wave has
    /// started.
    /// </summary>
    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
        {
            return false;
        }

        ReinforcementWaveBehavior behavior = MonsterClient.Instance.ReinforcementWaveBehavior;
        if (!behavior)
        {
            return false;
        }

        behavior.StartSpawnReinforcementWave(m_reinforcementWave, m_openCloseDoorsDuringWave);
        if (m_openCloseDoorsDuringWave)
        {
            OpenCloseDoorBehavior.CloseAll();
        }

        return true;
    }
}
