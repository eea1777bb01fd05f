using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound groups on the engine's AudioSource. A group is a clip loaded from
/// Resources ("Audio/[bank/]group"); each play gets its own source on the object it sounds from
/// (the listener for interface sounds), so a group can be stopped or muted on that object. Named
/// events (FireEvent) and music are groups too.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private class PlayingSound
	{
		public string m_group;
		public GameObject m_owner;
		public AudioSource m_source;
		public float m_volume;
		public bool m_music;
		public Action m_onDone;
	}

	private const string CLIP_FOLDER = "Audio/";

	private readonly List<PlayingSound> m_playing = new List<PlayingSound>();
	private readonly HashSet<string> m_mutedGroups = new HashSet<string>();
	private bool m_muteEverything;
	private float m_soundVolume = 1f;
	private float m_musicVolume = 1f;
	private bool m_paused;
	private Transform m_listener;

	public static AudioManager Instance()
	{
		return Singleton<AudioManager>.Instance();
	}

	/// <summary>
	/// Where interface sounds play: the object given to AttachListener, else the manager.
	/// </summary>
	public Transform Listener
	{
		get { return m_listener != null ? m_listener : transform; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void AttachListener(GameObject a_listenerObject)
	{
		m_listener = a_listenerObject != null ? a_listenerObject.transform : null;
	}

	#region Play

	public void Play(string a_group)
	{
		Play(null, a_group, null, 1f, null);
	}

	public void Play(string a_group, int a_priority, float a_volume = 1f, Action a_onDone = null)
	{
		Play(null, a_group, null, a_volume, a_onDone);
	}

	public void Play(string a_group, string a_bank, float a_volume = 1f, Action a_onDone = null)
	{
		Play(null, a_group, a_bank, a_volume, a_onDone);
	}

	public void Play(Component a_source, string a_group, string a_bank = null, float a_volume = 1f)
	{
		Play(a_source != null ? a_source.gameObject : null, a_group, a_bank, a_volume, null);
	}

	public void Play(GameObject a_source, string a_group, int a_priority, float a_volume = 1f, Action a_onDone = null)
	{
		Play(a_source, a_group, null, a_volume, a_onDone);
	}

	public void Play(GameObject a_source, string a_group)
	{
		Play(a_source, a_group, null, 1f, null);
	}

	/// <summary>
	/// Starts a_group on a_source (the listener when null). a_onDone runs when it ends or is
	/// stopped.
	/// </summary>
	public void Play(GameObject a_source, string a_group, string a_bank, float a_volume = 1f, Action a_onDone = null)
	{
		if (string.IsNullOrEmpty(a_group))
		{
			return;
		}
		GameObject owner = a_source != null ? a_source : Listener.gameObject;
		GameObject soundObject = new GameObject("Sound_" + a_group);
		soundObject.transform.parent = owner.transform;
		soundObject.transform.localPosition = Vector3.zero;
		AudioSource source = soundObject.AddComponent<AudioSource>();
		source.clip = LoadClip(a_group, a_bank);
		PlayingSound sound = new PlayingSound { m_group = a_group, m_owner = owner, m_source = source, m_volume = a_volume, m_onDone = a_onDone };
		ApplyVolume(sound);
		m_playing.Add(sound);
		source.Play();
		if (m_paused)
		{
			source.Pause();
		}
	}

	private static AudioClip LoadClip(string a_group, string a_bank)
	{
		AudioClip clip = null;
		if (!string.IsNullOrEmpty(a_bank))
		{
			clip = Resources.Load(CLIP_FOLDER + a_bank + "/" + a_group) as AudioClip;
		}
		return clip ?? Resources.Load(CLIP_FOLDER + a_group) as AudioClip;
	}

	/// <summary>
	/// A named game event (victory, defeat, timer warnings) plays the group of that name.
	/// </summary>
	public void FireEvent(string a_eventName)
	{
		Play(a_eventName);
	}

	/// <summary>
	/// Starts the level music: a_group, else the "Music" group; a_bank picks the bank.
	/// </summary>
	public void StartMusic(string a_group, string a_bank)
	{
		string group = string.IsNullOrEmpty(a_group) ? "Music" : a_group;
		Stop(Listener.gameObject, group);
		Play(Listener.gameObject, group, a_bank, 1f, null);
		PlayingSound music = m_playing[m_playing.Count - 1];
		music.m_source.loop = true;
		music.m_music = true;
		ApplyVolume(music);
	}

	#endregion

	#region Stop, pause, mute

	/// <summary>
	/// Stops a_group on a_source (every object when null), fading out over a_fadeTime seconds.
	/// </summary>
	public void Stop(GameObject a_source, string a_group, float a_fadeTime = 0f)
	{
		foreach (PlayingSound sound in m_playing.ToArray())
		{
			if (sound.m_group == a_group && (a_source == null || sound.m_owner == a_source))
			{
				m_playing.Remove(sound);
				if (a_fadeTime > 0f && sound.m_source != null && gameObject.activeInHierarchy)
				{
					StartCoroutine(FadeOut(sound, a_fadeTime));
				}
				else
				{
					Finish(sound);
				}
			}
		}
	}

	private IEnumerator FadeOut(PlayingSound a_sound, float a_fadeTime)
	{
		float start = a_sound.m_source.volume;
		for (float elapsed = 0f; elapsed < a_fadeTime && a_sound.m_source != null; elapsed += Time.unscaledDeltaTime)
		{
			a_sound.m_source.volume = start * (1f - elapsed / a_fadeTime);
			yield return null;
		}
		Finish(a_sound);
	}

	private static void Finish(PlayingSound a_sound)
	{
		if (a_sound.m_source != null)
		{
			a_sound.m_source.Stop();
			Destroy(a_sound.m_source.gameObject);
		}
		if (a_sound.m_onDone != null)
		{
			a_sound.m_onDone();
		}
	}

	public void Pause()
	{
		m_paused = true;
		foreach (PlayingSound sound in m_playing)
		{
			if (sound.m_source != null)
			{
				sound.m_source.Pause();
			}
		}
	}

	public void Resume()
	{
		m_paused = false;
		foreach (PlayingSound sound in m_playing)
		{
			if (sound.m_source != null)
			{
				sound.m_source.Play();
			}
		}
	}

	public void MuteEverything()
	{
		m_muteEverything = true;
		Platform.Logging.Logger.LogStatus("Audio", "Everything muted");
		RefreshVolumes();
	}

	public void UnmuteEverything()
	{
		m_muteEverything = false;
		Platform.Logging.Logger.LogStatus("Audio", "Everything unmuted");
		RefreshVolumes();
	}

	/// <summary>
	/// The player's volumes: a_musicVolume scales the music (StartMusic), a_soundVolume every other sound.
	/// </summary>
	public void SetVolumes(float a_soundVolume, float a_musicVolume)
	{
		m_soundVolume = Mathf.Clamp01(a_soundVolume);
		m_musicVolume = Mathf.Clamp01(a_musicVolume);
		Platform.Logging.Logger.LogStatus("Audio", string.Format(System.Globalization.CultureInfo.InvariantCulture, "Volumes: sound {0:0.00}, music {1:0.00}", m_soundVolume, m_musicVolume));
		RefreshVolumes();
	}

	public void MuteGroup(string a_group)
	{
		m_mutedGroups.Add(a_group);
		RefreshVolumes();
	}

	public void UnmuteGroup(string a_group)
	{
		m_mutedGroups.Remove(a_group);
		RefreshVolumes();
	}

	private void RefreshVolumes()
	{
		foreach (PlayingSound sound in m_playing)
		{
			ApplyVolume(sound);
		}
	}

	private void ApplyVolume(PlayingSound a_sound)
	{
		if (a_sound.m_source != null)
		{
			a_sound.m_source.volume = a_sound.m_volume * (a_sound.m_music ? m_musicVolume : m_soundVolume);
			a_sound.m_source.mute = m_muteEverything || m_mutedGroups.Contains(a_sound.m_group);
		}
	}

	#endregion

	/// <summary>
	/// Switches the press and release sounds of a button (its ButtonClicker) on or off.
	/// </summary>
	public static void EnableButtonEventHandler(GameObject a_button, bool a_enabled)
	{
		if (a_button == null)
		{
			return;
		}
		foreach (ButtonClicker clicker in a_button.GetComponentsInChildren<ButtonClicker>(true))
		{
			clicker.enabled = a_enabled;
		}
	}

	/// <summary>
	/// Sounds whose source or object is gone, or that have ended, are let go.
	/// </summary>
	void Update()
	{
		if (m_paused)
		{
			return;
		}
		for (int i = m_playing.Count - 1; i >= 0; --i)
		{
			PlayingSound sound = m_playing[i];
			if (sound.m_source == null || sound.m_owner == null || (!sound.m_source.isPlaying && !sound.m_source.loop))
			{
				m_playing.RemoveAt(i);
				Finish(sound);
			}
		}
	}
}
