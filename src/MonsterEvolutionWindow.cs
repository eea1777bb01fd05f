using UnityEngine;

// A popup window that plays the monsters level up/evolution animation and then it's individual or statistic gain
public class MonsterEvolutionWindow : MonoBehaviour 
{
	private static readonly int TG_CLOSE = 1;
	
	// The amount of seconds to wait before happening the monsters model swap
	public float 					m_timeBeforeChange;
	public GameObject				m_evolveEffect;						// The Effect to spawn on the models evolution
	public float					m_evolveEffectLifetime;
	public LocalizationText			m_evolveTitle;						// The title that gets used when the monster is evolveing
	public LocalizationText			m_levelTitle;						// The title that gets used when the monster is just leveling
	public LocalizationText			m_abilityText;						// The text {name} gains
	public UILabel					m_titleLabel;						// The title label on where to show the title
	public GameObject				m_modelSpawn;						// the spawning point for the result monster
	public GameObject				m_effectSpawn;						// the spawning point for the evolution effect
	public UIButton					m_closeButton;						// The close button text on where to have the callback with
	public 	Camera					m_characterCamera;					// The rendering camera that is used for the stat growth preview
	public	UITexture				m_characterTexture;					// th texture on where to have the render texture on to show in an image
	public 	RenderTextureData		m_renderTextureData;				// The render texture that will be cloned to generate a tempoary render texture
	public	UITable					m_statTable;
	public string					m_animationToPlay = "WorkOut";		// The animation clip that will be played on the monster model
	public GameObject				m_abilityRoot;

	// -- Private Vars --
	private RenderTexture 			m_renderTexture;					// the rendered texture clone used for rendering the 3d model in this window
	private MonsterDataInstance		m_monster;							// The Monster
	private Transform				m_model;							// The 3D character model
    private bool                    m_closing;                          // Whether we're in the process of closing
    private static GameObject        m_openWindow;
	
	private void Init( MonsterDataInstance a_monster, bool a_isEvolution, EventDelegate.Callback a_closeCallback )
	{
		m_monster = a_monster;
		// Add the close button callback
		if( a_closeCallback != null )
		{
			// The caller's callback is added to the close button's onClick alongside any existing
			// handlers. When null, the button keeps only what the prefab already wires up.
			EventDelegate.Add( m_closeButton.onClick, a_closeCallback );
		}
		
		// Set up camera to see the testure and make it look at the target
        m_characterCamera.transform.rotation = Quaternion.LookRotation( m_characterCamera.transform.position - Camera.main.transform.position );
		m_renderTexture = m_renderTextureData.GetTemporaryTexture();
		// If no temporary texture is available, the camera is left without a target and the UI
		// texture is left unchanged.
		if( m_renderTexture != null )
		{
			m_characterCamera.targetTexture = m_renderTexture;
			m_characterCamera.Render();
			m_characterTexture.mainTexture = m_renderTexture;
		}

		// Create a new 3D model
		CharacterWindowData charWindowData = new CharacterWindowData();
		charWindowData.m_animationToPlay = m_animationToPlay;
		// During an evolution the camera framing comes from the tier at Level - 1, so the first
		// model is framed as its pre-evolution form. A plain level-up uses the current level's
		// tier.
		charWindowData.m_characterTransData = m_monster.GetTierData( ( a_isEvolution ? a_monster.Level - 1 : a_monster.Level ) ).m_workoutCameraData;
		
		if( a_isEvolution )
		{
			// Evolution Title
			m_titleLabel.text = m_evolveTitle.Text;
			
			// Get the tier start level
			int levelOfNextEvolution = a_monster.GetCurrentTierStartLevel(a_monster.Level);
			
			// Get the monsters behavior template
			AbilityBehaviorTemplate behaviorTemp = a_monster.MonsterDataTemp.m_characterPrefab.GetComponent<AbilityBehaviorTemplate>();
			
			// Loop through every ability
			foreach( AbilityDataTemplate abilityDataTemp in behaviorTemp.GetAbilityDataList() )
			{
				// Look to see if the max level of the monster is at a level where this ability becomes available to them
				AbilityInstanceData abilityData = abilityDataTemp.GetHighestLevelAbility();
				// Only the first ability whose highest level equals the new tier's start level is
				// shown. The break stops any later matches from overwriting the icon and label.
				if( abilityData.m_level == levelOfNextEvolution )
				{
					// Add to the ability data
					NGUITexture abilityIcon = null;
					// The override icon is used only when it has an atlas assigned. Otherwise an
					// icon is built from the ability's own atlas and sprite name.
					if( abilityDataTemp.m_abilityUIData.m_abilityIconOverride != null && abilityDataTemp.m_abilityUIData.m_abilityIconOverride.atlas != null )
					{
						abilityIcon = abilityDataTemp.m_abilityUIData.m_abilityIconOverride;
					}
					else
					{
						abilityIcon = new NGUITexture();
						abilityIcon.atlas = abilityData.m_ability.m_iconAtlas;
						abilityIcon.spriteName = abilityData.m_ability.m_iconSpriteName;
					}
					NGUITexture.SetSprite( m_abilityRoot, "sprite_ability", abilityIcon );
					
					L10N.MadlibBlock madlib = new L10N.MadlibBlock();
					madlib.AddArg( Constants.TOKEN_NAME, abilityDataTemp.m_abilityUIData.m_abilityName.Text );
					UIUtils.SetLabelText( m_abilityRoot, "label_ability", m_abilityText.GetStringWithFormat( madlib ) );
					break;
				}
			}

			// Spawn evolve the monster our new monster and play de-evolve animation
			m_model = ZoomView.SpawnMonsterModel( gameObject, m_monster.MonsterDataTemp, Mathf.Max( m_monster.GetCurrentTierStartLevel( m_monster.Level ) -1, 1 ), charWindowData );

			// The swap to the evolved model is deferred by m_timeBeforeChange seconds. Init reads
			// m_model below, so it must be assigned before this runs.
			Invoke( "DoEvolution", m_timeBeforeChange );
		}
		else
		{
			L10N.MadlibBlock madlib = new L10N.MadlibBlock();
			madlib.AddArg( Constants.TOKEN_COUNT, m_monster.Level );
			
			m_titleLabel.text = m_levelTitle.GetStringWithFormat( madlib );
			
			m_model = ZoomView.SpawnMonsterModel( gameObject, m_monster.MonsterDataTemp, m_monster.Level, charWindowData );
		}
		ZoomView.SetCharacterAnimation( m_model.gameObject, charWindowData );
		m_abilityRoot.SetActive( a_isEvolution );
		
		// Set up the stat growth
		MonsterLevelDataTemplate levelTemp = a_monster.MonsterDataTemp.GetComponent<MonsterLevelDataTemplate>();
		// Each gain is the stat at Level minus the stat at Level - 1. For example, HP of 120 at
		// the previous level and 135 now shows "+15".
		SetStatInfo( "Health", levelTemp.GetHPLevel( a_monster.Level - 1 ), levelTemp.GetHPLevel( a_monster.Level ) );
		SetStatInfo( "Strength", levelTemp.GetStrengthLevel( a_monster.Level - 1 ), levelTemp.GetStrengthLevel( a_monster.Level ) );
		SetStatInfo( "Defense", levelTemp.GetDefenseLevel( a_monster.Level - 1 ), levelTemp.GetDefenseLevel( a_monster.Level ) );
		SetStatInfo( "Agility", levelTemp.GetAgilityLevel( a_monster.Level - 1 ), levelTemp.GetAgilityLevel( a_monster.Level ) );
		SetStatInfo( "Speed", levelTemp.GetMovementLevel( a_monster.Level - 1 ), levelTemp.GetMovementLevel( a_monster.Level ) );
		
		// Rows are shown or hidden above, so the table is repositioned after all of them are set
		// to close the gaps.
		m_statTable.Reposition();
        // Recorded last so that IsOpen reports true only once setup has finished without throwing.
        m_openWindow = gameObject;
	}
	
	private void SetStatInfo( string a_rootName, int a_prevStat, int a_newStat )
	{
		Transform statRoot = m_statTable.gameObject.GetComponentWithName<Transform>( a_rootName, true );
		
		// Get the growth amount of the stat
		int statChange = a_newStat - a_prevStat;
		// Rows with no gain, or a negative change, are hidden rather than showing "+0".
		statRoot.gameObject.SetActive( statChange > 0 );
		UIUtils.SetLabelText( statRoot.gameObject, "label_stat", "+" + statChange.ToString() + " ");
	}
	
	// Remove the window
	private void RemoveWindow()
	{
		// If the RenderTexture is not null, release it to conserve some memory in the for the user :)
		if( m_renderTexture != null )
		{
			// The texture came from a temporary allocation, so it goes back through
			// ReleaseTemporary. The field is cleared so it cannot be released twice.
			RenderTexture.ReleaseTemporary( m_renderTexture );
			m_renderTexture = null;
		}
        // Cleared before Destroy, because the destroyed object only compares equal to null after
        // the frame ends.
        m_openWindow = null;
		Destroy( gameObject );
	}
	
	// Event for when the close button is closed
	public void OnButton()
	{
        // Ignore if we're already closing
        if ( m_closing )
            return;

        // Set before the tweens start so repeated presses during the close tween cannot queue
        // RemoveWindow again.
        m_closing = true;

        // The callback is registered before the close tweens are re-enabled, so the window is
        // removed only when the last TG_CLOSE tween finishes.
        UIUtils.SetLastTweenCallback( gameObject, TG_CLOSE, RemoveWindow, false );
        UIUtils.ReenableTweens( gameObject, TG_CLOSE, false, true, true, false );
	}
	
	// ---- Evolve Stuff ----
	// Evolve the actual properties of the monster and animate	
	private void DoEvolution()
	{
		// Play deEvolve animation ontop
		Animator animator = m_model.GetComponentInChildren<Animator>();
		// The old model's normalized animation time is carried to the new model so the workout
		// loop continues without restarting at the swap.
		float startPos = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		
		// Create a new 3D model
		CharacterWindowData charWindowData = new CharacterWindowData();
		charWindowData.m_animationToPlay = m_animationToPlay;
		charWindowData.m_animationStartPos = startPos;				
		// The evolved model uses the current tier's camera data, in contrast to the Level - 1 tier
		// used for the first model.
		charWindowData.m_characterTransData = m_monster.GetCurrentTierData().m_workoutCameraData;
		
		// Remove previous monster		
		Destroy( m_model.gameObject );
		
		// Spawn evolve the monster our new monster and play de-evolve animation
		m_model = ZoomView.SpawnMonsterModel( gameObject, m_monster.MonsterDataTemp, m_monster.Level, charWindowData );
		
		ZoomView.SetCharacterAnimation( m_model.gameObject, charWindowData );	
		
		// The effect is optional, and the model swap happens even when none is assigned.
		if( m_evolveEffect ) 
		{
			GameObject go = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject( m_evolveEffect, null );
			go.transform.parent = m_effectSpawn.transform;
			go.transform.localPosition = Vector3.zero; 
			go.transform.localRotation = Quaternion.identity; 
			go.transform.localScale = Vector3.one;
			PoolManager.RestartParticleSystems( go );
			// The pooled effect returns itself after m_evolveEffectLifetime seconds. It is
			// parented under m_effectSpawn, so it also moves with the window.
			new PoolManager.TimedReturnObject( go, m_evolveEffectLifetime );
		}
	}
	
	// Instantiate the evolution window with the given properties
	public static MonsterEvolutionWindow Open( MonsterDataInstance a_monster, bool a_isEvolution, EventDelegate.Callback a_closeCallback )
	{
		GameObject go = UIUtils.InstantiateFromString( "UI/UI_Monster_Level_Fanfare" );
		UIUtils.AttachToUICamera( go.transform );
		
		MonsterEvolutionWindow window = go.GetComponent<MonsterEvolutionWindow>();
		window.Init( a_monster, a_isEvolution, a_closeCallback );
		
		return window;
	}
	
	public static bool IsOpen()
	{
		return m_openWindow != null;
	}
}
