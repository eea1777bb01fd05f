/*
 * Shows a different set of child models as an object's health drops. The template lists damage
 * states, each with a health threshold, a name keyword, a damage state value and a switch action.
 * When added to the world, the behaviour groups the children whose names match each keyword, hides
 * them, shows the state for full health and subscribes to damage and death events. Removal from
 * the world unsubscribes. Each later event recomputes the health fraction and picks a state, and
 * only a change of state swaps models.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
public class DamageMeshSwap
{
	public GameAction			m_action = new GameAction();
	/// <summary>
	/// A fraction of max health. The state qualifies once health is at or below it, and values
	/// above 1 are never chosen.
	/// </summary>
	public float				healthPercentToSwitch = 0;
	public DamageState			m_damagedState = DamageState.NOT_DAMAGED;
	/// <summary>
	/// Matched as a substring of child names. An empty keyword matches no child.
	/// </summary>
	public string				m_keyword;
}

[System.Serializable]
[PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
public class MeshSwapBehaviorTemplate : BehaviorTemplate
{
	public SerializedList		m_meshList = new SerializedList(typeof(DamageMeshSwap));
	public override string BehaviorName()
	{
		return "MeshSwapBehavior";
	}
	public void OnPostLoad()
	{
		m_meshList.SetListType(typeof(DamageMeshSwap));
	}
}

public class MeshSwapBehavior : BehaviorInstance
{
	/// <summary>
	/// Null until a state is chosen, and until then DamageState reports NOT_DAMAGED.
	/// </summary>
	protected DamageMeshSwap						m_currentState = null;
	/// <summary>
	/// Filled once in OnAddToWorld. A child whose name holds several keywords is listed under each
	/// state.
	/// </summary>
	protected Dictionary<DamageMeshSwap, List<GameObject>> 	m_stateObjects = new Dictionary<DamageMeshSwap, List<GameObject>>();
	protected EventManager							m_eventManager;
	protected GameActionBehavior					m_actionBehavior;
	protected ActorData								m_actorData;

	public DamageState DamageState
	{
		get
		{
			if (m_currentState == null)
				return global::DamageState.NOT_DAMAGED;
			return m_currentState.m_damagedState;
		}
	}

	public override void InitBehavior( BehaviorTemplate a_pTemplate )
	{
		base.InitBehavior( a_pTemplate );

		MeshSwapBehaviorTemplate template = m_pTemplate as MeshSwapBehaviorTemplate;
		if (template)
		{
			template.m_meshList.LoadList();
		}
	}

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();

		m_actionBehavior = gameObject.GetComponentInChildren<GameActionBehavior>();

		MeshSwapBehaviorTemplate template = m_pTemplate as MeshSwapBehaviorTemplate;
		// Passing true includes inactive children, so models already hidden are still found.
		foreach (DamageMeshSwap mesh in template.m_meshList)
		{
			// Find models to uniformly swap/scale
			foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>(true))
			{
				// This is a model
				if (!string.IsNullOrEmpty(mesh.m_keyword) && trans.gameObject.name.Contains(mesh.m_keyword))
				{
					if (!m_stateObjects.ContainsKey(mesh))
						m_stateObjects.Add(mesh, new List<GameObject>());

					m_stateObjects[mesh].Add(trans.gameObject);
					// All matched models start hidden. Only the chosen state's models are shown
					// again.
					trans.gameObject.SetActive(false);
				}
			}
		}

		// Show the default
		UpdateDamageModels(1.0f);

		m_eventManager = gameObject.GetComponentInChildren<EventManager>();
		m_actorData = gameObject.GetComponentInChildren<ActorData>();
		if (m_eventManager)
		{
			// After setup, swaps happen only on these two events.
			m_eventManager.RegisterForEvent(Events.EVENT_ON_DAMAGE, OnDamage);
			m_eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
		}
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();

		if (m_eventManager != null)
		{
			m_eventManager.UnregisterEvent(Events.EVENT_ON_DAMAGE, OnDamage);
			m_eventManager.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
	}

	public void OnDamage(EventParticipant a_participant, Events a_event)
	{
		if (m_actorData)
		{
			// For example, Health 30 of MaxHealth 100 gives 0.3. With thresholds 1.0, 0.5 and 0.2,
			// that selects the 0.5 state.
			float healthPercent = m_actorData.Health / m_actorData.MaxHealth;
			UpdateDamageModels(healthPercent);
		}
	}

	public void OnDeath(EventParticipant a_participant, Events a_event)
	{
		// Zero meets every threshold from 0 to 1, so the lowest of those wins.
		UpdateDamageModels(0.0f);
	}

	private void UpdateDamageModels(float healthPercent)
	{
		MeshSwapBehaviorTemplate template = m_pTemplate as MeshSwapBehaviorTemplate;
		float bestPercent = 1.0f;
		// If no threshold qualifies, the loop leaves the current state in place and nothing
		// changes.
		DamageMeshSwap bestMesh = m_currentState;

		// Find the first most recent health state that matches our requirements
		foreach (DamageMeshSwap mesh in template.m_meshList)
		{
			// Picks the lowest threshold that is not below the health fraction. Because of <=, a
			// later entry wins a tie.
			if (healthPercent <= mesh.healthPercentToSwitch &&
				mesh.healthPercentToSwitch <= bestPercent)
			{
				bestPercent = mesh.healthPercentToSwitch;
				bestMesh = mesh;
			}
		}

		// Damage that stays within the same band reaches here without any swap.
		if (bestMesh != m_currentState)
		{
			bool		wasHighligted = false;

			// update it!
			if (m_currentState != null && m_stateObjects.ContainsKey(m_currentState))
			{
				// Clear any outstanding damage actions
				m_currentState.m_action.Stop(null, 0.0f);

				// Run the switch action on each existing targert
				GameActionContext		context = new GameActionContext(m_pCoreObject, bestMesh.m_action, null, null);
				// The new state's action runs only on this object, and only when an earlier state
				// existed, so the first selection runs no action.
				List<GameObject>		targets = new List<GameObject>();
				targets.Add(gameObject);

				CommandTargetData		targetData = new CommandTargetData(targets);
				context.AddData(targetData);

				// Run the switch action
				m_actionBehavior.StartAction(context,false);


				// The outline shader is checked before the old models are hidden, so the highlight
				// can be restored on the new ones.
				Renderer[] rendererMaterial = AcquireTargetBehavior.GetRenderers( gameObject );
				if (rendererMaterial != null && rendererMaterial.Length > 0)
				{
					foreach( Renderer renderer in rendererMaterial )
					{
						if (renderer.material.shader.name == "Outline/DiffuseSilhouette")
						{
							wasHighligted = true;
							break;
						}
					}
				}

				// De-activate all the current targets
				foreach (GameObject go in m_stateObjects[m_currentState])
				{
					// Hides the models of the state being left.
					go.SetActive(false);
				}
			}

			// Beginning the active state of the currently set up models
			if (bestMesh != null && m_stateObjects.ContainsKey(bestMesh))
			{
				foreach (GameObject go in m_stateObjects[bestMesh])
				{
					go.SetActive(true);
				}

				// Dirty hack to fix highlighting after mesh switch
				if (wasHighligted)
				{
					// Restores the highlight through the AcquireTargetBehavior of the object
					// tagged as the monster.
					GameObject 				monster = GameObject.FindWithTag(Constants.TAG_MONSTER);
					monster.GetComponent<AcquireTargetBehavior>().HighlightTarget(gameObject,false);
				}
			}

			// Set even when the new state matched no models, so DamageState follows the chosen
			// entry.
			m_currentState = bestMesh;
		}
	}
}
