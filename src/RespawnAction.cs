/*
 * Plays a short respawn sequence: DoRespawn hides the agent; 0.1 s later PlayRespawnEffects plays
 * the sound and spawns a parented effect; 0.25 s after that, RespawnComplete shows the agent
 * again.
 */
using UnityEngine;
/**
 * This class is to be attached to the same game object as a CharacterController.
 */
public class RespawnAction : MonoBehaviour
{
    public GameObject               m_effectPrefab;

    public SpecificSoundGroup       m_respawnSound = new SpecificSoundGroup();
    public float                    m_effectsLifetime = 5.0f;

    public void DoRespawn()
    {
        AgentBehavior agentBehavior = gameObject.GetComponentInChildren<AgentBehavior>();
        if (agentBehavior)
        {
            agentBehavior.SetRendering(false);
        }
        // Invoke calls methods by name, so renaming PlayRespawnEffects or RespawnComplete stops
        // the sequence at that step.
        Invoke("PlayRespawnEffects", 0.1f);
    } 

    private void RespawnComplete()
    {
        AgentBehavior agentBehavior = gameObject.GetComponentInChildren<AgentBehavior>();
        if (agentBehavior)
        {
            agentBehavior.SetRendering(true);
        }
    }

    /**
     * PlayRespawnEffects
     */
    public void PlayRespawnEffects()
    {
        CharacterController charController = GetComponentInChildren<CharacterController>();
        if (charController == null)
            return;

        AudioManager.Instance().Play(charController.gameObject, m_respawnSound.m_soundGroup, m_respawnSound.m_soundBank);

        if (m_effectPrefab != null)
        {
            GameObject effectObj = Instantiate(m_effectPrefab, transform.position, Quaternion.identity) as GameObject;
            if (effectObj == null)
            {
                return;
            }
            Transform effectTransform = effectObj.transform;

            // Parented to this object and reset in local space, so the effect follows it at its
            // origin with unit scale.
            effectTransform.parent = transform;
            effectTransform.localPosition = Vector3.zero;
            effectTransform.localRotation = Quaternion.identity;
            effectTransform.localScale = Vector3.one;
            // Destroyed after m_effectsLifetime seconds, 5 by default, whether or not the respawn
            // has finished.
            Destroy(effectObj, m_effectsLifetime);
        }

        Invoke("RespawnComplete", 0.25f);
    }
}
