/*
 * Actor data holding a list of creepling game objects, which starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class CapturedCreeplingsData : ExtendedActorData
{
	public CapturedCreeplingsData()
	{
		Creeplings = new List<GameObject>();
	}

	public List<GameObject> Creeplings
	{
		get;
		set;
	}
}
