/*
 * Holds the saved, designer-set configuration of one ability and decides whether an object is a
 * legal target for it, while AbilityNotification pairs an ability notification type with localized
 * text. Every serialized field carries the PF_SAVE flag, and most properties below expose those
 * fields read-only. ValidateTarget runs a fixed chain of checks: the target's own state, the
 * excluded actor types and object references, the team rules in IsValidTeamTarget, the
 * movement-layer mask through CanImpact, and finally the valid-target flags. GetLevelData turns a
 * 1-based level into an entry of m_abilityLevels, and OnPreSave gives the template an id through
 * GenId when it has none.
 */
using UnityEngine;
using System.Collections.Generic;


// Custom notifications according to ability events
[System.Serializable]
public class AbilityNotification
{
	public AbilityNotificationType m_notificationType;
	public LocalizationText m_notificationText;
}


[System.Serializable]
public class AbilityTemplate : BehaviorTemplate
{
	///
	/// PF_SAVE
	///
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string m_sAbilityName;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string m_sAbilityDebugName;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_iAbilityId;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_iPriorityLevel;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public TargetType m_eTargetType;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ValidTargetType m_validTargets;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public TeamTargetType m_teamTargetType;  //Friendlies, Enemies, Self

	/// <summary>
	/// ValidateTarget rejects any target whose ActorData actor type is in this list; an empty or
	/// null list excludes nothing.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<ActorType> m_ExcludedTargetActorTypes = new List<ActorType>();  //Just pick out a couple, if you don't want to target every actor

	/// <summary>
	/// Matched in ValidateTarget by CoreObject.GetTemplateID, so any object sharing the referenced
	/// object's template id is rejected, not only one instance.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<AssetRef> m_ExcludedObjectRefs = new List<AssetRef>();			//just these exact objects

	/// <summary>
	/// Bit mask of movement layers whose occupants can't be hit; the value Invalid turns the
	/// restriction off (see IsMovementLayerRestricted).
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_eExcludedTargetOnLayers;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bAllowExternalCancel = true; //Allows the ability to be canceled by actions taken by the player, i.e. ability key pressed again, using a status ailment, double tapping to move etc. 

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ExpireAction m_eDurationExpireAction;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bRequiresTarget = true;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_requiresLOS = true;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fAbilityDuration;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ActivationType m_activationType;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bPassiveAbility = false;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bStopOnInvoke = true;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bIgnoreKnockbackDisable = false;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bDragToSelectTarget;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bMustHaveTargetToInvoke;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bIgnoreTargetPosition;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bRangedAbility;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bIgnoreAnimState;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bStopOnActivate;					// Whether to stop running last ability when this ability action invoked

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bBlockMovementUntilTouchUp;		// Whether to block movement until touch up when left move key pressed

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_controlsInput;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bDisableTargetingWhileActive;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bBlockMovementWhileActive;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bHideDurationFromUI;  //If true, AbilityManager won't listen to event manager to know when the ability icon duration fill is built up

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bIgnoreAgility;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameObject m_ReticleObject;	//only used for non-zonereticles

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public RequirementList m_InvokeRequirements = new RequirementList();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public AbilityNotificationType m_InvokeFailNotification;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public SpecificSoundGroup m_InvokeFailSound = new SpecificSoundGroup();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> m_ActiveStateCancelEvents = new List<Events>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> m_InvokedStateCancelEvents = new List<Events>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bForceStopOnCancel;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fActiveTimeLimit;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bCancelOnActiveTimeOut;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bInvokeOnActiveTimeOut;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bInvokeOnReactivate;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bUseElementBehaviorForUI;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_monsterEffectIDForUI;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bStartCooldownOnEffectExpire;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bStartCooldownOnDurationExpire;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bPauseOnPreLevelStart = true;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bPauseOnLevelEnd = true;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameAction m_activateAction = new GameAction();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameAction m_Action = new GameAction();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameAction m_cancelAction = new GameAction();

	/// <summary>
	/// Indexed 1-based through GetLevelData, so the first entry is level 1.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<AbilityLevelData> m_abilityLevels = new List<AbilityLevelData>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<KeyValueList> m_keyValueLists = new List<KeyValueList>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public RequirementList m_abilityUnlockRequirements = new RequirementList();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<AbilityNotification> m_abilityNotifications = new List<AbilityNotification>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> m_cooldownEvents = new List<Events>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	[HideInInspector]
	public UIAtlas m_iconAtlas;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	[HideInInspector]
	public string m_iconSpriteName;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public NGUITexture m_activeStateIcon;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public NGUITexture m_cooldownStateIcon;

	/// <summary>
	/// Hidden in the inspector but still saved; the only value here that outside code can write,
	/// through EarlyOutThreshold.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	[HideInInspector]
	public float m_fEarlyOutThreshold;


	/// <summary>
	/// Not flagged PF_SAVE, unlike the fields above, and exposed read-only through CoolDown.
	/// </summary>
	protected float m_fCoolDownTime;


	public int AbilityId
	{ 
		get { return m_iAbilityId; }
	}

	/// <summary>
	/// Returns null for levels below 1 or above the list size; with three entries, level 3 reads
	/// index 2 and level 4 returns null.
	/// </summary>
	public AbilityLevelData GetLevelData(int a_nLevel)
	{
		AbilityLevelData data = null;

		// Level is 1 based
		if (a_nLevel > 0 && a_nLevel <= m_abilityLevels.Count)
		{
			data = m_abilityLevels[a_nLevel-1];
		}

		return data;
	}

	/// <summary>
	/// Zero counts as unassigned, so an existing id is kept and a template keeps the same id across
	/// saves.
	/// </summary>
	public void GenId()
	{
		if (m_iAbilityId == 0)
		{
			m_iAbilityId = GameUtils.GetUniqueId();	
		}
	}	

	/// <summary>
	/// Runs GenId so a template that has no id is given one before it is saved.
	/// </summary>
	public void OnPreSave()
	{

		GenId();
	}

	public GameAction ActivateAction
	{
		get { return m_activateAction; }
	}	

	public GameAction AbilityAction
	{
		get { return m_Action; }
	}

	public bool AllowExternalCancel
	{
		get { return m_bAllowExternalCancel; }
	}

	public bool BlockMovementWhileActive
	{
		get { return m_bBlockMovementWhileActive; }
	}

	public GameAction CancelAction
	{
		get { return m_cancelAction; }
	}

	public float CoolDown
	{
		get { return m_fCoolDownTime; }
	}

	public float Duration
	{
		get { return m_fAbilityDuration; }
	}

	public bool IgnoreAgility
	{
		get { return m_bIgnoreAgility; }
	}

	public bool ForceStopOnCancel
	{
		get { return m_bForceStopOnCancel; }
	}

	public float EarlyOutThreshold
	{ 
		get { return m_fEarlyOutThreshold; }
		set { m_fEarlyOutThreshold = value; }
	}
	
	public bool PassiveAbility
	{
		get { return m_bPassiveAbility;}
	}

	public bool IgnoreAnimState
	{
		get { return m_bIgnoreAnimState; }
	}

	public bool IgnoreTargetPosition
	{
		get { return m_bIgnoreTargetPosition; }
	}

	public List<KeyValueList> KVList
	{
		get { return m_keyValueLists; }
	}

	public bool Ranged
	{
		get { return m_bRangedAbility; }
	}

	public bool RequiresTarget
	{
		get { return m_bRequiresTarget; }
	}

	public bool RequiresLOS
	{
		get { return m_requiresLOS; }
	}

	public GameObject ReticleObject
	{
		get { return m_ReticleObject; }
	}

	public bool StopOnActivate
	{
		get { return m_bStopOnActivate; }
	}

	public bool StopOnInvoke
	{
		get { return m_bStopOnInvoke; }
	}

	public TargetType TargetingType
	{
		get { return m_eTargetType; }
	}

	/// <summary>
	/// Returns true at once when the owner or target lacks a team behavior, the owner is on the
	/// Spawn team, or no team flags are set. Otherwise the flags are alternatives: TT_ALLY accepts
	/// a non-enemy, TT_ENEMY an enemy, TT_SELF the owner's own cache. With only TT_ENEMY set, an
	/// allied target returns false.
	/// </summary>
	public bool IsValidTeamTarget(DataCacheBehavior a_abilityOwner, DataCacheBehavior a_target)
	{
		if (!a_abilityOwner.TeamBehavior || a_abilityOwner.TeamBehavior.m_teamNum == TeamManager.TeamNum.Spawn ||
		    !a_target.TeamBehavior || m_teamTargetType == 0)
			return true;

		if (BitOperations.IsSet(m_teamTargetType, TeamTargetType.TT_ALLY) && AcquireTargetBehavior.IsEnemy(a_abilityOwner.TeamBehavior, a_target.gameObject) == false)
			return true;

		if (BitOperations.IsSet(m_teamTargetType, TeamTargetType.TT_ENEMY) && AcquireTargetBehavior.IsEnemy(a_abilityOwner.TeamBehavior, a_target.gameObject))
			return true;

		if (BitOperations.IsSet(m_teamTargetType, TeamTargetType.TT_SELF) && a_abilityOwner == a_target)
			return true;

		return false;
	}

	public bool IsMovementLayerRestricted { get { return m_eExcludedTargetOnLayers != MoveToBehaviorTemplate.MovementLayer.Invalid; } }

	/// <summary>
	/// Returns false when every bit of the queried layer is in the excluded mask; a layer with no
	/// bits in the mask can be hit.
	/// </summary>
	public bool CanImpact(MoveToBehaviorTemplate.MovementLayer a_layer)
	{
		// not excluded on layer being queried for.
		if ((m_eExcludedTargetOnLayers & a_layer) == a_layer)
			return false;

		return true;
	}

	/// <summary>
	/// Each check below returns false at the first failure, then the target is accepted on the
	/// first valid-target flag it matches. A null owner or target, or a target that passes every
	/// check but matches no flag, ends at the final false, so m_validTargets of zero rejects every
	/// target.
	/// </summary>
	public bool ValidateTarget(GameObject a_ownerObject, GameObject a_pTargetObj)
	{
		if (a_ownerObject && a_pTargetObj)
		{
			DataCacheBehavior targetCache = a_pTargetObj.GetComponent<DataCacheBehavior>();
			// The target must carry a DataCacheBehavior with actor data, be alive, and be
			// attackable before any designer rule is consulted.
			if(targetCache == null ||
				targetCache.ActorData == null ||
				targetCache.ActorData.IsDead ||
				!targetCache.ActorData.IsAttackable)
			{
				return false;
			}
			// The designer has specified this type of object to exclude.
			if (m_ExcludedTargetActorTypes != null && m_ExcludedTargetActorTypes.Count > 0 && m_ExcludedTargetActorTypes.Contains(targetCache.ActorData.m_ActorType))
			{
				return false;
			}

			if (m_ExcludedObjectRefs != null && m_ExcludedObjectRefs.Count > 0)
			{
				foreach (AssetRef refAsset in m_ExcludedObjectRefs)
				{
					if (!AssetFactory.Instance().IsAssetAvailableByRefID(refAsset.ID))
					{
						return false;
					}
					GameObject obj = refAsset.GetObject() as GameObject;
					// A reference that yields no GameObject is passed over, and the loop moves on
					// to the next reference.
					if (obj && CoreObject.GetTemplateID(obj) == CoreObject.GetTemplateID(a_pTargetObj))
					{
						return false;
					}
				}
			}
			
			// Get the blackboard of the object that owns this ability.  (Hero, Creature, Building, ...)  This is the first
			// blackboard we need to use for querying the target.
			DataCacheBehavior abilityOwnerCache = a_ownerObject.GetComponent<DataCacheBehavior>();
			
			// An owner without a DataCacheBehavior can't have its team checked, so the target is
			// rejected.
			if (abilityOwnerCache == null)
				return false;

			if (!IsValidTeamTarget(abilityOwnerCache, targetCache))
				return false;

			// The layer restriction applies only to targets with a movement behavior; targets
			// without one skip this check.
			if (IsMovementLayerRestricted && targetCache.MoveBehavior != null)
			{
				if (!CanImpact(targetCache.MoveBehavior.ActiveMovementLayer))
					return false;
			}

			//shortcut for all
			if( BitOperations.IsSet(m_validTargets,ValidTargetType.VT_TOWER) || BitOperations.IsSet(m_validTargets,ValidTargetType.VT_FODDER))
			{
				// Either the VT_TOWER or the VT_FODDER flag accepts any object tagged as a
				// building.
				if (a_pTargetObj.CompareTag(Constants.TAG_BUILDING) )
				{
					return true;
				}
			}
						
			// Human, monster and minion flags are matched against the target's Unity tag.
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_HUMAN) && a_pTargetObj.CompareTag(Constants.TAG_HUMAN))
			{
				return true;
			}
			
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_MONSTER) && a_pTargetObj.CompareTag(Constants.TAG_MONSTER))
			{
				return true;
			}
			
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_MINION) && a_pTargetObj.CompareTag(Constants.TAG_MINION))
			{
				return true;
			}
			
			// The remaining flags test properties of the target's ActorData rather than its tag.
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_GOLIATH) && ((ActorData)targetCache.ActorData).IsGoliath == true)
			{
				return true;
			}
			
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_SOLDIER) && ((ActorData)targetCache.ActorData).IsSoldier == true)
			{
				return true;
			}
			
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_ARMORED) && ((ActorData)targetCache.ActorData).IsArmored == true)
			{
				return true;
			}
			
			if (BitOperations.IsSet(m_validTargets,ValidTargetType.VT_FLYING) && ((ActorData)targetCache.ActorData).IsFlying == true)
			{
				return true;
			}
		}

		// Reached for a null owner or target, or when no valid-target flag matched.
		return false;
	}
}
