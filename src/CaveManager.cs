using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the cave hub scene: sets up the cave view and input, places each camera point's
/// equipment, keeps which object stands for which monster or equipment record, and moves the
/// camera to a piece of equipment. Cave input events arrive on its EventManager.
/// </summary>
[RequireComponent(typeof(EventManager))]
public class CaveManager : MonoBehaviour
{
	public enum CaveManagerState
	{
		NotStarted,
		Initializing,
		InitDone
	}

	public Shader m_activatedServoShader;
	public Shader m_deactivatedServoShader;

	private readonly Dictionary<EquipmentDataInstance, GameObject> m_equipment = new Dictionary<EquipmentDataInstance, GameObject>();
	private readonly Dictionary<MonsterDataInstance, GameObject> m_monsters = new Dictionary<MonsterDataInstance, GameObject>();
	private readonly Dictionary<EquipmentDataInstance, bool> m_unlockedEquipment = new Dictionary<EquipmentDataInstance, bool>();

	public CaveManagerState ManagerState { get; private set; }
	public CaveView CaveView { get; private set; }
	public CaveInputHandler CaveInputHandler { get; private set; }

	public EventManager EventManager
	{
		get { return GetComponent<EventManager>(); }
	}

	void Start()
	{
		ManagerState = CaveManagerState.Initializing;
		CaveView = FindObjectOfType<CaveView>();
		CaveInputHandler = FindObjectOfType<CaveInputHandler>();
		if (CaveView != null)
		{
			CaveView.Init();
		}
		InputManager input = FindObjectOfType<InputManager>();
		if (input != null)
		{
			input.SetTarget(gameObject);
		}
		foreach (CaveCameraPoint point in FindObjectsOfType<CaveCameraPoint>())
		{
			point.Init();
		}
		PlaceMonsters();
		ManagerState = CaveManagerState.InitDone;
		// A won sector that loads the cave on its first completion plays its unplayed completion dialog here.
		SectorDataInstance dialogSector = DialogManagerBehavior.FindUnplayedSectorDialog(true);
		if (dialogSector != null)
		{
			MonsterClient.Instance.DialogManager.StartDialog(dialogSector.SectorDataTemp.m_dialogOnComplete.gameObject, null, true, dialogSector);
		}
	}

	/// <summary>
	/// Each purchased monster stands on the first free tiered node that has a spot for its tier;
	/// a monster no node can hold is left out of the cave.
	/// </summary>
	private void PlaceMonsters()
	{
		TieredCaveNode[] caveNodes = FindObjectsOfType<TieredCaveNode>();
		foreach (MonsterDataInstance monster in MonsterClient.Instance.PlayerDataManager.MonsterDataMap.Values)
		{
			TieredCaveNode caveNode = monster.Purchased ? System.Array.Find(caveNodes, a_node => !a_node.IsOccupied() && a_node.GetNodeForMonster(monster) != null) : null;
			Transform model = caveNode != null ? ZoomView.SpawnModel(monster.MonsterDataTemp.m_characterPrefab, caveNode.GetNodeForMonster(monster).transform, monster.Level) : null;
			if (model != null)
			{
				RegisterMonster(model.gameObject, monster);
			}
		}
	}

	/// <summary>
	/// Once the camera has settled on a zoomed-in equipment point, its equipment view opens on top
	/// (closing the window pops both states, see CaveView.OnWindowClosed).
	/// </summary>
	void Update()
	{
		if (ManagerState != CaveManagerState.InitDone || CaveInputHandler == null || CaveView == null
			|| CaveInputHandler.CurrentState != CaveInputHandler.CaveInputState.ZoomedIn || CaveView.IsBlockingInput())
		{
			return;
		}
		CaveCameraPoint point = CaveInputHandler.CurrentTarget != null ? CaveInputHandler.CurrentTarget.GetComponent<CaveCameraPoint>() : null;
		GameObject equipment = point != null ? GetEquipmentFromData(MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(point.m_associatedEquipment)) : null;
		if (equipment != null)
		{
			CaveInputHandler.PushInputState(CaveInputHandler.CaveInputState.Equipment, equipment);
		}
	}

	public void RegisterEquipment(GameObject a_equipment, EquipmentDataInstance a_data)
	{
		if (a_data != null)
		{
			m_equipment[a_data] = a_equipment;
			m_unlockedEquipment[a_data] = a_data.Unlocked;
		}
	}

	public void RegisterMonster(GameObject a_monster, MonsterDataInstance a_data)
	{
		if (a_data != null)
		{
			m_monsters[a_data] = a_monster;
		}
	}

	public GameObject GetEquipmentFromData(EquipmentDataInstance a_data)
	{
		GameObject equipment;
		return a_data != null && m_equipment.TryGetValue(a_data, out equipment) ? equipment : null;
	}

	public GameObject GetMonsterFromData(MonsterDataInstance a_data)
	{
		GameObject monster;
		return a_data != null && m_monsters.TryGetValue(a_data, out monster) ? monster : null;
	}

	public EquipmentDataInstance GetEquipmentData(GameObject a_equipment)
	{
		foreach (KeyValuePair<EquipmentDataInstance, GameObject> pair in m_equipment)
		{
			if (a_equipment != null && pair.Value == a_equipment)
			{
				return pair.Key;
			}
		}
		return null;
	}

	public MonsterDataInstance GetMonsterData(GameObject a_monster)
	{
		foreach (KeyValuePair<MonsterDataInstance, GameObject> pair in m_monsters)
		{
			if (a_monster != null && pair.Value == a_monster)
			{
				return pair.Key;
			}
		}
		return null;
	}

	/// <summary>
	/// Zooms the cave camera to the camera point of a_equipment (from the overview first).
	/// a_fromOverview pops any zoomed or viewed state before moving.
	/// </summary>
	public void GoToEquipment(EquipmentBehaviorTemplate a_equipment, bool a_fromOverview)
	{
		if (a_equipment == null || CaveInputHandler == null)
		{
			return;
		}
		foreach (CaveCameraPoint point in FindObjectsOfType<CaveCameraPoint>())
		{
			if (!point.m_associatedEquipment || point.m_associatedEquipment.m_equipmentName != a_equipment.m_equipmentName)
			{
				continue;
			}
			if (a_fromOverview)
			{
				while (CaveInputHandler.CurrentState != CaveInputHandler.CaveInputState.ZoomedOut)
				{
					CaveInputHandler.PopInputState();
				}
			}
			CaveInputHandler.PushInputState(CaveInputHandler.CaveInputState.ZoomedIn, point.gameObject);
			return;
		}
	}

	/// <summary>
	/// Equipment unlocked since it was placed (a reward, a dialog) switches its servo to the
	/// active look.
	/// </summary>
	public void CheckForEquipmentChanges()
	{
		foreach (KeyValuePair<EquipmentDataInstance, GameObject> pair in new Dictionary<EquipmentDataInstance, GameObject>(m_equipment))
		{
			bool wasUnlocked;
			m_unlockedEquipment.TryGetValue(pair.Key, out wasUnlocked);
			if (pair.Key.Unlocked && !wasUnlocked && pair.Value != null && m_activatedServoShader != null)
			{
				foreach (SkinnedMeshRenderer renderer in pair.Value.GetComponentsInChildren<SkinnedMeshRenderer>(true))
				{
					renderer.material.shader = m_activatedServoShader;
				}
			}
			m_unlockedEquipment[pair.Key] = pair.Key.Unlocked;
		}
	}

	public void HideCaveHUD()
	{
		if (CaveView != null)
		{
			CaveView.SendMessage("HideButtons", false);
		}
	}

	public void ShowHUD()
	{
		if (CaveView != null)
		{
			CaveView.SendMessage("ShowButtons");
		}
	}
}
