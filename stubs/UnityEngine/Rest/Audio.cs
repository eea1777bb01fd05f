// Stand-in for the Unity engine: AudioSource and AudioClip. Plain: they keep what is set and play nothing.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip() { }

		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		bool m_playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float time { get; set; }
		/// <summary>Playing from Play until Stop (nothing ends it by itself, since no time passes in a clip).</summary>
		public bool isPlaying { get { return m_playing && clip != null; } }
		/// <summary>The clip last started with PlayOneShot.</summary>
		internal AudioClip m_lastOneShot;

		public void Play() { m_playing = true; time = 0f; }
		public void Play(ulong delay) { Play(); }
		public void Stop() { m_playing = false; }
		public void Pause() { m_playing = false; }
		public void PlayOneShot(AudioClip clip) { m_lastOneShot = clip; }
		public void PlayOneShot(AudioClip clip, float volumeScale) { m_lastOneShot = clip; }
	}
}
