/*
 * An NGUI widget that adds a collider to its object and resizes that collider whenever the widget
 * changes.
 */
using UnityEngine;

public class ClickBlocker : UIWidget
{	
	BoxCollider m_collider;

	override protected void OnStart()
	{
		NGUITools.AddWidgetCollider(gameObject);

		m_collider = gameObject.GetComponent<BoxCollider>();
	}

	void OnEnable()
	{
		panel = UIPanel.Find(transform);
	}
	
	override protected void OnUpdate()
	{
		base.OnUpdate();

		if(mChanged == true)
		{
			NGUITools.UpdateWidgetCollider(m_collider, false);
		}
	}
}
