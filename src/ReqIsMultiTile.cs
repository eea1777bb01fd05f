using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsMultiTile : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsMultiTile"/> object using default values.
	/// </summary>
	public ReqIsMultiTile()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsMultiTile"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsMultiTile(ReqIsMultiTile a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsMultiTile(this);
	}

	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant != null)
		{
			EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();
			if (a_effectEvent != null)
			{
				// With no direct target, a tile-targeted ability falls back to whatever occupies
				// the targeted tile.
				GameObject a_target = a_effectEvent.GetTarget();
				if (a_target == null)
				{
					AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
					if (abilityData != null)
					{
						AbilityInstance abilityInstance = abilityData.Instance;
						if (abilityInstance != null)
						{
							if (abilityInstance.Template.TargetingType == TargetType.TS_TILE)
							{
								TargetingData targetingData = a_participant.GetDataByType<TargetingData>();
								GameTileMap tileMap = MonsterClient.Instance.TileMap;
								if (tileMap && targetingData != null && targetingData.TargetLocation != null)
								{
                                    TileCoord coord = tileMap.GetCoord(targetingData.TargetLocation.Value);
									a_target = tileMap.GetOccupant(coord);
								}
							}
						}
					}
				}


				// Only buildings are checked, and IsMultiTile comes from the occupant template.
				if (a_target && a_target.CompareTag(Constants.TAG_BUILDING))
				{
					TileOccupant tileOccupant = a_target.GetComponentInChildren<TileOccupant>();
					if (tileOccupant && tileOccupant.Template)
					{
						return tileOccupant.Template.IsMultiTile;
					}
				}
			}
		}
		return false;
	}
}
