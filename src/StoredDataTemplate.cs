/*
 * Holds save-flagged defaults: a data version number plus the starting sound volume, music volume
 * and push-notification setting.
 */
using UnityEngine;

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class StoredDataTemplate : MonoBehaviour
{
    public int m_dataVersion = 0;

    public float m_defaultSoundVolume = 1.0f;
    public float m_defaultMusicVolume = 1.0f;
    public bool m_defaultPushNotifications = true;
}
