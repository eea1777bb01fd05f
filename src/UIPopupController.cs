/*
 * Runs one scripted tutorial. Once the event manager reports all objects ready, it first waits for
 * the cave or map manager when in a cave or map scene or with the shop open. It then checks
 * whether the tutorial should show and arms its start conditions. Update polls those conditions,
 * and the first one satisfied opens the steps in order through InstructionPopup, whose completion
 * and cancel callbacks advance or end the sequence. A portrait and a black backdrop are shared
 * across steps. A static active-controller reference is checked so no second tutorial starts while
 * one is active and a cave manager exists.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[PropertyFlags( PropertyFlags.PF_SAVE )]
public class UIPopupController : MonoBehaviour
{
  public RequirementList m_requirements = new RequirementList();

  public int m_id;
  public NGUITexture m_portrait;
  public Vector3 m_portraitPosition;

  public SerializedList m_startConditions = new SerializedList( typeof( PopupCondition ) );
  public List<InstructionPopupParams> m_steps = new List<InstructionPopupParams>();
  public SerializedList m_waitActions = new SerializedList( typeof( DialogAction ) );

  public bool m_markSeenOnCancel = true;

  private GameObject m_portraitObject;
  private GameObject m_backdropObject;
  private int m_currentStep;

  private EventManager m_eventManager;

  private bool m_waitingToStart;
  private InstructionPopup m_popup;

  /// <summary>
  /// Shared by every controller. It is set in cave and map scenes when a tutorial starts and
  /// cleared in DisablePopups.
  /// </summary>
  private static GameObject m_activeController;

  public static readonly int TUTORIAL_PANEL_DEPTH = 19;
  private static readonly int TG_PORTRAIT_IN = 0;
  private static readonly int TG_PORTRAIT_OUT = 3;

  #region Monobehavior Methods

  private void Awake()
  {
    m_eventManager = gameObject.GetOrAddComponent<EventManager>();
    m_eventManager.RegisterForEvent( Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady );
  }

  private void OnDestroy()
  {
    if ( m_eventManager )
    {
      m_eventManager.UnregisterEvent( Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady );
    }
  }
  #endregion

  public bool ShouldShowTutorial()
  {
    // An id of 0 means the tutorial is never treated as seen and never marked.
    bool seen = m_id != 0 && MonsterClient.Instance.PlayerDataManager.TutorialSeen( m_id );
    bool show = m_requirements.TestRequirement( null ) && !seen && ( MonsterClient.Instance.CaveMan == null || !TutorialActive() ) && enabled;
    // With the debug skip on, a tracked tutorial is marked seen so it is not offered again, while
    // an untracked one is still shown.
    if ( show && DebugManager.Instance && DebugManager.Instance.SkipTutorials && m_id != 0 )
    {
      MarkTutorialSeen();
      return false;
    }

    return show;
  }

  private void OnObjectsReady( EventParticipant a_participant, Events a_events )
  {
    if ( MonsterClientUtility.IsCaveScene() ||
        MonsterClientUtility.IsMapScene() || 
        ShopWindow.IsOpen() )
    {
      StartCoroutine( WaitForDM() );
    }
    else
    {
      Initialize();
    }
  }

  private IEnumerator WaitForDM()
  {
    if ( MonsterClient.Instance.CaveMan != null ) // Dungeon
    {
      while ( MonsterClient.Instance.CaveMan.ManagerState != CaveManager.CaveManagerState.InitDone )
      {
        yield return null;
      }
    }
    else // Cartographer
    {
      while ( GlobalMapManager.WaitingOnDM )
      {
        yield return null;
      }
    }

    Initialize();
  }

  private void Initialize()
  {
    if ( ShouldShowTutorial() )
    {
      if ( MonsterClientUtility.IsCaveScene() ||
        MonsterClientUtility.IsMapScene() )
      {
        SetActiveTutorial( gameObject );
      }

      InitStartConditions();
    }
    else
    {
      enabled = false;
    }
  }

  private void Update()
  {
    if ( !m_waitingToStart )
    {
      return;
    }

    if ( MonsterClient.Instance.DialogManager &&
      MonsterClient.Instance.DialogManager.IsDialogPlaying() )
    {
      return;
    }

    foreach ( PopupCondition condition in m_startConditions )
    {
      // Only one condition needs to pass, and the rest are not checked this frame.
      if ( condition.IsSatisfied() )
      {
        StartTutorial();
        break;
      }
    }

    // StartTutorial clears m_waitingToStart, so this runs once and cleans up every condition,
    // including ones that never passed.
    if ( !m_waitingToStart )
    {
      foreach ( PopupCondition condition in m_startConditions )
      {
        condition.Cleanup();
      }
    }
  }

  private void InitStartConditions()
  {
    m_waitingToStart = true;
    foreach ( PopupCondition condition in m_startConditions )
    {
      condition.Start( gameObject );
    }
  }

  private void StartTutorial()
  {
    if ( m_portrait.atlas != null )
    {
      if ( m_portraitObject )
      {
        Destroy( m_portraitObject );
      }
      m_portraitObject = UIUtils.InstantiateFromString( "UI/UI_PortraitPopup" );
      UIUtils.AttachToUICamera( m_portraitObject.transform );

      m_portraitObject.transform.localPosition = m_portraitPosition;

      UISprite portraitSprite = m_portraitObject.GetComponentWithName<UISprite>( "sprite_speaker" );
      NGUITexture.SetSprite( portraitSprite, m_portrait );
    }

    // NextStep runs before the flag is cleared, and Update checks the flag right after to clean up
    // the conditions.
    NextStep();
    m_waitingToStart = false;
  }

  private void NextStep()
  {
    // Running past the last step ends the tutorial as completed, not cancelled.
    if ( m_currentStep >= m_steps.Count )
    {
      DisablePopups( false );
      return;
    }

    InstructionPopupParams currentParams = m_steps[ m_currentStep ];
    
    if ( currentParams.m_markTutorialAsComplete )
    {
      MarkTutorialSeen();
    }

    if ( currentParams.m_dialogPopup )
    {
      // Dialog steps are always shown in screen space, centered, with the portrait's position as
      // the offset.
      currentParams.m_in3dSpace = false;

      //Get anchor and offset from portrait position
      currentParams.m_anchor = UIAnchor.Side.Center;
      currentParams.m_anchorOffset = m_portraitPosition;
    }

    // Example with steps dialog, dialog, plain: step 0 schedules ShowPortrait after its delay,
    // step 1 keeps the portrait as it is, and step 2 tweens it out.
    if ( m_currentStep > 0 && m_steps[ m_currentStep - 1 ].m_dialogPopup )
    {
      if ( !currentParams.m_dialogPopup )
      {
        UIUtils.ReenableTweens( m_portraitObject, TG_PORTRAIT_OUT );
      }
    }

    if ( currentParams.m_dialogPopup )
    {
      // Delay showing portrait if its not the first popup
      if ( m_currentStep == 0 || !m_steps[ m_currentStep - 1 ].m_dialogPopup )
      {
        Invoke( "ShowPortrait", currentParams.m_delay );
      }
    }

    if ( currentParams.m_useBlackBackdrop && m_backdropObject == null )
    {
      m_backdropObject = NGUITools.AddChild( MonoSingleton<BaseClient>.Instance.UICamera.gameObject );
      UIPanel p = m_backdropObject.GetOrAddComponent<UIPanel>();
      // One below TUTORIAL_PANEL_DEPTH, so 18, which keeps the backdrop under the tutorial panel.
      p.depth = TUTORIAL_PANEL_DEPTH - 1;
      MenuBackdrop back = m_backdropObject.GetOrAddComponent<MenuBackdrop>();
      back.m_backdropParent = m_backdropObject;
      back.m_useButton = false;
      NGUITools.MarkParentAsChanged( m_backdropObject );
    }

    if ( !currentParams.m_useBlackBackdrop && m_backdropObject )
    {
      Destroy( m_backdropObject );
    }

    // The popup calls CleanupStep on completion, which advances the index and re-enters NextStep,
    // and it calls OnCancel on cancel.
    m_popup = InstructionPopup.Open( currentParams, gameObject, CleanupStep, OnCancel );     
  }

  private void ShowPortrait()
  {
    UIUtils.ReenableTweens( m_portraitObject, TG_PORTRAIT_IN );
  }

  private void CleanupStep()
  {
    ++m_currentStep;
    NextStep();
  }

  private void OnCancel()
  {
    // A wait-on-cancel step pauses instead of ending. The wait actions run, the index jumps only
    // when the resume step is 0 or more, and the start conditions are re-armed so the sequence
    // reopens when one passes.
    if ( m_steps[ m_currentStep ].m_waitOnCancel )
    {
      // Execute wait actions
      foreach ( DialogAction action in m_waitActions )
      {
        action.Execute( null );
      }
      // Jump to step in order to resume popup       
      if ( m_steps[ m_currentStep ].m_stepToResumeOnCancel >= 0 )
      {
        m_currentStep = m_steps[ m_currentStep ].m_stepToResumeOnCancel;
      }
      // Start checking start conditions again
      InitStartConditions();
    }
    else
    {
      DisablePopups( true );
    }
  }

  private void DisablePopups( bool a_isCancel )
  {
    // A completed run always marks the tutorial seen, while a cancel does so only when
    // m_markSeenOnCancel is set.
    if ( !a_isCancel || m_markSeenOnCancel )
    {
      MarkTutorialSeen();
    }

    // If previous step was a dialog popup, tween portrait out before destroying it
    if ( m_steps[ m_steps.Count - 1 ].m_dialogPopup )
    {
      // This decides by the last entry in m_steps, so m_steps must not be empty here. The portrait
      // is destroyed from the tween's final callback.
      UIUtils.SetLastTweenCallback( m_portraitObject, TG_PORTRAIT_OUT, () =>
      {
        Destroy( m_portraitObject );
      } );

      UIUtils.ReenableTweens( m_portraitObject, TG_PORTRAIT_OUT );
    }
    else if ( m_portraitObject )
    {
      Destroy( m_portraitObject );
    }

    if ( m_backdropObject )
    {
      Destroy( m_backdropObject );
    }

    SetActiveTutorial( null );
    enabled = false;
  }

  private void MarkTutorialSeen()
  {
    if ( m_id != 0 )
    {
      MonsterClient.Instance.PlayerDataManager.MarkTutorialSeen( m_id );
      // Saves all tutorial data on every mark.
      MonsterClient.Instance.PlayerDataManager.SaveAllTutorialData();
    }
  }

  public void ForceStart()
  {
    if ( MonsterClientUtility.IsCaveScene() ||
      MonsterClientUtility.IsMapScene() )
    {
      SetActiveTutorial( gameObject );
    }

    // Bypasses ShouldShowTutorial and the start conditions, and restarts from the first step.
    m_currentStep = 0;
    StartTutorial();
  }

  public void ForceClose()
  {
    // Needs m_popup from a step that has already been opened.
    m_popup.CloseWindow( true );
  }

  public static bool TutorialActive()
  {
    return m_activeController != null;
  }

  public static void SetActiveTutorial( GameObject a_tutorial )
  {
    m_activeController = a_tutorial;
  }

  public static string GetTutorialName()
  {
    return m_activeController.name;
  }
}
