/*
 * Holds a saved MonsterResultList on a scene object.
 */
using UnityEngine;

public class ResultContainer : MonoBehaviour
{
	[PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
	public MonsterResultList m_results = new MonsterResultList();

}
