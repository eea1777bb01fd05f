/*
 * Dialog action that activates or deactivates the first GameObject found with a given name, and on
 * activation starts any CaveEquipmentActivationAnimator under it.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ToggleGameObjectDialogAction : DialogAction
{
    public string m_objectName;
    public bool m_newState;

    public override void Execute(DialogUIData dialogData)
    {
        GameObject foundObject = null;

        // find the object (even inactive/hidden)
        foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
        {
            GameObject go = (GameObject)obj;
            // FindObjectsOfTypeAll also returns inactive objects, so hidden targets can be
            // switched on; the first name match wins, and only objects whose hideFlags are exactly
            // HideInHierarchy are skipped.
            if ((go.name == m_objectName) && (go.transform.hideFlags != HideFlags.HideInHierarchy))
            {
                foundObject = go;
                break;
            }
        }

        if (foundObject)
        {
            foundObject.SetActive(m_newState);

            CaveEquipmentActivationAnimator animator = foundObject.GetComponentInChildren<CaveEquipmentActivationAnimator>();
            if (animator && m_newState) // only activate if the new state is active
            {
                animator.Activate();
            }
        }
        else
        {
            Logger.LogWarning("Dialog", "ToggleGameObjectDialogAction - Can not find game object " + m_objectName);
        }
    }
}
