/*
 * When the owner dies, creates an area effect from its element's target area effect with the
 * template's explosion radius, but only if that element is marked ExplodingFodder. OnAddToWorld
 * caches the owner's DataCacheBehavior and the template, copies the radius and registers for
 * death. OnRemoveFromWorld unregisters and clears both references.
 */
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class ElementalFodderBehaviorTemplate : BehaviorTemplate
{
	public override string BehaviorName()
	{
		return "ElementalFodderBehavior";
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fExplosionRadius = 50.0f;
}

public class ElementalFodderBehavior : BehaviorInstance
{
	/// <summary>
	/// Subsystem tag passed to every log call here.
	/// </summary>
	private static string SUBSYSTEM = "ElementalFodderBehavior";

	public ElementalFodderBehaviorTemplate Template { get; set; }
	protected DataCacheBehavior m_dataCacheBehavior;

	protected float m_fExplosionRadius;

	public override void OnAddToWorld( )
	{
		base.OnAddToWorld( );
		m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		// On either failure it logs and returns before registering, so the owner's death triggers
		// no explosion.
		if (!m_dataCacheBehavior)
		{
			Logger.LogError(SUBSYSTEM, "Unable to retrieve DataCacheBehavior from  " + gameObject.name);
			return;
		}
		Template = m_pTemplate as ElementalFodderBehaviorTemplate;
		if (!Template)
		{
			Logger.LogError(SUBSYSTEM, "Unable to retrieve ElementalNodeBehaviorTemplate from template on " + gameObject.name);
			return;
		}
		m_fExplosionRadius = Template.m_fExplosionRadius;

		RegisterForEvents();
	}

	public override void OnRemoveFromWorld( )
	{
		base.OnRemoveFromWorld();

		// UnregisterEvents needs m_dataCacheBehavior, so it runs before that field is cleared.
		UnregisterEvents();

		m_dataCacheBehavior = null;
		Template = null;
	}

	/// <summary>
	/// Returns without effect when the cache, element behavior, element or target area effect is
	/// missing, or when the element is not ExplodingFodder. Otherwise it builds a new AreaEffects
	/// from the target area effect and overrides its radius, 50 by default.
	/// </summary>
	public void ApplyNodeAOE()
	{
		if (m_dataCacheBehavior == null || m_dataCacheBehavior.ElementBehavior == null || m_dataCacheBehavior.ElementBehavior.Element == null || m_dataCacheBehavior.ElementBehavior.Element.m_targetAreaEffect == null || !m_dataCacheBehavior.ElementBehavior.Element.ExplodingFodder)
			return;

		AreaEffects areaEffect = new AreaEffects(m_dataCacheBehavior.ElementBehavior.Element.m_targetAreaEffect);
		areaEffect.m_radius = m_fExplosionRadius;
		m_dataCacheBehavior.ApplyAreaEffectsBehavior.CreateAreaEffect(areaEffect);
	}

	protected void RegisterForEvents()
	{
		if (m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
		{
			m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
		}
	}
	protected void UnregisterEvents()
	{
		if (m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
		{
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
	}

	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		ApplyNodeAOE();
	}
}
