using System;
using UnityEngine;

/// <summary>
/// Marks some dialog equipment as unlocked a la GDD 5.178.  You need to list the equipment
/// under the Dialog Manager's unpredeterminedEquipments list so it has a home/prefab pair
/// to work with.  Also supports playing an effect when this happens.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class UnlockEquipmentDialogAction : DialogAction
{
	/// <summary>
	/// The equipment to unlock - make sure it's in the DialogManager's unpredetermined list.
	/// </summary>
	public GameObject m_equipment = null;
	
	/// <summary>
	/// Prefab to spawn when this is fired.
	/// </summary>
	public GameObject m_servoEffect;
	
	/// <summary>
	/// How long to let the effect stick around in seconds.
	/// </summary>
	public float m_servoEffectLifetime = 0f;
	
	/// <summary>
	/// Get the equipment, show its upgrade, add any equipment camera points.
	/// Also instantiate the servo effect if there are any.
	/// </summary>
	public override void Execute(DialogUIData dialogData)
	{
		if( m_equipment == null )
		{
			Platform.Logging.Logger.LogWarning("Dialog", "UnlockEquipmentDialogAction - no equipment set");
			return;
		}
		
		// Equipment is resolved through its template's data instance, so the same template always
		// maps to the same cave object.
		EquipmentDataInstance data = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_equipment.GetComponent<EquipmentBehaviorTemplate>());	
		GameObject equipment = MonsterClient.Instance.CaveMan.GetEquipmentFromData(data);
		// No null checks follow; the equipment must exist in the cave with an EquipmentBehavior
		// and a Servo, or this throws.
		EquipmentBehavior behavior = equipment.GetComponent<EquipmentBehavior>();
		behavior.ShowUpgrade();
		AnimationBehavior servo = behavior.Servo.GetComponent<AnimationBehavior>();
		if( servo != null )
		{
			servo.SetValue("Shutdown", false);
		}
		SkinnedMeshRenderer servoMesh = behavior.Servo.GetComponentInChildren<SkinnedMeshRenderer>();
		if( servoMesh != null )
		{
			// Resetting the texture offset and swapping in the activated shader make the servo
			// look powered on; the material accessor gives this renderer its own material copy.
			servoMesh.material.SetTextureOffset("_MainTex", Vector2.zero);
			servoMesh.material.shader = MonsterClient.Instance.CaveMan.m_activatedServoShader;
		}
		ApplyPrefabDialogAction.SpawnPrefab( m_servoEffect, behavior.Servo.transform.position, m_servoEffectLifetime );
		
		CaveCameraPoint the_camera;
		foreach( UnityEngine.Object o in Resources.FindObjectsOfTypeAll(typeof(CaveCameraPoint)) )
		{
			the_camera = (CaveCameraPoint)o;
			EquipmentDataInstance instance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(the_camera.m_associatedEquipment);
			// Reference comparison: a camera point matches only when its equipment resolves to
			// this exact data instance. Only the first match is activated.
			if( (object)instance == (object)data )
			{
				the_camera.gameObject.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// Unlocking happens here rather than in Execute, and is saved straight away, so the visual
	/// unlock and the saved state meet only once the line completes.
	/// </summary>
	public override void OnDialogComplete(DialogUIData dialogData)
	{
		// enabling unlocked here to protect against not unlocking if the player force-quits
		EquipmentDataInstance data = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_equipment.GetComponent<EquipmentBehaviorTemplate>());
		data.Unlocked = true;
		MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
	}
}
