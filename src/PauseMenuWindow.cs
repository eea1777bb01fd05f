using System;
using UnityEngine;
using Platform;
using Platform.Logging;

/// <summary>
/// The Pause Menu Window.
/// Handles, displaying and customizes information about the current sector, as well as global events / settings which can be changed.
/// This window also handles pausing and unpausing the game.
/// </summary>
public class PauseMenuWindow : MonoBehaviour
{
	/// <summary>
	/// Enum for the State of the Pause Menu Window.
	/// </summary>
	public enum PauseMenuState
	{
		Idle,
		Opening,
		Closing
	}

	/// <summary>
	/// What type of pause menu should be displayed, for context.
	/// </summary>
	public enum PauseMenuType
	{
		Sector,
		GlobalMap,
		Cave
	}

	#region TweenGroups
	/// <summary>
	/// Tween Group for opening the window.
	/// </summary>
	private static readonly int TG_OPEN_WINDOW = 1;

	/// <summary>
	/// Tween Group for closing the window.
	/// </summary>
	private static readonly int TG_CLOSE_WINDOW = 2;
	#endregion

	#region Public Variables
	/// <summary>
	/// Sprite showing the state of game sound.
	/// </summary>
	public UISprite m_soundSprite;

	/// <summary>
	/// Label for the Objective Description.
	/// </summary>
	public UILabel m_objectiveLabel;

	/// <summary>
	/// Label for the Monster Medal Description.
	/// </summary>
	public UILabel m_monsterMedalLabel;

	/// <summary>
	/// GameObject for the Monster Medal Parent.
	/// </summary>
	public GameObject m_monsterMedalParent;

	/// <summary>
	/// Sprite for the Monster Medal.
	/// </summary>
	public UISprite m_monsterMedalSprite;

	/// <summary>
	/// Title Text for Exiting the Level.
	/// </summary>
	public LocalizationText m_quitConfirmationTitle;

	/// <summary>
	/// Body Text for Exiting the Level.
	/// </summary>
	public LocalizationText m_quitConfirmationMessage;

	/// <summary>
	/// Texture for the failed Monster Medal.
	/// </summary>
	public NGUITexture m_failedMonsterMedalIcon;
	#endregion

	#region Private Variables
	/// <summary>
	/// State of the Pause Menu.
	/// </summary>
	public PauseMenuState State { get; protected set; }

	/// <summary>
	/// The type of Pause Menu that we are displaying.
	/// </summary>
	private PauseMenuType m_type;

	/// <summary>
	/// Is the window currently pausing the game?
	/// </summary>
	private bool m_paused = false;
	#endregion
	
	#region Window Display
	/// <summary>
	/// Displaying the Pause Menu.
	/// </summary>
	/// <param name="a_menuType">The Pause Menu type to display.</param>
	public static PauseMenuWindow DisplayPauseMenu(PauseMenuType a_menuType)
	{
		// Loads a fresh instance from the prefab path on every call; the returned window is
		// already initialized and opening.
		GameObject pauseMenuPrefab = UIUtils.InstantiateFromString("UI/UI_PauseMenu");
		UIUtils.AttachToUICamera(pauseMenuPrefab.transform);
		pauseMenuPrefab.transform.localPosition = Vector3.zero;
		PauseMenuWindow pauseMenu = pauseMenuPrefab.GetComponent<PauseMenuWindow>();
		// Initialize must run before Display, since Display reads m_type to decide whether to
		// pause and reads the medal parent that InitObjectives sets.
		pauseMenu.Initialize(a_menuType);
		pauseMenu.Display();

		return pauseMenu;
	}

	/// <summary>
	/// Initialization of the Pause Menu, kept separate from constructor because we are using Instantiate.
	/// </summary>
	/// <param name="a_menuType">The Pause Menu type to initialize.</param>
	private void Initialize(PauseMenuType a_menuType)
	{
		m_type = a_menuType;
		SetMuteSoundSprite();
		InitObjectives();
		// Completion of the open tween group returns State to Idle; completion of the close group
		// tears the window down and unpauses.
		UIUtils.SetLastTweenCallback(gameObject, TG_OPEN_WINDOW, OnWindowOpened);
		UIUtils.SetLastTweenCallback(gameObject, TG_CLOSE_WINDOW, OnWindowClosed);
		LinkCSRToggleButton();
	}

	/// <summary>
	/// Calls the CSR Command Menu if a CSR button exists.
	/// </summary>
	private void LinkCSRToggleButton()
	{
		UIButton csrButton = gameObject.GetComponentWithName<UIButton>("CSR_BUTTON");
			
		// A prefab without the CSR button is accepted; the button is only wired when debug CSR is
		// enabled, otherwise it is hidden.
		if (csrButton)
		{
			if (MonoSingleton<DebugManager>.Instance.CSREnabled)
			{
				EventDelegate.Add(csrButton.onClick, MonoSingleton<DebugManager>.Instance.ToggleCSRCommandMenu);
			}
			else
			{
				csrButton.gameObject.SetActive(false);
			}
		}
	}
	#endregion
	#region Pause / Unpause
	/// <summary>
	/// Pauses the game.
	/// </summary>
	private void Pause()
	{
		// Guarded by m_paused so repeated Display calls pause the client and audio only once,
		// keeping Pause and Unpause paired.
		if (!m_paused)
		{
			if (MonoSingleton<BaseClient>.HasInstance)
			{
				// Each singleton is checked separately, so pausing still works when only one of
				// the client or audio manager exists.
				MonoSingleton<BaseClient>.Instance.Pause();
			}
			if (Singleton<AudioManager>.HasInstance)
			{
				AudioManager.Instance().Pause();
			}
			m_paused = true;
		}
	}

	/// <summary>
	/// Unpauses the game.
	/// </summary>
	private void Unpause()
	{
		// Unpause is called both from the close callback and from OnDisable; the flag makes the
		// second call a no-op.
		if (m_paused)
		{
			if (MonoSingleton<BaseClient>.HasInstance)
			{
				MonoSingleton<BaseClient>.Instance.Unpause();
			}
			if (Singleton<AudioManager>.HasInstance)
			{
				AudioManager.Instance().Resume();
				// Resuming audio restores the last playing state, so saved mute settings are
				// reapplied after it, including a toggle made while paused.
				MonsterClient.Instance.SetSoundValuesFromSavedData();
			}

			m_paused = false;
		}
	}
	#endregion
	#region Window State

	/// <summary>
	/// Toggle the Pause Menu.
	/// </summary>
	public void Toggle()
	{
		// An inactive object means this window was returned to the pool, so a new window is
		// displayed instead of reusing this one.
		if(!gameObject.activeInHierarchy)
		{
			DisplayPauseMenu(m_type);
		}
		else
		{
			OnResumeButton();
		}
	}

	/// <summary>
	/// Displays the pause menu.
	/// </summary>
	public void Display()
	{
		// If we are already opening just return.
		if(State == PauseMenuState.Opening)
		{
			// Only a repeated open is ignored; Display during Closing restarts the open tweens
			// without stopping the close group.
			return;
		}

		// Set and play animation for opening.
		State = PauseMenuState.Opening;

		// If we are sector.
		if (m_type == PauseMenuType.Sector)
		{
			// Only sector menus pause gameplay and block pinch zoom; map and cave menus leave the
			// game running.
			Pause();
			MonsterClient.Instance.FollowGameCamera.DisablePinch();
		}

		// Update the Objectives.
		UpdateObjectives();

		// Hide Current Message.
		if (MonsterClient.Instance.InGameMessageManager != null)
		{
			MonsterClient.Instance.InGameMessageManager.HideCurrentMessage();
		}

		UIUtils.ReenableTweens(gameObject, TG_OPEN_WINDOW);
	}

	/// <summary>
	/// Response for when we close the Pause Menu by the Resume button.
	/// </summary>
	public void OnResumeButton()
	{
		// Repeated resume presses while closing would restart the close tween and delay its
		// callback, so they are ignored.
		if(State == PauseMenuState.Closing)
		{
			return;
		}
		
		State = PauseMenuState.Closing;
		// The open tweens are stopped first so their completion callback cannot set State back to
		// Idle during the close.
		UIUtils.StopTweens(gameObject, TG_OPEN_WINDOW);
		UIUtils.ReenableTweens(gameObject, TG_CLOSE_WINDOW);		
	}
	#endregion
	#region Navigation Buttons
	/// <summary>
	/// Toggle the Mute Setting.
	/// </summary>
	public void OnVolumeButton()
	{
		if (MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null)
		{
			// If either channel is still audible, both are muted; only when both are muted are
			// both turned back on.
			if (!MonsterClient.Instance.PlayerDataManager.MuteSound ||
				!MonsterClient.Instance.PlayerDataManager.MuteMusic)
			{
				MonsterClient.Instance.PlayerDataManager.MuteSound = true;
				MonsterClient.Instance.PlayerDataManager.MuteMusic = true;
			}
			else
			{
				MonsterClient.Instance.PlayerDataManager.MuteSound = false;
				MonsterClient.Instance.PlayerDataManager.MuteMusic = false;
			}

			// The change is saved before it is applied, so the mute choice survives a restart.
			MonsterClient.Instance.PlayerDataManager.SaveStoredData();
			MonsterClient.Instance.SetSoundValuesFromSavedData();
			SetMuteSoundSprite();
		}
	}

	/// <summary>
	/// Response for the Exit Button.
	/// </summary>
	public void OnExitButton()
	{
		// Only a sector with live sector data and a current monster with actor data asks for
		// confirmation; other cases exit at once.
		if (m_type == PauseMenuType.Sector)
		{
			// For a sector with no client or game manager, the button does nothing, and the menu
			// stays open.
			if (MonsterClient.Instance != null && MonsterClient.Instance.GameManager != null)
			{
				// If there is a current monster.
				if(MonsterClient.Instance.GameManager.SectorData != null &&
				   MonsterClient.Instance.CurrentMonster != null &&  MonsterClient.Instance.CurrentMonster.ActorData != null)
				{
					MessageBox.OpenYesNoMessageBox(m_quitConfirmationTitle.Text, m_quitConfirmationMessage.Text, true,
					     OnExitConfirm, OnExitDeny);
				}
				else
				{
					OnExitConfirm();
				}
			}
		}
		else
		{
			OnExitConfirm();
		}
	}

	/// <summary>
	/// Response for confirming the exit prompt.
	/// </summary>
	private void OnExitConfirm()
	{
		if (m_type == PauseMenuType.Sector)
		{
			if (MonsterClient.Instance != null && MonsterClient.Instance.MonsterActorView != null)
			{
				MonsterClient.Instance.MonsterActorView.OnQuitLevel();
			}
		}
		else if (m_type == PauseMenuType.GlobalMap) // We are in world map.
		{
			// Go to Main Menu.
			MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
		}
		else if (m_type == PauseMenuType.Cave) // We are in cave.
		{
			// Go to Main Menu.
			MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
		}

		// Closing the menu after any exit unpauses and returns the window to the pool.
		OnResumeButton();
	}

	/// <summary>
	/// Response for denying the exit prompt.
	/// </summary>
	private void OnExitDeny()
	{
	}
	#endregion
	#region Tween Callbacks
	/// <summary>
	/// Handle the window opened callback.
	/// </summary>
	private void OnWindowOpened()
	{
		State = PauseMenuState.Idle;
	}

	/// <summary>
	/// Handle the window closed callback.
	/// </summary>
	private void OnWindowClosed()
	{
		State = PauseMenuState.Idle;
		Unpause();

		if (m_type == PauseMenuType.Sector)
		{
			MonsterClient.Instance.FollowGameCamera.EnablePinch();
		}

		// Show Current Message.
		if (MonsterClient.Instance.InGameMessageManager != null)
		{
			MonsterClient.Instance.InGameMessageManager.ShowCurrentMessage();
		}
		
		UIUtils.StopTweens(gameObject, TG_CLOSE_WINDOW);
		// The window goes back to the pool instead of being destroyed, so DisplayPauseMenu's next
		// instance may reuse it.
		MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
	}
	#endregion
	#region Miscellaneous
	/// <summary>
	/// Sets mute sound sprite.
	/// </summary>
	private void SetMuteSoundSprite()
	{
		if (m_soundSprite != null && MonsterClient.Instance != null 
		    && MonsterClient.Instance.PlayerDataManager != null)
		{
			// The sprite shows off only when both sound and music are muted, matching the toggle
			// rule in OnVolumeButton.
			bool soundOn = MonsterClient.Instance.PlayerDataManager.MuteSound && 
				MonsterClient.Instance.PlayerDataManager.MuteMusic;
			m_soundSprite.spriteName = soundOn ? "icon_sound_off" : "icon_sound_on";
		}
	}
	#endregion
	#region Objectives
	/// <summary>
	/// Inits the objectives.
	/// </summary>
	private void InitObjectives()
	{
		if (m_objectiveLabel == null || m_monsterMedalLabel == null)
		{
			Logger.LogError("PauseMenu", "InitObjectives - Failed - Labels not set in editor");
			return;
		}
		
		if (MonsterClient.Instance == null)
		{
			Logger.LogError("PauseMenu", "InitObjectives - Failed - MonsterClient.Instance is null");
			return;
		}
		
		if (MonsterClient.Instance.GameManager == null)
		{
			Logger.LogError("PauseMenu", "InitObjectives - Failed - MonsterClient.Instance.GameManager is null");
			return;
		}
		
		SectorDataInstance sectorData = MonsterClient.Instance.GameManager.SectorData;
		
		if (sectorData == null)
		{
			Logger.LogError("PauseMenu", "InitObjectives - Failed - SectorDataInstance from GameManager is null");
			return;
		}
		
		m_objectiveLabel.text = sectorData.SectorDataTemp.m_objectiveDescription.Text;
		m_monsterMedalLabel.text = sectorData.SectorDataTemp.m_monsterMedalDescription.Text;
		
		// The medal row is shown only when the sector has unlocked a monster medal;
		// UpdateObjectives depends on this active state.
		m_monsterMedalParent.SetActive(sectorData.UnlockedMonsterMedal);
		
		UpdateObjectives();
	}
	
	/// <summary>
	/// Updates the objectives.
	/// </summary>
	private void UpdateObjectives()
	{
		if (MonsterClient.Instance == null || MonsterClient.Instance.ObjectiveTracker == null)
		{
			Logger.LogError("PauseMenu", "UpdateObjectives - Failed - MonsterClient or ObjectiveTracker is null");
			return;
		}
		
		// If we have a Monster Medal, and we aren't on track for it.
		if (m_monsterMedalParent.activeSelf && !MonsterClient.Instance.ObjectiveTracker.ActiveMonsterMedal)
		{
			NGUITexture.SetSprite(m_monsterMedalSprite, m_failedMonsterMedalIcon);
		}
	}
	#endregion

	private void OnDisable()
	{
		// Disabling the object, including by pooling, always releases the pause so the game cannot
		// stay frozen.
		Unpause();
	}
}
