/*
 * Builds the scrolling credits list and leaves for the main menu when it is done. Start spawns the
 * preloader and runs InitCredits, which waits for precaching and localization, then adds pooled
 * header, spacer and line objects one per frame from m_sections. It then centers the table,
 * stretches the scroll tween to the table height at the authored speed, and plays it. Either the
 * back button or a timer set after the scroll returns to the main menu, and both share
 * m_creditsClosed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CreditsSection
{
	public LocalizationText header;
	public List<LocalizationText> topSection = new List<LocalizationText>();
	public List<LocalizationText> bottomSection = new List<LocalizationText>();
}

public class CreditsScreen : MonoBehaviour 
{
	public List<CreditsSection>	m_sections;
	public GameObject m_headerPrefab;
	public GameObject m_headerSpacePrefab;
	public GameObject m_linePrefab;
	public GameObject m_lineSpacePrefab;
	
	public int m_creditsScrollPadding = 100;
	
	public UITable m_table;
	public UIPanel m_creditsPanel;
	public TweenPosition m_creditsTween;
	public GameObject m_preloader;
	private bool m_creditsClosed = false;

	public void Start()
	{
		CoreObjectFactory.cofSingleton.CreateCoreObject(m_preloader);
		StartCoroutine ("InitCredits");
	}

	public void OnBackButton()
	{
		m_creditsClosed = true;
		MonsterClient.Instance.ClientEventManager.UnregisterEvent (Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		MonsterClient.Instance.StartZone (Constants.MAIN_MENU);
	}
	
	public void OnAndroidBackButton (EventParticipant a_participant, Events a_event)
	{
		if (!MonsterClient.Instance.CanUseBackButton())
			return;
		OnBackButton ();
	}
	
	private IEnumerator InitCredits()
	{
		ObjectPrecacheBehavior objectBehavior  = m_preloader.GetComponent<ObjectPrecacheBehavior>();
		LocalizationPrecacheBehavior localizationBehavior  = m_preloader.GetComponent<LocalizationPrecacheBehavior>();
		
		// Polls every half second; if either component is missing from the preloader, the wait is
		// skipped entirely.
		while (objectBehavior != null && localizationBehavior != null && (!objectBehavior.PrecacheComplete || !localizationBehavior.m_localizedDataLoaded))
		{
			yield return new WaitForSeconds(0.5f);
		}
		foreach(CreditsSection section in m_sections)
		{
			AddLabelToTable(m_headerPrefab, section.header.Text);
			// Each object added is followed by a one-frame pause, so the list is built across many
			// frames.
			yield return 0;
			AddToTable (m_lineSpacePrefab);
			yield return 0;
			foreach (LocalizationText line in section.topSection)
			{
				AddLabelToTable(m_linePrefab, line.Text);
				yield return 0;
			}
			
			// The spacer between the top and bottom lists is added only when both lists have
			// entries.
			if(section.topSection.Count > 0 && section.bottomSection.Count > 0)
			{
				AddToTable (m_lineSpacePrefab);
				yield return 0;
			}
			
			foreach (LocalizationText line in section.bottomSection)
			{
				AddLabelToTable(m_linePrefab, line.Text);
				yield return 0;
			}
			
			AddToTable (m_headerSpacePrefab);
			yield return 0;
		}
			
		//Center everything again, since the screen would be oddly centered with the size difference
		m_table.Reposition ();
		Vector3 oldTablePosition = m_table.transform.localPosition;
		Bounds tableBounds = NGUIMath.CalculateRelativeWidgetBounds(m_table.transform);
		// Moves the table left by half its measured width while keeping its y and z.
		m_table.transform.localPosition = new Vector3(-Mathf.Abs (tableBounds.max.x - tableBounds.min.x) / 2, oldTablePosition.y, oldTablePosition.z);
		
		//Set scrolling ratio dependant on scrolling length
		float posPerSecond = m_creditsTween.to.y / m_creditsTween.duration;
		m_creditsTween.to = new Vector3(0, Mathf.Abs(tableBounds.max.y - tableBounds.min.y) + m_creditsScrollPadding, 0);
		m_creditsTween.duration = m_creditsTween.to.y / posPerSecond;

		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		EventParticipant participant = new EventParticipant();
		EventManager.NotifyEventAll(Events.EVENT_ON_ALL_OBJECTS_READY, participant);
		UIUtils.ReenableTweens(m_creditsPanel.gameObject, 0, false, true, true, false);
		// Fires five seconds after the scroll ends.
		TimerWheel.sm_Instance.AddTimer(m_creditsTween.duration + 5.0f, false, false, (TimerWheel.Timer t) => OnCreditsFinished(), null, false);	//start timer
	}
	
	private void OnCreditsFinished()
	{
		// Does nothing if the back button already closed the credits.
		if (m_creditsClosed)
			return;
		m_creditsClosed = true;
		MonsterClient.Instance.ClientEventManager.UnregisterEvent (Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
	}
	
	private void AddLabelToTable(GameObject a_prefab, string text)
	{
		GameObject newLabel = AddToTable(a_prefab);
		UILabel label = newLabel.GetComponent<UILabel>();
		label.text = text;
	}

	private GameObject AddToTable (GameObject a_prefab)
	{
		GameObject obj = MonsterClient.Instance.PoolManager.RequestObject(a_prefab);
		// Prefixes the three-digit count of existing children, so with seven children the name
		// starts with "007".
		obj.name = m_table.transform.childCount.ToString("D3") + a_prefab.name;
		UIUtils.SetParentKeepLocalTransform(obj.transform, m_table.transform);
		return obj;
	}
}
