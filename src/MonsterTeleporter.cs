using UnityEngine;

/// <summary>
/// The level's teleporter (an object with an EventManager): swaps the monster in play for one on
/// the bench when its cool-down allows, remembers the last checkpoint's spawn point, and knows
/// how many monster slots the player's teleporter equipment gives. Listeners hear
/// EVENT_ON_MONSTER_SWAP (with MonsterSwapData) and EVENT_ON_MONSTER_CHANGE_LAYER on its
/// EventManager.
/// </summary>
[AddComponentMenu("Game/Behaviors/MonsterTeleporter")]
public class MonsterTeleporter : MonoBehaviour
{
	public EquipmentBehaviorTemplate m_teleporterEquipment;
	/// <summary>Seconds between swaps; teleporter upgrades scale it.</summary>
	public float m_cooldownTimer = 10f;
	public int m_baseMonsterSlots = 1;
	public int m_baseCreeplingSlots = 1;

	private GameObject m_spawnPoint;

	public int MonsterSlots { get; set; }
	public int CreeplingSlots { get; set; }

	/// <summary>Seconds left before the next swap; 0 when one is allowed.</summary>
	public float CoolDown { get; private set; }

	public float BaseCoolDown
	{
		get { return m_cooldownTimer; }
	}

	public EquipmentDataInstance TeleporterDataInstance
	{
		get
		{
			if (m_teleporterEquipment == null || !MonsterClient.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
			{
				return null;
			}
			return MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_teleporterEquipment);
		}
	}

	private EventManager EventManager
	{
		get { return GetComponentInChildren<EventManager>(); }
	}

	void Awake()
	{
		MonsterSlots = m_baseMonsterSlots;
		CreeplingSlots = m_baseCreeplingSlots;
	}

	void Start()
	{
		UpdateSlots();
	}

	void Update()
	{
		if (CoolDown > 0f)
		{
			CoolDown = Mathf.Max(0f, CoolDown - Time.deltaTime);
		}
	}

	/// <summary>
	/// Monster slots: the base plus what every rank reached so far adds.
	/// </summary>
	public void UpdateSlots()
	{
		MonsterSlots = m_baseMonsterSlots;
		CreeplingSlots = m_baseCreeplingSlots;
		EquipmentDataInstance data = TeleporterDataInstance;
		if (data == null)
		{
			return;
		}
		for (int i = 0; i < data.CurrentRank && i < m_teleporterEquipment.m_ranks.Count; ++i)
		{
			EquipmentRankData rank = m_teleporterEquipment.m_ranks[i];
			if (rank == null || rank.m_equipmentUpgrade == null)
			{
				continue;
			}
			foreach (EquipmentModifier modifier in rank.m_equipmentUpgrade.m_rewardList)
			{
				MonsterSlotModifier slotModifier = modifier as MonsterSlotModifier;
				if (slotModifier != null)
				{
					MonsterSlots += slotModifier.m_slotsToAdd;
				}
			}
		}
	}

	public bool HasUnseenSlotUnlock()
	{
		EquipmentDataInstance data = TeleporterDataInstance;
		return data != null && data.HasUnseenUIGenericUpgrade;
	}

	public void OnCheckPointEnter(GameObject a_spawnPoint)
	{
		m_spawnPoint = a_spawnPoint;
	}

	/// <summary>
	/// Brings a_newMonster in where the current monster stands (at the last checkpoint's spawn
	/// point when there is no current monster) and benches the current one. Refused while cooling
	/// down, or for a missing, dead or already active monster.
	/// </summary>
	public bool OnMonsterSwapRequest(GameObject a_newMonster)
	{
		if (CoolDown > 0f || a_newMonster == null)
		{
			return false;
		}
		ActorData actor = a_newMonster.GetComponent<ActorData>();
		if (actor != null && actor.IsDead)
		{
			return false;
		}
		GameObject previous = MonsterClient.Instance.CurrentMonster != null ? MonsterClient.Instance.CurrentMonster.gameObject : null;
		if (previous == a_newMonster)
		{
			return false;
		}

		Transform place = previous != null ? previous.transform : (m_spawnPoint != null ? m_spawnPoint.transform : null);
		if (place != null)
		{
			// Placed through its agent so that its movement starts from there, not from where it last stood.
			a_newMonster.GetComponent<AgentBehavior>().PlaceAtPosition(place.position);
			a_newMonster.transform.rotation = place.rotation;
		}
		if (previous != null)
		{
			previous.SetActive(false);
		}
		a_newMonster.SetActive(true);
		CoolDown = BaseCoolDown;

		MonsterSwapData swapData = new MonsterSwapData();
		swapData.PreviousMonster = previous;
		swapData.NewMonster = a_newMonster;
		EventParticipant participant = new EventParticipant();
		participant.AddData(swapData);
		if (EventManager != null)
		{
			EventManager.NotifyEvent(Events.EVENT_ON_MONSTER_SWAP, participant);
		}
		return true;
	}

	/// <summary>
	/// The monster in play moved to another movement layer (a_layer is its physics layer).
	/// </summary>
	public void ChangeLayer(int a_layer)
	{
		if (EventManager != null)
		{
			EventManager.NotifyEvent(Events.EVENT_ON_MONSTER_CHANGE_LAYER, new EventParticipant());
		}
	}
}
