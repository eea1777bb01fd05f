/*
 * Shows a world-space health slider over an actor and fades it out when no Display call arrives
 * within the sector's building health bar timer. After the hide tweens finish, the actor view
 * removes the bar, and Remove clears the target and returns it to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthBar : MonoBehaviour
{
	private static readonly int TG_START_DISPLAY = 1;
	private static readonly int TG_HIDE_DISPLAY = 2;
	
	public Placard m_placard;
	public UISlider m_slider;
	public bool m_useHealthBarTimer = true; // disable this for use with non-world space elements like UI
	
	private ActorData m_actor;
	private float m_lastDisplayTime = 0;
	private bool m_hiding;

	void Update()
	{
		// The timer check is skipped while already hiding, or when there is no target or no sector
		// constants.
		if(m_useHealthBarTimer && (MonsterClient.Instance != null && MonsterClient.Instance.SectorConstants != null && m_actor != null && m_hiding == false))
		{
			if(Time.time - m_lastDisplayTime > MonsterClient.Instance.SectorConstants.m_buildingHealthBarTimer)
				Hide();
		}
	}
	
	public void SetTarget(ActorData a_target)
	{
		m_actor = a_target;
		m_placard.m_target = a_target.transform;
		m_hiding = false;
		
		UIUtils.ReenableTweens(this.gameObject, TG_START_DISPLAY, false, true, true, false);
	}
		
	public void Display(float a_percent)
	{
		m_lastDisplayTime = Time.time;
		
		m_slider.value = a_percent;
				
		// A Display call during the hide tween reverses it by stopping the hide group and
		// replaying the show group.
		if(m_hiding)
		{
			m_hiding = false;
			UIUtils.StopTweens(this.gameObject, TG_HIDE_DISPLAY, false, true, true, false);
			UIUtils.ReenableTweens(this.gameObject, TG_START_DISPLAY, false, true, true, false);
		}
	}
	
	private void Hide()
	{
		m_hiding = true;
		UIUtils.SetLastTweenCallback(this.gameObject, TG_HIDE_DISPLAY, new EventDelegate.Callback(OnHidden), false);
		UIUtils.ReenableTweens(this.gameObject, TG_HIDE_DISPLAY, false, true, true, false);
	}
	
	private void OnHidden()
	{
		// The callback removes itself from the finishing tween before the actor view removes the
		// bar.
		EventDelegate.Remove(UITweener.current.onFinished, OnHidden);
		MonsterClient.Instance.MonsterActorView.RemoveHealthBar(m_actor);
	}
	
	public void Remove()
	{
		m_actor = null;
		MonsterClient.Instance.PoolManager.ReturnObject(this.gameObject);
	}
}
