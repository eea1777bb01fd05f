using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One entry per star slot, in display order; index 3, when present, is the monster medal slot.
/// </summary>
[System.Serializable]
public class SectorWindowStarsData
{
	public GameObject m_starParent;
	public GameObject m_starRewardParent;
};


/// <summary>
/// Handles showing a level overview window when a sector is selected.
/// Window will display details about the sector, including banked prize gain,
/// # of healing items needed to play, etc.
/// </summary>
public class SectorOverviewWindow : MonoBehaviour
{
	public UILabel 		m_labelSectorNumber;
	public UILabel 		m_labelObjectiveDesc;
	public UILabel 		m_labelDialogText;
	public UILabel 		m_labelDialogSpeaker;
	public UILabel 		m_labelMonsterMedalTitle;
	public UILabel 		m_labelMonsterMedalDesc;
	public UILabel 		m_labelCost;
	public UILabel 		m_labelGenerationAmount;
	public UILabel 		m_labelGenerationTime;
	public UISprite		m_spriteMonsterMedalLock;
	public UISprite 	m_spriteGenerationCurrency;
	public UISprite 	m_spriteGenerationFill;
	public UIGrid 		m_starsGrid;
	public UIGrid		m_starsRewardGrid;
	public Transform	m_harvestPayoutParent;
	public Transform	m_comparisonRoot;

	public List<SectorWindowStarsData> m_sectorStarData = new List<SectorWindowStarsData>();

	public LocalizationText m_monsterMedalHeaderText = new LocalizationText();
	public LocalizationText m_monsterMedalLockedText = new LocalizationText();
	public LocalizationText m_sectorNumberText = new LocalizationText();

	private SectorDataInstance				m_sectorDataInstance;
	private EventDelegate.Callback			m_closeCallback;
	private SectorCurrencyGenerationData	m_currencyGenerationData;
	private bool							m_readyToHarvest;
	private ScoreComparison 				m_comparisonWindow;
	private int 							m_levelCost;

	/// <summary>
	/// Single open window; CreateSectorWindow returns it instead of opening a second one, and
	/// RemoveWindow clears it.
	/// </summary>
	public static SectorOverviewWindow sm_instance;

	/// <summary>
	/// Tween group ids passed to UIUtils tween helpers; earned and unearned stars sample different
	/// groups.
	/// </summary>
	private static readonly int TG_STATIC_EARNED = 3;
	private static readonly int TG_STATIC_UNEARNED = 4;
	/// <summary>
	/// Never assigned, so it holds the default value zero.
	/// </summary>
	private static readonly int TG_HARVEST_PAYOUT_READY;

	public static SectorDataInstance SectorData
	{
		get 
		{
			return (sm_instance != null) ? sm_instance.m_sectorDataInstance : null; 
		}
	}	
	
	/// <summary>
	/// Creates and returns the sector window.
	/// </summary>
	/// <returns>The sector window.</returns>
	/// <param name="a_dataInstance">A data instance.</param>
	/// <param name="a_sectorNumber">A sector number.</param>
	public static SectorOverviewWindow CreateSectorWindow( SectorDataInstance a_dataInstance, int a_sectorNumber, EventDelegate.Callback a_closeCallback )
	{	
		// If we already have a window opened, return that.
		if( sm_instance != null )
		{
			return sm_instance;
		}

		GameObject resource = AssetFactory.Instance().LoadAsset( (AssetPath)"UI/UI_Map/UI_SectorOverviewWindow.prefab" ) as GameObject;

		// The window comes from the pool, so Initialize must reset every piece of state a previous
		// use could have left behind.
		GameObject newWindow = MonsterClient.Instance.PoolManager.RequestObject( resource, null, null, false, true );
		UIUtils.AttachToUICamera( newWindow.transform );
		
		sm_instance = newWindow.GetComponent<SectorOverviewWindow>();
		sm_instance.Initialize( a_dataInstance, a_sectorNumber, a_closeCallback );
		
		return sm_instance;
	}

	public static bool IsOpen()
	{
		return sm_instance != null;
	}

	/// <summary>
	/// Initializes the window and fills in data about the selected sector.
	/// </summary>
	/// <param name="a_dataInstance">A data instance.</param>
	/// <param name="a_sectorNumber">A sector number.</param>
	private void Initialize( SectorDataInstance a_dataInstance, int a_sectorNumber, EventDelegate.Callback a_closeCallback )
	{
		m_sectorDataInstance = a_dataInstance;
		m_closeCallback = a_closeCallback;

		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg( Constants.TOKEN_COUNT, a_sectorNumber );
		// The sector number is substituted for the count token in the localized text.
		m_labelSectorNumber.text = m_sectorNumberText.GetStringWithFormat( madlibBlock );	// "SECTOR 1"

		m_labelObjectiveDesc.text = UIUtils.ConvertNewLineCharacters( a_dataInstance.SectorDataTemp.m_objectiveDescription.Text );

		// Get rid of any new lines at the end of the extended description.
		string dialogueText = a_dataInstance.SectorDataTemp.m_objectiveExtendedDescription.Text;
		// Trim runs after newline conversion so converted trailing line breaks are also removed.
		dialogueText = UIUtils.ConvertNewLineCharacters( dialogueText ).Trim();

		m_labelDialogText.text = dialogueText;
		UIUtils.WrapForPunctuation( m_labelDialogText );

		// The cost depends on whether the sector was completed or attempted before; the same value
		// gates OnPlayButton.
		m_levelCost = a_dataInstance.SharedDataTemp.GetCost( m_sectorDataInstance.SectorNumber, (a_dataInstance.State == SectorState.Completed || a_dataInstance.State == SectorState.Attempted ) );
		m_labelCost.text = m_levelCost.ToString();

		// Find the sector speaker.
		if( MonsterClient.Instance != null && MonsterClient.Instance.DialogManager != null )
		{
			// Looked up by name, so renaming the sprite in the prefab silently leaves the portrait
			// unset.
			UISprite avatar = gameObject.GetComponentWithName<UISprite>( "sprite_dialogue_speaker", true );
			
			DialogSpeaker speaker = MonsterClient.Instance.DialogManager.GetDialogSpeaker( a_dataInstance.SectorDataTemp.m_speakerId );
			if( speaker != null )
			{
				NGUITexture.SetSprite( avatar, speaker.GetPortrait() );
				m_labelDialogSpeaker.text = speaker.m_localizedName.Text;
			}
		}

		// Hides or shows the medal block and the fourth star slot before the text below is filled
		// in.
		SetMonsterMedalEnabled( a_dataInstance.SectorDataTemp.m_hasMonsterMedal );
		string monsterMedalDescText = a_dataInstance.SectorDataTemp.m_monsterMedalDescription.Text;
		if( a_dataInstance.SectorDataTemp.m_hasMonsterMedal )
		{
			m_labelMonsterMedalTitle.text = m_monsterMedalHeaderText.Text;
			// The medal description stays hidden behind the lock text until the sector has three
			// stars.
			if( a_dataInstance.StarCount < 3 )
			{
				m_spriteMonsterMedalLock.enabled = true;
				m_labelMonsterMedalDesc.text = UIUtils.ConvertNewLineCharacters( m_monsterMedalLockedText.Text );
			}
			else
			{
				m_spriteMonsterMedalLock.enabled = false;
				m_labelMonsterMedalDesc.text = UIUtils.ConvertNewLineCharacters( monsterMedalDescText );
			}
		}

		// Runs after SetMonsterMedalEnabled, so the fourth slot is filled even when it has been
		// deactivated.
		FillStars( a_dataInstance.StarCount );
		InitializeCurrencyGeneration();

		if( ScoreComparison.ShouldShowScoreWindow() )
		{
			// Samples the open tween group fully forward so the window sits in its opened layout
			// before the score window is parented to it.
			UIUtils.SampleTweens( this.gameObject, ScoreComparison.TG_OPEN, 1.0f/*forward*/ );
			m_comparisonWindow = ScoreComparison.Open( a_dataInstance );
			UIUtils.SetParentKeepLocalTransform( m_comparisonWindow.transform, m_comparisonRoot );
		}
	}

	/// <summary>
	/// Closes the window.
	/// </summary>
	public void RemoveWindow()
	{
		// Cleared first so IsOpen and SectorData report closed while the close callback runs.
		sm_instance = null;

		// When harvest payout is ready we need to mark the banked state on the star.
		// Tweening is disabled for the payout while it's waiting to be harvested.
		if( m_harvestPayoutParent != null && m_readyToHarvest == true )
		{
			// Snaps the payout to the ready state so the pooled object does not keep the looping
			// ready tweens.
			UIUtils.SampleTweens( m_harvestPayoutParent.gameObject, TG_HARVEST_PAYOUT_READY, 0 );
		}

		if( m_closeCallback != null )
		{
			m_closeCallback();
		}

		if( MonsterClient.Instance != null && MonsterClient.Instance.PoolManager != null )
		{
			PoolManager pool = MonsterClient.Instance.PoolManager;
			// Close the scoring window up here so other scores don't have to
			// manage open/closed state or handle this side effect.
			if ( m_comparisonWindow )
			{
				// Closed here so the score window never outlives this one.
				m_comparisonWindow.Close();
				m_comparisonWindow = null;
			}
			// Returned to the pool rather than destroyed; if the pool is missing the object stays
			// in the scene.
			pool.ReturnObject( gameObject );
		}
	}


	/// <summary>
	/// Fills in the star image for the appropriate number of stars.
	/// Window will always display the max # of stars, so we need
	/// to show an "empty" star image if the sector wasn't fully completed.
	/// </summary>
	/// <param name="a_stars">A stars.</param>
	private void FillStars( int a_stars )
	{
		// Star slots take rewards in order: one, two and three stars, then the medal bonus for
		// every further slot.
		LevelScoringData scoringData = m_sectorDataInstance.SectorDataTemp.m_scoringData;

		int bonusReward = 0;
		for( int i = 0; i < m_sectorStarData.Count; i++ )
		{

			SectorWindowStarsData starData = m_sectorStarData[i];

			// Update reward values
			if( i == 0 )
			{
				bonusReward = scoringData.m_oneStarBonusReward;
			}
			else if( i == 1 )
			{
				bonusReward = scoringData.m_twoStarBonusReward;
			}
			else if( i == 2 )
			{
				bonusReward = scoringData.m_threeStarBonusReward;
			}
			else
			{
				bonusReward = scoringData.m_monsterMedalBonus;
			}

			// Show reward under star
			UIUtils.SetLabelText( starData.m_starRewardParent, "txt_amt", "x" + bonusReward );

			int starTweenState;
			int rewardTweenState;

			// Slots below the star count show as earned; for example two stars mark slots 0 and 1
			// earned and the rest unearned.
			if( i < a_stars )
			{
				starTweenState = TG_STATIC_EARNED;
				rewardTweenState = TG_STATIC_EARNED;
			}
			else
			{
				starTweenState = TG_STATIC_UNEARNED;
				rewardTweenState = TG_STATIC_UNEARNED;
			}
			UIUtils.ReenableTweens( starData.m_starParent, starTweenState, false, true );
			UIUtils.ReenableTweens( starData.m_starRewardParent, rewardTweenState, false, true );
		}

		// Grids are repositioned after all slot states are set, so hidden slots do not leave gaps.
		if( m_starsRewardGrid != null )
		{
			m_starsRewardGrid.Reposition();
		}
		if( m_starsGrid != null )
		{
			m_starsGrid.Reposition();
		}
	}

	/// <summary>
	/// Since monster medals are locked only for special levels, we want to be able to
	/// turn them on/off. we currently just move them around instead.
	/// </summary>
	/// <param name="a_enabled">If set to <c>true</c> a_enabled.</param>
	private void SetMonsterMedalEnabled( bool a_enabled )
	{
		// find our monster medal
		Transform monsterMedalParent = gameObject.GetComponentWithName<Transform>( "MonsterMedal", true );

		// Get the star data to retreive the monster medal star object
		SectorWindowStarsData monsterMedalStarData = ( m_sectorStarData == null || m_sectorStarData.Count < 4 ) ? null : m_sectorStarData[3];


		// Find the main background
		TweenHeight mainBackGZround = gameObject.GetComponentWithName<TweenHeight>( "sprite_main_background", true );

		if( monsterMedalParent != null )
		{
			monsterMedalParent.gameObject.SetActive( a_enabled );
		}

		if( monsterMedalStarData != null )
		{
			monsterMedalStarData.m_starParent.SetActive( a_enabled );
			monsterMedalStarData.m_starRewardParent.SetActive( a_enabled );
		}

		if( mainBackGZround != null )
		{
			// The background height tween plays in reverse to make room for the medal and forward
			// to shrink without it.
			if( a_enabled == true )
			{
				// play reverse
				mainBackGZround.PlayReverse();
			}
			else
			{
				// play forward
				mainBackGZround.PlayForward();
			}
		}
	}

	/// <summary>
	/// Sets up the currency generation section of the UI.
	/// </summary>
	private void InitializeCurrencyGeneration()
	{
		// Currency is only generated for a completed sector with at least one star; stored
		// generation data for a replayed sector is ignored.
		if( m_sectorDataInstance.State != SectorState.Completed || m_sectorDataInstance.StarCount == 0 )
		{
			// If we haven't completed the level then we shouldn't be able to generate currency.
			// So turn off the UI and leave early.
			// It's possible the user retains currency generation data for a level they didn't complete.
			// This can happen when they replay a level and get less stars.
			m_harvestPayoutParent.gameObject.SetActive( false );
			return;
		}
		else
		{
			m_harvestPayoutParent.gameObject.SetActive( true );
		}


		// We need to know if it's ready to harvest.
		m_readyToHarvest = false;

		// We want to start with a clear UI state.
		m_spriteGenerationFill.fillAmount = 0;

		// Null means this sector has no payout; the section stays visible with an empty fill.
		m_currencyGenerationData = m_sectorDataInstance.SharedDataTemp.GetCurrencyGenerationData( m_sectorDataInstance );
		if( m_currencyGenerationData == null )
		{
			return;
		}

		PlayerDataManager.ResourceType currencyType = m_currencyGenerationData.GetResourceType();

		NGUITexture.SetSprite( m_spriteGenerationCurrency, MonsterClientUtility.GetCurrencyIcon( currencyType ) );
		// The payout depends on the current star count.
		m_labelGenerationAmount.text = "x" + m_currencyGenerationData.GetCurrencyPayout( m_sectorDataInstance.StarCount );

		// turn on timer and harvest icons
		UISprite[] spriteComponents = m_harvestPayoutParent.GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in spriteComponents)
		{
			if (sprite.name == "sprite_timer")
			{
				sprite.enabled = true;
			}
			if (sprite.name == "sprite_wand1" || sprite.name == "sprite_wand2")
			{
				sprite.enabled = true;
				TweenRotation spriteTween = sprite.gameObject.GetComponent<TweenRotation>();
				if (spriteTween != null)
				{
					spriteTween.enabled = true;
				}
			}
		}
		
		// Actually pack will calculate its own time remaining, but we're setting this here for good practice.		
		UpdateCurrencyGenerationTime();
	}

	/// <summary>
	/// This fills in the currency generation time for the given level if we have data calculated for it.
	/// NOTE: This should only be called if we actually have generation data. The expectation is that we will
	///       have a PersistentUseTimer.
	/// </summary>
	private void UpdateCurrencyGenerationTime()
	{
		if( m_currencyGenerationData == null || m_sectorDataInstance == null )
		{
			return;
		}

		// Once ready, the timer is no longer polled each frame, and the ready tweens are set up
		// once.
		if( m_readyToHarvest == false )
		{
			PersistentUseTimer generationTimer = m_sectorDataInstance.GetGenerationTimer();
			if( generationTimer != null )
			{
				bool isDone = generationTimer.IsDone();
				if( isDone )
				{
					// Once the time is up, we do not reset this counter, since the harvest flow kicks back in.
					//		The timer is recalculated when a new attempt is made.
					m_readyToHarvest = true;
					
					// enable harvest steady tweens
					UIUtils.ReenableTweens( m_harvestPayoutParent.gameObject, TG_HARVEST_PAYOUT_READY, false, true );
					
					// disable fill tweens
					UISprite[] spriteComponents = m_harvestPayoutParent.GetComponentsInChildren<UISprite>();
					foreach (UISprite sprite in spriteComponents)
					{
						if (sprite.name == "sprite_timer" || 
						    sprite.name == "sprite_wand1" || 
						    sprite.name == "sprite_wand2")
						{
							sprite.enabled = false;
						}
					}
				}

				// When done the time label is cleared and the fill shows the timer's completed
				// fraction.
				m_labelGenerationTime.text = ( isDone == false ) ? UIUtils.FormatTime( generationTimer.GetSecondsRemaining(), generationTimer.GetDuration() ) : string.Empty;
				m_spriteGenerationFill.fillAmount = generationTimer.GetPercentDone();
			}
		}
	}


	void Update()
	{
		UpdateCurrencyGenerationTime();
	}


	/// <summary>
	/// Aka, close window.
	/// </summary>
	public void OnScreenBackgroundClicked()
	{
		RemoveWindow();
	}

	/// <summary>
	/// Gets called when user clicks the Play Button for the level.
	/// Attempts to load the sector for the selected star.
	/// If loading is fails, it pops up a message saying so.
	/// </summary>
	public void OnPlayButton()
	{
		if( m_sectorDataInstance == null )
		{
			return;
		}

		if( m_sectorDataInstance.SectorDataTemp == null )
		{
			return;
		}

		if( BaseClient.HasInstance == false )
		{
			return;
		}

		// Prevent them from starting this level if they don't have enough healing items.
		if( MonsterClient.Instance.PlayerDataManager.HealingCharges < m_levelCost )
		{
			if( MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null )
			{
				RefillEnergyWindow.Open();
			}
			return;
		}

		// If we need to patch to play the level, try to do so
		if( SceneLoader.IsPatchingNeededForScene( m_sectorDataInstance.SectorDataTemp.m_sceneName ) )
		{
			MessageBox.OpenYesNoMessageBox(
					MonsterClient.Instance.ClientConstants.m_patchingNeededMsgTitle.Text,
					MonsterClient.Instance.ClientConstants.m_patchingNeededMsgBody.Text,
					false,
					()=>{ SceneLoader.LoadPatchingScene( Constants.MAIN_MENU,
							m_sectorDataInstance.SectorDataTemp.m_sceneName ); },
				    null, null, null );

			return;
		}

		// The window is removed before the zone starts so its close callback and pooling run
		// first.
		RemoveWindow();
		MonsterClient.Instance.StartZone( m_sectorDataInstance.SectorDataTemp.m_sceneName );
	}
}
