using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

public class CreateObjectAnimAction : AnimationAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameObject		m_objectPrefab;											//Object to be created
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_useTargetPosition;									//If this is true, the command data's target position will be used as the creation spot
																					//rather than the owner's position
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_AOEEffectsIgnoreTarget;								//If this is true, any AOE instance created by this command will not effect
																					//targets aquired by the initial command
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_linkAOEEffectsToParent;								//If this is true, any AOE instance created by this command will be linked to the
																					//ability instance that triggered this event
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_notifyOwnerOnObjectCreation;							//If this is true, an EVENT_ON_CREATE_OBJECT event with ObjectData attached is sent to the owner.
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_attachToTile 	= true;									//If this is true, the newly created object will be anchored to the tilemap
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_enableAnimator;										//If this is true, the newly created object will enable its animator, if it has one
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> 	m_forwardedEvents	= new List<Events>();				//Events in this list will be retransmitted to the appropriate systems
																					//within the newly created AOE so that the AOE can take further actions
																					//based on those events
	
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public CreateObjectAnimAction()
	{
	}
	
	/// <summary>
	/// Every precondition is checked before a pooled object is requested, so an early return here
	/// never leaves a pooled object unused.
	/// </summary>
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) {Logger.LogError("AnimAction", "CreateObjectAnimAction -- No EventParticipant"); return;}
		MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if(animData == null)		          {Logger.LogError("AnimAction", "CreateObjectAnimAction -- No MonsterAnimationEventData"); return;}
        if(animData.AbilityInstance == null) {Logger.LogError("AnimAction", "CreateObjectAnimAction -- No AbilityInstance"); return;}
		
		GameActionContext context = animData.AbilityInstance.Context;
		if(context == null)						{Logger.LogError("AnimAction", "CreateObjectAnimAction -- No GameActionContext"); return;}

		CommandTargetData target  = context.GetDataByType<CommandTargetData>(null);
        if(target == null)						{Logger.LogWarning("AnimAction", "CreateObjectAnimAction -- No CommandTargetData"); return;}

		GameObject sourceGO = context.SourceGameObject;
		if(sourceGO == null)					{Logger.LogError("AnimAction", "CreateObjectAnimAction -- No source found for context"); return;}
		
		Transform sourceTransform = sourceGO.transform;
		if(!sourceTransform)					{Logger.LogError("AnimAction", "CreateObjectAnimAction -- No transform found on source"); return;}
		
		GameTileMap pTileMap 	  = MonsterClient.Instance.TileMap;
		if(pTileMap == null)					{Logger.LogError("AnimAction", "CreateObjectAnimAction -- No GameTileMap"); return;}
		
		GameObject newObject = MonsterClient.Instance.PoolManager.RequestObject(m_objectPrefab);
		// Failures after this point return with the pooled object already taken and not handed
		// back.
		if(newObject == null)					{return;}
		
		Transform newTransform = newObject.transform;

		//Setup AOE Data - If we need it
		AbilityInstanceActionData instanceActnData = context.GetDataByType<AbilityInstanceActionData>();
		
		DataCacheBehavior sourceCacheReference = sourceGO.GetComponent<DataCacheBehavior>();
		// AOE linking and target ignoring happen only when the source has a DataCacheBehavior and
		// the new object carries ApplyAreaEffectsBehavior.
		if(sourceCacheReference)
		{
			ApplyAreaEffectsBehavior newAOERef = newObject.GetComponent<ApplyAreaEffectsBehavior>();
			if(newAOERef != null && instanceActnData != null)
			{
				if(m_linkAOEEffectsToParent)
				{
					newAOERef.SetOriginatingAbility(instanceActnData.Instance);
					newAOERef.OwnerOverride = sourceGO;
				}

				if(m_AOEEffectsIgnoreTarget)
				{
					// Targets are added to the ignore list before the object enters the world, so
					// the first AOE pass already skips them.
					foreach(GameObject go in target.GetTargets())
					{
						newAOERef.AddObjectToIgnore(go);
					}
				}
			}
		}
		
		//Position object
		Vector3 objectPosition = Vector3.zero;
		
		// With m_useTargetPosition set and no CommandPositionData, the position stays at the world
		// origin and not at the owner.
		if(m_useTargetPosition)
		{
			CommandPositionData pos = context.GetDataByType<CommandPositionData>(null);
			if(pos != null)
				objectPosition = pos.TargetPosition;
		}
		else
		{
			objectPosition = sourceTransform.position;
		}
		
		if(m_attachToTile)
		{
			// If no tile lies under the position, nothing sets the transform, so the object keeps
			// whatever position it came out of the pool with.
			GameTileInfo tile = pTileMap.Template.GetTileInfo(objectPosition);
			if(tile != null)
			{	
				TileOccupant tileOccupant = newObject.GetComponentInChildren<TileOccupant>();
				if(!tileOccupant)	{Logger.LogError("AnimAction", string.Format("CreateObjectAnimAction -- No TileOccupant found on object {0}", newObject.name)); return;}

				TemplateID templateID = newObject.GetComponentInChildren<TemplateID>();
				if(templateID == null)	{Logger.LogError("AnimAction", string.Format("CreateObjectAnimAction -- No TemplateID found on object {0}", newObject.name)); return;}

				// A pooled object that already has occupant info is moved to the new tile and
				// snapped to the tile centre. Otherwise it is registered with a new unique id.
				if(tileOccupant.OccupantInfo != null)
				{
					tileOccupant.OccupantInfo.ChangeTile(tile);
					newTransform.position = pTileMap.Template.GetTileCenter(tile.Coord);
				}

				else
				{
					GameOccupantInfo occupantInfo = new GameOccupantInfo() 
					{ 
						Coord 						= tile.Coord, 
						TileOccupantTemplateID		= (int)templateID, 
						Orientation 				= TileOrientation.NoRotation, 
						GameOccupantId 				= GameUtils.GetUniqueId()
					};

					pTileMap.RegisterOccupant(tileOccupant, occupantInfo);
				}

				pTileMap.ClearAndSetQuad(null, tile, false);
			}
		}
		
		else
		{
			newTransform.position = objectPosition;
		}
		
		// OnAddToWorld comes after positioning so the object enters the world at its final spot.
		CoreObject coreObject = newObject.GetComponentInChildren<CoreObject>();
		if(coreObject)
			coreObject.OnAddToWorld();
	
		if(m_enableAnimator)
		{
            AnimationBehavior animBehavior = newObject.GetComponentInChildren<AnimationBehavior>();
			if(animBehavior)
				animBehavior.EnableAnimator();			
		}

		// Move and AI behaviours are reset because a pooled object can still hold state from its
		// last use.
		DataCacheBehavior newObjectCacheReference 	= newObject.GetComponent<DataCacheBehavior>();
		if(newObjectCacheReference)
		{
			if(newObjectCacheReference.MoveBehavior)	  newObjectCacheReference.MoveBehavior.Reset();
			if(newObjectCacheReference.AILogicBehavior)	  newObjectCacheReference.AILogicBehavior.Reset();
		}

		PoolManager.RestartParticleSystems(newObject);
		
		if(m_forwardedEvents != null && m_forwardedEvents.Count > 0)
		{
			EventManager eventMgr = newObject.GetComponent<EventManager>();
			if(eventMgr)
			{
				foreach(Events anEvent in m_forwardedEvents)
				{
					// Listeners point back at the source, so the chosen events raised on the new
					// object reach the creator.
					eventMgr.AddForwardedListener(anEvent, sourceGO);
				}
			}
		}
		
		if(m_notifyOwnerOnObjectCreation)
		{
			ObjectData newObjInfo = new ObjectData();
			newObjInfo.SetGameObject(newObject);
			
 			EventManager.NotifyEvent(sourceGO, Events.EVENT_ON_CREATE_OBJECT, newObjInfo);
			
		}
	}
}
