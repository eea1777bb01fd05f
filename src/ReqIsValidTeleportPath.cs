using UnityEngine;

/// <summary>
/// Description
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsValidTeleportPath : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsValidTeleportPath"/> object using default values.
	/// </summary>
	public ReqIsValidTeleportPath()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsValidTeleportPath"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsValidTeleportPath(ReqIsValidTeleportPath a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsValidTeleportPath(this);
	}

	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		bool result = false;

		if (a_participant != null)
		{
			EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();
			if (a_effectEvent != null)
			{
				GameObject owner = a_effectEvent.GetOwner();
				if (owner)
				{
					TargetingData targetingData = a_participant.GetDataByType<TargetingData>();
					if (targetingData != null)
					{
						if (targetingData.TargetLocation != null)
						{
							Vector3 point1 = owner.transform.position;
							Vector3 point2 = (Vector3)targetingData.TargetLocation;
							// Teleporting onto the owner's own position always counts as valid.
							if (point1 == point2)
							{
								return true;
							}

							GameTileMap gameTileMap = MonsterClient.Instance.TileMap;
							if (gameTileMap)
							{
								// The path starts valid and is rejected at the first bad tile.
								result = true;

								foreach (TileCoord coord in gameTileMap.GetTilesBetween(point1, point2))
								{
									// An invalid coordinate, for example one off the map, rejects
									// the whole path.
									if (coord == TileCoord.Invalid)
									{
										result = false;
										break;
									}

									GameTileInfo currentTile = gameTileMap.Template.GetTileInfo(coord);
									// Blocked tiles reject the path only when nothing occupies
									// them; a tile that is both blocked and occupied does not stop
									// it.
									if (currentTile.IsBlocked == true && currentTile.IsOccupied == false)
									{
										result = false;
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	
}
