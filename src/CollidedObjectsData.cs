/*
 * Actor data recording the game objects collided with; Initialize creates the empty list.
 */
using System.Collections.Generic;
using UnityEngine;

[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class CollidedObjectsData : ExtendedActorData
{
	public CollidedObjectsData()
	{
	}
	
	public List<GameObject> CollidedObjects
	{
		get;
		set;

	}

	public bool HasCollided
	{
		get
		{
			// Reads CollidedObjects, which stays null until Initialize has run.
			return CollidedObjects.Count > 0;
		}
	}

	public override bool Initialize( ActorData a_parentActorData)
	{
		CollidedObjects = new List<GameObject>();
		return true;
	}
}
