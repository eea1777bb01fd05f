using UnityEngine;

public class CharacterGridDragDropItem : CloneDragDropItem 
{
	private SectorCharacterSelect m_charSelect;
	
	protected override void Start()
	{
		base.Start();
	
		// Without a client or actor view, m_charSelect stays null and every handler below does
		// nothing.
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
		
		//Hook up the onPress evnet
		UIEventListener listener = UIEventListener.Get(this.gameObject);
		// Presses are reported to character select even when no drag follows.
		listener.onPress += OnPressed;
	}
	
	// OnPress is only used to signal the character select script of a press event.
	// This script is generic to drag n drop, but only the character select is interested in knowing when someone is pressed.
	protected void OnPressed(GameObject gameObject, bool pressed)
	{		
		if(pressed && m_charSelect != null)
			m_charSelect.OnDragDropGridCharacterPressed(this.gameObject);
	}
	
	protected override void OnDragDropStart ()
	{
		base.OnDragDropStart();
		
		// mDragging is checked because the base may decline to start a drag.
		if(mDragging && m_charSelect != null)
			m_charSelect.OnDragDropGridCharacterStart(this.gameObject);
			
	}
	
	protected override void OnDragDropRelease(GameObject surface)
	{
		base.OnDragDropRelease(surface);
		
		if(m_charSelect != null)
			m_charSelect.OnDragDropGridCharacterEnd(this.gameObject, surface);
	}
	
	/// <summary>
	/// Characters that are already selected cannot be dragged from the grid.
	/// </summary>
	protected override bool ShouldStartDrag ()
	{
		if(m_charSelect == null)
			return false;
		
		return !m_charSelect.CharacterSelectWindow.IsSelectedCharacter(m_currentCharacter);
	}
}
