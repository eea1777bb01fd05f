/*
 * On Start, fills the objective label from the current sector's data and shows the monster medal
 * description only when that sector's medal is unlocked. A missing label reference, client, game
 * manager or sector data is logged, and the labels are left as they are.
 */
using UnityEngine;
using Platform.Logging;

public class PreviewObjective : MonoBehaviour 
{
	public UILabel m_objectiveLevel;
	public GameObject m_monsterMedalParent;
	public UILabel m_monsterMedalLabel;
	
	private void Start()
	{		
		if (m_objectiveLevel == null || m_monsterMedalLabel == null || m_monsterMedalParent == null)
		{
			Logger.LogError("PreviewObjective", "Public label references aren't set up.");
            return;
		}
		
		if (MonsterClient.Instance == null || MonsterClient.Instance.GameManager == null)
		{
			Logger.LogError("PreviewObjective", "MonsterClient and GameManager are not in a valid state");
			return;
		}

		// If we have valid Sector Data.
		if(MonsterClient.Instance.GameManager.SectorData != null)
		{
			m_objectiveLevel.text = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_objectiveDescription.Text;
			
			// The medal parent's active state is set in both branches, so whatever state the
			// prefab starts in never carries through.
			if(MonsterClient.Instance.GameManager.SectorData.UnlockedMonsterMedal)
			{
				m_monsterMedalLabel.text = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_monsterMedalDescription.Text;
				m_monsterMedalParent.SetActive(true);
			}
			else
			{
				m_monsterMedalParent.SetActive(false);
			}	
		}
		else
		{
			Logger.LogError("PreviewObjective", "Unable to set preview Objective Text. GameManager.SectorData is null");
		}
	}
}
