using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The global map screen and its data (the "Game/GlobalMapManager.prefab" component): the zones,
/// the sectors placed in each and the pay gate guarding each zone. On the map it puts a pin for
/// every sector the player can reach; tapping a pin opens that sector's overview window.
/// </summary>
[AddComponentMenu("Game/Map/GlobalMapManager")]
public class GlobalMapManager : MonoBehaviour
{
	[Serializable]
	public class PayGateData
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_usePayGate;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_adWatchCount;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_autoUnlockTimeInSeconds;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_basicCurrencyPrice;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_premiumCurrencyPrice;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_ETLDebugName;

		public PayGateData Clone()
		{
			return (PayGateData)MemberwiseClone();
		}
	}

	[Serializable]
	public class MapSectorPlacement
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)] public SectorDataTemplate m_sectorDataTemplate;
		/// <summary>Where the pin sits under the pin root.</summary>
		[PropertyFlags(PropertyFlags.PF_SAVE)] public Vector3 m_pinPosition;
	}

	[Serializable]
	public class ZoneData
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_zoneNumber;
		[PropertyFlags(PropertyFlags.PF_SAVE)] public List<MapSectorPlacement> m_sectors = new List<MapSectorPlacement>();
		[PropertyFlags(PropertyFlags.PF_SAVE)] public PayGateData m_payGateData;
	}

	/// <summary>
	/// The sector the map points out when it opens (the one just played); cleared once shown.
	/// </summary>
	public static SectorDataInstance SectorToIndicate;

	/// <summary>
	/// True while the map is still setting up, so popups wait for it.
	/// </summary>
	public static bool WaitingOnDM;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ZoneData> m_zones = new List<ZoneData>();
	public GameObject m_sectorPinPrefab;
	public Transform m_pinRoot;

	private readonly Dictionary<SectorDataInstance, GameObject> m_pins = new Dictionary<SectorDataInstance, GameObject>();

	public GameObject IndicatedPin { get; private set; }

	void Awake()
	{
		WaitingOnDM = true;
	}

	void Start()
	{
		BuildPins();
		WaitingOnDM = false;
		// A won sector that comes back to the map plays its unplayed completion dialog here.
		SectorDataInstance dialogSector = DialogManagerBehavior.FindUnplayedSectorDialog(false);
		if (dialogSector != null)
		{
			MonsterClient.Instance.DialogManager.StartDialog(dialogSector.SectorDataTemp.m_dialogOnComplete.gameObject, null, true, dialogSector);
		}
	}

	void OnDestroy()
	{
		WaitingOnDM = false;
	}

	/// <summary>
	/// Runs the pay gates' unlock timers and shows the harvest button on each pin whose sector is ready.
	/// </summary>
	void Update()
	{
		if (!MonsterClient.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
		{
			return;
		}
		if (MonsterClient.Instance.PlayerDataManager.PayGateInstances != null)
		{
			MonsterClient.Instance.PlayerDataManager.UpdatePayGates();
		}
		foreach (KeyValuePair<SectorDataInstance, GameObject> pin in m_pins)
		{
			if (pin.Value != null)
			{
				pin.Value.SetGameObjectActive("button_harvest", pin.Key.State == SectorState.Completed && pin.Key.IsReadyToHarverst());
			}
		}
	}

	/// <summary>
	/// One pin for each placed sector that is not disabled, named "Sector_[number]".
	/// </summary>
	public void BuildPins()
	{
		if (m_sectorPinPrefab == null || !MonsterClient.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
		{
			return;
		}
		foreach (ZoneData zone in m_zones)
		{
			foreach (MapSectorPlacement placement in zone.m_sectors)
			{
				if (placement == null || placement.m_sectorDataTemplate == null)
				{
					continue;
				}
				SectorDataInstance sector = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(placement.m_sectorDataTemplate.m_sceneName);
				if (sector == null || sector.State == SectorState.Disabled || m_pins.ContainsKey(sector))
				{
					continue;
				}
				GameObject pin = (GameObject)Instantiate(m_sectorPinPrefab);
				pin.name = "Sector_" + sector.SectorNumber;
				pin.transform.parent = m_pinRoot != null ? m_pinRoot : transform;
				pin.transform.localPosition = placement.m_pinPosition;
				UIEventListener.Get(pin).onClick = a_pin => OpenSector(sector);
				pin.SetLabelText("label_sector", sector.SectorNumber.ToString());
				Transform harvest = pin.transform.Find("button_harvest");
				if (harvest != null)
				{
					UIEventListener.Get(harvest.gameObject).onClick = a_button => HarvestSector(sector);
				}
				m_pins[sector] = pin;
				Platform.Logging.Logger.LogStatus("GlobalMapManager", "Pin " + pin.name + " " + sector.SceneName + ": " + sector.State + ", stars " + sector.StarCount);
			}
		}
		if (SectorToIndicate != null)
		{
			GameObject pin;
			m_pins.TryGetValue(SectorToIndicate, out pin);
			IndicatedPin = pin;
			SectorToIndicate = null;
		}
	}

	/// <summary>
	/// Opens the overview window of a_sector with the map buttons hidden until it closes.
	/// </summary>
	public void OpenSector(SectorDataInstance a_sector)
	{
		if (a_sector == null || SectorOverviewWindow.IsOpen())
		{
			return;
		}
		// A sector in a zone whose pay gate is still shut opens the gate's window instead, once the gate can be bought.
		ZoneData zone = m_zones.Find(a_zone => a_zone.m_sectors.Exists(a_placement => a_placement != null && a_placement.m_sectorDataTemplate != null && a_placement.m_sectorDataTemplate.m_sceneName == a_sector.SceneName));
		PayGateDataInstance gate = zone == null ? null : MonsterClient.Instance.PlayerDataManager.GetPayGateDataInstance(zone.m_zoneNumber);
		if (gate != null && !gate.Unlocked)
		{
			if (gate.GateState == PayGateDataInstance.PayGateState.Ready && !PayGateWindow.IsOpen())
			{
				PayGateWindow.OpenPayGateWindow(gate, zone, () => OnPayGatePurchased(gate));
			}
			return;
		}
		HideHUD();
		SectorOverviewWindow.CreateSectorWindow(a_sector, a_sector.SectorNumber, ShowHUD);
	}

	private void OnPayGatePurchased(PayGateDataInstance a_gate)
	{
		a_gate.Unlock();
		Platform.Logging.Logger.LogStatus("GlobalMapManager", "Pay gate of zone " + a_gate.ZoneNumber + " unlocked");
	}

	/// <summary>
	/// Collects what a completed sector has generated into the player's balance and starts its next period.
	/// </summary>
	public void HarvestSector(SectorDataInstance a_sector)
	{
		if (a_sector == null || !a_sector.IsReadyToHarverst())
		{
			return;
		}
		int amount = a_sector.HarvestSector();
		Platform.Logging.Logger.LogStatus("GlobalMapManager", "Harvested " + amount + " from " + a_sector.SceneName);
	}

	/// <summary>
	/// Makes a disabled sector playable and gives it a pin.
	/// </summary>
	public void UnlockSector(SectorDataInstance a_sector)
	{
		if (a_sector == null)
		{
			return;
		}
		if (a_sector.State == SectorState.Disabled)
		{
			a_sector.State = SectorState.Unlocked;
		}
		BuildPins();
	}

	public void HideHUD()
	{
		GlobalMapView view = FindObjectOfType<GlobalMapView>();
		if (view != null)
		{
			view.HideButtons(false);
		}
	}

	public void ShowHUD()
	{
		GlobalMapView view = FindObjectOfType<GlobalMapView>();
		if (view != null)
		{
			view.ShowButtons();
		}
	}
}
