/*
 * Forwards drag events from a selected-character slot to the preview-mode character select found
 * on the client's actor view, so that it can react when a chosen character is dragged out and
 * dropped somewhere.
 */
using UnityEngine;

public class CharacterSlotDragDropItem : CloneDragDropItem
{
	private SectorCharacterSelect m_charSelect;

	protected override void Start()
	{
		base.Start();
	
		if(!MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.MonsterActorView == null)
		{
			Platform.Logging.Logger.LogError("CharacterGridDragDropItem", "MonsterClient/ActorView in invalid state");
			return;
		}
		
		if(MonsterClient.Instance.MonsterActorView.m_previewModeCharSelect == null)
		{
			Platform.Logging.Logger.LogError("CharacterGridDragDropItem", "CharacterSelect is null");
		}
		
		m_charSelect = MonsterClient.Instance.MonsterActorView.m_previewModeCharSelect;
	}
	
	protected override void OnDragDropStart()
	{
		base.OnDragDropStart();
		
		if(mDragging && m_charSelect != null)
			m_charSelect.OnSelectedCharDragStart(this.gameObject);
	}
	
	protected override void OnDragDropRelease(GameObject surface)
	{
		// The character select is told about the drop, with this slot's character and the target
		// surface, before the base release handling runs.
		if(m_charSelect != null)
			m_charSelect.OnSelectedCharDragEnd(this.gameObject, m_currentCharacter, surface);
		
		base.OnDragDropRelease(surface);
	}	
}
