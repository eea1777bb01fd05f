/*
 * A side panel that slides open and closed through tween groups. It shows a character model,
 * rendered by its own camera into a temporary render texture, next to a details table that
 * equipment fills. CreateRollout instantiates and parents the panel, then calls Init, which hooks
 * the tween-finished callbacks, sets up the texture and snaps the panel shut. OpenEquipment then
 * animates it open, shows the model and lets the equipment fill the table. Spawned models are
 * cached per character and toggled active. RemoveWindow clears the table, releases the texture and
 * returns the object to the pool.
 */
using UnityEngine;

public class CharacterRolloutWindow : MonoBehaviour {
	
	public float m_creeplingScale = 1.5f;

	public UnityEngine.GameObject m_lockSpriteObj;

	public NGUITexture m_levelUpButtonIcon;
	public NGUITexture m_healButtonIcon;
	public NGUITexture m_bypassButtonIcon;
	public NGUITexture m_cloneButtonIcon;

	public GameObject m_characterEffect = null;
	public float m_characterEffectLifetime = 0;

	public UITable m_tableContents = null;
	
	public Camera m_characterCamera = null;
	public Transform m_spawnPoint = null;
	public Transform m_effectPoint = null;

	public UITexture m_cameraTexture = null;
	public RenderTextureData m_renderTextureData = null;

	public LocalizationText m_blueprintTitle = null;
	
	private Transform m_activeCharacterModel = null;
	private RenderTexture m_renderTexture = null;
	/// <summary>
	/// AnimateOpen and AnimateClosed set the opening and closing flags, and only the tween-finished
	/// callbacks OnOpened and OnClosed set or clear m_isOpen.
	/// </summary>
	private bool m_isOpen = false;
	private bool m_isOpening = false;
	private bool m_isClosing = false;
	/// <summary>
	/// Caches each character's spawned model so that reopening for the same character reuses it
	/// rather than spawning again.
	/// </summary>
	private System.Collections.Generic.Dictionary<CharacterDataInstance, Transform> m_characterModelDictionary = new System.Collections.Generic.Dictionary<CharacterDataInstance, Transform>();

	static readonly int rollout_open_group = 10;
	static readonly int rollout_close_group = 11;

	public static CharacterRolloutWindow CreateRollout(GameObject a_parent)
	{
		GameObject newRollout = UIUtils.InstantiateFromString("UI/UI_CharacterRolloutWindow");
		// The panel goes under a child named WindowContents, falling back to the parent itself,
		// then to no parent.
		Transform contents = a_parent != null ? a_parent.GetComponentWithName<Transform>("WindowContents") : null;
		
		if(newRollout != null)
		{
			UIUtils.SetParentKeepLocalTransform(newRollout.transform, contents != null ? contents : (a_parent != null ? a_parent.transform : null));
			newRollout.transform.localPosition = Vector3.zero;

			CharacterRolloutWindow rollout = newRollout.GetComponent<CharacterRolloutWindow>();
			if(rollout != null)
			{
				rollout.Init();
			}
			else
			{
				Platform.Logging.Logger.LogError("UI", string.Format("[CharacterRolloutWindow]: No CharacterRolloutWindow found on {0}",
					newRollout.name));
			}
			
			Camera rolloutRender = newRollout.GetComponentInChildren<Camera>();
			// Points the rollout camera along the line from the main camera to it.
			rolloutRender.transform.rotation = Quaternion.LookRotation(rolloutRender.transform.position - Camera.main.transform.position);
			
			return rollout;
		}

		return null;
	}

	public void OpenEquipment(UsableEquipmentBehavior a_equipment, CharacterDataInstance a_character, bool a_showEffect = false)
	{
		AnimateOpen();

		bool showEffect = a_showEffect;
		SetCharacter(a_character, false, showEffect);

		ClearDetailsTable();

		a_equipment.OnRolloutOpen(a_character, this, m_tableContents);

		CreeplingDataInstance creepling = a_character as CreeplingDataInstance;
		SetCreeplingDetails(creepling);
	}

	private void Init()
	{
		UIUtils.SetLastTweenCallback(gameObject, rollout_open_group, OnOpened);
		UIUtils.SetLastTweenCallback(gameObject, rollout_close_group, OnClosed);
			
		m_renderTexture = m_renderTextureData.GetTemporaryTexture();
		if(m_renderTexture != null)
		{
			m_characterCamera.targetTexture = m_renderTexture;
			m_characterCamera.Render();
			m_cameraTexture.mainTexture = m_renderTexture;
		}

		SnapClosed();
	}
	
	public void AnimateOpen()
	{
		// This does nothing if the panel is fully open or already opening. A call while closing is
		// allowed, so it reverses the close.
		if((m_isOpen && !m_isClosing) || m_isOpening){
			return;
		}
		
		m_isOpening = true;
		m_isClosing = false;
		AudioManager.Instance().Play("UI_Servo_SideWindow_Open");
			
		// The opposite group is stopped so the two position tweens do not fight.
		UIUtils.StopTweens(gameObject, rollout_close_group);
		UIUtils.ReenableTweens(gameObject, rollout_open_group);
	}

	public void AnimateClosed()
	{
		// Only a fully open panel can close, so a call while it is still opening is ignored.
		if( !m_isOpen || m_isClosing){
			return;
		}
		
		m_isOpening = false;
		m_isClosing = true;
		AudioManager.Instance().Play("UI_Servo_SideWindow_Close");

		UIUtils.StopTweens(gameObject, rollout_open_group);
		UIUtils.ReenableTweens(gameObject, rollout_close_group);
	}
	
	void OnOpened()
	{
		m_isOpen = true;
		m_isOpening = false;
	}
	
	void OnClosed()
	{
		m_isClosing = false;
		m_isOpen = false;
	}

	public void SnapClosed()
	{
		TweenPosition[] tweens = GetComponentsInChildren<TweenPosition>(true);
		foreach(TweenPosition tween in tweens)
		{
			if(tween.tweenGroup == rollout_close_group)
			{
				// Sampling close tweens at their end puts the panel in the closed position
				// instantly, with no animation, and the flags are reset to match.
				tween.Sample(1f, true);
			}
		}

		m_isOpen = false;
		m_isOpening = false;
		m_isClosing = false;
	}

	public void RemoveWindow()
	{
		ClearDetailsTable();
		SnapClosed();

		if(m_renderTexture != null)
		{
			// Releases the temporary texture taken in Init.
			RenderTexture.ReleaseTemporary(m_renderTexture);
			m_renderTexture = null;
		}

		MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
	}

	void ClearDetailsTable()
	{
		foreach(Transform child in m_tableContents.GetChildList())
		{
			if(child == null)
			{
				continue;
			}
			
			// DestroyImmediate removes rows before Reposition, so the table lays out only what
			// remains.
			DestroyImmediate(child.gameObject);
		}
		m_tableContents.Reposition();
	}

	Transform SpawnCharacter(CharacterDataInstance a_character, bool a_useNextLevel = false)
	{
		MonsterDataInstance monster = a_character as MonsterDataInstance;
		if(monster != null)
		{
			// a_useNextLevel spawns the model for level or rank plus one, for example level 4 on a
			// level 3 monster.
			int level = !a_useNextLevel ? monster.Level : monster.Level + 1;
			return ZoomView.SpawnMonsterModel(gameObject, monster.MonsterDataTemp, level);
		}
		else
		{
			CreeplingDataInstance creepling = a_character as CreeplingDataInstance;

			int rank = !a_useNextLevel ? creepling.CurrentRank : creepling.CurrentRank + 1;
			return ZoomView.SpawnModel(creepling.CreeplingDataTemp.m_characterPrefab, m_spawnPoint, rank, m_creeplingScale);
		}
	}

	void SetCharacter(CharacterDataInstance a_character, bool a_useNextLevel = false, bool a_showEffect = false)
	{
		MonsterDataInstance monsterData = a_character as MonsterDataInstance;
		// Only monsters can have a new tier. If the shown level starts one, the cached model is
		// discarded and a new one is spawned.
		bool hasNewTier = monsterData != null && monsterData.IsNewTierLevel(!a_useNextLevel ? monsterData.Level : monsterData.Level + 1);

		// Monsters show their own name; any other character shows the blueprint title text.
		UIUtils.SetLabelText(gameObject, "label_character_name", monsterData == null ? m_blueprintTitle.Text : a_character.LocalizedName);

		Transform currentCharacter;

		// A cached model with no tier change is simply swapped in, and the previous active model
		// is hidden.
		if(m_characterModelDictionary.TryGetValue(a_character, out currentCharacter) && !hasNewTier)
		{
			if(m_activeCharacterModel != currentCharacter)
			{
				if(m_activeCharacterModel != null)
				{
					m_activeCharacterModel.gameObject.SetActive(false);
				}

				m_activeCharacterModel = currentCharacter;
				m_activeCharacterModel.gameObject.SetActive(true);
			}
		}
		else
		{
			if(m_activeCharacterModel != null)
			{
				m_activeCharacterModel.gameObject.SetActive(false);
			}

			// currentCharacter is non-null here only if it was cached but a new tier forces a
			// respawn. Removing it first keeps the Add below from throwing on a duplicate key.
			if(currentCharacter != null)
			{
				m_characterModelDictionary.Remove(a_character);
				Destroy(currentCharacter.gameObject);
			}

			m_activeCharacterModel = SpawnCharacter(a_character, a_useNextLevel);
			m_characterModelDictionary.Add(a_character, m_activeCharacterModel);
			
		}

		// Without window data, only the rotation is reset and the spawn point keeps its last
		// position.
		CharacterWindowData characterInfo = ZoomView.GetCharacterWindowData(a_character, a_useNextLevel);
		if(characterInfo != null)
		{
			m_spawnPoint.localPosition = characterInfo.m_characterTransData.m_characterPostion;
			m_spawnPoint.localRotation = Quaternion.Euler(characterInfo.m_characterTransData.m_characterRotation);

			ZoomView.SetCharacterAnimation(m_activeCharacterModel.gameObject, characterInfo);
		}
		else
		{
			m_spawnPoint.localRotation = Quaternion.identity;
		}

		if(a_showEffect)
		{
			// The effect comes from the pool, is reset under the effect point with restarted
			// particles, and is returned to the pool after m_characterEffectLifetime.
			GameObject effect = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_characterEffect);
			if(effect != null)
			{
				effect.transform.parent = m_effectPoint.transform;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localRotation = Quaternion.identity;
				effect.transform.localScale = Vector3.one;

				PoolManager.RestartParticleSystems(effect);

				new PoolManager.TimedReturnObject(effect, m_characterEffectLifetime);
			}
		}
	}

	private void SetCreeplingDetails(CreeplingDataInstance a_creepling)
	{
		// The lock shows only for a locked creepling; monsters and null give null here, which
		// hides it.
		m_lockSpriteObj.SetActive(a_creepling != null && !a_creepling.Unlocked);		
	}
}
