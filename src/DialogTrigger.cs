/*
 * Starts a dialog once every scene object reports ready, if this trigger's requirements pass and
 * nothing else should show first. When the dialog ends it marks its id seen, saves, and starts any
 * linked tutorial popup.
 */
using UnityEngine;

public class DialogTrigger : MonoBehaviour 
{
	public int m_id = 0;
	public RequirementList m_requirements = new RequirementList();
	public GameObject m_dialogToPlay;
	public GameObject m_associatedTutorial;

	EventManager m_eventManager;

	UIPopupController m_tutorialComponent = null;
	
	private void Awake()
	{
		m_tutorialComponent = m_associatedTutorial == null ? null : m_associatedTutorial.GetComponent<UIPopupController>();
		m_eventManager = gameObject.GetOrAddComponent<EventManager>();
		m_eventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady);
	}
	
	private void OnDestroy()
	{
		if(m_eventManager)
		{
			m_eventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady);
		}
	}

	bool ShouldShowDialog()
	{
		// Any pending sector dialog, an active tutorial, or a tutorial popup that wants to show
		// blocks this trigger.
		SectorDataInstance unplayedSectorDialog = DialogManagerBehavior.FindUnplayedSectorDialog(MonsterClient.Instance.CaveMan != null);
		if(!ReadyToShow() || UIPopupController.TutorialActive() || unplayedSectorDialog != null)
		{
			return false;
		}
		
		UIPopupController[] popups = GameObject.FindObjectsOfType(typeof(UIPopupController)) as UIPopupController[];
		foreach(UIPopupController tutorial in popups)
		{
			if(tutorial.ShouldShowTutorial())
			{
				return false;
			}
		}
		
		// A trigger with no linked tutorial gives way to any other trigger that has one and is
		// ready to show.
		if(m_associatedTutorial == null) // if we're stand-alone, only allow us to show if we're loaded in aftyer all _independent_ tutorials
		{
			DialogTrigger[] triggers = GameObject.FindObjectsOfType(typeof(DialogTrigger)) as DialogTrigger[];
			foreach(DialogTrigger trigger in triggers)
			{
				if(trigger == this || trigger.m_associatedTutorial == null)
				{
					continue;
				}
				
				if(trigger.ReadyToShow()) // if we're ready to show, then _in the future_ that trigger will be showing before us
				{
					return false;
				}
			}
		}
		return true;
	}

	bool ReadyToShow()
	{
		// A dialog counts as seen only if m_id is nonzero and seen and any linked tutorial is also
		// seen; with m_id 0 it is never seen, so it shows whenever requirements pass.
		bool seenDialog = (m_id != 0 && MonsterClient.Instance.PlayerDataManager.TutorialSeen(m_id)) && (!m_tutorialComponent || MonsterClient.Instance.PlayerDataManager.TutorialSeen(m_tutorialComponent.m_id));
		return m_requirements.TestRequirement(null) && !seenDialog;
	}
	
	void OnObjectsReady(EventParticipant a_participant, Events a_events)
	{
		// This is also looked up in Awake because ReadyToShow reads it, from this
		// trigger and from others.
		m_tutorialComponent = m_associatedTutorial == null ? null : m_associatedTutorial.GetComponent<UIPopupController>();

		if(ShouldShowDialog())
		{
			// Marks this trigger as the active tutorial so other popups and triggers hold off
			// until OnDialogComplete clears it.
			UIPopupController.SetActiveTutorial(gameObject);
			MonsterClient.Instance.DialogManager.StartDialog(m_dialogToPlay, OnDialogComplete, true, null);
		}
	}

	void OnDialogComplete()
	{
		// Id 0 is never recorded, matching ReadyToShow, which never treats it as seen.
		if(m_id != 0)
		{
			MonsterClient.Instance.PlayerDataManager.MarkTutorialSeen(m_id);
			MonsterClient.Instance.PlayerDataManager.SaveAllTutorialData();
		}
		
		UIPopupController.SetActiveTutorial(null);
		
		if(m_tutorialComponent)
		{
			m_tutorialComponent.ForceStart();
		}
	}
}
