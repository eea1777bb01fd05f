using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class CreateWeaponAnimAction : AnimationAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameObject		m_WeaponPrefab;										//The weapon that will be created
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string 			m_WeaponNodeID		= "Weapon_Node";				//The name of a bone within the owning DataCache behavior.  The 
																				//new weapon will be parented to this node
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_bRequiresTarget 	= true;							//If TRUE, this create weapon action will only execute if the affected ability has
																				//a target
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_bTargetMustBeDamaged = true;						//If TRUE and the target is a building, this action will only execute
																				//if it is in the damaged state; only valid if the requires target flag is true
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool				m_bAllowMultiTile;									//If FALSE, this action will only execute against tiles whos occupants
																				//have a single tile extent
	
	protected uint			m_weaponTemplateId;									//The unity EditorID of the weapon -- stored on initialize to save time later
	
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public CreateWeaponAnimAction()
	{
	}
	
	public override void Initialize(GameObject a_owner)
	{
		//Store the weapon's editor ID to save time when we actually need to create the weapon
		base.Initialize(a_owner);
		
		// A template id of 0 is kept as it is. Play then passes it to the pool without checking
		// it.
		m_weaponTemplateId = CoreObject.GetTemplateID(m_WeaponPrefab);
		if(m_weaponTemplateId == 0)		{	return;	}
	}
	
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) 				{	return;}
		MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if(animData == null)					{	return;}
		if(animData.AbilityInstance == null)	{	return;}
		
		GameActionContext context = animData.AbilityInstance.Context;
		if(context == null)						{	return;}
		
		GameObject source = context.SourceGameObject;
		if(!source)								{	return;}
		
		DataCacheBehavior cacheRef = source.GetComponentInChildren<DataCacheBehavior>();
		if(!cacheRef)							{	return;}

		// Only the first target is checked. When m_bRequiresTarget is false, the building checks
		// are skipped as well.
		if(m_bRequiresTarget)
		{
			//Check if this command has a target
			CommandTargetData commandData = context.GetDataByType<CommandTargetData>(null);
			if(commandData == null)				{	return;}
			
			List<GameObject> targets = commandData.GetTargets();
			if(targets == null || targets.Count == 0) {	return;}
			
			//Check to make sure that the target is a building
			GameObject target = targets[0];
			if(!target)							{	return;}

			// The damaged-state and multi-tile rules apply only to targets tagged as buildings.
			// Any other target passes straight through.
			if(target.CompareTag(Constants.TAG_BUILDING))
			{
				if(m_bTargetMustBeDamaged)
				{
					//Check to make sure that the building is in the damaged state
					MeshSwapBehavior swapRef = target.GetComponentInChildren<MeshSwapBehavior>();			//Check for a mesh swap behavior
					if(!swapRef)										{	return;}
					if(swapRef.DamageState != DamageState.DAMAGED)		{	return;}						//Returned if it does not have one
				}


				if(!m_bAllowMultiTile)
				{
					TileOccupant occupantRef = target.GetComponentInChildren<TileOccupant>();
					// A missing TileOccupant or template counts as a single tile, so the action
					// still goes ahead.
					if(occupantRef && occupantRef.Template && occupantRef.Template.IsMultiTile)	{ return; }
				}
			}
		}

		Transform weaponNodeTransform = cacheRef.GetTransform(m_WeaponNodeID);					//Check if the weapon behavior has the node we're looking for
		if(!weaponNodeTransform)		{	return;}												//Returned if it does not
		
		GameObject newWeaponObj = MonsterClient.Instance.PoolManager.RequestObject(m_weaponTemplateId, weaponNodeTransform);	//Request a new weapon from the object pool
		if(!newWeaponObj) 								 				{	return;}							//May return something for some odd reason
		
		CoreObject newCoreWeapon = newWeaponObj.GetComponent<CoreObject>();		//Check for a core object behavior; needed for OnAddToWorld event
		// Without a CoreObject the weapon is not returned to the pool, unlike the WeaponBehavior
		// failure below.
		if(!newCoreWeapon) 												{	return;}							//May return has one is not found
		
		newCoreWeapon.OnAddToWorld();																	//Fire the OnAddToWorld for the newly created object
			
		WeaponBehavior newWeaponBehavior = newWeaponObj.GetComponentInChildren<WeaponBehavior>();		//Try to retrieve the weapon behavior
		if(!newWeaponBehavior) {	MonsterClient.Instance.PoolManager.ReturnObject(newWeaponObj);	return;}	//that manages the weapon and match it with its new owner

		// The owner must be set before the grab event so that listeners can resolve who is holding
		// the weapon.
		newWeaponBehavior.Owner = source;																//so it can fire events at its owner
			
		Transform createdWeaponTransform = newWeaponObj.transform;																		//Place the new weapon at the node's position and 
		createdWeaponTransform.position = weaponNodeTransform.position;																	//orient it forward with its new parent
		createdWeaponTransform.forward  = weaponNodeTransform.forward;
		
		WeaponData weaponData = new WeaponData();														//Create a new weapon data packet and 
		weaponData.Weapon = newWeaponObj;																//attach our new weapon to it
		
		EventManager.NotifyEvent(source, Events.EVENT_ON_WEAPON_GRAB, weaponData);						//Fire the grab weapon event so that the attack logic gets updated
	}
}
