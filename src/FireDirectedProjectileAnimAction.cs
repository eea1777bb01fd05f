using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;


public class FireDirectedProjectileAnimAction : FireProjectileAnimAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)] 
	public float m_projectileAngle;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_onlyAttackEnemies; 

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)] 
	public bool m_piercingProjectile;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)] 
	public int m_maxHits;

	/// <summary>
	/// m_range is an int, unlike the float distance used for overriding gather range.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]                    
	public int m_range = 50; 

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]                                   
	public List<ActorType> m_actorsToHit = new List<ActorType>(); 
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]                                   
	public List<ActorType> m_actorsToPierce = new List<ActorType>();  

	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public FireDirectedProjectileAnimAction()
	{
	}
}
