using UnityEngine;




using Platform;

/// <summary>
/// Class used to hold the logic behind the buttons and UI on the Options screen.
/// </summary>
public class MainMenuOptionsWindow : MonoBehaviour
{
	/// <summary>
	/// Inspector entry linking a flag texture to a locale. An icon is created only for a locale
	/// choice whose KIIsoCode equals locale. Choices with no entry get no icon, and duplicate
	/// entries produce duplicate icons.
	/// </summary>
	[System.Serializable]
	public class OptionsLanguageInfo
	{
		public NGUITexture icon;
		public string locale;
		public SystemLanguage language;
	}
	
	// constants
	/// <summary>
	/// Property defines the tween group on the language icons when the language is unselected.
	/// </summary>
	private static readonly int TG_LANGUAGE_UNSELECTED = 1;
	
	/// <summary>
	/// Property defines the tween group on the language icons when the language is selected.
	/// </summary>
	private static readonly int TG_LANGUAGE_SELECTED = 2;

	/// <summary>
	/// Property defines the tween group for the toggle off feedback
	/// </summary>
	private static readonly int TG_TOGGLE_OFF = 1;

	/// <summary>
	/// Property defines the tween group for the toggle on feedback
	/// </summary>
	private static readonly int TG_TOGGLE_ON = 2;
	    
	// variables
	/// <summary>
	/// Property contains the slider used for the sound volume.
	/// </summary>
	public UISprite m_soundSlider;

	/// <summary>
	/// Property contains the slider used for the music volume.
	/// </summary>
	public UISprite m_musicSlider;
	
	/// <summary>
	/// The NGUITexture[] contains the 2 sound textures that are used in
	/// the moment. When the sound is muted, the mute icon is visible.
	/// </summary>
	public NGUITexture[] m_soundIcons = new NGUITexture[2];

	/// <summary>
	/// The NGUITexture[] contains the 2 music textures that are used in
	/// the moment. When the music is muted, the mute icon is visible.
	/// </summary>
	public NGUITexture[] m_musicIcons = new NGUITexture[2];

	/// <summary>
	/// Sound to use when sound volume slider is dropped.
	/// </summary>
	public GlobalSoundGroup m_testSound = new GlobalSoundGroup();

	/// <summary>
	/// Property contains the UI button used to toggle the sound.
	/// </summary>
	public UIButton m_soundButton;

	/// <summary>
	/// Property contains the UI button used to toggle the music.
	/// </summary>
	public UIButton m_musicButton;
	
	/// <summary>
	/// Property contains the UI button used to access help.
	/// </summary>
	public UIButton m_helpButton;

	/// <summary>
	/// Property contains the UI button used to view the intro cinematic
	/// </summary>
	public UIButton m_introButton;

	/// <summary>
	/// Property contains the UI button used to view the credits.
	/// </summary>
	public UIButton m_creditsButton;
	
	/// <summary>
	/// The Init home-button removal looks up "button_home" by name, not this field.
	/// </summary>
	public UIButton m_homeButton;

	/// <summary>
	/// Property contains the UI button used to close this window.
	/// </summary>
	public UIButton m_closeButton;

	/// <summary>
	/// Button used to view legal and privacy context.
	/// </summary>
	public UIButton m_privacyButton;
	
	/// <summary>
	/// UILabel that is used to show the version of the game.
	/// </summary>
	public UILabel m_gameVersionLabel;

	/// <summary>
	/// List containing information related to all languages.
	/// </summary>
	public System.Collections.Generic.List<OptionsLanguageInfo> m_languageList = new System.Collections.Generic.List<OptionsLanguageInfo>();
	
	/// <summary>
	/// Root of the options window where language icons are parented.
	/// </summary>
	public UIGrid m_languageGrid;

	/// <summary>
	/// The GameObject that represents the push notifications toggle and its states
	/// </summary>
	public GameObject m_pushNotificationsRoot;
	/// <summary>
	/// Horizontal distance, in the units of the NGUI drag delta, that a drag must add up to before
	/// it switches push notifications.
	/// </summary>
	public float m_toggleDragThreshold = 20.0f;

	// Localized strings
	public LocalizationText m_optionsTitle;
	public LocalizationText m_languageTitle;
	public LocalizationText m_pushNotificationsTitle;
	public LocalizationText m_facebookConnectText;
	public LocalizationText m_creditsText;
	public LocalizationText m_cinematicText;
	public LocalizationText m_helpText;
	public LocalizationText m_privacyText;
	
	// Prefab for the privacy policy panel
	public UnityEngine.GameObject m_privacyPolicyUI;

	/// <summary>
	/// Property contains the game object used to mark the selected language.
	/// </summary>
	private GameObject m_selectedLanguage = null;
	
	/// <summary>
	/// Property contains a flag indicating whether the users language was changed.
	/// </summary>
	private bool m_localeChanged = false;
	
	/// <summary>
	/// Property containing the static instance of the MainMenuOptionsWindow.
	/// Used in case multiple objects of this type are created.
	/// </summary>
	private static MainMenuOptionsWindow sm_instance = null;
	
	/// <summary>
	/// Property holding the delta amount from dragging the push nofit toggle
	/// </summary>
	private Vector2 m_dragAmount;

	/// <summary>
	/// Property holding whether the push notification toggle has detected a drag on the toggle
	/// </summary>
	private bool m_draggedToggle = false;

    /// <summary>
    /// Fraction of the slider collider width, from its left edge, that maps to a fill of 0. See
    /// GetFill.
    /// </summary>
    public float m_sliderLeftBorder = 0.05f;

    /// <summary>
    /// Fraction of the slider collider width that maps to a fill of 1. It must not equal
    /// m_sliderLeftBorder.
    /// </summary>
    public float m_sliderRightBorder = 0.9f;

	/// <summary>
	/// Initializes this instance of the <see cref="MainMenuOptionsWindow"/> class.
	/// </summary>
	private void Init (bool a_showHomeButton)
	{
		// Sets up listeners, the initial control state and event registrations. It is called once
		// from Open.
		if (!a_showHomeButton)
		{
			// remove home button
			Transform home = gameObject.GetComponentWithName<Transform>("button_home", true);
			
			if (null != home)
			{
				home.gameObject.SetActive(false);
			}
		}
		
		UpdateLanguageText();
		
		// add a UIEventListener for the sound slider
		UIEventListener soundListener = UIEventListener.Get(m_soundSlider.gameObject);
		soundListener.onPress += OnSoundSlider;
		soundListener.onDrag += OnSoundSliderDrag;
		
		// add a UIEventListener for the music slider
		UIEventListener musicListener = UIEventListener.Get(m_musicSlider.gameObject);
		musicListener.onPress += OnMusicSlider;
		musicListener.onDrag += OnMusicSliderDrag;
		
		// update the sliders
		m_soundSlider.fillAmount = MonsterClient.Instance.PlayerDataManager.SoundVolume;
		// Index 0 of the icon arrays is the muted sprite and index 1 the unmuted one. Both entries
		// must be assigned.
		m_musicSlider.fillAmount = MonsterClient.Instance.PlayerDataManager.MusicVolume;
		
		// update the sound button
		m_soundButton.normalSprite = m_soundIcons[MonsterClient.Instance.PlayerDataManager.MuteSound == true ? 0 : 1].spriteName;

		// update the music button
		m_musicButton.normalSprite = m_musicIcons[MonsterClient.Instance.PlayerDataManager.MuteMusic == true ? 0 : 1].spriteName;

		// get the language list
		LocaleManifest.LocaleRegistry localeChoices = AssetFactory.GetLocaleChoices();
		// An icon is marked selected when either its KI code or its .NET code matches the stored
		// preference.
		LocIsoCode localePreference = AssetFactory.GetLocalePreference();
		
		// loop over all languages
		foreach (LocIsoCode localeChoice in localeChoices)
		{
			// add an entry for this language in the grid
			AddLanguageIcon(localeChoice, (localeChoice.KIIsoCode == localePreference.KIIsoCode || localeChoice.DotNetIsoCode == localePreference.DotNetIsoCode));
		}

		// update the grid
		m_languageGrid.Reposition();
		
		// add a UIEventListener for the push toggle
		if( m_pushNotificationsRoot )
		{
			UIEventListener pushListener = UIEventListener.Get( m_pushNotificationsRoot.gameObject );
			pushListener.onPress += OnPushToggle;
			pushListener.onDrag += OnPushDrag;

			// Samples the tweens at their end so the toggle shows the stored setting without
			// animating.
			UIUtils.SampleTweens( m_pushNotificationsRoot, MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled == false ? TG_TOGGLE_OFF : TG_TOGGLE_ON, 1.0f, true );
		}

		// register for events
		MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton );
		// Refreshes the volume and mute controls when player data arrives while the window is
		// open.
		MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_PLAYER_DATA_LOADED, OnPlayerDataLoaded );

		//Assumes that there only one instance of this class
		LinkCSRToggleButton();
		
		// Removed again in OnDestroy.
		KICustomerSupport.Instance.OnError += OnCustomerSupportError;

		if( m_gameVersionLabel )
		{
			m_gameVersionLabel.text = MonsterClientUtility.GetGameVersionText();
		}
		
		// If the user has opted in, show the button to view the policy
		if(m_privacyButton != null)
		{
			bool optedIn = false;
			// Visibility follows the return value of HasOptedIn.
			m_privacyButton.gameObject.SetActive(PrivacyPolicy.HasOptedIn(out optedIn));
		}
	}
	
	/// <summary>
	/// Called when the Android back button is pressed.
	/// </summary>
	public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
	{
		// The back button is ignored while a message box is open, so it does not close the options
		// behind the box.
		if (MessageBox.IsOpen() || LowFundsMessageBox.IsOpen() )
		{
			// do not close
			return;
		}

		OnCloseButton();
	}



	// Use same logic as Init(), only Init sets up the listeners!
	private void OnPlayerDataLoaded(EventParticipant a_participant, Events a_event)
	{
		// update the sliders
		m_soundSlider.fillAmount = MonsterClient.Instance.PlayerDataManager.SoundVolume;
		m_musicSlider.fillAmount = MonsterClient.Instance.PlayerDataManager.MusicVolume;

		// update the sound button
		m_soundButton.normalSprite = m_soundIcons[MonsterClient.Instance.PlayerDataManager.MuteSound == true ? 0 : 1].spriteName;

		// update the music button
		m_musicButton.normalSprite = m_musicIcons[MonsterClient.Instance.PlayerDataManager.MuteMusic == true ? 0 : 1].spriteName;
	}

	/// <summary>
	/// Called when the gameobject is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		// reset instance
		sm_instance = null;
		
		// HasInstance checks keep teardown from going through Instance when the singleton is not
		// present.
		if (KICustomerSupport.HasInstance)
		{
			KICustomerSupport.Instance.OnError -= OnCustomerSupportError;
		}
		
		if ( MonoSingleton<BaseClient>.HasInstance )
		{
			if ( MonsterClient.Instance.ClientEventManager != null )
			{
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_PLAYER_DATA_LOADED, OnPlayerDataLoaded );
			}
			
			if ( MonsterClient.Instance.PlayerDataManager != null )
			{
				// Settings changed in this window are saved when the window is destroyed.
				MonsterClient.Instance.PlayerDataManager.SaveStoredData();
			}
		}
	}
	
	/// <summary>
	/// Called when the close button is pressed.
	/// </summary>
	public void OnCloseButton()
	{
		// reset instance
		sm_instance = null;
		
		// destroy after a delay or reload the menu
		if (m_localeChanged == true)
		{
			// start the appropriate zone
			MonsterClient.Instance.StartZone(string.IsNullOrEmpty(MonoSingleton<BaseClient>.Instance.LoadedLevelName) ? Constants.MAIN_MENU : MonoSingleton<BaseClient>.Instance.LoadedLevelName);
			// After a language change the zone is restarted instead of closing the window, so
			// every screen reloads its text. An empty level name falls back to the main menu.
			return;
		}
		
		// destroy the object after a delay
		UIUtils.DestroyAfter(gameObject);
	}
	
	/// <summary>
	/// Called when the home button is pressed.
	/// </summary>
	public void OnHomeButton()
	{
		// start the main menu zone
		if (null != MonsterClient.Instance.CaveMan && null != MonsterClient.Instance.CaveMan.CaveView)
		{
			// Ends the equipment view before leaving the zone.
			MonsterClient.Instance.CaveMan.CaveView.OnEquipmentViewEnd();
		}

		MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
	}
	
	/// <summary>
	/// Called when the credits button is pressed.
	/// </summary>
	public void OnCreditsButton()
	{
		// start the credits zone
		if (null != MonsterClient.Instance.CaveMan && null != MonsterClient.Instance.CaveMan.CaveView)
		{ 
			// Ends the equipment view before leaving the zone.
			MonsterClient.Instance.CaveMan.CaveView.OnEquipmentViewEnd();
		}

		AudioManager.Instance().Play("UI_OptionsMenu_ButtonClick", 0, 1, null);

		MonsterClient.Instance.StartZone(Constants.CREDITS);
	}
	
	/// <summary>
	/// Called when the opening button is pressed.
	/// </summary>
	public void OnOpeningButton()
	{
		// With patched bundles the intro prefab must be loaded from its bundle first. Otherwise it
		// is created directly from its path.
		if (AssetFactory_Patcher.Instance().Bundles != null)
		{
			StartCoroutine(StartIntroCutscene());
		}
		else
		{
			Cinematic.CreateCinematic("UI/UI_Cutscene_Intro01.prefab");
		}
	}

	public System.Collections.IEnumerator StartIntroCutscene()
	{
		// Buttons are disabled while the bundle loads, so the intro cannot be started twice or the
		// window closed mid-load. They are re-enabled even when no bundle name is found.
		SetButtonsActive(false);
		
		// Bundle lookup uses the path without the "UI/" prefix, while CreateCinematic takes it
		// with the prefix.
		AssetPath assetpath = "UI_Cutscene_Intro01.prefab";
		
		string bundlename = AssetFactory_Patcher.Instance().Bundles.GetBundleName(assetpath);
		
		if (bundlename != null && bundlename != "")
		{
			System.Collections.IEnumerator bundleLoader = AssetFactory_Patcher.Instance().Bundles.LoadBundle(bundlename, true, false);
			// Steps the bundle loader by hand and forwards each yield, so the cinematic is created
			// only after the bundle has finished loading.
			while (bundleLoader.MoveNext())
			{
				yield return bundleLoader.Current;
			}
			
			Cinematic.CreateCinematic("UI/UI_Cutscene_Intro01.prefab");
		}
		
		SetButtonsActive(true);
	}
	
	/// <summary>
	/// Called when the help button is pressed.
	/// </summary>
	public void OnHelpButton()
	{
		KICustomerSupport.Instance.CreateSupportTicket();
	}
	
	private void OnCustomerSupportError()
	{
		ClientConstants clientConstants = MonsterClient.Instance.ClientConstants;
		MessageBox box = MessageBox.OpenOkMessageBox(
		                                clientConstants.m_cannotOpenCSRTicketTitle.Text,
		                                clientConstants.m_cannotOpenCSRTicketText.Text,
		                                null);
	}
	
	public void OnPrivacyPolicyButton()
	{
		PrivacyPolicyWindow.CreateWindow(m_privacyPolicyUI);
	}
	
	private void LinkCSRToggleButton()
	{
		// Assuming there's only one instance of this class,
		// it's okay to do NGUI child lookup here

		UIButton csrButton = gameObject.GetComponentWithName<UIButton>("CSR_BUTTON", true);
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

	/// <summary>
	/// Method used to toggle the sound mute state.
	/// </summary>
	public void ToggleSoundMute()
	{
		// determine mute state
		bool muteValue = !MonsterClient.Instance.PlayerDataManager.MuteSound;
		
		// save setting
		MonsterClient.Instance.PlayerDataManager.MuteSound = muteValue;
		
		// update settings
		MonsterClient.Instance.SetSoundValuesFromSavedData();
		
		// update the sound button
		m_soundButton.normalSprite = m_soundIcons[(muteValue == true ? 0 : 1)].spriteName;
	}

	/// <summary>
	/// Method used to toggle the music mute state.
	/// </summary>
	public void ToggleMusicMute()
	{
		// determine mute state
		bool muteValue = !MonsterClient.Instance.PlayerDataManager.MuteMusic;
		
		// save setting
		MonsterClient.Instance.PlayerDataManager.MuteMusic = muteValue;
		
		// update settings
		MonsterClient.Instance.SetSoundValuesFromSavedData();
		
		// update the music button
		m_musicButton.normalSprite = m_musicIcons[(muteValue == true ? 0 : 1)].spriteName;
	}

	/// <summary>
	/// Called when the user presses the sound slider.
	/// </summary>
	private void OnSoundSlider(GameObject aObject, bool aPressed)
	{
		// check if pressed
		if (aPressed == true)
		{
            float newFill = this.GetFill(m_soundSlider);

			// update the slider
			m_soundSlider.fillAmount = newFill;
			
			// save the value
			MonsterClient.Instance.PlayerDataManager.SoundVolume = newFill;
			
			// update settings
			MonsterClient.Instance.SetSoundValuesFromSavedData();
		}
		else if (MonsterClient.Instance.PlayerDataManager.MuteSound == false)
		{
			// play sound group
			AudioManager.Instance().Play(this.gameObject, m_testSound.m_soundGroup, 0, 1.0f, null);
		}
	}
	
	/// <summary>
	/// Called when the user drags over the sound slider.
	/// </summary>
	private void OnSoundSliderDrag(GameObject aObject, Vector2 aDelta)
	{
		// check if drag is over the slider
		if (this.IsDragOnSlider(m_soundSlider) == true)
		{
			OnSoundSlider(aObject, true);
		}
	}

	/// <summary>
	/// Called when the user presses the music slider.
	/// </summary>
	private void OnMusicSlider(GameObject aObject, bool aPressed)
	{
		// check if pressed
		if (aPressed == true)
		{
			float newFill = this.GetFill(m_musicSlider);

			// update the slider
			m_musicSlider.fillAmount = newFill;
			
			// save the value
            MonsterClient.Instance.PlayerDataManager.MusicVolume = newFill;
			
			// update settings
			MonsterClient.Instance.SetSoundValuesFromSavedData();
		}
	}
	
	/// <summary>
	/// Called when the user drags over the music slider.
	/// </summary>
	private void OnMusicSliderDrag(GameObject aObject, Vector2 aDelta)
	{
		// check if drag is over the slider
        if (this.IsDragOnSlider(m_musicSlider) == true)
		{
			OnMusicSlider(aObject, true);
		}
	}

	/// <summary>
	/// Method used to test of a drag, if any, is over a slider.
	/// </summary>
	private bool IsDragOnSlider(UISprite a_sprite)
	{
		BoxCollider sliderCollider = a_sprite.GetComponent<BoxCollider>();
		return UICamera.lastHit.collider == sliderCollider;
	}
	
	/// <summary>
	/// Method used to get the value of a slider based on a threshold.
	/// </summary>
	private float GetFill(UISprite a_sprite)
	{
		// get the box collider from the slider
		BoxCollider sliderCollider = a_sprite.GetComponent<BoxCollider>();

		// get the last hit of the UI on the slider
		Vector3 hitPoint = UICamera.lastHit.point;

		// test scale
		float newPercent = (hitPoint.x - sliderCollider.bounds.min.x) / (sliderCollider.bounds.max.x - sliderCollider.bounds.min.x);
        // Maps the raw hit fraction so that m_sliderLeftBorder reads as 0 and m_sliderRightBorder
        // as 1, then clamps. With borders 0.05 and 0.9, a hit at 0.5 of the collider gives (0.5 -
        // 0.05) / 0.85 ≈ 0.53. A hit at 0.03 gives 0, and one at 0.95 gives 1. The two borders
        // must differ.
        float fitPercent = Mathf.Clamp01((newPercent - m_sliderLeftBorder) / (m_sliderRightBorder - m_sliderLeftBorder));

		return fitPercent;
	}

	/// <summary>
	/// Adds a language icon given language data.
	/// </summary>
	private void AddLanguageIcon(LocIsoCode a_locale, bool a_selected)
	{
		// search for locale
		foreach (OptionsLanguageInfo info in m_languageList)
		{
			// verify same code
			if (info.locale == a_locale.KIIsoCode)
			{
				// create an icon
				GameObject iconObject = UIUtils.InstantiateFromString("UI/UI_OptionsLanguageIcon");
				
				// set the flag
				NGUITexture.SetSprite(iconObject, "sprite_flag", info.icon);
				
				// register a UIEventListener
				UIEventListener listener = UIEventListener.Get(iconObject);
				// The lambda captures this locale, so each icon reports its own .NET code.
				listener.onPress += (go, pressed) => OnLanguageSelected(go, pressed, a_locale.DotNetIsoCode);
				
				// sample tween
				UIUtils.SampleTweens(iconObject, (a_selected == false ? TG_LANGUAGE_UNSELECTED : TG_LANGUAGE_SELECTED));

				// mark the language if selected
				if (a_selected == true)
				{
					// If no choice matches the preference, no icon is recorded as selected.
					m_selectedLanguage = iconObject;
				}
				
				// add to grid
				UIUtils.SetParentKeepLocalTransform(iconObject.transform, m_languageGrid.transform);
			}
		}
	}
	
	/// <summary>
	/// Called when the user selects a language.
	/// </summary>
	private void OnLanguageSelected(GameObject a_icon, bool a_pressed, string a_dotNetCode)
	{
		// Pressing the language that is already selected does nothing, including no click sound.
		if (a_icon == m_selectedLanguage)
		{
			return;
		}
		
		// The language is applied on press down, not on release.
		if (a_pressed == true)
		{
			// set the language
			// returns true if the preference was actually changed
			// also sets up the text to load
			if (AssetFactory.Instance().SetLocalePreference(a_dotNetCode))
			{
				// stop tweens
				UIUtils.StopTweens(a_icon, TG_LANGUAGE_UNSELECTED, false, true, true, false);
				UIUtils.StopTweens(m_selectedLanguage, TG_LANGUAGE_SELECTED, false, true, true, false);

				// reset tweens
				UIUtils.ReenableTweens(a_icon, TG_LANGUAGE_SELECTED, false, true, true, false);
				UIUtils.ReenableTweens(m_selectedLanguage, TG_LANGUAGE_UNSELECTED, false, true, true, false);
				
				// set the selected language
				m_selectedLanguage = a_icon;
				
				// set flag signaling locale changed
				m_localeChanged = true;
				
				// reload the string sections
				ReloadStringSections();

				// update language text
				UpdateLanguageText();

				// update PlayerDataManager with new language prefs.
				MonsterClient.Instance.PlayerDataManager.SetLanguage( Singleton<KILocale>.Instance().Name );
				// Name and ISO code are read from KILocale after the string sections were reloaded
				// for the new preference.
				MonsterClient.Instance.PlayerDataManager.SetLocale( Singleton<KILocale>.Instance().IsoCode );

				// save to cloud
				MonsterClient.Instance.PlayerDataManager.SaveStoredData();
			}
			
			AudioManager.Instance().Play("UI_OptionsMenu_ButtonClick", 0, 1, null);
		}
	}
	
	/// <summary>
	/// Method used to update all language text objects.
	/// </summary>
	private void UpdateLanguageText()
	{
		UIUtils.SetLabelText(this.gameObject, "label_title", m_optionsTitle.Text);
		UIUtils.SetLabelText(this.gameObject, "label_language", m_languageTitle.Text);
		UIUtils.SetLabelText(this.gameObject, "label_push", m_pushNotificationsTitle.Text);
		UIUtils.SetLabelText(this.gameObject, "label_facebook", m_facebookConnectText.Text);
		UIUtils.SetLabelText(this.gameObject, "label_credits", m_creditsText.Text);
		UIUtils.SetLabelText(this.gameObject,  "label_cinematic", m_cinematicText.Text);
		UIUtils.SetLabelText(this.gameObject, "label_help", m_helpText.Text);
		UIUtils.SetLabelText(this.gameObject, "label_privacy", m_privacyText.Text);
	}

	/// <summary>
	/// Called when the user presses the push notifications toggle.
	/// </summary>
	private void OnPushToggle(GameObject a_object, bool a_pressed)
	{
		// Input is ignored while a toggle animation plays. This also skips the press sound and
		// leaves the drag state as it is.
		if( UIUtils.IsTweenPlaying( m_pushNotificationsRoot, TG_TOGGLE_OFF ) || UIUtils.IsTweenPlaying( m_pushNotificationsRoot, TG_TOGGLE_ON ) )
		{
			return;
		}

		if( a_pressed == false )
		{
			// On release the state flips only if no drag already switched it during this press, so
			// one gesture never toggles twice. The drag state is cleared for the next gesture
			// either way.
			if(m_draggedToggle == false)
			{
				bool newState = !MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled;
				
				// save new setting
				MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled = newState;
			
				// reset tweens
				UIUtils.ReenableTweens( m_pushNotificationsRoot, newState == false ? TG_TOGGLE_OFF : TG_TOGGLE_ON, false );

				AudioManager.Instance().Play("UI_SlideSelector_Slide", 0, 1, null);
			}

			m_dragAmount = Vector2.zero;
			m_draggedToggle = false;
		}

		// Plays on both press and release of the toggle.
		AudioManager.Instance().Play("UI_SlideSelector_Press", 0, 1, null);
	}

	/// <summary>
	/// Called when the user drags on the push notifications toggle
	/// </summary>
	private void OnPushDrag(GameObject a_object, Vector2 a_delta)
	{
		// Only the x component is used. Deltas add up until they pass the threshold: with a
		// threshold of 20, deltas of 8, 7 and 6 give 21 and switch notifications on. After a
		// switch the sum resets, so switching back needs another full threshold in the other
		// direction.
		m_dragAmount = m_dragAmount + a_delta;

		// if we are dragged over the threshold and we are currently toggled off then toggle it on
		if( m_dragAmount.x > m_toggleDragThreshold && MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled == false )
		{
			// save setting
			MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled = true;

			// reset tweens
			UIUtils.ReenableTweens( m_pushNotificationsRoot, TG_TOGGLE_ON, false );

			m_dragAmount = Vector2.zero;
			m_draggedToggle = true;

			AudioManager.Instance().Play("UI_SlideSelector_Slide", 0, 1, null);
		}
		// if we are dragged over the threshold and we are currently toggled on then toggle it off
		else if( m_dragAmount.x < -m_toggleDragThreshold && MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled == true )
		{				
			// save setting
			MonsterClient.Instance.PlayerDataManager.PushNotificationsEnabled = false;
		
			// reset tweens
			UIUtils.ReenableTweens( m_pushNotificationsRoot, TG_TOGGLE_OFF, false );

			m_dragAmount = Vector2.zero;
			m_draggedToggle = true;

			AudioManager.Instance().Play("UI_SlideSelector_Slide", 0, 1, null);
		}
	}

	/// <summary>
	/// Static method used to open this window.
	/// </summary>
	public static MainMenuOptionsWindow Open(bool a_showHomeButton = true)
	{
		// if the options are already open return a reference to the options object
		if (sm_instance != null)
		{
			// Only one window exists at a time. A second Open returns the existing one and ignores
			// a_showHomeButton.
			return sm_instance;
		}
		
		// load the options prefab
		GameObject optionWindow = UIUtils.InstantiateFromString("UI/UI_Options");
		UIUtils.AttachToUICamera(optionWindow.transform);
		
		// The prefab must carry this component, and Init runs once per instance.
		sm_instance = optionWindow.GetComponent<MainMenuOptionsWindow>();
		sm_instance.Init(a_showHomeButton);
			
		return sm_instance;
	}

	/// <summary>
	/// Static method used to determine if this window is open.
	/// </summary>
	public static bool IsOpen()
	{
		return sm_instance != null;
	}
	
	/// <summary>
	/// Sets the active state of all buttons.
	/// </summary>
	public void SetButtonsActive(bool a_enabled)
	{
		// Every button field must be assigned, since each one is dereferenced here.
		m_introButton.enabled = a_enabled;
		m_helpButton.enabled = a_enabled;
		m_creditsButton.enabled = a_enabled;
		m_homeButton.enabled = a_enabled;
		m_closeButton.enabled = a_enabled;
		m_privacyButton.enabled = a_enabled;
	}

	/// <summary>
	/// Method used to release and reload string sections.
	/// </summary>
	public static void ReloadStringSections()
	{
		// get loaded string sections
		string[] stringSections = Singleton<StringTable>.Instance().GetLoadedStrings();
		
		// determine count
		int count = stringSections.Length;
		
		// loop over string sections and release them
		foreach (string section in stringSections)
		{
			// Number of successful releases of this section; zero if it could not be released at
			// all.
			int loadCount = 0;
			
			// ReleaseStringSection returns true while references remain, so this loop counts how
			// many times the section was loaded and leaves it fully released.
			while (Singleton<StringTable>.Instance().ReleaseStringSection(section) == true)
			{
				++loadCount;
			}
			
			// load the string sections
			Singleton<StringTable>.Instance().LoadStringSection(section, ( (a_section, a_loaded) => -- count));
			
			// Each section was released loadCount times above, so it is reloaded the same number
			// of times: once with the callback that decrements count, then loadCount - 1 more
			// times. For example, 3 releases give 1 load with the callback plus 2 plain loads.
			for (int i = 1; i < loadCount; ++i)
			{
				Singleton<StringTable>.Instance().LoadStringSection(section, null);
			}
		}
		
		// wait for count to reach zero
		while (count != 0) { }
	}
}
