/*
 * Spawns one pooled equipment object at a spawn point and registers it with the scene's
 * CaveManager. It then shows the related scenery and cable according to whether the player's data
 * marks that equipment unlocked. Nothing runs on its own; other code must call Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaveCameraPoint : MonoBehaviour
{
	public Transform m_cameraPosition = null;

	//equipment that needs to be spawned
	public EquipmentBehaviorTemplate m_associatedEquipment = null;

	//associated scenery that is turned on/off based on the unlocked state of the item
	public List<GameObject> m_associatedScenery = null;

	//point where the equipment needs to be spawned
	public Transform m_equipmentSpawnPoint = null;

	public GameObject m_associatedCable = null;
	public string m_cableParam = null;

	public void Init()
	{
		if(m_associatedEquipment)
		{
			// The pooled object is reparented and zeroed locally so it sits exactly on
			// m_equipmentSpawnPoint.
			GameObject eqObj = MonsterClient.Instance.PoolManager.RequestObject(m_associatedEquipment.gameObject, null, null, false, true);
			Transform t = eqObj.transform;
			t.parent = m_equipmentSpawnPoint;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			CoreObject coreObj = eqObj.GetComponent<CoreObject>();
			coreObj.OnAddToWorld();

			EquipmentDataInstance eqDataInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_associatedEquipment);

			// FindObjectOfType searches the scene on each call; a CaveManager must exist or the
			// next line throws a NullReferenceException.
			CaveManager manager = GameObject.FindObjectOfType<CaveManager>();
			manager.RegisterEquipment(eqObj, eqDataInstance);

			foreach (GameObject scenery in m_associatedScenery)
			{
				// Scenery with an activation animator receives the unlocked flag to animate
				// itself; scenery without one is simply shown or hidden.
				CaveEquipmentActivationAnimator anim = scenery.GetComponentInChildren<CaveEquipmentActivationAnimator>();
				if (anim)
				{
					anim.Init(eqDataInstance.Unlocked);
				}
				else
				{
					scenery.SetActive(eqDataInstance.Unlocked);
				}
			}

			// The cable's animator bool named by m_cableParam is only ever set to true here, and
			// only for unlocked equipment.
			if (eqDataInstance.Unlocked)
			{
				if (m_associatedCable)
				{
					Animator anim = m_associatedCable.GetComponent<Animator>();
					if (anim)
					{
						anim.SetBool(m_cableParam, true);
					}
				}	
			}
		}
	}
}
