/*
 * Serialized settings for the objective tracker: the camera zoom offset used when the level is
 * won, the name of the preview-mode focus object looked up in the scene, and the objective list.
 */
using UnityEngine;
using System;

[AddComponentMenu("Game/ObjectiveTrackerBehaviorTemplate"), Serializable, PropertyFlags(PropertyFlags.PF_SAVE)]
public class ObjectiveTrackerBehaviorTemplate : BehaviorTemplate {

    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_cameraObjectiveZoomValue;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public string m_previewModeFocusPointName;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public SerializedList m_objectiveList = new SerializedList(typeof(BaseObjective));

    #region BehaviorTemplate
    public override string BehaviorName() {
        return "ObjectiveTrackerBehavior";
    }
    #endregion

    #region Serialization //##########################################################
    /// <summary>
    /// Post deserialize actions.
    /// </summary>
    public void OnPostLoad() {
        // Restores the list's element type after loading, as the tracker does for its own list.
        m_objectiveList.SetListType(typeof(BaseObjective));
    }
    #endregion

}
