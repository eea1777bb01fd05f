using UnityEngine;

/// <summary>
/// MonoBehavior for the character selection in the breakout screen.
/// </summary>
public class SectorBreakoutCharacterSelect : MonoBehaviour
{
	public Transform m_portraitParent;
	public NGUITexture m_selectedPortaitOutline;
	
	/// <summary>
	/// Initialize the character select by creating the portrait of the monster for the current sector,
	/// set up its internal state, show their info box on hold, and add the correct on hold buttons to it.
	/// </summary>
	public void Initialize()
	{
		// Assumes a sector is loaded, and it decides which single monster is shown.
		SectorDataInstance sector = MonsterClient.Instance.GameManager.SectorData;

		// Get handle to player's monster
		MonsterDataInstance monster = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(sector.SectorDataTemp.m_forcedMonsterOverride);

		// Create a portrait button for it
		GameObject characterSelectButton = CharacterSelectionWindow.CreateCharacterPortraitButton(monster, m_portraitParent,
		                                                                                          CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE);
		// The single portrait gets no dynamic button and is always marked selected, since there is
		// nothing else to choose.
		CharacterSelectionWindow.UpdateDynamicButton(characterSelectButton, CharacterSelectionWindow.DynamicButtonType.None);
		CharacterSelectionWindow.UpdatePortraitButtonSelection(characterSelectButton, true, m_selectedPortaitOutline);
		UIUtils.SetGameObjectActive(characterSelectButton, "sprite_character_status", false);
	}
}
