/*
 * Runs the victory screen after a level. SetStars sets up stars, star rewards, the monster medal,
 * the crate and the resource window, then uses Invoke to start ShowRewards. After that, tween-end
 * callbacks drive the steps in turn: ShowRewards, OnRewardsComplete, OnMedalUnlockedComplete, then
 * either the crate button (whose click runs ShowPrizes) or ShowUnlocks, then FadeInContinueButton
 * and EnableContinueButton. AddPrize fills numbered slots under m_prizeRoot, so it only works
 * after SetStars has set that root. m_atomiumCount is a running total: each reward callback gets
 * the total from before its own amount, so the resource window counts up from the right start.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

public class VictoryWindow : MonoBehaviour {

	public LocalizationText m_replayPromptTitle;
	public LocalizationText m_replayPromptMessage;
	public LocalizationText m_monsterMedalUnlockText;
	public LocalizationText m_monsterMedalFailText;
	public LocalizationText m_totalScoreText;
	public LocalizationText m_replayMonsterMedal;
	public LocalizationText m_retryText;

	public List<ScoreSpecificData> m_scoreData = new List<ScoreSpecificData>();

	public float m_continueButtonDelay = 0.5f;
	/// <summary>
	/// Indexed by the star count clamped to 0..2, so three stars use the same entry as two.
	/// m_medalDelayPerStars is used the same way when the medal section is shown.
	/// </summary>
	public float[] m_rewardDelayPerStars = new float[ 3 ];
	public float[] m_medalDelayPerStars = new float[ 3 ];
	public float m_prizeDelay = 0.4f;

	public GameObject m_resourceRoot;
	public GameObject m_comparisonRoot;
	
	private Transform m_prizeRoot;
	private EventDelegate.Callback m_continueCallback;

	private int m_actualNumStars;
	/// <summary>
	/// Clamped to 0..4. SetStars and OnRewardsComplete treat 4 as its own case: no medal reward
	/// callback is set, and the static medal tween group plays instead.
	/// </summary>
	private int m_lastStars;
	private bool m_showMonsterMedal;
	private bool m_wonMonsterMedal;
	private bool m_hasMonsterMedal;
	private int m_retryCost;

	/// <summary>
	/// Slots are named transform_prize1 and up, so this starts at 1. After the AddPrize calls it is
	/// one past the last filled slot, and a value above 1 means at least one prize was added.
	/// </summary>
	private int m_prizeIndex = 1;
	private int m_atomiumCount;
	private List<GiftManager.GiftRewardData> m_prizes = new List< GiftManager.GiftRewardData >();

	private ResourceWindow m_resourceWindow;

	// Group ids for tweens
	private static readonly int num_stars = 3;
	private static readonly int monster_medal_group = 1;
	private static readonly int monster_medal_failed_group = 5;
	private static readonly int monster_medal_reward_group = 6;
	private static readonly int monster_medal_reward_static_group = 7;
	private static readonly int monster_medal_unlocked_group = 20;
	private static readonly int monster_medal_transition_group = 50;
	private static readonly int crate_group = 3;
	private static readonly int prize_group = 4;
	private static readonly int continue_buttons_group = 30;
	private static readonly int partial_star_group = 9;
	private static readonly int star_group_root = 10;
	private static readonly int star_prize_group_root = 13;
	private static readonly int creeplings_full_group = 41;

	public static VictoryWindow Instance
	{
		get;
		private set;
	}

	public void SetScore( int score ) {
		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg(Constants.TOKEN_COUNT, score);
		UIUtils.SetLabelText(this.gameObject, "txt_score", m_totalScoreText.GetStringWithFormat(madlibBlock));

		// Check to open score comparison
		if ( MonsterClient.Instance.GameManager != null && 
			 MonsterClient.Instance.GameManager.SectorData != null &&
			 ScoreComparison.ShouldShowScoreWindow()) {
			UIUtils.ReenableTweens(gameObject, ScoreComparison.TG_OPEN, false, true, true, false);
			SectorDataInstance sectorData = MonsterClient.Instance.GameManager.SectorData;
			ScoreComparison window = ScoreComparison.Open( sectorData, true, score );
			UIUtils.SetParentKeepLocalTransform(window.transform, m_comparisonRoot.transform);
		}
	}

	/// <summary>
	/// starRewards holds one amount per star at indexes 0..2 and the medal amount at index 3, which
	/// is read only when the medal section is shown. Example: atomium 100, rewards {10,20,30},
	/// lastStars 0, numStars 2. The star 1 callback adds 10 from 100, the star 2 callback adds 20
	/// from 110, and m_atomiumCount ends at 130.
	/// </summary>
	public void SetStars( int numStars, float partialStar, bool sectorHasMedal, bool wonMonsterMedal, int lastStars, string monsterMedalChallenge, int[] starRewards) {

		m_atomiumCount = MonsterClient.Instance.PlayerDataManager.GetResourceCount(PlayerDataManager.ResourceType.RESOURCE_BASIC);
		m_actualNumStars = Mathf.Clamp( numStars, 0, num_stars );
		m_lastStars = Mathf.Clamp( lastStars, 0, num_stars + 1);
		// The medal section appears only if the player already had at least three stars before
		// this play and the sector has a medal.
		m_showMonsterMedal = (m_lastStars >= 3) ? sectorHasMedal : false;
		m_wonMonsterMedal = wonMonsterMedal;
		m_hasMonsterMedal = sectorHasMedal;

		// Monster medal text
		if( m_showMonsterMedal ) {
			Transform monsterMedalItem = gameObject.GetComponentWithName<Transform>("item_prize_anim_trophy", false);
			UIUtils.SetLabelText(monsterMedalItem.gameObject, "txt_amt", "x" + starRewards[3]);
			
			// A lastStars of 4 skips the reward, so the medal amount is not counted a second time.
			if( wonMonsterMedal && m_lastStars < 4) {
				Transform check = monsterMedalItem.gameObject.GetComponentWithName<Transform>("check", false);
				// Copied into locals so the callback keeps these values after m_atomiumCount grows
				// later.
				int start = m_atomiumCount;
				int amount = starRewards[3];

				UIUtils.SetLastTweenCallback(check.gameObject, monster_medal_reward_group,delegate() {
					m_resourceWindow.AddAtomium(amount, start);
				});

				m_atomiumCount += starRewards[3];
			}

			int tweenGroup = wonMonsterMedal ? monster_medal_group : monster_medal_failed_group;
			UIUtils.SetLastTweenCallback( gameObject, tweenGroup, OnRewardsComplete );
		}

		// Star rewards text 
		// Stars that were already earned don't show/play animations
		for (int i = 0; i < num_stars; ++i) {
			Transform starRewardItem = gameObject.GetComponentWithName<Transform> ("item_prize_anim_" + (i + 1), false);
			// Stars that were already earned show an empty amount, because their reward was paid
			// on an earlier play.
			UIUtils.SetLabelText(starRewardItem.gameObject, "txt_amt", i >= m_lastStars ? "x" + starRewards[i] : string.Empty);
			
			Transform check = starRewardItem.gameObject.GetComponentWithName<Transform>("check", false);
			// Three cases: an old star only replays group 0 on its check mark; a new star gets a
			// payout callback on its check's tween group; a star beyond numStars gets no reward.
			if(i < m_lastStars) {
				if(check) {
					UIUtils.ReenableTweens(check.gameObject, 0, false, true, true, false);
				}
			} else if(i < m_actualNumStars ) {
				int start = m_atomiumCount;
				int amount = starRewards[ i ];
				
				UIUtils.SetLastTweenCallback(check.gameObject, star_prize_group_root + i, delegate() {
					m_resourceWindow.AddAtomium(amount, start);
				});

				m_atomiumCount += starRewards[i];
			}

			// Star stuff
			Transform star = gameObject.GetComponentWithName<Transform>("star_anim_" + (i + 1), false);
			// The partial star sits in the first unearned slot, so with three full stars the loop
			// never reaches it. Example: partialStar 0.25 fills a quarter of the star in a quarter
			// of the tween's time.
			if( i == m_actualNumStars && partialStar > 0 ) {
				UITweenFill incompleteTween = star.gameObject.GetComponentWithName<UITweenFill>("sprite_star_incomplete", true);
				incompleteTween.gameObject.SetActive(true);
				incompleteTween.to = partialStar;
				incompleteTween.duration *= partialStar;
				UIUtils.ReenableTweens( star.gameObject, partial_star_group, false, true, true, false);
			} else if( i >= m_actualNumStars ) {
	
				UIUtils.SetGameObjectActive(star.gameObject, "star", false);
			}
		}

		for (int i = 0; i < m_actualNumStars; ++i) {
			UIUtils.ReenableTweens( gameObject, star_group_root + i, false, true, true, false);
		}

		// Call show rewards based on number of stars
		if( m_showMonsterMedal ) {
			// Delay before the reward rows start, picked from the star count clamped to 0..2.
			Invoke( "ShowRewards", m_medalDelayPerStars[ Mathf.Clamp( m_actualNumStars, 0, 2 ) ] ); 
		} else {
			Invoke( "ShowRewards", m_rewardDelayPerStars[ Mathf.Clamp( m_actualNumStars, 0, 2 ) ] );
		}

		// Crate button
		if( m_scoreData.Count > 0 ) {
			// Uses the star count as the index but caps it at the last entry. With 3 stars and
			// only 2 entries, entry 1 is used.
			ScoreSpecificData data = m_scoreData[ Mathf.Min( Mathf.Clamp( m_actualNumStars, 0, 3 ), m_scoreData.Count - 1) ];
			UIButton crateSprite = gameObject.GetComponentWithName<UIButton>("sprite_crate", true);
			if( crateSprite ) {
				crateSprite.normalSprite = data.crateIcon.spriteName;
			}
		}

		// Prize slots come from the child named prize0 to prize3, chosen by the earned star count.
		m_prizeRoot = gameObject.GetComponentWithName<Transform>("prize" + m_actualNumStars.ToString(), false);

		MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
		GameObject resourceObject = UIUtils.InstantiateFromString("UI/UI_ResourceWindow", false);
		UIUtils.SetParentKeepLocalTransform(resourceObject.transform, m_resourceRoot.transform);
		m_resourceWindow = resourceObject.GetComponent<ResourceWindow>();
		// The resource window only changes through the AddAtomium and energy calls made here.
		m_resourceWindow.m_ignoreUpdates = true;

		// Set monster medal text
		UIUtils.SetLabelText( gameObject, "label_unlock", m_monsterMedalUnlockText.Text );
		UIUtils.SetLabelText( gameObject, "label_lose", m_monsterMedalFailText.Text );
		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg(Constants.TOKEN_MEDAL_CHALLENGE, monsterMedalChallenge);
		UIUtils.SetLabelText( gameObject, "label_challenge", m_replayMonsterMedal.GetStringWithFormat( madlibBlock ) );

		// Set replay cost
		if( MonsterClient.Instance.GameManager != null ) {
			SectorDataInstance sectorData = MonsterClient.Instance.GameManager.SectorData;
			m_retryCost = sectorData.SharedDataTemp.GetCost( sectorData.SectorNumber, true );
			UIUtils.SetLabelText(gameObject, "label_cost", m_retryCost.ToString() );
		} 

		// Set restart text
		UIUtils.SetLabelText( gameObject, "label_retry", m_retryText.Text );

		// Hide if not unlocked
		HealingSlotEquipmentBehavior healingSlot = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>(); 
		EquipmentDataInstance healerData = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance( healingSlot );
		// If the healer is locked, the cost display is hidden and the retry cost is set to 0, so
		// OnRestartButton always goes straight to the confirm prompt.
		if( !healerData.Unlocked ) {
			m_resourceWindow.OnPreviewModeDone( null, Events.EVENT_ON_PREVIEW_MODE_DONE );
			UIUtils.SetGameObjectActive(gameObject, "Cost", false);
			m_retryCost = 0;
		}
	}
	
	public void SetContinueCallback( EventDelegate.Callback callback ) {
		m_continueCallback = callback;
	}
	
	/// <summary>
	/// Keeps the charge timer ticking every frame while the window is open.
	/// </summary>
	private void Update() {
		MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
	}

	// Called from OnCrateButton( Unity Editor )
	public void OnCrateButton() {
		// Disable the button here so we don't click the next button
		UIButton crateButton = gameObject.GetComponentWithName<UIButton>("sprite_crate", false);
		// Turned off so a second click cannot reach the button that appears in its place.
		crateButton.enabled = false;

		AudioManager.Instance().Play( "UI_Victory_ClickCrate", 0 );
		UIUtils.ReenableTweens( gameObject, prize_group, false, true, true, true );
		StartCoroutine( "ShowPrizes" );
	}

	/// <summary>
	/// Reveals the slots filled by AddPrize (1 to m_prizeIndex-1) one at a time, m_prizeDelay
	/// seconds apart, then moves on to unlock windows.
	/// </summary>
	private IEnumerator ShowPrizes() {
		UIUtils.StopTweens( m_prizeRoot.gameObject, prize_group, false, true, true, true );
		for( int i = 1; i < m_prizeIndex; ++i ) {
			Transform prizeChild = m_prizeRoot.gameObject.GetComponentWithName<Transform>("transform_prize" + i.ToString(), true);
			prizeChild.gameObject.SetActive( true );
			AudioManager.Instance().Play( "UI_Victory_PrizeAppear", 0 );
			UIUtils.ReenableTweens( prizeChild.gameObject, prize_group, false, true, true, true ); 
			UIUtils.ReenableTweens( prizeChild.gameObject, creeplings_full_group, false, true, true, false );
			yield return new WaitForSeconds( m_prizeDelay );
		}

		ShowUnlocks();
	}

	private void ShowUnlocks() {
		List<GiftManager.GiftRewardData> unlockedItems = new List<GiftManager.GiftRewardData>();
		// Combines this window's prizes with the level pieces stored in BlueprintAddedWindow and
		// empties that static list so they are not shown again. The continue button fades in once
		// those windows are done.
		unlockedItems.AddRange(m_prizes);
		unlockedItems.AddRange(BlueprintAddedWindow.m_levelPieces);
		BlueprintAddedWindow.m_levelPieces.Clear();

		BlueprintAddedWindow.OpenMultiple ( unlockedItems, new EventDelegate.Callback( FadeInContinueButton ) );
	}

	// Called from OnContinueButton( Unity Editor )
	public void OnContinueButton() {
		if(m_continueCallback != null) {
			m_continueCallback();
		}

		if(Social.Active != null) {
			KIWrapSocial kiSocial = Social.Active as KIWrapSocial;
			kiSocial.ClearImages();
		}

		// Cleared before destroying so IsOpen reports false at once.
		Instance = null;
		Destroy( this.gameObject );
	}

	public void OnRestartButton() {
		// A positive retry cost above the player's healing charges opens the refill window; any
		// other case asks for confirmation before restarting.
		if( m_retryCost > 0 && m_retryCost > MonsterClient.Instance.PlayerDataManager.HealingCharges ) {
			if( MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null ) {
				RefillEnergyWindow.Open();
			}
		} else {
			MessageBox.OpenYesNoMessageBox(m_replayPromptTitle.Text, m_replayPromptMessage.Text, true, new EventDelegate.Callback(OnRestartConfirm), null, null, null);
		}
	}

	public void OnRestartConfirm() {
		MonsterClient.Instance.MonsterActorView.OnEndLevelButton(false, true);
	}

	public void AddPrize( GiftManager.GiftRewardData prize ) {
		// Each prize goes into the next free slot, which stays hidden until ShowPrizes turns it
		// on.
		Transform prizeGroup = m_prizeRoot.gameObject.GetComponentWithName<Transform>( "transform_prize" + m_prizeIndex, false);

		UIUtils.SetParentKeepLocalTransform( prize.UIElement.transform, prizeGroup);

		m_prizeIndex++;

		if ( prize.GiftType == GiftManager.GiftType.Atomium ) {
			int amount = prize.CurrencyAmount;
			int start = m_atomiumCount;

			// Atomium is added when the prize's tween ends, counting up from the running total as
			// it was before this prize.
			UIUtils.SetLastTweenCallback( prize.UIElement, prize_group, delegate() {
				m_resourceWindow.AddAtomium( amount, start );
			});

			m_atomiumCount += prize.CurrencyAmount;
		} 

		if ( prize.GiftType == GiftManager.GiftType.HealingCharge ) {
			// Energy is held back in the resource window and released when the prize's tween
			// finishes.
			m_resourceWindow.AddDelayedEnergy( prize.HealingCharges );

			UIUtils.SetLastTweenCallback( prize.UIElement, prize_group, delegate() {
				m_resourceWindow.ReleaseDelayedEnergy( prize.HealingCharges );
			}
			);	
		}

		prizeGroup.gameObject.SetActive( false );
		m_prizes.Add( prize );
	}

	private void ShowRewards() {
		// Only stars earned this play have reward rows to animate. Every new row's delays are
		// shifted by the smallest delay in the first new row, so that row starts at once. Example:
		// lastStars 1, groups 14 and 15 with delays 1.0 and 1.5 become 0 and 0.5. This changes the
		// tweens' stored delays.
		if( m_lastStars < m_actualNumStars ) {
			// Row alignment code -- shift the reward rows so the first new row starts right away
			float minRewardDelay = GetMinRewardDelay( star_prize_group_root + m_lastStars);
			for ( int i = m_lastStars; i < m_actualNumStars; ++i ) {
				foreach(UITweener tween in GetComponentsInChildren<UITweener>()) {
					if(tween.tweenGroup == star_prize_group_root + i) {
						tween.delay -= minRewardDelay;
					}
				}
				UIUtils.ReenableTweens( gameObject, star_prize_group_root + i, false, true, true, false );
			}
			
			// The end of the last new row's tweens starts the next step.
			UIUtils.SetLastTweenCallback( gameObject, star_prize_group_root + (m_actualNumStars-1), OnRewardsComplete );
		} else {
			OnRewardsComplete();
		}
	}

	private void OnRewardsComplete() {
		// When the medal section is shown and the medal was won, the looping star tweens stop and
		// the medal reward plays. When it was lost, the unlocked group plays on the star rewards.
		// Either way, the next step runs when the contents group ends.
		if( m_showMonsterMedal ) {
			if( m_wonMonsterMedal ) {
				for (int i = 0; i < num_stars; ++i) {
					UIUtils.StopTweens( gameObject, star_group_root + i, false, true, true, false);
				}

				Transform medalTransform = gameObject.GetComponentWithName< Transform >("MonsterMedal", false);
				if( medalTransform != null ) {
					UIUtils.ReenableTweens( medalTransform.gameObject, ( m_lastStars == 4 ) ? monster_medal_reward_static_group : monster_medal_reward_group, false, true, true, false);
				}
				UIUtils.ReenableTweens( gameObject, monster_medal_transition_group, false, true, true, false);
			} else {
				Transform starRewards = gameObject.GetComponentWithName< Transform >("StarRewards", false);
				UIUtils.ReenableTweens( starRewards.gameObject, monster_medal_unlocked_group, false, true, true, false);
			}

			int tweenGroup = m_wonMonsterMedal ? monster_medal_group : monster_medal_failed_group;
			Transform contents = gameObject.GetComponentWithName<Transform>("contents", false);
			if (contents != null)
			{
				UIUtils.SetLastTweenCallback(contents.gameObject, tweenGroup, OnMedalUnlockedComplete);
				UIUtils.ReenableTweens(contents.gameObject, tweenGroup, false, true, true, false);
			}
		} else {
			// If they just unlocked the medal challenge show the text now
			if(m_hasMonsterMedal && m_actualNumStars == 3 && m_lastStars < 3) {
				UIUtils.SetLastTweenCallback(gameObject, monster_medal_unlocked_group, OnMedalUnlockedComplete);
				UIUtils.ReenableTweens(gameObject, monster_medal_unlocked_group, false, true, true, true);
			} else {
				OnMedalUnlockedComplete();
			}
		}
	}

	private void OnMedalUnlockedComplete() {
		// The crate appears only when at least one prize was added; otherwise the unlock windows
		// follow at once.
		if( m_prizeIndex > 1 ) {
			UIUtils.SetLastTweenCallback( gameObject, crate_group, EnableCrateButton );
			UIUtils.ReenableTweens( gameObject, crate_group, false, true, true, false );
		} else {
			ShowUnlocks();
		}
	}

	private void EnableCrateButton() {
		UIButton crateButton = gameObject.GetComponentWithName<UIButton>("sprite_crate", false);
		crateButton.enabled = true;
		crateButton.defaultColor = Color.white;
	}
	
	private void FadeInContinueButton() {
		UIUtils.ReenableTweens(gameObject, continue_buttons_group, false, true, true, false );
		// The next and restart buttons become clickable only after m_continueButtonDelay seconds.
		Invoke("EnableContinueButton", m_continueButtonDelay );
	}
	
	private void EnableContinueButton() {
		UIButton continueButton = gameObject.GetComponentWithName<UIButton>("btn_next", false);
		continueButton.enabled = true;
		continueButton = gameObject.GetComponentWithName<UIButton>("btn_restart", false);
		continueButton.enabled = true;
	}

	/// <summary>
	/// Returns positive infinity when no tween in the group is found.
	/// </summary>
	private float GetMinRewardDelay( int tweenGroup ) {
		float min = float.PositiveInfinity;
		foreach(UITweener tween in GetComponentsInChildren<UITweener>()) {
			if(tween.tweenGroup == tweenGroup && tween.delay < min) {
				min = tween.delay;
			}
		}
		return min;
	}

	/// <summary>
	/// Loads the prefab, attaches it to the UI camera, stores the continue callback and records the
	/// window as the static Instance.
	/// </summary>
	public static VictoryWindow CreateVictoryWindow( EventDelegate.Callback callback ) {
		GameObject victoryObj = UIUtils.InstantiateFromString("UI/UI_Scoring/UI_Victory", false);
		UIUtils.AttachToUICamera(victoryObj.transform);
		VictoryWindow victory = victoryObj.GetComponent<VictoryWindow>();
		victory.SetContinueCallback( callback );
		Instance = victory;

		return victory;
	}

	public static bool IsOpen() {
		return Instance != null;
	}

	[Serializable]
	public class ScoreSpecificData {
		public NGUITexture crateIcon;
	}
}
