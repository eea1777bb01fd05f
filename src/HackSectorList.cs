/*
 * Builds level-select buttons for three zones of hand-set test sectors and starts a chosen sector
 * with preset monsters. Start hides the loading panel, fills each zone grid from its data list
 * with colour-coded, numbered buttons, and shows only zone 1. Zone buttons switch the visible grid
 * by button name. A sector button shows the loading screen, disables input, passes the sector's
 * three monster templates to the client and starts its scene.
 */
using UnityEngine;
using System.Collections.Generic;

// Contains a list of handcrafted sectors for easier builder testing
public class HackSectorList : MonoBehaviour
{
	/// <summary>
	/// One monster slot of a test sector; its template may be left unset.
	/// </summary>
	[System.Serializable]
	public class HackMonsterData : System.Object
	{
		public MonsterDataTemplate m_monsterTemplate;
		
		public override string ToString()
		{
			return string.Format("MonsterTemplate - {0}", m_monsterTemplate);
		}
	}
	
	/// <summary>
	/// A group of creeplings for a test sector, defaulting to 5 creeplings at level 1.
	/// </summary>
	[System.Serializable]
	public class HackCreeplingData : System.Object
	{
		public GameObject m_creeplingPrefab;
		public int m_creeplingCount = 5;
		public int m_creeplingLevel = 1;
		
		public override string ToString()
		{
			return string.Format("CreeplingPrefab - {0} : Count - {1} : Level - {2}", m_creeplingPrefab, m_creeplingCount, m_creeplingLevel);
		}
	}
	
	/// <summary>
	/// The serialized setup of one test sector: scene name, starting monster, two bench monsters
	/// and three creepling groups.
	/// </summary>
	[System.Serializable]
	public class HackSectorData : System.Object
	{
		public string m_sectorSceneName;
		public HackMonsterData m_startMonster = new HackMonsterData();
		public HackMonsterData m_benchMonster1 = new HackMonsterData();
		public HackMonsterData m_benchMonster2 = new HackMonsterData();
		public HackCreeplingData m_creepling1 = new HackCreeplingData();
		public HackCreeplingData m_creepling2 = new HackCreeplingData();
		public HackCreeplingData m_creepling3 = new HackCreeplingData();
		
		public override string ToString()
		{
			return string.Format("SectorName - {0} : StartMonster - [{1}] : BenchMonster1 - [{2}] : BenchMonster2 - [{3}] : Creepling1 - [{4}] : Creepling2 - [{5}] : Creepling3 - [{6}]", 
				m_sectorSceneName, m_startMonster, m_benchMonster1, m_benchMonster2, m_creepling1, m_creepling2, m_creepling3);
		}
	}
	
	public UIGrid m_zone1SectorGrid;
	public UIGrid m_zone2SectorGrid;
	public UIGrid m_zone3SectorGrid;
	public GameObject m_sectorButtonPrefab;
	
	public List<HackSectorData> m_zone1SectorListData = new List<HackSectorData>();
	public List<HackSectorData> m_zone2SectorListData = new List<HackSectorData>();
	public List<HackSectorData> m_zone3SectorListData = new List<HackSectorData>();
	
	private UIGrid m_currentZoneGrid;
	private UIPanel m_loadingScreen;
	
	private void Start()
	{
		// Without a button prefab nothing is built, and the loading-screen lookup and zone
		// visibility setup are skipped too.
		if(m_sectorButtonPrefab == null)
		{
			return;
		}
		
		UIPanel[] panelComponents = gameObject.GetComponentsInChildren<UIPanel>();
		
		foreach(UIPanel panel in panelComponents)
		{
			// The loading screen is found by name among the child panels and stays hidden until a
			// sector is picked.
			if(panel.name == "LoadingScreen")
			{
				m_loadingScreen = panel;
				m_loadingScreen.gameObject.SetActive(false);
			}
		}
		
		// The last argument offsets the numbering so the zones read as one sequence: zone 2's
		// first button shows 31, and zone 3's first button shows 61.
		InitializeSectorList(m_zone1SectorListData, m_zone1SectorGrid, Color.blue, 0);
		InitializeSectorList(m_zone2SectorListData, m_zone2SectorGrid, Color.green, 30);
		InitializeSectorList(m_zone3SectorListData, m_zone3SectorGrid, Color.red, 60);
		
		m_currentZoneGrid = m_zone1SectorGrid;
		m_zone2SectorGrid.gameObject.SetActive(false);
		m_zone3SectorGrid.gameObject.SetActive(false);
	}
	
	private void InitializeSectorList(List<HackSectorData> a_sectorList, UIGrid a_grid, Color a_color, int a_startLabel)
	{
		if (a_grid == null) 
		{ 
			return; 
		} 
		
		if (a_sectorList == null) 
		{ 
			return; 
		} 
		
		for(int i = 0; i < a_sectorList.Count; ++i)
		{
			HackSectorData sectorData = a_sectorList[i];
			
			string sector = sectorData.m_sectorSceneName;
			GameObject sectorButton = Instantiate(m_sectorButtonPrefab) as GameObject;
			// Appending the list index gives each button instance a distinct name within its grid.
			sectorButton.name = sectorButton.name + "_" + i;
			
			// Set Sector Label
			UILabel sectorLabel = sectorButton.GetComponentInChildren<UILabel>();
			// Labels are 1-based, so index 0 in zone 1 shows 1.
			sectorLabel.text = (i + 1 + a_startLabel).ToString();
			sectorLabel.color = a_color;
			
			//Set Sector Info
			LevelSelectRequirement levelReq = sectorButton.GetComponentInChildren<LevelSelectRequirement>();
			levelReq.m_levelToLoadName = sector;
			// The sector data is stored on the button's LevelSelectRequirement so that
			// OnSectorButton can read it back through UIButton.current.
			levelReq.m_sectorData = sectorData;
			
			// Set Click Callback
			UIButton button = sectorButton.GetComponentInChildren<UIButton>();
			EventDelegate.Add(button.onClick, OnSectorButton);
			
			// Attach To Grid
			UIUtils.SetParentKeepLocalTransform(sectorButton.transform, a_grid.transform);
		}
		
		a_grid.Reposition();
	}
	
	public void OnZoneButton()
	{
		m_currentZoneGrid.gameObject.SetActive(false);
		
		string buttonName = UIButton.current.name;
		
		// An unrecognised button name keeps the current grid, which is then simply shown again.
		switch(buttonName)
		{
			case "Button_Zone1":
				m_currentZoneGrid = m_zone1SectorGrid;
				break;
			case "Button_Zone2":
				m_currentZoneGrid = m_zone2SectorGrid;
				break;
			case "Button_Zone3":
				m_currentZoneGrid = m_zone3SectorGrid;
				break;
			default:
				break;
		}
		
		m_currentZoneGrid.gameObject.SetActive(true);
	}
	
	public void OnSectorButton()
	{
		// Get Sector Data from button
		HackSectorData sectorData = UIButton.current.GetComponentInChildren<LevelSelectRequirement>().m_sectorData;
		
		m_loadingScreen.gameObject.SetActive(true);
		// Every collider under this object, zone and sector buttons alike, is disabled so that no
		// further clicks can start another load.
		Collider[] buttonColliders = gameObject.GetComponentsInChildren<Collider>();
		foreach(Collider col in buttonColliders)
		{
			col.enabled = false;
		}

		SetSelectedMonstersFromSectorData(sectorData);
		
		MonsterClient.Instance.StartZone(sectorData.m_sectorSceneName);
	}
	
	/// <summary>
	/// Any missing monster entry is passed on as a null template.
	/// </summary>
	private static void SetSelectedMonstersFromSectorData(HackSectorData a_sectorData)
	{
		MonsterDataTemplate startMonsterTemplate = null;
		if(a_sectorData.m_startMonster != null)
		{
			startMonsterTemplate = a_sectorData.m_startMonster.m_monsterTemplate;
		}
		
		MonsterDataTemplate benchMonster1Template = null;
		if(a_sectorData.m_benchMonster1 != null)
		{
			benchMonster1Template = a_sectorData.m_benchMonster1.m_monsterTemplate;
		}
		
		MonsterDataTemplate benchMonster2Template = null;
		if(a_sectorData.m_benchMonster2 != null)
		{
			benchMonster2Template = a_sectorData.m_benchMonster2.m_monsterTemplate;
		}
		
		MonsterClient.Instance.SetSelectedMonsterTemplates(startMonsterTemplate, benchMonster1Template, benchMonster2Template);
	}
	
	/// <summary>
	/// Loads the global map scene instead of a sector.
	/// </summary>
	public void OnMapButton()
	{
		MonsterClient.Instance.StartZone(Constants.GLOBAL_MAP);
	}
}
