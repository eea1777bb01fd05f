/*
 * Lets a chest grant a reward when a monster hits it with its basic attack after the chest is
 * dead. On add to world it registers for attack events and maps each reward type to the game
 * action the template configures for it. An attack asks GiftManager for a reward type, builds the
 * matching reward with blueprint and creepling fallbacks, and starts the mapped action with the
 * reward attached. InitBehavior must run first so the template's action list is loaded before
 * OnAddToWorld reads it.
 */
using UnityEngine;
using Platform.Logging;
using System;
using System.Collections.Generic;

public class TreasureChestBehavior : BehaviorInstance
{
	protected ActorData m_actorData = null;
	protected EventManager m_eventManager = null;
	protected GameActionBehavior m_actionBehavior = null;
	protected DataCacheBehavior m_dataCacheBehavior = null;

	protected bool m_bAllowDeathActionReplacement = true;

	/// <summary>
	/// Only reward types with a configured action get an entry; a later lookup decides whether any
	/// action runs.
	/// </summary>
	Dictionary<GiftManager.GiftFinderType,GameAction> m_actionMap = new Dictionary<GiftManager.GiftFinderType,GameAction>();

	//==========================================================================================================
	public override void InitBehavior (BehaviorTemplate a_pTemplate)
	{
		base.InitBehavior (a_pTemplate);
		TreasureChestBehaviorTemplate treasureTemplate = m_pTemplate as TreasureChestBehaviorTemplate;
		if (treasureTemplate)
		{
			// Loads the serialized chest action list so GetByType can search it later.
			treasureTemplate.m_chestActions.LoadList();
		}
	}

	//==========================================================================================================
	public override void OnAddToWorld ()
	{
		base.OnAddToWorld ();
		m_actorData = gameObject.GetComponent<ActorData>();
		m_eventManager = gameObject.GetComponent<EventManager>();
		m_actionBehavior = gameObject.GetComponent<GameActionBehavior>();
		m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		if (m_eventManager)
		{
			m_eventManager.RegisterForEvent(Events.EVENT_ON_ATTACK, OnAttackEvent);
		}

		TreasureChestBehaviorTemplate treasureTemplate = m_pTemplate as TreasureChestBehaviorTemplate;
		if (treasureTemplate != null)
		{//Initialize game actions
			// Walks every reward type; GetByType returns the first matching holder's action, or
			// null when none is configured.
			foreach (GiftManager.GiftFinderType eType in Enum.GetValues(typeof(GiftManager.GiftFinderType)))
			{
				GameAction action = treasureTemplate.GetByType(eType);
				if (action != null)
				{
					//do this so we don't need to duplicate in xml
					action.Initialize(gameObject);
					m_actionMap.Add(eType, action);
				}
			}
		}
	}

	//==========================================================================================================
	public override void OnRemoveFromWorld ()
	{
		base.OnRemoveFromWorld ();
		if (m_eventManager != null)
		{
			m_eventManager.UnregisterEvent(Events.EVENT_ON_ATTACK, OnAttackEvent);
		}
	}

	//==========================================================================================================
	public void OnAttackEvent(EventParticipant a_participant, Events a_event)
	{
		if(a_participant == null)
			return;

		AttackData attackData = a_participant.GetDataByType<AttackData>();
		if(attackData == null)
			return;

		AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
		GameObject attacker = attackData.GetAttacker();
		DataCacheBehavior dataCache = attacker.GetComponent<DataCacheBehavior>();

		CoreObject coreObj = gameObject.GetComponent<CoreObject>();

		if(abilityData == null)
			return;

		// A reward is granted only when the chest is already dead, the attacker has the monster
		// tag and the hit is that attacker's basic attack; all other hits are ignored.
		if(m_actorData.IsDead &&
				attacker.CompareTag(Constants.TAG_MONSTER) &&
				abilityData.Instance == dataCache.AbilityBehavior.BasicAttack)
		{
			TreasureChestBehaviorTemplate treasureTemplate = m_pTemplate as TreasureChestBehaviorTemplate;
			GiftManager.GiftFinderResult rewardData = GiftManager.GetTreasureChestReward(treasureTemplate.m_treasureChestData);
			GiftManager.GiftRewardData reward = null;

			if(rewardData.GiftFinderType == GiftManager.GiftFinderType.Atomium)
			{
				// Sector id 0 is passed when the game manager has no sector data.
				uint sectorUnlockId = (MonsterClient.Instance.GameManager.SectorData == null ? 0 : MonsterClient.Instance.GameManager.SectorData.SectorId);
				reward = GiftManager.GetAtomiumReward(treasureTemplate.m_treasureChestData.m_atomiumGiftData, sectorUnlockId, "Treasure", true);
			}
			else if(rewardData.GiftFinderType == GiftManager.GiftFinderType.BluePrintPiece)
			{
				// Example: with m_rareBlueprintPercentage at 0.25, a roll of 0.2 asks for a level
				// piece and a roll of 0.3 asks for a regular piece.
				bool bUnlockLevelPiece = UnityEngine.Random.Range(0f, 1f) <= treasureTemplate.m_treasureChestData.m_rareBlueprintPercentage;
				reward = GiftManager.GetBlueprintPiece(bUnlockLevelPiece);
				// When no level piece is available, it retries once with a regular piece.
				if(bUnlockLevelPiece	&& reward == null)
				{//failed to find level piece
					reward = GiftManager.GetBlueprintPiece(false);
				}

				// With no blueprint piece at all, it falls back to creeplings and rewrites the
				// type so the creepling action is the one started.
				if(reward == null)
				{
					reward = GetCreeplingReward(treasureTemplate);
					rewardData.GiftFinderType = GiftManager.GiftFinderType.Creepling;
				}
				else
				{
					// Found pieces are queued on BlueprintAddedWindow's static list.
					BlueprintAddedWindow.m_levelPieces.Add(reward);
				}
			}
			else if(rewardData.GiftFinderType == GiftManager.GiftFinderType.Creepling)
			{
				reward = GetCreeplingReward(treasureTemplate);
			}
			else if(rewardData.GiftFinderType == GiftManager.GiftFinderType.Human)
			{
				reward = GiftManager.GetHumanReward(treasureTemplate.m_treasureChestData.m_humanGiftData, treasureTemplate.m_treasureChestData.m_minHumans, treasureTemplate.m_treasureChestData.m_maxHumans);
			}
			else if(rewardData.GiftFinderType == GiftManager.GiftFinderType.HealingCharge)
			{
				reward = GiftManager.GetHealingChargeReward(treasureTemplate.m_treasureChestData.m_healingChargeGiftData, true);
			}

			// A type not handled above, or a builder that returns null, logs an error and starts
			// no action.
			if(reward == null)
			{
				Logger.LogError("TreasureChestBehavior", "Reward is null for GiftType - " + rewardData.GiftFinderType + " on object - " + gameObject);
				return;
			}

			// Reward types without a mapped action start nothing, even though the reward was
			// already built.
			if(m_actionMap.ContainsKey(rewardData.GiftFinderType))
			{
				GameAction rewardAction = m_actionMap[rewardData.GiftFinderType];
				// The action runs on this chest's CoreObject, the reward travels as
				// CommandTreasureData, and the action's own QueueAction setting is passed along.
				GameActionContext context = new GameActionContext(coreObj, rewardAction, null, null);
				CommandTreasureData cmdTreasureData = new CommandTreasureData(reward);
				context.AddData(cmdTreasureData);
				m_actionBehavior.StartAction(context, context.GetAction().QueueAction);
			}
		}
	}

	/// <summary>
	/// Builds a creepling reward from the chest's creepling gift data and its minimum and maximum
	/// counts.
	/// </summary>
	private GiftManager.GiftRewardData GetCreeplingReward(TreasureChestBehaviorTemplate a_template)
	{
		return GiftManager.GetCreeplingReward(a_template.m_treasureChestData.m_creeplingGiftData, a_template.m_treasureChestData.m_minCreeplings, a_template.m_treasureChestData.m_maxCreeplings, false);
	}
}
