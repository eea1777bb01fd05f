using UnityEngine;

/// <summary>
/// Class that handles how the cinematic is played at the beginning of the game
/// </summary>
internal class Cinematic : MonoBehaviour {

	/// <summary>
	/// Tween group for starting the initial scene
	/// </summary>
	private static readonly int TG_START = 0;

	/// <summary>
	/// Tween group for transitioning to the second scene
	/// </summary>
	private static readonly int TG_TRANSITION_ONE = 1;

	/// <summary>
	/// Tween group for transitioning to the third scene
	/// </summary>
	private static readonly int TG_TRANSITION_TWO = 2;

	/// <summary>
	/// Tween group for transitioning to the fourth scene
	/// </summary>
	private static readonly int TG_TRANSITION_THREE = 3;

	/// <summary>
	/// Tween group for transitioning to the fifith scene
	/// </summary>
	private static readonly int TG_TRANSITION_FOUR = 4;

	/// <summary>
	/// Tween group for fading in the next button
	/// </summary>
	private static readonly int TG_BUTTON_NEXT = 10;

	/// <summary>
	/// Tween group for fading out the next button
	/// </summary>
	private static readonly int TG_BUTTON_NEXT_FADEOUT = 13;

	/// <summary>
	/// Tween group for fading in the replay button
	/// </summary>
	private static readonly int TG_BUTTON_REPLAY = 20;

	/// <summary>
	/// Tween group for fading out the replay button
	/// </summary>
	private static readonly int TG_BUTTON_REPLAY_FADEOUT = 21;

	/// <summary>
	/// Tween group for fading out the current scene/transitioning to the next scene
	/// </summary>
	private static readonly int TG_FADEOUT_TRANSITION = 11;

	/// <summary>
	/// Tween group for fading out the last scene/ending the cinematic.
	/// </summary>
	private static readonly int TG_FADEOUT_FINAL = 12;
	
	/// <summary>
	/// Constant for the number of scenes in the cinematic
	/// </summary>
	private static readonly int NUMBER_OF_SCENES = 4;
	
	/// <summary>
	/// Playlist names are exposed for the editor but no method in this class reads them; audio
	/// comes from the clips in m_audio.
	/// </summary>
	public string m_intro01Scene01PlaylistName;
	public string m_intro01Scene02PlaylistName;
	public string m_intro01Scene03PlaylistName;
	public string m_intro01Scene04PlaylistName;

	//The current scene and the visibility state of the buttons.
	private int   m_currentScene;
	private bool  m_replayButtonShowing;
	private bool  m_nextButtonShowing;

	//Audio players that handle the vocal playback and the looping audio.
	private AudioSource AudioPlayer;
	/// <summary>
	/// AudioPlayer carries the per-scene music and one-shots, while AudioPlayer2 carries the
	/// looping beds that start at scenes 3 and 4.
	/// </summary>
	private AudioSource AudioPlayer2;
	
	/// <summary>
	/// The indices are fixed: 0 is scene one music, 1 and 2 are one-shots, 3 and 5 are loops for
	/// AudioPlayer2, and 4 is the scene four one-shot.
	/// </summary>
	private AudioClip[] m_audio = new AudioClip[6];
	
	/// <summary>
	/// Function that initializes the script
	/// </summary>
	void Initialize()
	{
		//Get the audio components and load the audio clips
		AudioSource[] sources = gameObject.GetComponents<AudioSource>();
		// The prefab needs at least two AudioSource components, or this indexing throws before any
		// clip loads.
		AudioPlayer = sources[0];
		AudioPlayer2 = sources[1];
		
		m_audio[0] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_01.wav");
		m_audio[1] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_02.wav");
		m_audio[2] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_03.wav");
		m_audio[3] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_03_LP.wav");
		m_audio[4] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_04.wav");
		m_audio[5] = AssetFactory.Instance().LoadAsset<AudioClip>("_Shared/Audio/Music/IntroCinematic/IntroCinematic_04_LP.wav");
		
		//Set the volume according to persistent data
		if(MonsterClient.HasInstance && MonsterClient.Instance.PlayerDataManager != null)
		{
			// When no client or player data exists, both sources keep the volume set on the
			// prefab.
			if(MonsterClient.Instance.PlayerDataManager.MuteMusic)
			{
				AudioPlayer.volume = 0;
				AudioPlayer2.volume = 0;
			}
			else
			{
				AudioPlayer.volume = MonsterClient.Instance.PlayerDataManager.MusicVolume;
				AudioPlayer2.volume = MonsterClient.Instance.PlayerDataManager.MusicVolume;
			}
		}
		// Other game audio stays muted for the whole cinematic, and OnCinematicComplete unmutes it
		// under the same level check, so both conditions have to match.
		if (Application.loadedLevelName != Constants.PATCHING)
		{
			DorneNo.MuteEverything();
		}
		
		// This runs before StartCinematic so the tweens play under the UI camera.
		UIUtils.AttachToUICamera(gameObject.transform);
		StartCinematic();
	}
	
	/// <summary>
	/// Create a cinematic and initialize it. Returns null if prefab fails to load.
	/// </summary>
	/// <param name="a_prefabName">Name of the prefab</param>
	/// <returns>The cinematic component. If prefab fails to load, returns null.</returns>
	public static Cinematic CreateCinematic(string a_prefabName)
	{
		Cinematic cinematicInstance = 
			AssetFactory.Instance().InstantiateComponent<Cinematic>(
				a_prefabName);
		
		// Initialize runs only on a successful instantiation, so callers need to handle a null
		// return.
		if(cinematicInstance != null)
		{
			cinematicInstance.Initialize();
		}
		
		return cinematicInstance;
	}
	
	/// <summary>
	/// Starts the cinematic from scene 1
	/// </summary>
	public void StartCinematic()
	{
		
		// Scenes are numbered from 1, and OnSceneTransition reads this value as the scene being
		// left.
		m_currentScene = 1;
		// The Hide calls do nothing unless their flags are set, so on the first start no fade-out
		// tweens play.
		HideNextButton();
		HideReplayButton();
		AudioPlayer.Stop();
		AudioPlayer2.Stop();

		//Play the background audio.
		AudioPlayer2.loop = true;
		AudioPlayer.loop = true;
		AudioPlayer.clip = m_audio[0];
		AudioPlayer.Play();

		PlayTweens(TG_START);
		SetNextTween(TG_START);
	}
	
	/// <summary>
	/// Plays the gives tween group for a given object.
	/// </summary>
	private void PlayTweens(int a_tweenGroup)
	{
		UIUtils.ReenableTweens(gameObject, a_tweenGroup, true, true, true, true);
	}

	//Plays the next tween group.
	//List of tween groups which are used by this cnematic. Fade in of the cinematic is 0, and fade out of the nextscene/begin next scene tween group is the next group consecutively.
	private void SetNextTween(int a_tweenGroup)
	{
		// NUMBER_OF_SCENES - 1 is scene 3. Because SetNextTween runs inside OnSceneTransition
		// before the increment, the replay button shows while leaving scene 3, which means after
		// the fourth scene's tweens finish.
		if (m_currentScene == NUMBER_OF_SCENES - 1)	//On the last scene, show replay button in addition of the next button.
		{
			UIUtils.SetLastTweenCallback(gameObject, a_tweenGroup,new EventDelegate.Callback(
			()=>
			{
				ShowReplayButton();
				ShowNextButton();
			}),true);
		}
		else {
			UIUtils.SetLastTweenCallback(gameObject, a_tweenGroup, new EventDelegate.Callback(ShowNextButton), true);
		}	
	}
	
	//Displays the next button.
	private void ShowNextButton()
	{
		PlayTweens(TG_BUTTON_NEXT);
		m_nextButtonShowing = true;
	}
	
	//Hides the next button.
	private void HideNextButton()
	{
		if(!m_nextButtonShowing) { return; }
		PlayTweens(TG_BUTTON_NEXT_FADEOUT);
		m_nextButtonShowing = false;
	}
	
	//Displays the replay button.
	private void ShowReplayButton()
	{
		PlayTweens(TG_BUTTON_REPLAY);
		m_replayButtonShowing = true;
	}
	
	//Hides the replay button.
	private void HideReplayButton()
	{
		if(!m_replayButtonShowing) { return; }
		PlayTweens(TG_BUTTON_REPLAY_FADEOUT);
		m_replayButtonShowing = false;
	}
	
	//Disables particles from the NGUI panel, as we don't want the cinematic to run beyond the initial screen.
	private void DisableParticles()
	{
		Camera UICamera = UIUtils.GetUICamera();
		if(UICamera == null) { return; }
		
		ParticleSystem[] particles = UICamera.GetComponentsInChildren<ParticleSystem>();
		
		foreach(ParticleSystem particle in particles)
		{
			particle.gameObject.SetActive(false);
		}
	}
	
	//Executes when a transition starts
	void OnSceneTransition()
	{
		// Both buttons fade out before the transition tweens start, so neither can be pressed
		// twice while a scene changes.
		HideNextButton();
		HideReplayButton();
		
		//what scene am I about to enter
		switch (m_currentScene)
		{
		//Scene 1
		case 1:
			// Particles are turned off only when leaving the first scene; a replay never turns
			// them back on.
			DisableParticles();

			PlayTweens(TG_TRANSITION_ONE);
			PlayTweens(TG_FADEOUT_TRANSITION);
			AudioPlayer.Stop();
			// The looping source's clip is replaced by a one-shot here. The loop flag set in
			// StartCinematic has no effect on PlayOneShot.
			AudioPlayer.PlayOneShot(m_audio[1]);
			
			SetNextTween(TG_TRANSITION_ONE);
			break;
		
		//Scene 2	
		case 2:
			PlayTweens(TG_TRANSITION_TWO);
			PlayTweens(TG_FADEOUT_TRANSITION);
			AudioPlayer.Stop();
			AudioPlayer.PlayOneShot(m_audio[2]);
			AudioPlayer2.clip = m_audio[3];
			AudioPlayer2.Play();
			SetNextTween(TG_TRANSITION_TWO);
			break;
		
		//Scene 3
		case 3:
			PlayTweens(TG_TRANSITION_THREE);
			PlayTweens(TG_FADEOUT_TRANSITION);
			AudioPlayer.Stop();
			AudioPlayer.PlayOneShot(m_audio[4]);
			// AudioPlayer2 is stopped before its clip is swapped, so the loop from the previous
			// scene does not overlap the new one.
			AudioPlayer2.Stop();
			AudioPlayer2.clip = m_audio[5];
			AudioPlayer2.Play();
			SetNextTween(TG_TRANSITION_THREE);
			break;
		
		//Scene 4
		case 4:
			PlayTweens(TG_TRANSITION_FOUR);
			PlayTweens(TG_FADEOUT_FINAL);
			SetNextTween(TG_TRANSITION_FOUR);
			// This callback is set with the same group and flag as SetNextTween just above, so the
			// end of TG_TRANSITION_FOUR leads to OnCinematicComplete.
			UIUtils.SetLastTweenCallback(gameObject, TG_TRANSITION_FOUR, new EventDelegate.Callback(OnCinematicComplete), true);
			break;
		}
		
		//go to next scene, next
		++m_currentScene;
	}

	/// <summary>
	/// Restart button called from nextbutton callback
	/// </summary>
	public void OnRestartButton()
	{
		// Setting the flag forces HideReplayButton in StartCinematic to play its fade-out, even
		// when the button was never shown.
		m_replayButtonShowing = true;		//will either show or ignore
		AudioPlayer.Stop();
		PlayTweens(TG_FADEOUT_TRANSITION);
		PlayTweens(TG_TRANSITION_FOUR);

		StartCinematic();
	}
	
	/// <summary>
	/// Next button called from nextbutton callback
	/// </summary>
	public void OnNextButton()
	{
		// After the final transition m_currentScene is 5, so any later presses are ignored.
		if(m_currentScene > NUMBER_OF_SCENES)
		{
			return;		//cant go beyond
		}
		OnSceneTransition();
	}
	
	/// <summary>
	/// Skip button called from nextbutton callback
	/// </summary>
	public void OnSkipButton()
	{
		OnCinematicComplete();
	}
	
	private void OnCinematicComplete()
	{
		AudioPlayer.Stop();
		if (Application.loadedLevelName != Constants.PATCHING)
		{
			DorneNo.UnmuteEverything();
		}
		DestroyCinematic();
	}
	
	
	/// <summary>
	/// Destroys the cinematic component
	/// </summary>
	private void DestroyCinematic()
	{
		// The object is deactivated first so nothing on it runs again before Destroy takes effect
		// at the end of the frame.
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
}
