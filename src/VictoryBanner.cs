/*
 * Shows the end-of-level victory screen. Open instantiates the banner under the UI camera, runs
 * Init, and stores the banner as the static Instance until OnContinueButton destroys it. Init
 * swaps the main camera for a victory camera that moves toward an offset from the current monster,
 * and plays a pooled effect at the monster. It also fills in the sector number and a star-based
 * message, and may open monster-unlock messages. The continue button is revealed after
 * m_continueButtonDelay, either directly or from the unlock message's callback.
 */
using UnityEngine;

public class VictoryBanner : MonoBehaviour
{
    public static VictoryBanner Instance { get; private set; }
    
    public GameObject m_victoryCamera;
    public UIButton m_continueButton;
    public GameObject m_victoryEffect;
    public UILabel m_victoryLabel;
    public LocalizationText m_victoryText0Star;
    public LocalizationText m_victoryText1Star;
    public LocalizationText m_victoryText2Star;
    public LocalizationText m_victoryText3Star;
    public float m_continueButtonDelay = 2.0f;
    
    private GameObject m_cameraInstance;
    /// <summary>
    /// Camera.main at the time Init ran; Init disables it and copies its pose to the victory
    /// camera.
    /// </summary>
    private Camera m_oldCamera;
    /// <summary>
    /// Set only when a character unlock opens a message. While it stays null, Init starts the
    /// continue-button timer itself.
    /// </summary>
    private MonsterUnlockMessage m_unlockWindow;

    public void Init(EventDelegate.Callback callback)
    {
        // The caller's callback is added to the continue button's click handlers.
        EventDelegate.Add(m_continueButton.onClick, callback);
        
        m_cameraInstance = Instantiate(m_victoryCamera) as GameObject;
        m_oldCamera = Camera.main;
        m_oldCamera.enabled = false;

        GameObject monster = (GameObject)MonsterClient.Instance.CurrentMonster;

        MonsterDataTemplate monsterTemplate = MonsterClient.Instance.GetSelectedMonsterTemplate(monster);
        MonsterDataInstance monsterData = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);
        MonsterTierData monsterTier = monsterData.GetCurrentTierData();

        GameObject victoryEffect = BaseClient.Instance.PoolManager.RequestObject(m_victoryEffect);

        victoryEffect.transform.position = monster.transform.position;
        PoolManager.RestartParticleSystems(victoryEffect);

        // Target position is the monster's position plus the current tier's offset; for example, a
        // monster at (0,0,0) with offset (0,3,-5) gives (0,3,-5).
        var victoryCameraPosition = monster.transform.position + monsterTier.m_victoryCameraOffset;

        monster.transform.rotation = Quaternion.Euler(monsterTier.m_victoryMonsterRotation);
        
        MoveToBehavior behavior = monster.GetComponent<MoveToBehavior>();
        if (behavior)
        {
            behavior.enabled = false;
        }
        
        var cameraComponent = m_cameraInstance.GetComponent<FollowCamera>();
        // The victory camera starts from the old camera's pose, so its transition begins where the
        // view already was.
        cameraComponent.transform.position = m_oldCamera.transform.position;
        cameraComponent.transform.rotation = m_oldCamera.transform.rotation;
        cameraComponent.SetTransition(victoryCameraPosition);

        var rotateCamera = m_cameraInstance.GetComponent<RotateCamera>();
        rotateCamera.SetTransition(monsterTier.m_victoryCameraRotation);

        SectorDataInstance sectorInstance = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(BaseClient.Instance.LoadedLevelName);
        if (sectorInstance != null)
        {
            UIUtils.SetLabelText(gameObject, "label_sector", sectorInstance.SectorNumber.ToString());
        }

        // Unlocks are only offered while the sector is not yet Completed. If several characters
        // unlock, each opens a message and m_unlockWindow keeps the last one.
        if (sectorInstance != null && sectorInstance.State != SectorState.Completed)
        {
            var mySectorDataTemplate = MonsterClient.Instance.GameManager.SectorData;
            foreach (CharacterUnlockData characterUnlockData in mySectorDataTemplate.SectorDataTemp.GetUnlockDataByType<CharacterUnlockData>())
            {
                MonsterDataTemplate monsterTemplateToUnlock = characterUnlockData.GetCharacterTemplate() as MonsterDataTemplate;

                if(monsterTemplateToUnlock != null)
                {
                    m_unlockWindow = MonsterUnlockMessage.Open(MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplateToUnlock), delegate {
                    Invoke("StartContinueButton", m_continueButtonDelay);
                    });
                }
            }
        }

        if (BaseClient.HasInstance && MonsterClient.Instance.GameManager != null && MonsterClient.Instance.ScoringController != null)
        {
            // The star count is floored, so 2.7 becomes 2 and picks the 2-star text. Any count
            // outside 0 to 3 uses the 0-star text.
            int star = Mathf.FloorToInt(MonsterClient.Instance.GameManager.GetStarsForScore(MonsterClient.Instance.ScoringController.ScoreTotal));
            LocalizationText text;
            if (star == 0)
            {
                text = m_victoryText0Star;
            }
            else if (star == 1)
            {
                text = m_victoryText1Star;
            }
            else if (star == 2)
            {
                text = m_victoryText2Star;
            }
            else if (star == 3)
            {
                text = m_victoryText3Star;
            }
            else
            {
                text = m_victoryText0Star;
            }

            m_victoryLabel.text = text.Text;
        }

        //if no unlocks happened, then make the continue button appear soon
        if(m_unlockWindow == null)
        {
            Invoke("StartContinueButton", m_continueButtonDelay);
        }
    }
    
    /// <summary>
    /// Tween group id passed to ReenableTweens to animate the continue button in.
    /// </summary>
    private static readonly int TG_CONTINUE_BUTTON = 2;
    public void StartContinueButton()
    {
        m_continueButton.enabled = true;
        UIUtils.ReenableTweens(gameObject, TG_CONTINUE_BUTTON);
    }
    
    public void OnContinueButton()
    {
        // Clearing Instance first makes IsOpen report false; any unlock message is destroyed along
        // with the banner.
        Instance = null;
        
        if (m_unlockWindow)
        {
            Destroy(m_unlockWindow.gameObject);
        }
        
        Destroy(gameObject);
    }
    
    public static VictoryBanner Open(EventDelegate.Callback callback)
    {
        GameObject victoryObject = UIUtils.InstantiateFromString("UI/UI_VictoryBanner", false);

        UIUtils.AttachToUICamera(victoryObject.transform);
        
        VictoryBanner victoryBanner = victoryObject.GetComponent<VictoryBanner>();
        victoryBanner.Init(callback);
        
        // Instance is assigned only after Init returns, so IsOpen reports false while Init is
        // running.
        Instance = victoryBanner;
        return victoryBanner;
    }
    
    public static bool IsOpen()
    {
        return Instance != null;
    }
}
