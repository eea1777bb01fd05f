/*
 * Runs the cave scene's camera and HUD. Init spawns the cave camera from a prefab, makes it the
 * game camera, turns off the previous main camera and places the new one at the StartPoint object.
 * It then registers for back-button, all-objects-ready and shop-closed events, sets up the HUD
 * anchors, resource window, daily reward check and mail check, and shows the menu buttons. Zoom
 * and view callbacks move the camera and swap between the menu buttons and one tracked window.
 * m_currentDisplayedWindow and InputLocked gate input, and ShowButtons and HideButtons keep
 * m_showingButtons in step with what is visible.
 */
using System;
using UnityEngine;

public class CaveView : MonoBehaviour
{
    public GameObject m_optionsButton;
    public GameObject m_almanacButton;
    public GameObject m_mailButton;
    public GameObject m_mailAlert;
    public GameObject m_shopButton;
    public GameObject m_shopAlert;
    public GameObject m_mapButton;
    public GameObject m_dailyBonusButton;
    public CaveUpgradesView m_caveUpgradesView;
    public GameObject m_caveCameraPrefab;
    public LocalizationText m_equipmentLockedTitle;
    public LocalizationText m_equipmentLockedText;

    public float m_freeCamZoom = 100f;
    public float m_targetZoom = 35f;
    /// <summary>
    /// Monster asset whose template the almanac button opens first.
    /// </summary>
    [AssetRef.Set(AssetRef.TargetGroup.Monsters)]
    public AssetRef m_almanacStartMonster = new AssetRef();

    /// <summary>
    /// Filled by InitializeHUD from UIAnchor objects that sit directly under the UI camera; here
    /// only the top-left anchor is used, as the resource window's parent.
    /// </summary>
    private Transform m_anchorTopLeft;
    private Transform m_anchorTop;
    private Transform m_anchorTopRight;
    private Transform m_anchorLeft;
    private Transform m_anchorCenter;
    private Transform m_anchorRight;
    private Transform m_anchorBottomLeft;
    private Transform m_anchorBottom;
    private Transform m_anchorBottomRight;
    private FollowCamera m_followCamera;
    private RotateCamera m_rotateCamera;
    /// <summary>
    /// The one window this view tracks. While it is non-null IsBlockingInput reports true, and
    /// RemoveCurrentWindow closes it.
    /// </summary>
    private GameObject m_currentDisplayedWindow;
    private EquipmentBehavior m_currentEquipment;
    private DailyRewardWindow m_rewardWindow;
    private ResourceWindow m_resourceWindow;

    /// <summary>
    /// Set when the daily reward check reports a reward and cleared once the reward is received;
    /// decides whether ShowButtons reveals the daily bonus button.
    /// </summary>
    private bool m_dailyButtonEnabled;
    /// <summary>
    /// Records whether ShowButtons or HideButtons ran last, so a late daily reward callback only
    /// reveals its button while the HUD is showing.
    /// </summary>
    private bool m_showingButtons;

    /// <summary>
    /// StartPoint transform that zoom out returns the camera to; stays null if no object named
    /// StartPoint exists.
    /// </summary>
    private Transform m_startTransform;
    private PauseMenuWindow m_pauseMenuWindow;

    public Camera CaveCamera { get; set; }
    public GameObject CurrentWindow 
    { 
        get { return m_currentDisplayedWindow; }
        set { m_currentDisplayedWindow = value; }
    }
    /// <summary>
    /// Button handlers and the back button return early while this is true.
    /// </summary>
    public bool InputLocked { get; set; }

    public void Init()
    {
        GameObject cameraObject = UnityEngine.Object.Instantiate(m_caveCameraPrefab) as GameObject;
        m_followCamera = cameraObject.GetComponent<FollowCamera>();
        m_rotateCamera = cameraObject.GetComponent<RotateCamera>();
        CaveCamera = cameraObject.GetComponent<Camera>();

        Transform cameraTransform = cameraObject.transform;
        MonsterClient.Instance.GameCamera = CaveCamera;
        AudioManager.Instance().AttachListener(cameraObject);
        if (Camera.main)
        {
            Camera.main.gameObject.SetActive(false);
        }

        if(MonsterClient.Instance.FollowGameCamera)
        {
            MonsterClient.Instance.FollowGameCamera.enabled = false;
        }

        //Set the camera start position to the StartPoint location
        GameObject startPointObject = GameObject.Find("StartPoint");
        if (startPointObject != null)
        {
            m_startTransform = startPointObject.transform;
            cameraTransform.position = m_startTransform.position;
            cameraTransform.rotation = m_startTransform.rotation;
        }

        // Each registration here is undone in OnDestroy; keep the two lists matched when adding
        // events.
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SHOP_CLOSED, OnShopClosed);

        //Initialize the HUD
        InitializeHUD();

        //Show the menu buttons
        ShowButtons();
    }

    private void InitializeHUD()
    {
        Transform hudTransform = MonsterClient.Instance.UICamera.transform;

        // GetComponentsInChildren searches all descendants, so the parent check keeps only anchors
        // directly under the UI camera; if two share a side, the last one found wins.
        UIAnchor[] anchors = MonsterClient.Instance.UICamera.GetComponentsInChildren<UIAnchor>();
        foreach (UIAnchor anchor in anchors)
        {
            Transform anchorTransform = anchor.transform;
            if (anchorTransform.parent != hudTransform)
                continue;
            switch (anchor.side)
            {
                case UIAnchor.Side.Top:
                    m_anchorTop = anchorTransform;
                    break;
                case UIAnchor.Side.TopRight:
                    m_anchorTopRight = anchorTransform;
                    break;
                case UIAnchor.Side.TopLeft:
                    m_anchorTopLeft = anchorTransform;
                    break;
                case UIAnchor.Side.Center:
                    m_anchorCenter = anchorTransform;
                    break;
                case UIAnchor.Side.Right:
                    m_anchorRight = anchorTransform;
                    break;
                case UIAnchor.Side.Left:
                    m_anchorLeft = anchorTransform;
                    break;
                case UIAnchor.Side.Bottom:
                    m_anchorBottom = anchorTransform;
                    break;
                case UIAnchor.Side.BottomRight:
                    m_anchorBottomRight = anchorTransform;
                    break;
                case UIAnchor.Side.BottomLeft:
                    m_anchorBottomLeft = anchorTransform;
                    break;
            }
        }

        // HideButtons and ShowButtons toggle this window's input, so it must exist before Init
        // calls ShowButtons.
        GameObject resourceWindow = UIUtils.InstantiateFromString("UI/UI_ResourceWindow", false);
        UIUtils.SetParentKeepLocalTransform(resourceWindow.transform, m_anchorTopLeft);
        m_resourceWindow = resourceWindow.GetComponent<ResourceWindow>();

        // The answer arrives in HasDailyRewardCallback.
        DailyRewardClient.Instance().HasDailyReward(HasDailyRewardCallback);

        MailboxWindow.CheckMail();
    }

    /// <summary>
    /// a_success is not consulted; only a reported reward enables the button, and it becomes
    /// visible right away only if the buttons are currently shown.
    /// </summary>
    private void HasDailyRewardCallback(bool a_success, bool a_hasReward)
    {
        if (a_hasReward)
        {
            m_dailyButtonEnabled = true;
            m_dailyBonusButton.SetActive(m_showingButtons);
            UIUtils.ReenableTweens(m_dailyBonusButton, 0, false, true, true, true);
            UIEventListener listener = UIEventListener.Get(m_dailyBonusButton);
            listener.onClick += OnDailyRewardPressed;
        }
    }

    /// <summary>
    /// Unregisters the three events from Init, guarded so teardown skips a client singleton that is
    /// gone or has no event manager.
    /// </summary>
    private void OnDestroy()
    {
        if (MonoSingleton<BaseClient>.HasInstance)
        {
            if (MonsterClient.Instance.ClientEventManager != null)
            {
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SHOP_CLOSED, OnShopClosed);
            }
        }
    }

    /// <summary>
    /// Upgrade buttons look up equipment objects through the cave manager, so they are set up only
    /// once all objects are ready.
    /// </summary>
    private void OnAllObjectsReady(EventParticipant a_participant, Events a_event)
    {
        m_caveUpgradesView.Initialize();
    }

    /// <summary>
    /// At the zoomed-out root the back button goes to the main menu; in any other state it acts
    /// like closing the current window.
    /// </summary>
    public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
    {
        if (!MonsterClient.Instance.CanUseBackButton())
            return;

        if (InputLocked)
            return;

        if (MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.ZoomedOut)
        {
            MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
        }
        else
        {
            OnWindowClosed();
        }
    }

    public void OnGlobalMapButton()
    {
        if (InputLocked)
            return;

        RemoveCurrentWindow();
        MonsterClient.Instance.StartZone(Constants.GLOBAL_MAP);
    }

    /// <summary>
    /// Pops one input state, and pops again if that lands on ZoomedIn; for example a stack of
    /// ZoomedOut, ZoomedIn, then a window state ends at ZoomedOut.
    /// </summary>
    public void OnWindowClosed()
    {
        MonsterClient.Instance.CaveMan.CaveInputHandler.PopInputState();

        //If we end up back in the zoomed in state, pop one more state to exit
        if (MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.ZoomedIn)
        {
            MonsterClient.Instance.CaveMan.CaveInputHandler.PopInputState();
        }
    }

    public void OnShopButton()
    {
        if (InputLocked)
            return;
        // During an active tutorial the shop opens straight to one specific item instead of the
        // general shop.
        if ( UIPopupController.TutorialActive ())
            ShopWindow.OpenShopToItem ("com.selnodex.rad.blueprint.creepling_pack_triple");
        else
            ShopWindow.OpenShop();
    }

    public void OnShopClosed(EventParticipant a_participant, Events a_event)
    {
        ShowButtons();
    }

    public void OnOptionsButton()
    {
        if (InputLocked)
            return;

        MainMenuOptionsWindow.Open(true);
    }

    public void OnMailButton()
    {
        if (InputLocked)
            return;

        // ShowButtons is handed to the mailbox as its callback so the buttons come back
        // afterwards; resource window input is disabled while it is open.
        MailboxWindow.OpenMailbox(ShowButtons);
        HideButtons(true);
    }

    public void OnAlmanacButton()
    {
        if (InputLocked)
            return;

        // Works as a toggle: in Monster state it closes the view, otherwise it pushes Monster
        // state for the configured start monster. If that asset has no MonsterDataTemplate,
        // nothing happens.
        if (MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.Monster)
        {
            OnWindowClosed();
        }
        else
        {
            MonsterDataTemplate firstMonsterDataTemplat = m_almanacStartMonster.GetComponent<MonsterDataTemplate>();
            if (firstMonsterDataTemplat != null)
            {
                MonsterDataInstance firstMonsterData = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(firstMonsterDataTemplat);
                GameObject firstMonsterGO = MonsterClient.Instance.CaveMan.GetMonsterFromData(firstMonsterData);
                MonsterClient.Instance.CaveMan.CaveInputHandler.PushInputState(CaveInputHandler.CaveInputState.Monster, firstMonsterGO);
            }
        }
    }

    //Daily reward button
    private void OnDailyRewardPressed(GameObject a_button)
    {
        if (InputLocked)
            return;

        // Presses are ignored while m_rewardWindow is set, so at most one reward window is opened
        // by this handler.
        if (m_rewardWindow == null)
        {
            m_rewardWindow = DailyRewardWindow.OpenDailyRewardWindow(OnDailyRewardReceived, ShowButtons);
            HideButtons(false);
        }
    }

    /// <summary>
    /// The flag is cleared before ShowButtons so the daily bonus button stays hidden once the
    /// reward is received.
    /// </summary>
    private void OnDailyRewardReceived()
    {
        m_dailyButtonEnabled = false;
        ShowButtons();
    }

    /// <summary>
    /// OnWindowClosed is given as the close callback, so closing the zoom view pops the input
    /// state.
    /// </summary>
    public void OnMonsterViewStart(GameObject monster)
    {
        MonsterDataInstance monsterData = MonsterClient.Instance.CaveMan.GetMonsterData(monster);

        ZoomView monsterView = ZoomView.OpenMonster(monsterData, OnWindowClosed);
        m_currentDisplayedWindow = monsterView.gameObject;

        HideButtons(false);
    }

    /// <summary>
    /// RemoveCurrentWindow closes the tracked ZoomView through its OnButton.
    /// </summary>
    public void OnMonsterViewEnd()
    {
        ShowButtons();
        RemoveCurrentWindow();
    }

    /// <summary>
    /// Unlocked equipment gets its own window and a servo sound; locked or unknown equipment gets
    /// an OK message box that pops the input state when closed. If CreateWindow returns null, no
    /// window is tracked. Floating markers whose Placard targets this equipment's object are then
    /// destroyed.
    /// </summary>
    public void OnEquipmentViewStart(EquipmentBehaviorTemplate equipmentTemplate)
    {
        EquipmentDataInstance instance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(equipmentTemplate);
        if (instance != null && instance.Unlocked)
        {
            EquipmentWindow equipmentWindow = equipmentTemplate.CreateWindow();
            if (equipmentWindow != null)
            {
                m_currentDisplayedWindow = equipmentWindow.gameObject;
            }
            AudioManager.Instance().Play("UI_Servo_WindowOpen", 0, 1.0f);
        }
        else
        {
            MessageBox window = MessageBox.OpenOkMessageBox(m_equipmentLockedTitle.Text, m_equipmentLockedText.Text, OnWindowClosed, null);
            m_currentDisplayedWindow = window.gameObject;
        }

        GameObject equipmentObject = MonsterClient.Instance.CaveMan.GetEquipmentFromData(instance);
        FloatingMarker[] markers = UnityEngine.Object.FindObjectsOfType<FloatingMarker>();
        
        foreach (FloatingMarker marker in markers)
        {
            Placard placard = marker.GetComponent<Placard>();
            if (placard.m_target == equipmentObject.transform)
            {
                marker.Destroy();
            }
        }
    }

    public void OnEquipmentViewEnd()
    {
        MonsterClient.Instance.CaveMan.CheckForEquipmentChanges();
        RemoveCurrentWindow();
    }

    /// <summary>
    /// newTarget must carry a CaveCameraPoint whose camera position is the transition goal. If the
    /// point names equipment, that equipment is remembered so OnZoomInEnd can stop its sound, and
    /// its sound starts only when it is unlocked. The zoom-in sound plays only when there was no
    /// previous target.
    /// </summary>
    public void OnZoomInStart(GameObject newTarget, GameObject oldTarget)
    {
        if (newTarget)
        {
            CaveCameraPoint point = newTarget.GetComponent<CaveCameraPoint>();

            m_followCamera.SetTransition(point.m_cameraPosition.position);
            m_rotateCamera.SetTransition(point.m_cameraPosition.rotation.eulerAngles);
            if (point.m_associatedEquipment)
            {
                EquipmentDataInstance instance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(point.m_associatedEquipment);
                GameObject equipmentObject = MonsterClient.Instance.CaveMan.GetEquipmentFromData(instance);
                m_currentEquipment = equipmentObject.GetComponent<EquipmentBehavior>();
                if (instance.Unlocked)
                {
                    m_currentEquipment.StartSound();
                }
            }

            HideButtons(false);
        }

        if (oldTarget == null)
        {
            AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_caveZoomInSound.m_soundGroup, 0, 1.0f);
        }
    }

    /// <summary>
    /// If the handler has ended up zoomed out, the remembered equipment's sound is stopped and the
    /// menu buttons return.
    /// </summary>
    public void OnZoomInEnd()
    {
        if (MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentState == CaveInputHandler.CaveInputState.ZoomedOut)
        {
            if (m_currentEquipment)
            {
                m_currentEquipment.StopSound();
                m_currentEquipment = null;
            }
            ShowButtons();
        }
    }

    /// <summary>
    /// Needs Init to have found a StartPoint, because the camera transitions back to
    /// m_startTransform.
    /// </summary>
    public void OnZoomOutStart(GameObject newTarget)
    {
        AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_caveZoomOutSound.m_soundGroup, 0, 1.0f);
        m_followCamera.SetTransition(m_startTransform.position);
        m_rotateCamera.SetTransition(m_startTransform.rotation.eulerAngles);
    }

    /// <summary>
    /// The parameter only controls resource window input; every menu button and the upgrades panel
    /// are hidden either way.
    /// </summary>
    private void HideButtons(bool a_disableResourceInput = false)
    {
        m_showingButtons = false;
        m_almanacButton.SetActive(false);
        m_optionsButton.SetActive(false);
        m_mailButton.SetActive(false);
        m_mailAlert.SetActive(false);
        m_shopButton.SetActive(false);
        m_shopAlert.SetActive(false);
        m_mapButton.SetActive(false);
        m_dailyBonusButton.SetActive(false);
        m_caveUpgradesView.gameObject.SetActive(false);
        m_resourceWindow.InputEnabled = !a_disableResourceInput;
    }

    /// <summary>
    /// Alert badges are recomputed on each call from unread mail and timed shop items, and the
    /// daily bonus button follows m_dailyButtonEnabled.
    /// </summary>
    private void ShowButtons()
    {
        m_showingButtons = true;
        m_almanacButton.SetActive(true);
        m_optionsButton.SetActive(true);
        m_mailButton.SetActive(true);
        m_mailAlert.SetActive(MailboxWindow.HasUnreadMail);
        m_shopButton.SetActive(true);
        m_shopAlert.SetActive(MonsterClient.Instance.ShopManager.HasTimedItem());
        m_mapButton.SetActive(true);
        m_dailyBonusButton.SetActive(m_dailyButtonEnabled);
        m_caveUpgradesView.gameObject.SetActive(true);
        m_resourceWindow.InputEnabled = true;
    }

    /// <summary>
    /// Closes the window according to its component, EquipmentWindow.RemoveWindow or
    /// ZoomView.OnButton; other windows, such as message boxes, are only dropped from tracking.
    /// </summary>
    private void RemoveCurrentWindow()
    {
        if (m_currentDisplayedWindow != null)
        {
            EquipmentWindow equipmentWindow = m_currentDisplayedWindow.GetComponent<EquipmentWindow>();

            if (equipmentWindow != null)
            {
                equipmentWindow.RemoveWindow();
            }

            ZoomView monsterWindow = m_currentDisplayedWindow.GetComponent<ZoomView>();

            if (monsterWindow != null)
            {
                monsterWindow.OnButton();
            }
        }
        m_currentDisplayedWindow = null;
    }

    public void SetMailAlert(bool a_toggle)
    {
        m_mailAlert.SetActive(a_toggle);
    }

    /// <summary>
    /// True while a window is tracked, a dialog is playing, the camera is moving or rotating, the
    /// cave manager has not reached InitDone, or the shop is open; the checks run in that order and
    /// stop at the first match.
    /// </summary>
    public bool IsBlockingInput()
    {
        if (m_currentDisplayedWindow != null)
        {
            return true;
        }
        else if (MonsterClient.Instance.DialogManager && MonsterClient.Instance.DialogManager.IsDialogPlaying())
        {
            return true;
        }
        else if (m_followCamera.IsMoving() || m_rotateCamera.IsRotating())
        {
            return true;
        }
        else if (MonsterClient.Instance.CaveMan != null && MonsterClient.Instance.CaveMan.ManagerState != CaveManager.CaveManagerState.InitDone)
        {
            return true;
        }
        else if (ShopWindow.IsOpen())
        {
            return true;
        }
        return false;
    }
}
