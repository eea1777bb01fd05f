/*
 * Plays a camera shake through the monster actor view, using settings read from a prefab's
 * ShakeCameraData component. The component is fetched once in InitializeAction. RunCommand only
 * plays it, logging an error and returning when the data, the client or the view is missing.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;



[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class ShakeCameraAction : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GameObject m_shakeCameraDataPrefab;

    /// <summary>
    /// Stays null until InitializeAction finds the component; while it is null, RunCommand logs and
    /// does nothing.
    /// </summary>
    protected ShakeCameraData m_shakeCameraData = null;


    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        if (m_shakeCameraDataPrefab == null)
        {
            Logger.LogError("KeyFrameAction", "[ShakeCameraAction] -- ShakeCameraData is null");
            return;
        }

        m_shakeCameraData = m_shakeCameraDataPrefab.GetComponent<ShakeCameraData>();
        if (m_shakeCameraData == null)
        {
            Logger.LogError("KeyFrameAction", "[ShakeCameraAction] -- ShakeCameraData doesn't have component ShakeCameraData - " + m_shakeCameraDataPrefab);
            return;
        }
    }

    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (m_shakeCameraData == null)
        {
            Logger.LogError("ShakeCameraAction", "ShakeCameraData is null");
            return true;
        }

        if (MonsterClient.Instance == null)
        {
            Logger.LogError("ShakeCameraAction", "MonsterClient is null.");
            return true;
        }

        if (MonsterClient.Instance.MonsterActorView == null)
        {
            Logger.LogError("ShakeCameraAction", "MonsterActorView is null");
            return true;
        }

        // The context is not read, so the same shake plays whichever actor triggers it.
        MonsterClient.Instance.MonsterActorView.PlayCameraShake(m_shakeCameraData);

        return true;
    }
}
