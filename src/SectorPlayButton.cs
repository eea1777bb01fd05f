using UnityEngine;

/// <summary>
/// This class handles the interaction with the PLAY button. It is in charge of starting the game.
/// </summary>
public class SectorPlayButton : MonoBehaviour
{
    /// <summary>
    /// Enabled and disabled are transition tweens. Enabled is stopped before disabled plays so the
    /// two never overlap.
    /// </summary>
    private static readonly int TG_PLAY_ENABLED = 1;  // Tween Group when the PLAY button is enabled
    private static readonly int TG_BUTTON_PRESSED = 2;  // Tween Group when the PLAY button is pressed
    private static readonly int TG_PLAY_DISABLED = 3; // Tween Group when PLAY is disabled

    public LocalizationText m_msgBoxInvalidTitle;   // Message box display title when no monsters are selected
    public LocalizationText m_msgBoxInvalidMsg; //Message box display message when no monsters are selected

    public enum PlayEnabledState
    {
      Invalid_No_Monster,       // No monster is selected or no Creeplings are owned
      Valid,                    // City is valid to play
    };

    private PlayEnabledState m_enabledState = PlayEnabledState.Invalid_No_Monster;


    /// <summary>
    /// Runs the selection check once on start so the state matches a selection made before this
    /// button existed.
    /// </summary>
    void Start()
    {
        UIEventListener listener = UIEventListener.Get(this.gameObject);
        listener.onPress += OnPlayButtonPressed;

        // Set the callback for when the button is done playing its pressed animation
        UIUtils.SetLastTweenCallback(this.gameObject, TG_BUTTON_PRESSED, OnButtonPressedAnimComplete);

        // Register for selected monster list changed event and update initial state.
        if (MonsterClient.Instance != null)
        {
            if (MonsterClient.Instance.ClientEventManager != null)
            {
                MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_MONSTERS_SELECTED, OnMonstersSelected);
            }

            if (MonsterClient.Instance.GameManager != null &&
                MonsterClient.Instance.GameManager.SectorData != null)
            {
                // Set the city number of the label
                UIUtils.SetLabelText(this.gameObject, "label_cityNumber", MonsterClient.Instance.GameManager.SectorData.SectorNumber.ToString());
            }
        }

        // The participant argument is never read, so passing null is fine here.
        OnMonstersSelected(null, Events.EVENT_ON_MONSTERS_SELECTED);
    }

    void OnDestroy()
    {
        if (MonsterClient.Instance != null &&
            MonsterClient.Instance.ClientEventManager != null)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_MONSTERS_SELECTED, OnMonstersSelected);
        }
    }

    /// <summary>
    /// Callback for when the button is pressed. This will trigger the button pressed animation.
    /// </summary>
    /// <param name="a_button"></param>Button reference
    /// <param name="a_pressed"></param>If it is pressed or not
    public void OnPlayButtonPressed(GameObject a_button, bool a_pressed)
	{
        // Only the press-down edge starts the animation. The play logic runs in the animation's
        // finish callback, not on release.
        if(!a_pressed)
        {
            return;
        }
        
        UIUtils.ReenableTweens(this.gameObject, TG_BUTTON_PRESSED, false, true, true, false);
	}

    /// <summary>
    /// Callback for when the button is done animating. This will check to make sure the 
    /// the player can play
    /// </summary>
    private void OnButtonPressedAnimComplete()
    {
        // Get a reference to the sector data
        SectorDataInstance sectorData = null;
        if(MonsterClient.Instance.GameManager != null)
        {
            sectorData = MonsterClient.Instance.GameManager.SectorData;
        }

        // Make sure there's enough healing charges to play the game mode at all
        if(sectorData != null && MonsterClient.Instance.PlayerDataManager.HealingCharges < sectorData.SharedDataTemp.GetCost(sectorData))
        {
            RefillEnergyWindow.Open();
            return;
        }

        // A DevClient skips the selection check.
        if(m_enabledState == PlayEnabledState.Valid || (MonsterClient.Instance as DevClient) != null)
        {
            MonsterClient.Instance.GameManager.PreviewModeDone();
        }
        else
        {
            string title = string.Empty;
            string message = string.Empty;
            
            switch(m_enabledState)
            {
                case PlayEnabledState.Invalid_No_Monster:
                {
                    title = m_msgBoxInvalidTitle.Text;
                    message = m_msgBoxInvalidMsg.Text;
                    break;
                }
            }

            MessageBox.OpenOkMessageBox(title, message);
        }
    }

    /// <summary>
    /// Callback for when the monster list has changed. This will decide what level of enabled state
    /// we have to be at. Once we determine the state we will change the state and show/hide the
    /// proper content/button.
    /// </summary>
    /// <param name="a_participant"></param>Reference
    /// <param name="a_name"></param>Name of the event
    private void OnMonstersSelected(EventParticipant a_participant, Events a_name)
    {
        if(MonsterClient.Instance != null &&
           MonsterClient.Instance.SelectedMonsterTemplates != null)
        {
            bool validMonsterInSelection = false;
            foreach(MonsterDataTemplate monsterTemplate in MonsterClient.Instance.SelectedMonsterTemplates)
            {
                if(monsterTemplate != null)
                {
                    // Check to see if the monster is valid to play by ...
                    MonsterDataInstance monsterData = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);
                    bool isBreakoutSector = false;
                    
                    if(MonsterClient.Instance.GameManager != null && 
                       MonsterClient.Instance.GameManager.SectorData != null)
                    {
                        isBreakoutSector = MonsterClient.Instance.GameManager.SectorData.IsBreakoutSector;
                    }

                    // ...checking if it is a valid monster or if this is a breakout sector
                    if(isBreakoutSector || monsterData.IsValidToSelect)
                    {
                        validMonsterInSelection = true;
                    }
                }
            }

            // At least a Monster is selected
            if(validMonsterInSelection)
            {
                // The transition and sound play only on a change of state. Repeated valid events
                // leave a running tween alone.
                if(m_enabledState != PlayEnabledState.Valid)
                {
                    // Play the Disabled to Enabled transition
                    UIUtils.ReenableTweens(this.gameObject, TG_PLAY_ENABLED, false, true, true, false);
                    m_enabledState = PlayEnabledState.Valid;
                    AudioManager.Instance().Play("UI_PlayButton_Enabled");
                }
            }
            else
            {
                // Previous Valid show a transition, else set to Invalid
                if(m_enabledState == PlayEnabledState.Valid)
                {
                    UIUtils.StopTweens(this.gameObject, TG_PLAY_ENABLED, false, true, true, false);
                    UIUtils.ReenableTweens(this.gameObject, TG_PLAY_DISABLED, false, true, true, false);
                    AudioManager.Instance().Play("UI_PlayButton_Disabled");
                }
                // Set outside the if, so the start state is also written while no transition
                // plays.
                m_enabledState = PlayEnabledState.Invalid_No_Monster;
            }
       }
    }    
}
