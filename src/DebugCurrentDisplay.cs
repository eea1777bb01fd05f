/*
 * Debug overlay that survives scene loads and shows the current scene name and which UI overlay or
 * mode is active. Before each load, OnSceneChange detaches it from the UI camera so it is a root
 * object again. OnLevelWasLoaded then reattaches it, rebuilds its panel and rebinds its anchor.
 * LateUpdate checks the client state every frame and rewrites a label only when its text changes.
 */
using UnityEngine;

public class DebugCurrentDisplay : MonoBehaviour 
{
    public UILabel m_currentSceneLabel = null;
    public UILabel m_currentOverlayLabel = null;

    private string m_currentScene = string.Empty;
    private string m_currentOverlay = string.Empty;

    private UICamera m_currentUICamera = null;


    void Start()
    {   
        //keep this around to help determine what's going on
        GameObject.DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Reattaches to the new scene's UI camera after each load, since OnSceneChange detaches it.
    /// In the boot scene, before the client is made, it stays a root object that DontDestroyOnLoad keeps.
    /// </summary>
    void OnLevelWasLoaded()
    {
        if (!BaseClient.HasInstance || MonsterClient.Instance.ClientEventManager == null)
        {
            return;
        }
        // Registered once, whichever scene it first attaches in.
        MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SCENE_CHANGE, OnSceneChange);
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SCENE_CHANGE, OnSceneChange);

        // Attach to the UI camera so it persists.
        UIUtils.AttachToUICamera(transform);
        transform.localScale = Vector3.one;

        // Find the current panel depth value and the UIPanel component
        int sortID = 100;
        // The old panel's depth is kept, and with no panel the depth falls back to 100.
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        if (panel != null)
        {
            sortID = panel.depth;
            Destroy(panel);
        }

        // Add the debug display panel and make it the first thing that renders
        panel = gameObject.AddComponent<UIPanel>();
        panel.depth = sortID;

        // Add the back ui anchor 
        UIAnchor anchor = gameObject.GetComponent<UIAnchor>();
        if (anchor)
        {
            // The anchor is rebound to the new scene's UI camera, undoing the clearing done in
            // OnSceneChange.
            anchor.uiCamera = UIUtils.GetUICamera();
            anchor.enabled = true;
        }
    }

    void OnSceneChange( EventParticipant a_particpant, Events a_event)
    {
        // An inactive display unregisters and is destroyed immediately. An active one is
        // unparented so DontDestroyOnLoad keeps it, and its anchor is switched off until the next
        // load reattaches it.
        if( gameObject.activeInHierarchy == false )
        {
            if (BaseClient.HasInstance && MonsterClient.Instance.ClientEventManager != null)
            {
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SCENE_CHANGE, OnSceneChange);
            }

            DestroyImmediate( gameObject );
        }
        else
        {
            transform.parent = null;

            UIAnchor anchor = gameObject.GetComponent<UIAnchor>();
            if (anchor)
            {
                anchor.uiCamera = null;
                anchor.enabled = false;
            }
        }
    }

    void LateUpdate()
    {
        // Nothing updates until a client exists.
        if (!BaseClient.HasInstance)
            return;

        //update the labels XD
        if (m_currentScene != MonsterClient.Instance.LoadedLevelName)
        {
            m_currentScene = MonsterClient.Instance.LoadedLevelName;
            m_currentSceneLabel.text = "Scene = " + m_currentScene;
        }

        //update the overlay UI
        if (ShopWindow.IsOpen())
        {
            UpdateOverlay("Shop");
        }
        else if (MainMenuOptionsWindow.IsOpen())
        {
            UpdateOverlay("Options");
        }
        else if (MonsterClient.Instance.CaveMan != null && MonsterClient.Instance.CaveMan.CaveInputHandler != null
                 && MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.Equipment)
        {
            EquipmentDataInstance data = MonsterClient.Instance.CaveMan.GetEquipmentData(MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentTarget);
            // A target with no data shows as "Invalid".
            string name = data == null ? "Invalid" : data.EquipmentName;
            string overlayName = "Servo <" + name + ">";

            UpdateOverlay(overlayName);
        }
        else if (MonsterClient.Instance.CaveMan != null && MonsterClient.Instance.CaveMan.CaveInputHandler != null
                 && MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.Monster)
        {
            MonsterDataInstance data = MonsterClient.Instance.CaveMan.GetMonsterData(MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentTarget);
            string name = data == null ? "Invalid" : data.DebugName;
            string overlayName = "Monster <" + name + ">";

            UpdateOverlay(overlayName);
        }
        else if (MonsterClient.Instance.MonsterActorView != null && MonsterClient.Instance.MonsterActorView.InPauseMenu())
        {
            UpdateOverlay("PauseMenu");
        }
        else if (MonsterClient.Instance.MonsterActorView != null && MonsterClient.Instance.MonsterActorView.IsInPreviewMode()) 
        {
            UpdateOverlay("PreviewMode");  
        }
        else if (MonsterClient.Instance.DialogManager != null && MonsterClient.Instance.DialogManager.IsDialogPlaying() )
        {
            UpdateOverlay("DialogPlaying");
        }
        else if (SectorOverviewWindow.IsOpen())
        {
            // Null sector data shows as sector "0".
            string sectorName = SectorOverviewWindow.SectorData == null ? "0" : SectorOverviewWindow.SectorData.SectorNumber.ToString();
            string overlayName = "City Overview <" + sectorName + ">";

            UpdateOverlay(overlayName);
        }
        else
        {
            UpdateOverlay("None");
        }
    }

    void UpdateOverlay( string a_overlayName )
    {
        // Text is assigned only on change, so a steady state doesn't rewrite the label every
        // frame.
        if (m_currentOverlay != a_overlayName)
        {
            m_currentOverlay = a_overlayName;
            m_currentOverlayLabel.text = "Overlay = " + m_currentOverlay;
        }
    }
}
