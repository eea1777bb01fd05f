/*
 * Serialized tag component holding an objective's icon, debug name and destroy-buildings-on-fail
 * flag.
 */
using System;
using UnityEngine;
using Platform;

[Serializable, PropertyFlags(PropertyFlags.PF_SAVE)]
public class ObjectiveID : MonoBehaviour {
    public NGUITexture m_objectiveIcon;
    public string m_debugName;
    public bool m_destroyBuildingsOnFail;
}
