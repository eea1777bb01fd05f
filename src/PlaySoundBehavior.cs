/*
 * Plays a sound group on this object one frame after it is enabled, and stops it with a fade when
 * the object is disabled.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This behavior will play a sound
/// </summary>
public class PlaySoundBehavior : MonoBehaviour
{
	public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();

	public float m_fadeTimeInSecs = 1.0f; // only applies to stopping the behavior

    private bool m_triggeredSound = false;

    public void OnEnable()
    {
        m_triggeredSound = false;
        StartCoroutine(TriggerSound());
    }

    public void OnDisable()
    {
        StopAllCoroutines();
        // Stops the sound only if playback actually started and an AudioManager still exists.
        if (m_triggeredSound && Singleton<AudioManager>.HasInstance)
        {
            AudioManager.Instance().Stop(gameObject, m_soundInfo.m_soundGroup, m_fadeTimeInSecs);
        }
        m_triggeredSound = false;
    }

    private IEnumerator TriggerSound()
    {
        // Playback waits one frame after enabling.
        yield return null;
        AudioManager.Instance().Play(gameObject, m_soundInfo.m_soundGroup, m_soundInfo.m_soundBank);
        m_triggeredSound = true;
    }
}
