/*
 * Picks targets for a repairman: combo buildings with no live repairman damage shield come first,
 * and creeplings or monsters are the fallback. A single static ComboBuildingTracker is created by
 * the first RegisterDelegates call. It keeps a candidate list, rebuilt from the tile map's
 * children on a timer and shared by every instance. UpdateTarget keeps a still-valid building
 * target, or else asks GetClosestBuildingToUpgrade for the nearest candidate with a reachable
 * neighboring tile. It then removes the chosen building from the shared list so other repairmen
 * pass over it until the next rescan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RepairmanAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	public RepairmanAcquireTargetLogic() : base()
	{
	}

	protected class ComboBuildingTracker
	{
		private const float UPDATE_RATE = 10f;
		/// <summary>
		/// Shared by every tracker and built once from Constants.COMBO_BUILDING_IDS; CanUpgrade
		/// reads it, so Initialize must run before any CanUpgrade call.
		/// </summary>
		private static HashSet<int> ComboBuildingIDSet;
		public List<GameObject> Buildings { get; set; }

		private int TimerID { get; set; }

		public ComboBuildingTracker()
		{
		}

		static ComboBuildingTracker()
		{
		}

		public void Initialize()
		{
			if (RepairmanAcquireTargetLogic.ComboBuildingTracker.ComboBuildingIDSet == null)
			{
				RepairmanAcquireTargetLogic.ComboBuildingTracker.ComboBuildingIDSet = new HashSet<int>(Constants.COMBO_BUILDING_IDS);
			}
			this.FindValidBuildings();

			// Killing the previous timer keeps a repeated Initialize from leaving two timers that
			// both rescan.
			if (this.TimerID != 0)
			{
				TimerWheel.sm_Instance.KillTimer(this.TimerID);
				this.TimerID = 0;
			}
			// UpdateTick is registered at a 10f interval so FindValidBuildings reruns and the
			// candidate list follows buildings being added or shielded.
			this.TimerID = TimerWheel.sm_Instance.AddTimer(10f, true, false, new TimerWheel.TimerDelegate(this.UpdateTick), null, false);
		}

		protected void FindValidBuildings()
		{
			// A fresh list replaces the old one, so buildings that UpdateTarget removed come back
			// at the next rescan if they still qualify; only direct children of the tile map's
			// transform are checked.
			this.Buildings = new List<GameObject>();

			if (MonsterClient.Instance != null)
			{
				if (MonsterClient.Instance.TileMap != null)
				{
					GameTileMap tileMap = MonsterClient.Instance.TileMap;
					GameObject gameObject = tileMap.gameObject;

					if (gameObject != null)
					{
						Transform transform = gameObject.transform;

						if (transform != null)
						{
							foreach (Transform child in transform)
							{
								if (RepairmanAcquireTargetLogic.ComboBuildingTracker.CanUpgrade(child.gameObject))
								{
									this.Buildings.Add(child.gameObject);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for a building whose template ID is in the combo set, that has a
		/// DamageBehavior, and whose resolver holds no unexpired RepairmanDamageShield; null, an
		/// unlisted ID or a missing DamageBehavior all give false.
		/// </summary>
		public static bool CanUpgrade(GameObject a_building)
		{
			bool isUpgradable = false;

			if (a_building != null)
			{
				if (ComboBuildingIDSet.Contains((int)CoreObject.GetTemplateID(a_building)))
				{
					// does this building have a repairman damage shield
					DamageBehavior actorDamageBehavior = a_building.GetComponent<DamageBehavior>();

					if (actorDamageBehavior != null)
					{
						isUpgradable = true;
						List<RepairmanDamageShield> repairmanDamageShields = actorDamageBehavior.DamageResolver.GetModifiersByType<RepairmanDamageShield>();

						if (repairmanDamageShields.Count > 0)
						{
							foreach (RepairmanDamageShield repairmanDamageShield in repairmanDamageShields)
							{
								if (repairmanDamageShield != null && !repairmanDamageShield.Expired)
								{
									isUpgradable = false;
									break;
								}
							}
						}
					}
				}
			}

			return isUpgradable;
		}

		protected void UpdateTick(TimerWheel.Timer a_timer)
		{
			this.FindValidBuildings();
		}
	}

    protected static ComboBuildingTracker BuildingTracking { get; set; }

    protected Transform MyTransform { get; set; }
    protected AbilityBehavior MyAbilityBehavior { get; set; }

    protected Vector3? AdjacentPosition { get; set; }

	public override void OnDeath(GameObject a_attackingObject)
	{
		base.OnDeath(a_attackingObject);
	}

	public override void OnHit(GameObject a_attackingObject, float a_damage)
	{
		base.OnHit(a_attackingObject, a_damage);
	}

	public override void RegisterDelegates()
	{
		base.RegisterDelegates();

        // Only the first instance to register creates and initializes the tracker; later repairmen
        // reuse it.
        if (BuildingTracking == null)
        {
            BuildingTracking = new ComboBuildingTracker();
            BuildingTracking.Initialize();
        }

        MyTransform = m_pGameObject.transform;
        MyAbilityBehavior = m_pGameObject.GetComponent<AbilityBehavior>();
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = this.GetCurrentTarget();
		bool hasTarget = (currentTarget != null && currentTarget.CompareTag(Constants.TAG_BUILDING));
		
		// A building target that no longer qualifies, such as one now carrying a live shield, is
		// dropped from the shared list and a new target is sought.
		if (hasTarget && !ComboBuildingTracker.CanUpgrade(currentTarget))
		{
			BuildingTracking.Buildings.Remove(currentTarget);
			hasTarget = false;
		}

		if (!hasTarget)
		{
			GameObject buildingToUpgrade = this.GetClosestBuildingToUpgrade();

			if (buildingToUpgrade != null)
			{
				// AdjacentPosition was set by GetClosestBuildingToUpgrade to the reachable tile
				// beside this building, so that tile becomes the destination.
				m_pParentBehavior.SetTargetObject(buildingToUpgrade, AdjacentPosition, Direction.Invalid, null);
				hasTarget = true;
				// Removing the pick keeps other repairmen from choosing the same building until
				// the next rescan restores it.
				BuildingTracking.Buildings.Remove(buildingToUpgrade);
			}
		}
		if (!hasTarget)
		{
			this.FindClosestCreeplingOrMonster();
		}

		if (MyAbilityBehavior != null)
		{
			// The alternate basic ability is on exactly when a building is targeted.
			MyAbilityBehavior.UseAlternateBasicAbility = hasTarget;
		}
	}

	protected GameObject GetClosestBuildingToUpgrade()
	{
		GameObject closestBuilding = null;
		float closestDistance = 0f;
		// Reset so a call that finds nothing leaves no stale destination behind.
		AdjacentPosition = null;
		Vector3 myPosition = MyTransform.position;
		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		List<GameObject> buildingsToRemove = new List<GameObject>();
		foreach (GameObject building in RepairmanAcquireTargetLogic.BuildingTracking.Buildings)
		{
			if (ComboBuildingTracker.CanUpgrade(building))
			{
				// Verify its path is accessible to us
				Vector3 adjacentPos = Vector3.zero;
				bool pathFound = false;

				// With no tile map, pathFound stays false and no building can be chosen.
				if (tileMap != null)
				{
					TileOccupant tileOccupant = building.GetComponent<TileOccupant>();

					if (tileOccupant == null)
					{
						buildingsToRemove.Add(building);
						continue;
					}

					// Tries the eight directions in turn and stops at the first neighboring tile
					// reachable over the ground nav tree, leaving adjacentPos at that tile's
					// center.
					for (int i = 0; i < 8; i++)
					{
						TileCoord tileCoord = tileMap.GetAdjacent(tileOccupant.Coord, (Direction)i, DirectionModification.Forward, 1);
						adjacentPos = tileMap.Template.GetTileCenter(tileCoord);

						if (tileMap.CanNavigateBetween(tileMap.GroundNavTree, MyTransform.position, adjacentPos))
						{
							pathFound = true;
							break;
						}
					}
				}

				if (!pathFound)
				{
					continue;
				}

				// Squared distances keep the order without a square root: buildings 3 and 4 units
				// away compare as 9 and 16, so the nearer one wins.
				float distance = (myPosition - building.transform.position).sqrMagnitude;

				if (closestBuilding == null || distance < closestDistance)
				{
					closestBuilding = building;
					closestDistance = distance;
					AdjacentPosition = adjacentPos;
				}
			}
			else
			{
				buildingsToRemove.Add(building);
			}
		}

		// Removal waits until after the loop because changing a List during foreach throws
		// InvalidOperationException.
		foreach (GameObject building in buildingsToRemove)
		{
			BuildingTracking.Buildings.Remove(building);
		}

		return closestBuilding;
	}
}
