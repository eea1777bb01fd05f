/*
 * Applies the template's effects to each occupant observing this object once the tile map is
 * ready, and removes them again on death or on removal from the world. Start hooks the map-ready
 * callback and the death event. MapIsReady clones every template effect for each observing object
 * that has an EffectBehavior and records the clones. RemoveEffects calls OnRemoveEffect on each
 * recorded clone and clears the flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObservedOccupantsEffectBehavior : BehaviorInstance
{
    private GameOccupantInfo m_occupant;

    /// <summary>
    /// Guards MapIsReady; it is set before the early returns, so a missing occupant or template is
    /// not retried.
    /// </summary>
    private bool m_isEffected = false;

    private List<MonsterEffect> m_appliedEffects = new List<MonsterEffect>();
    
    private EventManager m_eventManager = null;

    public void Start()
    {
        MonsterClient.Instance.TileMap.RegisterForMapReady(MapIsReady);  // Hook into when the map is created.
        m_eventManager = gameObject.GetComponent<EventManager>();
        RegisterEvents();
    }

	private void RegisterEvents()
	{
		if (m_eventManager != null)
		{
			m_eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
		}
    }

    private void UnregisterEvents()
    {
		if (m_eventManager != null)
		{
			m_eventManager.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
    }

	public void MapIsReady(GameTileMap a_map)
	{
        if (m_isEffected == false)
        {
		    // Unregistering stops later map-ready notifications from reaching this instance.
		    a_map.UnregisterMapReady(MapIsReady);     // unregister ourselves
            m_isEffected = true;
            TileOccupant tileOccupant = gameObject.GetComponent<TileOccupant>();
		    if (tileOccupant == null)
		    {
			    return;
		    }
            m_occupant = tileOccupant.OccupantInfo;
            ObservedOccupantsEffectBehaviorTemplate template = m_pTemplate as ObservedOccupantsEffectBehaviorTemplate;
		    if (template == null)
		    {
			    return;
		    }
            if (m_occupant != null && m_occupant.ObservingOccupants != null && m_occupant.ObservingOccupants.Count > 0)
		    {
			    List<GameObject> observing = m_occupant.GetObserving(MonsterClient.Instance.TileMap.Template);
			    // Apply our effect to all observing occupants
			    foreach (GameObject instanceGameObject in observing)
			    {
				    EffectBehavior effectBehavior = instanceGameObject.GetComponent<EffectBehavior>();
				    if (!effectBehavior)
				    {
					    continue;
				    }

				    foreach (MonsterEffect monsterEffect in template.m_monsterEffects)
				    {
					    // Each target gets its own clone, and that clone is what RemoveEffects
					    // later removes.
					    MonsterEffect effectClone = monsterEffect.Clone();
					    EventParticipant effectParticipants = ApplyTargetEffectAction.NewEffectParticipant(instanceGameObject, instanceGameObject, effectClone, null);
					    effectBehavior.ApplyEffect(effectParticipants, effectClone, true);
					    m_appliedEffects.Add(effectClone);
				    }
			    }
		    }
        }
    }

    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        RemoveEffects();
        UnregisterEvents();
    }

    private void RemoveEffects()
    {
        if (m_appliedEffects == null || m_appliedEffects.Count == 0)
	    {
		    return;
	    }
	    for (int i = 0; i < m_appliedEffects.Count; ++i)
	    {
		    MonsterEffect appliedEffect = m_appliedEffects[i];
		    if (appliedEffect != null)
		    {
			    appliedEffect.OnRemoveEffect();
		    }
	    }
        // Clearing the flag lets MapIsReady apply effects again if it is called later.
        m_appliedEffects.Clear();
        m_isEffected = false;
    }

    private void OnDeath(EventParticipant aParticipant, Events aEvent)
    {
        RemoveEffects();
    }
}
