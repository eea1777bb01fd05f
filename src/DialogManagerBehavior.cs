using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behavior that handles when dialogs are shown, as well as advancing dialog lines and ending them.
/// </summary>
public class DialogManagerBehavior : BehaviorInstance
{
    /// <summary>
    /// Delegate for the function called to end dialogs.
    /// </summary>
    public delegate void DialogCallback();

    /// <summary>
    /// This is a pointer to the *current* dialog. This is reset whenever a new dialog begins, so 
    /// the behavior instance belongs to the manager rather than a dialog.
    /// if this is null, no dialog is playing.
    /// </summary>
    private DialogDataTemplate m_currentDialog;

    /// <summary>
    /// The index of the current line.
    /// </summary>
    private int m_currentLine;

    /// <summary>
    /// Whether we played actions for the current dialog line.
    /// </summary>
    private bool m_playedActionsForLine;

    /// <summary>
    /// This is the callback to execute when the dialog ends.
    /// </summary>
    private DialogCallback m_callback;

    /// <summary>
    /// This is the object representing the playback (not data) aspect of the dialog UI
    /// </summary>
    private DialogBox m_dialogUI;

    /// <summary>
    /// This is the data about what dialog boxes can exist, and other common facilities for dialog
    /// </summary>
    private DialogUIData m_data;

    /// <summary>
    /// Whether or not the dialog is over and was started by level start or level end.
    /// </summary>
    private bool m_transitionAtEnd;

    /// <summary>
    /// This is the camera that Monster Camera is switched to while a dialog is playing.
    /// If this is null, the camera is not changed by the behavior
    /// </summary>
    private Camera m_dialogCamera;

    /// <summary>
    /// This is the camera that we saved off, so we can re-switch to it after the dialog is over.
    /// </summary>
    private Camera m_previousCamera;

    /// <summary>
    /// The sector whose dialog we are playing (used to tell when its shown or skipped)
    /// </summary>
    private SectorDataInstance m_sectorData;

    /// <summary>
    /// Whether or not to ignore, because we just called it more explicitly
    /// </summary>
    private bool m_completeActionsCalled;

    /// <summary>
    /// This is the list of actors that were modified in the managed dialog so they can be reset.
    /// </summary>
    private List<GameObject> m_modifiedActors = new List<GameObject>();

    /// <summary>
    /// Holds the line number that a transition to is finished (or begun in the case of non-blocking transition)
    /// </summary>
    private int m_transitionLine;
    #region bookkeeping

    /// <summary>
    /// For debugging: the current dialog name
    /// </summary>
    public string CurrentDialog
    {
        get
        {
            // Only valid while IsDialogPlaying is true; m_currentDialog is null otherwise.
            return m_currentDialog.name;
        }
    }

    /// <summary>
    /// For checking against: the current dialog id
    /// </summary>
    public uint CurrentDialogId
    {
        get
        {
            TemplateID templateId = m_currentDialog.gameObject.GetComponent<TemplateID>();
            if (templateId)
            {
                return (uint)templateId;
            }
            // Returns 0 when the prefab has no TemplateID.
            return 0;
        }
    }

    /// <summary>
    /// This is the line that is currently being shown.
    /// </summary>
    public DialogLine CurrentLine
    {
        get
        {
            // Valid only during a dialog and while m_currentLine is below the line count.
            return m_currentDialog.m_lines[m_currentLine];
        }
    }

    /// <summary>
    /// Get the speaker on the current line.
    /// </summary>
    public DialogSpeaker CurrentSpeaker
    {
        get
        {
            return GetDialogSpeaker(CurrentLine.speakerId);
        }
    }

    /// <summary>
    /// Whether or not the current playing dialog is instructional.
    /// </summary>
    public bool InstructionalDialog
    {
        get
        {
            // Safe to call with no dialog playing; returns false then.
            return m_currentDialog == null ? false : m_currentDialog.m_instructionalDialog;
        }
    }
    #endregion

    #region primary control interface with other systems

    /// <summary>
    /// This function checks the map for a dialog to start when the given sector loads.
    /// If none is found, the callback is immediately executed.
    /// </summary>
    /// <param name="callback">What to call when dialog starting is complete.</param>
    public void TriggerLevelStartDialog(DialogCallback callback)
    {
        DialogManagerBehaviorTemplate dialogManagerTemplate = m_pTemplate as DialogManagerBehaviorTemplate;

        // move the camera to the position where the character tries to enter the level
        MonsterClient.Instance.FollowGameCamera.SetToMonsterStartPosition(false, true);
        // When there is no dialog or it should not play, the callback runs synchronously before
        // this returns.
        if (dialogManagerTemplate.m_levelStartDialog &&
            ShouldPlayInGameDialog(dialogManagerTemplate.m_levelStartDialog))
        {
            // Start dialogs pass transitionAtEnd true and end dialogs pass false. When it is
            // false, the dialog camera is neither moved back nor replaced by the previous camera
            // at close.
            StartDialog(dialogManagerTemplate.m_levelStartDialog, callback, true);
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// This function checks the map for a level end dialog to play when the given sector is marked
    /// as complete. If none is found, the given callback is immediately executed.
    /// </summary>
    /// <param name="callback">What to call when dialog ending is complete.</param>
    public void TriggerLevelEndDialog(DialogCallback callback)
    {
        DialogManagerBehaviorTemplate dialogManagerTemplate = m_pTemplate as DialogManagerBehaviorTemplate;

        if (dialogManagerTemplate.m_levelEndDialog &&
            ShouldPlayInGameDialog(dialogManagerTemplate.m_levelStartDialog, true))
        {
            StartDialog(dialogManagerTemplate.m_levelEndDialog, callback, false);
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// This function starts dialogs with a specified dialog prefab that has the DialogDataTemplate
    /// </summary>
    /// <param name="dialogPrefab">The prefab that has the data for this dialog</param>
    /// <param name="callback">an option callback that is executed once the dialog is done</param>
    /// <param name="transitionAtEnd">should transition to normal camera at end; true=blocking start</param>
    /// <param name="a_associatedSector">sector to mark as dialogued on completion</param>
    public void StartDialog(GameObject dialogPrefab, DialogCallback callback = null, bool transitionAtEnd = true, SectorDataInstance a_associatedSector = null)
    {
        // A request made while another dialog plays is dropped, and its callback is never called.
        if (IsDialogPlaying())
        {
            return;
        }

        if (dialogPrefab == null)
        {
            return;
        }

        // load resources we need to play this dialog
        if (m_data == null)
        {
            LoadUIData();
        }

        // set this to be the *current* dialog
        m_currentDialog = dialogPrefab.GetComponent<DialogDataTemplate>();
        m_currentLine = 0;
        // flag will play after a transition is complete (if the line requires one)
        m_playedActionsForLine = false;
        // callback to call when dialog is done; can be null
        m_callback = callback;
        // should this dialog also include the start and end of a level
        m_transitionAtEnd = transitionAtEnd;
        // sector to make as dialogued on completion
        m_sectorData = a_associatedSector;
        // Reset per dialog so OnDialogComplete fires once for each dialog played.
        m_completeActionsCalled = false;

        // Start by switching to the dialog camera, if we have one, saving off our current one
        if (Camera.main != null)
        {
            // Copies the gameplay camera's pose so the first line starts from the player's view.
            // The old camera is only disabled, so it can be re-enabled at close.
            GameObject tmpCamera = Instantiate(m_data.m_dialogCamera) as GameObject;
            m_dialogCamera = tmpCamera.GetComponent<Camera>();
            m_previousCamera = Camera.main;
            m_dialogCamera.transform.position = m_previousCamera.transform.position;
            m_dialogCamera.transform.rotation = m_previousCamera.transform.rotation;
            m_previousCamera.enabled = false;
            MonsterClient.Instance.GameCamera = m_dialogCamera;
        }

        GlobalMapManager mapManager = GameObject.FindObjectOfType<GlobalMapManager>();
        if (MonsterClient.Instance.MonsterActorView)
        {
            // hide the monster game hud
            MonsterClient.Instance.MonsterActorView.HideHUD(true, true);
        }
        else if (MonsterClient.Instance.CaveMan)
        {
            MonsterClient.Instance.CaveMan.HideCaveHUD();
        }
        else if (mapManager != null)
        {
            // hide the hud for the map view
            mapManager.HideHUD();
        }
        else
        {
            // hide all the global instructional popups
            InstructionPopup.HidePopups();
        }

        // spawn a dialog box to play the dialog in
        m_dialogUI = DialogBox.CreateDialogBox();
        
        // Skippable if the dialog allows it or the debug setting forces it.
        m_dialogUI.SetSkippable(m_currentDialog.m_dialogSkippable || 
            (MonoSingleton<DebugManager>.Instance && MonoSingleton<DebugManager>.Instance.AlwaysSkipDialogs));
        // pause the game if needed and configured to
        if (m_currentDialog.m_pauseGame)
        {
            // Pause and unpause both read m_pauseGame from the same prefab, so the flag must not
            // change while the dialog plays or the pause will not be balanced.
            MonoSingleton<BaseClient>.Instance.Pause();
        }

        OnUILineTransitionComplete();
    }

    /// <summary>
    /// Immediately ends whatever dialog is playing
    /// </summary>
    public void EndDialog()
    {
        if (!IsDialogPlaying())
        {
            return;
        }

        // If the box is already closing, a second end request finishes the close at once instead
        // of restarting it.
        if (m_dialogUI.State == DialogBox.DialogBoxState.Closing)
        {
            OnUICloseTransitionComplete();
        }
        else
        {
            m_dialogUI.TransitionToClose();
        }

        // Moves the dialog camera back over 0.4 seconds toward the saved camera while the box
        // closes, so the swap at close is not a visible jump.
        if (m_dialogCamera && m_transitionAtEnd)
        {
            // if we have a camera behavior on the camera, transition back to it
            FollowCamera followCamera = m_dialogCamera.GetComponent<FollowCamera>();
            if (followCamera)
            {
                // transition back to the position the cameras started in
                followCamera.SetTransition(m_previousCamera.transform.position, null, null, null, null, null, false, 0.4f);
            }
            RotateCamera rotateCamera = m_dialogCamera.GetComponent<RotateCamera>();
            if (rotateCamera)
            {
                rotateCamera.SetTransition(m_previousCamera.transform.rotation.eulerAngles, null, null, 0.4f);
            }
        }
    }

    /// <summary>
    /// Whether or not a dialog is being shown in the UI. This will be set even if it is not
    /// actively being shown (but we are transitioning in or out)
    /// </summary>
    /// <returns></returns>
    public bool IsDialogPlaying()
    {
        return m_currentDialog != null;
    }
    #endregion 

    #region functions used by the dialog box to control us
    /// <summary>
    /// Handle a request from the player to move to the next line.
    /// </summary>
    public void OnAdvance()
    {
        MonsterActorView tmpMonsterActor = MonsterClient.Instance.MonsterActorView;
        // Input is ignored while the pause menu is open, so a click there does not advance the
        // dialog.
        if ( (tmpMonsterActor != null) && (tmpMonsterActor.InPauseMenu() == true) )
        {
            // don't advance, because we're in the pause menu
            return;
        }
        switch (m_dialogUI.State)
        {
            // if we're done displaying a line, advance to the next one
            case DialogBox.DialogBoxState.Idle:
                // Clearing the flag lets the next line's transition-complete run that line's
                // actions. Past the last line the dialog ends instead of advancing.
                m_currentLine++;
                m_playedActionsForLine = false;
                if (m_currentLine >= m_currentDialog.m_lines.Count)
                {
                    EndDialog();
                }
                else
                {
                    m_dialogUI.TransitionToNextLine();
                }
                break;

            // if we're mid line, skip this line and display it immediately
            case DialogBox.DialogBoxState.Opening:
            case DialogBox.DialogBoxState.LineTransitioning:
                m_dialogUI.SkipLineTransition();
                break;

            // If we're closing, just end, since there's nothing to skip.
            case DialogBox.DialogBoxState.Closing:
                // A closing box has nothing left to skip, so the close is completed immediately.
                OnUICloseTransitionComplete();
                break;
        }
    }

    /// <summary>
    /// When we have completely finished the transition to the current line (or are done skipping it), this gets called
    /// </summary>
    public void OnUILineTransitionComplete()
    {
        // avoid mid-line transition possibility causing us to re-trigger this
        if (m_playedActionsForLine)
        {
            return;
        }
        // Check even before executing other actions for mark as seen (and on complete if 1st time for sector)
        if (CurrentLine.markDialogSeen && m_sectorData != null)
        {
            // Marking as seen saves player data immediately. The complete actions fire here at
            // most once; the close path checks the same flag.
            MarkDialogPlayed(m_sectorData);
            if (!m_completeActionsCalled)
            {
                TriggerDialogCompleteActions();
            }
        }
        // play the actions for this line before the camera moves (eg: start of dialog/level stuff)
        ExecuteActions(false, m_currentLine);
        m_playedActionsForLine = true;

        // Trigger the camera transition to the next line (or back to the initial camera)
        if (CurrentLine.changeCamera && m_dialogCamera)
        {
            // Get rid of any in-progress camera transition
            SkipCameraTransition();

            Vector3 newCameraPos = Vector3.zero;
            Vector3 newCameraRot = Vector3.zero;

            switch (CurrentLine.cameraType)
            {
                // explicitly assign the given values
                case DialogLine.CameraMotionType.FreeMotion:
                    // Backs the camera off the given point along its view direction by cameraZoom.
                    // For example, rotation (0,0,0) looks along (0,0,1), so position (0,2,0) with
                    // zoom 5 puts the camera at (0,2,-5), still facing the point.
                    newCameraPos = CurrentLine.newCameraPosition - CurrentLine.cameraZoom *
                                    (Quaternion.Euler(CurrentLine.newCameraRotation) * Vector3.forward);
                    newCameraRot = CurrentLine.newCameraRotation;
                    break;
                // assign the position and rotation relative to the given actor
                case DialogLine.CameraMotionType.SpeakerBased:
                    DialogSpeaker speaker = m_data.GetSpeaker(CurrentLine.speakerToLookAt);
                    GameObject speakerActor = speaker.GetActor();
                    if(speakerActor == null)
                    {
                        // Without an actor the camera is left where it is for this line. The
                        // line's immediate actions have already run.
                        return;
                    }
                    Vector3 relativeTo = speakerActor.transform.position;
                    newCameraPos = relativeTo + CurrentLine.newCameraPosition;
                    // Aims from the new camera position at the speaker's position plus its look-at
                    // offset, so the view frames the speaker rather than the actor's pivot.
                    newCameraRot = Quaternion.LookRotation(relativeTo + speaker.GetLookAtOffset() - newCameraPos).eulerAngles;
                    break;
                // default to the previous camera position/rotation (quick switch)
                default:
                    newCameraPos = m_previousCamera.transform.position;
                    newCameraRot = m_previousCamera.transform.rotation.eulerAngles;
                    break;
            }

            // apply the new camera position to the camera (either with snapping, or transition)
            FollowCamera followCamera = m_dialogCamera.GetComponent<FollowCamera>();
            if (followCamera)
            {
                if (CurrentLine.snapCameraPosition)
                {
                    followCamera.transform.position = newCameraPos;
                }
                else
                {
                    followCamera.SetTransition(newCameraPos, null, null, null, OnCameraTransitionComplete, null, false, CurrentLine.transitionTime);
                }
            }

            // apply the new camera rotation to the camera (by snapping, or by transition)
            RotateCamera rotateCamera = m_dialogCamera.GetComponent<RotateCamera>();
            if (rotateCamera)
            {
                if (CurrentLine.snapCameraRotation)
                {
                    followCamera.transform.rotation = Quaternion.Euler(newCameraRot);
                }
                else if(CurrentLine.snapCameraPosition)
                {
                    // Only one of the two transitions gets OnCameraTransitionComplete: the
                    // position transition when position moves, otherwise the rotation. This way
                    // the after-camera actions run once per line, not twice.
                    rotateCamera.SetTransition(newCameraRot, null, OnCameraTransitionComplete, CurrentLine.transitionTime);
                }
                else
                {
                    rotateCamera.SetTransition(newCameraRot, null, null, CurrentLine.transitionTime);
                }
            }

            if(!CurrentLine.snapCameraPosition || !CurrentLine.snapCameraRotation)
            {
                // if there was any non-snapped transition action, we'll need somewhere to resume at
                // when that transition is done
                m_transitionLine = m_currentLine;
            }
        }
    }

    /// <summary>
    /// When we have completely finished the transition back to normal gameplay
    /// </summary>
    public void OnUICloseTransitionComplete()
    {
        GlobalMapManager mapManager = GameObject.FindObjectOfType<GlobalMapManager>();
        if (MonsterClient.Instance.MonsterActorView)
        {
            // show the monster game hud
            MonsterClient.Instance.MonsterActorView.ShowHUD();
        }
        else if (MonsterClient.Instance.CaveMan)
        {
            // show hud
            MonsterClient.Instance.CaveMan.ShowHUD();
        }
        else if (mapManager != null)
        {
            // show the hud for the map view
            mapManager.ShowHUD();
        }
        else
        {
            // show all the global instructional popups
            InstructionPopup.ShowPopups();
        }

        // unpause the game, if that's what we were doing...
        if(m_currentDialog.m_pauseGame)
        {
            MonoSingleton<BaseClient>.Instance.Unpause();
        }

        // In a cave the actors only return to Idle; the Cinematic value and MoveToBehavior are
        // left as the dialog set them.
        bool cave = MonsterClient.Instance.CaveMan != null;
        foreach (GameObject animBehavior in m_modifiedActors)
        {
            AnimationBehavior tmpAnim = animBehavior.GetComponent<AnimationBehavior>();
            if (tmpAnim)
            {
                if (tmpAnim.ContainsData("Cinematic") && !cave)
                {
                    tmpAnim.SetValue("Cinematic", false);
                }
                tmpAnim.Play("Idle");
            }
            MoveToBehavior tmpMove = animBehavior.GetComponent<MoveToBehavior>();
            if (tmpMove && !cave)
            {
                tmpMove.enabled = true;
            }
        }
        // Cleared so these actors are not reset again when a later dialog ends.
        m_modifiedActors.Clear();
        // hide/end dialog box
        m_dialogUI.RemoveWindow();

        // The previous camera is restored and the dialog camera destroyed only when
        // transitionAtEnd is set; otherwise the dialog camera stays as GameCamera.
        if (m_dialogCamera && m_transitionAtEnd)
        {
            // reset to old camera
            m_previousCamera.enabled = true;
            MonsterClient.Instance.GameCamera = m_previousCamera;
            Destroy(m_dialogCamera.gameObject);
            m_dialogCamera = null;
        }

        // Covers dialogs where no line was flagged markDialogSeen or there was no sector.
        if (!m_completeActionsCalled)
        {
            // shouldn't normally get here
            TriggerDialogCompleteActions();
        }

        // reset the current dialog
        m_currentDialog = null;
        // The sector may already have been marked by a markDialogSeen line; this marks it again
        // and saves.
        if (m_sectorData != null)
        {
            MarkDialogPlayed(m_sectorData);
        }
        // execute the callback if there was one
        if (m_callback != null)
        {
            // m_currentDialog is already null here, so IsDialogPlaying is false and the callback
            // may start the next dialog; StartDialog would otherwise return early.
            m_callback();
        }
    }
    #endregion 

    #region data factory functions

    /// <summary>
    /// This function loads all the resources for creating/showing the dialog UI
    /// </summary>
    public void LoadUIData()
    {
        // if we haven't already, load the list of speakers for the dialog box
        if (m_data == null)
        {
            // If the asset is missing, m_data stays null and the load is retried on the next call.
            GameObject uiObject = AssetFactory.Instance().LoadAsset("Prefabs/Data/DialogData/SpeakerList.prefab") as GameObject;
            if (uiObject)
            {
                m_data = uiObject.GetComponent<DialogUIData>();
            }
        }
    }

    /// <summary>
    /// Pass in the behavior of an actor that's being modified by the dialog, and changes to it will
    /// be undone when the dialog ends.
    /// </summary>
    /// <param name="animBehavior">The behavior animation behavior of the actor to be restored</param>
    public void AddActorToModified(GameObject animBehavior)
    {
        // Duplicates are kept, so an actor added twice is reset twice.
        m_modifiedActors.Add(animBehavior);
    }

    /// <summary>
    /// Get one of the speakers in the speaker list. Indexed by both template (prefab) and level ID
    /// </summary>
    /// <param name="a_speakerID">the ID of the speaker that was entered into the dialog editor</param>
    /// <returns></returns>
    public DialogSpeaker GetDialogSpeaker(int a_speakerID)
    {
        // Loads lazily, so speakers can be looked up before any dialog starts. Returns null if the
        // speaker list could not be loaded.
        if (m_data == null)
        {
            LoadUIData();
        }

        if (m_data != null)
        {
            return m_data.GetSpeaker(a_speakerID);
        }

        return null;
    }
    #endregion

    #region private operations

    /// <summary>
    /// Per the DialogAction interface, called to perform actions from a line of dialog after the camera is done moving.
    /// </summary>
    private void OnCameraTransitionComplete()
    {
        // Uses m_transitionLine, not m_currentLine, because the player may have advanced before
        // the camera arrived; the actions belong to the line that started the move.
        ExecuteActions(true, m_transitionLine);
    }

    /// <summary>
    /// Play all the actions (including minigames) for the line indexed
    /// </summary>
    /// <param name="afterCamera">whether we have in-progress an actions to do after the camera</param>
    /// <param name="line">the line index the actions occur on</param>
    private void ExecuteActions( bool afterCamera, int line)
    {

        // The line index must be within m_lines; only null lists are tolerated.
        if (m_currentDialog != null && m_currentDialog.m_lines != null && m_currentDialog.m_lines[line].dialogActions != null)
        {
            foreach (DialogAction dialogAction in m_currentDialog.m_lines[line].dialogActions)
            {
                // Actions flagged waitForCameraTransition run only from the camera callback; all
                // others run as soon as the line appears.
                if (dialogAction.waitForCameraTransition == afterCamera)
                {
                    dialogAction.Execute(m_data);
                }
            }
        }
    }

    /// <summary>
    /// abandon an open camera behavior transition, and go straight to the end state
    /// </summary>
    private void SkipCameraTransition()
    {
        // skip any transition in the camera behavior as we're starting a new one
        FollowCamera followCamera = m_dialogCamera.GetComponent<FollowCamera>();
        if (followCamera)
        {
            followCamera.SkipTransition();
        }
        RotateCamera rotateCamera = m_dialogCamera.GetComponent<RotateCamera>();
        if (rotateCamera)
        {
            rotateCamera.SkipTransition();
        }
    }

    #endregion

    /// <summary>
    /// Returns the debug ID of the current line
    /// </summary>
    /// <returns></returns>
    public string GetLineDebugID()
    {
        return CurrentLine.localizedText.Key;
    }

    /// <summary>
    /// Static utility function for checking if we should play in-game dialog, to avoid potential duplication issues
    /// </summary>
    /// <param name="dialog">prefab for the dialog we want to play</param>
    /// <param name="isEndDialog">is this an end dialog or start dialog?</param>
    /// <returns></returns>
    public static bool ShouldPlayInGameDialog(GameObject dialog, bool isEndDialog = false)
    {
        // Debug override - always show dialog
        if (MonoSingleton<DebugManager>.Instance && MonoSingleton<DebugManager>.Instance.AlwaysRepeatDialogs)
        {
            // The debug override also bypasses the sector state check below.
            return true;
        }
        // Search by level name for the player sector data for the given sector
        SectorDataInstance sectorData = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(
            MonoSingleton<BaseClient>.Instance.LoadedLevelName);
        if (sectorData == null)
        {
            // A level with no sector record always plays its dialog.
            return true; 
        }
        // Check to make sure the sector is in a valid play state: currently playing sector or on an intro is FTUE phases
        return (sectorData.State == SectorState.Active) || (isEndDialog && sectorData.State == SectorState.Attempted);
    }

    /// <summary>
    /// Static utility function used for sweeping the map for sector dialogs to play
    /// </summary>
    /// <param name="a_inCave">If we're in a cave</param>
    /// <returns>sectors with dialogs not yet played</returns>
    public static SectorDataInstance FindUnplayedSectorDialog(bool a_inCave)
    {
	    foreach (SectorDataInstance sector in MonsterClient.Instance.PlayerDataManager.SectorDataMap.Values)
        {
            // Returns the first match in the map's enumeration order, or null if every eligible
            // sector's dialog has been seen.
            if (sector.CanPlayCompleteDialog && sector.SectorDataTemp.m_loadCaveOnFirstComplete == a_inCave && 
                !MonsterClient.Instance.PlayerDataManager.DialogSeen(GetDialogID(sector.SectorDataTemp)))
            {
                return sector;
            }
        }
        return null;
    }

    /// <summary>
    /// If we re-show the same dialog twice between restarts, count it only once.
    /// </summary>
    /// <param name="sector">sector to mark as shown</param>
    public static void MarkDialogPlayed(SectorDataInstance sector)
    {
        // Saves all dialog data on every call, not just the first.
        MonsterClient.Instance.PlayerDataManager.MarkDialogSeen(GetDialogID(sector.SectorDataTemp));
        MonsterClient.Instance.PlayerDataManager.SaveAllDialogData();
    }

    /// <summary>
    /// Convert sector to ID
    /// </summary>
    /// <param name="a_sector"></param>
    /// <returns></returns>
    private static int GetDialogID(SectorDataTemplate a_sector)
    {
        // Sectors with no completion dialog all map to ID 0.
        return (a_sector != null && a_sector.m_dialogOnComplete != null) ? (int)a_sector.m_dialogOnComplete.gameObject.GetComponent<TemplateID>() : 0;
    }

    /// <summary>
    /// Trigger any actions before level start marked for dialog complete
    /// </summary>
    private void TriggerDialogCompleteActions()
    {
        // Unlike ExecuteActions, this expects every line's dialogActions to be non-null.
        foreach (DialogLine dialogLine in m_currentDialog.m_lines)
        {
            foreach (DialogAction dialogAction in dialogLine.dialogActions)
            {
                dialogAction.OnDialogComplete(m_data);
            }
        }
        // Set after the loop, so both callers see the actions as done only once every line has
        // been processed.
        m_completeActionsCalled = true;
    }
}
