/*
 * Picks targets for a technician: turrets that still have an upgrade available come first, and
 * creeplings or monsters are the fallback. A static UpgradeBuildingTracker, created by the first
 * RegisterDelegates call, rebuilds a shared turret list from the tile map's children on a timer.
 * UpdateTarget keeps a still-upgradable turret target, or else takes the nearest candidate with a
 * reachable neighboring tile from GetClosestTurretToUpgrade. It then removes that turret from the
 * shared list so other technicians pass over it until the next rescan.
 */
using System.Collections.Generic;
using UnityEngine;

public class TechnicianAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	public TechnicianAcquireTargetLogic() : base()
	{
	}

	protected class UpgradeBuildingTracker
	{
		private const float UPDATE_RATE = 10f;
		public List<GameObject> Turrets { get; set; }

		private int TimerID { get; set; }

		public UpgradeBuildingTracker()
		{
		}

		public void Initialize()
		{
			this.FindValidBuildings();

			// Killing the previous timer keeps a repeated Initialize from leaving two timers that
			// both rescan.
			if (this.TimerID != 0)
			{
				TimerWheel.sm_Instance.KillTimer(this.TimerID);
				this.TimerID = 0;
			}
			this.TimerID = TimerWheel.sm_Instance.AddTimer(10f, true, false, new TimerWheel.TimerDelegate(this.UpdateTick), null, false);
		}

		protected void FindValidBuildings()
		{
			// A fresh list replaces the old one, so turrets removed by UpdateTarget return at the
			// next rescan if they still qualify; only direct children of the tile map's transform
			// are checked.
			this.Turrets = new List<GameObject>();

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
								if (UpgradeBuildingTracker.CanUpgradeTurret(child.gameObject))
								{
									this.Turrets.Add(child.gameObject);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A turret qualifies only when it has ActorData holding UpgradeData with a non-null
		/// UpgradeObject; null input or any missing piece gives false.
		/// </summary>
		public static bool CanUpgradeTurret(GameObject a_turret)
		{
			bool isUpgradable = false;

			if (a_turret != null)
			{
				ActorData actorData = a_turret.GetComponent<ActorData>();

				if (actorData != null)
				{
					UpgradeData upgradeData = actorData.GetDataByType<UpgradeData>();
					isUpgradable = (upgradeData != null && upgradeData.UpgradeObject != null);
				}
			}

			return isUpgradable;
		}

		protected void UpdateTick(TimerWheel.Timer a_timer)
		{
			this.FindValidBuildings();
		}
	}

	protected static UpgradeBuildingTracker BuildingTracking { get; set; }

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

        // Only the first instance to register creates and initializes the shared tracker.
        if (BuildingTracking == null)
        {
            BuildingTracking = new UpgradeBuildingTracker();
            BuildingTracking.Initialize();
        }

        MyTransform = m_pGameObject.transform;
        MyAbilityBehavior = m_pGameObject.GetComponent<AbilityBehavior>();
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = this.GetCurrentTarget();
		bool hasTarget = (currentTarget != null && currentTarget.CompareTag(Constants.TAG_BUILDING));
		
		// A turret target that no longer qualifies is dropped from the shared list and a new
		// target is sought.
		if (hasTarget && !UpgradeBuildingTracker.CanUpgradeTurret(currentTarget))
		{
			BuildingTracking.Turrets.Remove(currentTarget);
			hasTarget = false;
		}

		if (!hasTarget)
		{
			GameObject buildingToUpgrade = this.GetClosestTurretToUpgrade();

			if (buildingToUpgrade != null)
			{
				m_pParentBehavior.SetTargetObject(buildingToUpgrade, AdjacentPosition, Direction.Invalid, null);
				hasTarget = true;
				// Removing the pick keeps other technicians from choosing the same turret until
				// the next rescan.
				BuildingTracking.Turrets.Remove(buildingToUpgrade);
			}
		}
		if (!hasTarget)
		{
			this.FindClosestCreeplingOrMonster();
		}

		if (MyAbilityBehavior != null)
		{
			// The alternate basic ability is on exactly when a turret is targeted.
			MyAbilityBehavior.UseAlternateBasicAbility = hasTarget;
		}
	}

	protected GameObject GetClosestTurretToUpgrade()
	{
		// Reset so a call that finds nothing leaves no stale destination for SetTargetObject.
		this.AdjacentPosition = null;
		GameObject closestTurret = null;
		float closestDistance = 0f;
		Vector3 myPosition = MyTransform.position;
		GameTileMap tileMap = MonsterClient.Instance.TileMap;
		List<GameObject> turretsToRemove = new List<GameObject>();
		foreach (GameObject turret in BuildingTracking.Turrets)
		{
			if (UpgradeBuildingTracker.CanUpgradeTurret(turret))
			{
				// Verify its path is accessible to us
				Vector3 adjacentPos = Vector3.zero;
				bool pathFound = false;

				// With no tile map, pathFound stays false and no turret can be chosen.
				if (tileMap != null)
				{
					TileOccupant tileOccupant = turret.GetComponent<TileOccupant>();

					if (tileOccupant == null)
					{
						turretsToRemove.Add(turret);
						continue;
					}

					// Tries the eight directions in turn and keeps the first neighboring tile
					// reachable over the ground nav tree as the destination.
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

				// Squared distance keeps the order without a square root: 3 and 4 units become 9
				// and 16.
				float distance = (myPosition - turret.transform.position).sqrMagnitude;

				if (closestTurret == null || distance < closestDistance)
				{
					closestTurret = turret;
					closestDistance = distance;
					this.AdjacentPosition = adjacentPos;
				}
			}
			else
			{
				turretsToRemove.Add(turret);
			}
		}

		// Removal waits until after the loop because changing a List during foreach throws
		// InvalidOperationException.
		foreach (GameObject turret in turretsToRemove)
		{
			BuildingTracking.Turrets.Remove(turret);
		}

		return closestTurret;
	}
}
