/*
 * Replaces a building with its upgrade on the tile map. The new occupant keeps the old one's
 * coordinate, orientation, occupant id and observer links. The old building is removed only after
 * the new one has been registered and initialized. If any check fails before that point, false is
 * returned and the existing building is left untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public GameObject					m_upgradeObject;
	
	public UpgradeData()
	{
	}

	public GameObject UpgradeObject
	{
		get
		{

			return m_upgradeObject;
		}
	}

	//Removes the old actor from the map and places the new actor in its place
	public static bool UpgradeExistingBuilding(GameObject a_existing)
	{
		if(a_existing == null)
		{
			return false;
		}

		ActorData actorData = a_existing.GetComponent<ActorData> ();
		if(actorData == null)
		{
			return false;
		}

		UpgradeData upgradeData = actorData.GetDataByType<UpgradeData>();
		if(upgradeData == null)
		{
			return false;
		}
		if(upgradeData.UpgradeObject == null)
		{
			return false;
		}

		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		if(tileMap == null)
		{
			return false;
		}

		TileOccupant existingOccupant = a_existing.GetComponentInChildren<TileOccupant> ();
		if(!(bool)existingOccupant)
		{
			return false;
		}

		// The upgrade prefab is instantiated by its template id, and that same id is stored in the
		// new occupant info.
		int id = (int)CoreObject.GetTemplateID(upgradeData.UpgradeObject);

		GameObject newPrefab = CoreObjectFactory.Instance().InstantiateByID(id);
		if(newPrefab == null)
		{
			return false;
		}

		TileOccupant newOccupant = newPrefab.GetComponent<TileOccupant>();
		if(newOccupant == null)
		{
			// A new object that cannot occupy a tile is discarded: it is returned to the pool if
			// pooled, otherwise destroyed.
			if((BaseClient.Instance != null) && (BaseClient.Instance.PoolManager.IsPooledObject(newPrefab)))
			{
				BaseClient.Instance.PoolManager.ReturnObject(newPrefab);
			}
			else
			{
                UnityEngine.Object.Destroy(newPrefab);
			}

			return false;
		}


		// The observer lists are copied, so the new occupant does not share list instances with
		// the old one.
		GameOccupantInfo newOccupantInfo = new GameOccupantInfo()
		{
			Coord = existingOccupant.Coord, 
			TileOccupantTemplateID = id,
			Orientation = existingOccupant.Orientation,
			GameOccupantId = existingOccupant.OccupantInfo.GameOccupantId,
			ObserverOccupants = new List<int>(existingOccupant.OccupantInfo.ObserverOccupants),
			ObservingOccupants = new List<int>(existingOccupant.OccupantInfo.ObservingOccupants)
		};

		// Registration must succeed before Initialize; on failure the new object is discarded just
		// as above.
		if( !tileMap.RegisterOccupant(newOccupant, newOccupantInfo, true) )
		{
			if((BaseClient.Instance != null) && (BaseClient.Instance.PoolManager.IsPooledObject(newPrefab)))
			{
				BaseClient.Instance.PoolManager.ReturnObject(newPrefab);
			}
			else
			{
				UnityEngine.Object.Destroy(newPrefab);
			}

			return false;
		}
		
		newOccupant.Initialize(tileMap);

		// The old building is disposed of last, returned to the pool or destroyed in the same way
		// as the new object on failure.
		if ((BaseClient.Instance != null) && (BaseClient.Instance.PoolManager.IsPooledObject(a_existing)))
		{
			BaseClient.Instance.PoolManager.ReturnObject(a_existing);
		}
		else
		{
            UnityEngine.Object.Destroy(a_existing);
		}

		return true;
	}
}
