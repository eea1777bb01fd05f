using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component to handle the client side state of the combo system.
/// </summary>
public class ComboScoreWindow : MonoBehaviour {

	//The TweenGroup for when the combo system initiates the beginning of a combo chain
	private const int cm_TG_COMBO_START = 1;
	//The TweenGroup for when the combo system increases the current level of combo
	private const int cm_TG_COMBO_INCREMENT = 2;
	//The TweenGroup for when the combo systme gives the first indication that the player is running out of time
	private const int cm_TG_WARNING_START = 3;
	//The TweenGroup for when the combo timer is refreshed by using a combo item
	private const int cm_TG_WARNING_TIMER_REFRESH = 4;
	//The TweenGroup for when the combo is decreased by one level for skipping an inde or destroying a wrong item, but not breaking the combo entirely.
	private const int cm_TG_COMBO_DECREMENT = 5;
	//The TweenGroup for when the combo system indicates that the player either failed to complete a level with enough proficiency, or picked up a fail item.
	private const int cm_TG_COMBO_BROKEN = 6;
	//The TweenGroup for when the combo system indicates that a combo chain has expired
	private const int cm_TG_COMBO_EXPIRED = 7;
	//The TweenGroup for when the combo system upgrades to a new visual state
	private const int cm_TG_COMBO_STATE_UPGRADE = 8;
	//The TweenGroup for when the combo system downgrades to a new visual state
	private const int cm_TG_COMBO_STATE_DOWNGRADE = 9;
	//The TweenGroup for when the combo system initiates the max level tween group.
	private const int cm_TG_COMBO_MAX_LEVEL = 10;
	
	/// <summary>
	/// The sprite that will be assigned both a level number and an icon from the combo system
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public UISprite m_comboIcon;
	/// <summary>
	/// The sprite that will have it's fill amount updated by the combo score
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public UISprite m_comboMeter;
	/// <summary>
	/// Speed at which the combo meter fills
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_meterFillSpeed = 0.05f;
	
	/// <summary>
	/// Serialized information on the visual states that can occur for each combo level.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ComboVisualState> m_comboVisualStates = new List<ComboVisualState>();
	
	/// <summary>
	/// Simple container class for serializable visual state information.
	/// </summary>
	[Serializable]
	public class ComboVisualState
	{
		//The level at which the visual state should take effect.
		public int m_upgradeLevel = 1;
		//The scale that the obejct will be upgraded too.
		public float m_objectScale = 1.0f;
		//The y-position that the object will be upgraded too.
		public float m_objectYPosition = -100.0f;
	}
	
	//The cached reference to the transform
	private Transform m_transform;
	//The cached reference to the scoring controller
	private ScoringController m_scoringController;
	//The cached reference to the combo data table
	private ComboDataTable m_comboDataTable;

	//The UI-visible combo level
	private int m_uiComboLevel = 1;
	//The destination value of the combo meter depending on the computed combo score.
	private float m_comboMeterDestValue = 0.0f;
	//The actual combo level (as in the player's actual state in the combo chain).
	private int m_actualComboLevel = 1;
	
	//Cached refernce to the current visual state we are operating under.
	private ComboVisualState m_visualState = null;
	
	//Flag to indicate an active combo (for prohibiting a broken state to actually break from the combo)
	private bool m_inActiveCombo = false;
	//Flag to indicate the combo system is attempting to finish up an active chain (to prevent starting a new one)
	private bool m_inFinishingState = false;
	
	// Use this for initialization
	void Start () 
	{
		// Scripts later in the class read m_transform and assume Start has already run.
		m_transform = gameObject.transform;
		m_comboMeter.fillAmount = 0.0f;
		//Set the callbacks for any tween group that requires reseting the combo afterwards
		UIUtils.SetLastTweenCallback(gameObject, cm_TG_COMBO_BROKEN, new EventDelegate.Callback(ComboFinished),false);
		UIUtils.SetLastTweenCallback(gameObject, cm_TG_COMBO_EXPIRED, new EventDelegate.Callback(ComboFinished),false);
		
		// With no scoring controller no events are hooked up, and the window stays idle.
		m_scoringController = MonsterClient.Instance.ScoringController;
		if(m_scoringController != null)
		{
			m_comboDataTable = m_scoringController.GetComponent<ComboDataTable>();
			//Register handlers for all combo events
			m_scoringController.OnComboStartedEvent += OnComboStarted;
			m_scoringController.OnComboLevelIncreasedEvent += OnComboLevelIncreased;
			m_scoringController.OnComboLevelDecreasedEvent += OnComboLevelDecreased;
			m_scoringController.OnComboMeterUpdatedEvent += OnComboMeterUpdated;
			m_scoringController.OnComboWarningStartEvent += OnComboWarningStart;
			m_scoringController.OnComboWarningTimerRefreshEvent += OnComboWarningTimerRefresh;
			m_scoringController.OnComboTimerExpiredEvent += OnComboTimeExpired;
			m_scoringController.OnComboBrokenEvent += OnComboBroken;
			
		}
	}
	
	/// <summary>
	/// Handlers are removed here because the scoring controller can outlive this window.
	/// </summary>
	void OnDestroy()
	{
		if(m_scoringController != null)
		{
			//Unregister handlers for all combo events
			m_scoringController.OnComboStartedEvent -= OnComboStarted;
			m_scoringController.OnComboLevelIncreasedEvent -= OnComboLevelIncreased;
			m_scoringController.OnComboLevelDecreasedEvent -= OnComboLevelDecreased;
			m_scoringController.OnComboMeterUpdatedEvent -= OnComboMeterUpdated;
			m_scoringController.OnComboWarningStartEvent -= OnComboWarningStart;
			m_scoringController.OnComboWarningTimerRefreshEvent -= OnComboWarningTimerRefresh;
			m_scoringController.OnComboTimerExpiredEvent -= OnComboTimeExpired;
			m_scoringController.OnComboBrokenEvent -= OnComboBroken;
		}
	}
	
	void Update()
	{
		// During a break or expiry animation, meter updates are held back until ComboFinished
		// clears this flag.
		if (m_inFinishingState == true)
		{
			//Ignore updating such that we entirely finish removing the visuals from the combo.
			return;
		}
		
		if (m_comboMeter)
		{
			//Combo is currently in a state which is not yet reflected in the client side visuals
			if (m_uiComboLevel < m_actualComboLevel) 
			{
				// The fill only grows by m_meterFillSpeed steps, so it hits exactly 1.0 only when
				// the steps add up to it; for example 0.05 takes twenty steps from 0. Any
				// overshoot past 1 is handled by UISprite clamping fillAmount.
				if (m_comboMeter.fillAmount == 1.0f)
				{
					//The combo meter is at max meaning we can at least increment to the next level.
					++m_uiComboLevel;
					
					//Set the icon to the corresponding combo and attempt a sound play. (combo names to represent multipliers from data tables.)
					SetComboIcon(m_uiComboLevel);
					// The sound name is built from the level, for example level 3 gives
					// "ComboStack_x3".
					AudioManager.Instance().Play("ComboStack_x"+m_uiComboLevel);
					
					//Update appropriately if the next level is max level,
					ComboDataTableEntry dataEntry = m_comboDataTable.GetComboDataTableEntry(m_uiComboLevel);
					// At max level the meter stays full; on other levels it empties so it can
					// refill toward the next level.
					m_comboMeter.fillAmount = (dataEntry.IsMaxLevel) ? 1.0f : 0.0f;
	
					UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_INCREMENT, true,true, true, true);	//Trigget tween for combo being incremented.
					
					ComboVisualState newVisualState = GetVisualState(m_uiComboLevel);
					// Scale and position tweens run only when a new visual-state threshold is
					// crossed, not on every level.
					if(newVisualState != m_visualState)
					{
						//We are about to move into a new visual state.
						m_visualState = newVisualState;
						TweenScale scaleTween = UIUtils.GetTweenByGroup<TweenScale>(gameObject, cm_TG_COMBO_STATE_UPGRADE);
						if(scaleTween)
						{
							//Set the scale tween to the new visual state.
							scaleTween.from = m_transform.localScale;
							scaleTween.to = new Vector3(m_visualState.m_objectScale,m_visualState.m_objectScale,m_visualState.m_objectScale);
						}
						
						TweenPosition translateTween = UIUtils.GetTweenByGroup<TweenPosition>(gameObject, cm_TG_COMBO_STATE_UPGRADE);
						if(translateTween)
						{
							//Set the position tween to the new visual state.
							translateTween.from = m_transform.localPosition;
							translateTween.to = new Vector3(0,m_visualState.m_objectYPosition,0);
						}
						
						//Play both tweens.
						UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_STATE_UPGRADE, false, true, true, true);
						
					}
					//check for max level, and if trigger tween (cm_TG_COMBO_MAX_LEVEL) for max level
					if (dataEntry.IsMaxLevel)
					{
						UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_MAX_LEVEL,true,true,true,true);
					}
				}
				else
				{
					//Keep incrementing based on the fill speed.
					m_comboMeter.fillAmount += m_meterFillSpeed;
				}
				
			}
			//We are at the level with the correct multiplier and thus visuals, so just update according to the fill amount.
			else if (m_comboMeter.fillAmount < m_comboMeterDestValue)
			{
				// The meter only ever grows here; decreases are applied directly in
				// OnComboLevelDecreased.
				m_comboMeter.fillAmount += m_meterFillSpeed;
			}
		}
	}
	
	/// <summary>
	/// Callback used when a combo chain has been finished one way or another.
	/// </summary>
	private void ComboFinished()
	{
		m_inFinishingState = false;	
		UIUtils.StopTweens(gameObject, UIUtils.ALL_TWEEN_GROUPS, true, true, true, true); //Stop all existing tweens
		
		// When a new combo started during the finish animation, it is shown right away and the old
		// combo's reset is skipped.
		if(m_inActiveCombo)	//If we have incremented to the beginning of a new combo by the time the combo timer expired or the combo broke due to skip or destroy, go ahead and reset and push the new combo info.
		{
			OnComboStarted();
			return;
		}
		if(m_comboMeter) {m_comboMeter.fillAmount = 0.0f;}		//Reset combo meter fill amount
		m_comboMeterDestValue = 0.0f;
		m_uiComboLevel = 1;										//Reset the visual combo level to the starting point
		m_actualComboLevel = 1;									//Reset the actual combo level to the starting point
		// The scoring controller is told that the combo ended only after the visuals finish, never
		// at the moment it breaks.
		m_scoringController.EndCombo();							//Finish up the combo in the scoring controller.
		
		//Set the object to return to it's default visual state.
		m_visualState = GetVisualState(m_uiComboLevel);
		// This line throws if m_comboVisualStates is empty, because GetVisualState returns null.
		m_transform.localScale = new Vector3(m_visualState.m_objectScale,m_visualState.m_objectScale,m_visualState.m_objectScale);
		m_transform.localPosition = new Vector3(0,m_visualState.m_objectYPosition,0);
		
		//Reset the alpha of every child widget and panel that has an InitialAlpha component to its initial value.
		InitialAlpha[] resetWidgets = gameObject.GetComponentsInChildren<InitialAlpha>();
		// Widgets come before panels, and a child object with both gets only its widget alpha
		// reset.
		foreach (InitialAlpha widget in resetWidgets)
		{
			UIWidget w = widget.GetComponent<UIWidget>();
			if(w != null)
			{
				w.alpha = widget.alpha;
				continue;
			}
			
			UIPanel p = widget.GetComponent<UIPanel>();
			if(p != null)
			{
				p.alpha = widget.alpha;
				continue;
			}
			
		}
		
	}
	
	/// <summary>
	/// Sets the combo icon for the given combo level.
	/// </summary>
	/// <param name='a_comboLevel'>
	/// The combo level for which we will set the combo icon (indicating the multiplier being applied)
	/// </param>
	private void SetComboIcon(int a_comboLevel)
	{
		if (m_comboIcon == null) {return;}
		ComboDataTableEntry dataEntry = m_comboDataTable.GetComboDataTableEntry(a_comboLevel);
		if (dataEntry == null) {return;}
		
		NGUITexture.SetSprite(m_comboIcon, dataEntry.m_comboLevelIcon);
		m_comboIcon.MakePixelPerfect();
		
	}
	
	/// <summary>
	/// Event handler for when the combo chain begins.
	/// </summary>
	private void OnComboStarted()
	{
		// This flag is set even when a finishing state blocks the visual start, so ComboFinished
		// can replay the start.
		m_inActiveCombo = true;
		//A new chain begins from the first level, even while the old one is still finishing.
		if (m_inFinishingState) {m_actualComboLevel = 1; m_comboMeterDestValue = 0.0f;}
		//Do not interrupt a finishing state for the combo.	
		if (m_inFinishingState) {return;}		
		
		m_uiComboLevel = 1;
		SetComboIcon(m_uiComboLevel);
		if (m_comboMeter) {m_comboMeter.fillAmount = 0.0f;}
		
		//Set the object to return to it's default visual state.
		m_visualState = GetVisualState(m_uiComboLevel);		
		m_transform.localPosition = new Vector3(0,m_visualState.m_objectYPosition,0);
		
		//Re-enable the start combo chain tween group (fading everything in)
		UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_START, false, true, true, false);
	}
	
	/// <summary>
	/// Event handler for when the combo meter updates.
	/// </summary>
	/// <param name='a_comboMeter'>
	/// The target value of the combo meter
	/// </param>
	private void OnComboMeterUpdated(float a_comboMeter)
	{
		m_comboMeterDestValue = a_comboMeter;
	}
	
	/// <summary>
	/// Event handler for when the combo score is gaining.
	/// </summary>
	/// <param name='a_comboLevel'>
	/// The actual combo leve (as in the level of combo the player is at.)
	/// </param>
	/// <param name='a_comboMeter'>
	/// The percentage fill of the combo mter for the destination.
	/// </param>
	private void OnComboLevelIncreased(int a_comboLevel, float a_comboMeter)
	{
		m_actualComboLevel = a_comboLevel;						//Set the actual combo level
		m_comboMeterDestValue = a_comboMeter;
	}
	
	/// <summary>
	/// Handler for when the actual combo leve decresaes.
	/// </summary>
	/// <param name='a_comboLevel'>
	/// The actual combo level the player is at.
	/// </param>
	/// <param name='a_comboMeter'>
	/// The percentage fill of the combo meter for the destination.
	/// </param>
	private void OnComboLevelDecreased(int a_comboLevel, float a_comboMeter)
	{
		//If we are transitioning out of a max combo level, go ahead and stop the max leve tween group if it's currently running.
		ComboDataTableEntry dataEntry = m_comboDataTable.GetComboDataTableEntry(m_uiComboLevel);
		if (dataEntry.IsMaxLevel)
		{
			UIUtils.StopTweens(gameObject, cm_TG_COMBO_MAX_LEVEL, true,true, true, true);
		}

		//Grab the visual state that corresponds with the actual combo level now.
		ComboVisualState newVisualState = GetVisualState(a_comboLevel);
		if(m_visualState != newVisualState)
		{
			m_visualState = newVisualState;
			//Set the scale tween to the new visual state.
			TweenScale scaleTween = UIUtils.GetTweenByGroup<TweenScale>(gameObject, cm_TG_COMBO_STATE_DOWNGRADE);
			if(scaleTween)
			{
				scaleTween.from = m_transform.localScale;
				scaleTween.to = new Vector3(m_visualState.m_objectScale,m_visualState.m_objectScale,m_visualState.m_objectScale);
			}
			
			//Set the position tween to the new visual state.
			TweenPosition translateTween = UIUtils.GetTweenByGroup<TweenPosition>(gameObject, cm_TG_COMBO_STATE_DOWNGRADE);
			if(translateTween)
			{
				translateTween.from = m_transform.localPosition;
				translateTween.to = new Vector3(0,m_visualState.m_objectYPosition,0);
			}
			
			//Do this only if a new visual state is in order.
			UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_STATE_DOWNGRADE, false, true, true, false);
		}
		
		m_actualComboLevel = a_comboLevel;											//Set the corrrect value of the actual combo level.
		m_uiComboLevel = a_comboLevel;												//Set the corrrect value of the UI combo level.
		SetComboIcon(m_actualComboLevel);											//Set the UI icon based on the level that we are actaully in.
		m_comboMeterDestValue = a_comboMeter;										//Set the value of the combo meter
		// The fill is set directly because Update only raises the meter and never lowers it.
		if (m_comboMeter) {m_comboMeter.fillAmount = a_comboMeter;}					//Set the actual fill amount of the meter since a warning won't occur if decrementing
		UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_DECREMENT, false, true, true, false);	//Handle decrement tween.
	}
	
	/// <summary>
	/// Handler for when the scoring controller indicates the combo is about to expire
	/// </summary>
	private void OnComboWarningStart()
	{
		//If we are on the max combo level, we want to pre-empt the warning tween with stopping the externded max combo level tween group.
		if (m_uiComboLevel == cm_TG_COMBO_MAX_LEVEL)
		{
			UIUtils.StopTweens(gameObject, cm_TG_COMBO_MAX_LEVEL, false,true, true, true);
			
		}
		//Handle start of warning tween.
		UIUtils.ReenableTweens(gameObject, cm_TG_WARNING_START, false, true, true, false);		
	}
	
	/// <summary>
	/// Handler for when a new recipe item is picked up.
	/// </summary>
	private void OnComboWarningTimerRefresh()
	{
		//Stop the warning tween.
		UIUtils.StopTweens(gameObject, cm_TG_WARNING_START, false,true, true, false);
		
		//If we are on the max combo level, we want to reset the tween for it too
		if (m_uiComboLevel == cm_TG_COMBO_MAX_LEVEL)
		{
			UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_MAX_LEVEL, false,true, true, true);
		}

		//Handle the warning timer refresh tween.
		UIUtils.ReenableTweens(gameObject, cm_TG_WARNING_TIMER_REFRESH, false, true, true, false);
		
	}
	
	/// <summary>
	/// Handler for when the combo is broken, e.g. by failing a recipe or receiving a non-recipe item.
	/// </summary>
	private void OnComboBroken()
	{
		//We set this to false to finally initiate the removal of the combo.
		m_inActiveCombo = false;
		//Set this to true to prevent starting a new combo while the old one is being removed (from the Update function)
		m_inFinishingState = true;
		UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_BROKEN, false, true, true, false);	//Handle combo broken tween.
	}
	
	/// <summary>
	/// Handler for when the combo timer has expired.
	/// </summary>
	private void OnComboTimeExpired()
	{
		// Expiry after a break is ignored, so the finish sequence never starts twice.
		if(m_inActiveCombo)			//We only care about this event in these states.
		{
			m_inActiveCombo = false;	//We expired, so once again, we are no longer in an active combo.
			m_inFinishingState = true;	//Set this to true to prevent another combo from starting while the old one is being removed (from the Update function)
			TweenScale scaleTween = UIUtils.GetTweenByGroup<TweenScale>(gameObject, cm_TG_COMBO_EXPIRED);
			if(scaleTween)
			{
				scaleTween.from = m_transform.localScale;		//Start from the scale where we are in our visual combo level
			}
			UIUtils.ReenableTweens(gameObject, cm_TG_COMBO_EXPIRED, false, true, true, false);	//Handle timer expiration tween.
		}
	}
	
	/// <summary>
	/// Grab the correct visual state given a combo level.
	/// </summary>
	/// <returns>
	/// The visual state for combo level.
	/// </returns>
	/// <param name='a_comboLevel'>
	/// The actual combo level the player is at.
	/// </param>
	private ComboVisualState GetVisualState(int a_comboLevel)
	{
		// Callers read fields from the result with no null check, so at least one state must be
		// configured.
		if(m_comboVisualStates == null || m_comboVisualStates.Count == 0)
		{
			return null;
		}
		
		//Always start at default state as per group 1.
		ComboVisualState current = null;
		//Return target state as per highest possible upgrade level, and remember as current state.
		foreach(ComboVisualState visualState in m_comboVisualStates)
		{	
			// States are scanned in list order and the last match wins, so the list has to be
			// sorted by m_upgradeLevel ascending.
			if(a_comboLevel >= visualState.m_upgradeLevel)
			{		//Iterate until we have hit a level at which we cannot upgrade any further.
				current = visualState;
			}
		}
		return current;
	}
}
