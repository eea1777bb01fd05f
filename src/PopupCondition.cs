/*
 * Defines the condition types that decide when a popup's requirement is met, each a serializable
 * PopupCondition subclass. Start gathers what the check needs: a scene object to compare against
 * the cave input handler's current target, a trigger component, a timer, or an event subscription
 * whose handler sets a flag. IsSatisfied then compares that cached state or reads live client
 * state, and returns false when a needed object is missing. Conditions that disable colliders or
 * register event handlers undo this in Cleanup and clear their flags, so a later Start begins
 * fresh.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Satisfied while the cave input handler's current target is the platform whose CaveCameraPoint is
/// tied to the same equipment name as m_equipment. It can also disable every other enabled platform
/// collider until Cleanup.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EquipmentPlatformSelectedCondition : PopupCondition
{
    public GameObject m_equipment;
    public bool m_lockOtherPlatforms = false;
    private GameObject m_platform;
    /// <summary>
    /// Holds only colliders this condition disabled, so Cleanup re-enables those and leaves
    /// colliders that were already off as they were.
    /// </summary>
    private List<BoxCollider> m_lockedPlatforms = new List<BoxCollider>(); //Only for ones locked.

    public override void Start(GameObject a_parent)
    {
        EquipmentBehaviorTemplate equipmentTemplate = null;
        if (m_equipment != null)
        {
            equipmentTemplate = m_equipment.GetComponent<EquipmentBehaviorTemplate>();
        }

        // Scans every BoxCollider in the scene, and only those carrying a CaveCameraPoint count as
        // platforms. Matching is by m_equipmentName rather than by object, so if several points
        // share the name, the last one found wins.
        BoxCollider[] boxColliders = GameObject.FindObjectsOfType<BoxCollider>();
        foreach (BoxCollider boxCollider in boxColliders)
        {
            if (boxCollider.GetComponent<CaveCameraPoint>() != null)
            {
                // With m_equipment null, nothing matches and m_platform stays null, so IsSatisfied
                // returns false; every point then falls through to the lock branch.
                if (equipmentTemplate != null &&
                    boxCollider.GetComponent<CaveCameraPoint>().m_associatedEquipment &&
                    equipmentTemplate.m_equipmentName == boxCollider.GetComponent<CaveCameraPoint>().m_associatedEquipment.m_equipmentName)
                {
                    m_platform = boxCollider.GetComponent<CaveCameraPoint>().gameObject;
                }
                //If something was toggled on
                //and is not the current platform then lock it.
                else if (m_lockOtherPlatforms && boxCollider.enabled)
                {
                    m_lockedPlatforms.Add(boxCollider);
                    boxCollider.enabled = false;//Lock it
                }
            }
        }
    }

    public override bool IsSatisfied()
    {
        // Returns false instead of reading further when the platform was not found or the cave
        // manager or its input handler is absent.
        if (m_platform == null || 
            MonsterClient.Instance.CaveMan == null ||
            MonsterClient.Instance.CaveMan.CaveInputHandler == null)
        {
            return false;
        }
        return MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentTarget == m_platform;
    }

    public override void Cleanup()
    {
        // Clearing the list after re-enabling keeps a second Cleanup from touching these colliders
        // again.
        foreach (BoxCollider boxCollider in m_lockedPlatforms)
        {
            boxCollider.enabled = true;//Unlock it
        }
        m_lockedPlatforms.Clear();
        m_platform = null;
    }

}

/// <summary>
/// Same target check as the platform condition, but against the equipment object itself. That
/// object is found by matching m_equipmentName across every EquipmentBehaviorTemplate in the scene,
/// and the last match wins.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EquipmentSelectedCondition : PopupCondition
{
    public GameObject m_equipment;
    private GameObject m_equipmentObject;

    public override void Start(GameObject a_parent)
    {
        EquipmentBehaviorTemplate equipmentTemplate = null;
        if (m_equipment != null)
        {
            equipmentTemplate = m_equipment.GetComponent<EquipmentBehaviorTemplate>();
        }

        EquipmentBehaviorTemplate[] equipments = GameObject.FindObjectsOfType<EquipmentBehaviorTemplate>();
        foreach (EquipmentBehaviorTemplate equipment in equipments)
        {
            if (equipmentTemplate != null &&
                equipmentTemplate.m_equipmentName == equipment.m_equipmentName)
            {
                m_equipmentObject = equipment.gameObject;
            }
        }
    }

    public override bool IsSatisfied()
    {
        if (m_equipmentObject == null ||
            MonsterClient.Instance.CaveMan == null ||
            MonsterClient.Instance.CaveMan.CaveInputHandler == null)
        {
            return false;
        }
        return MonsterClient.Instance.CaveMan.CaveInputHandler.CurrentTarget == m_equipmentObject;
    }

    public override void Cleanup()
    {
        // Only the cached target is dropped; the next Start searches the scene again.
        m_equipmentObject = null;
    }
}

/// <summary>
/// Latches true once an ability-use event reports an ability whose id appears in the template list
/// on m_ability, and stays true until Cleanup.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AbilityUsedCondition : PopupCondition
{
    public GameObject m_ability;
    private bool m_abilityUsed;

    public override void Start(GameObject a_parent)
    {
        // When the data cache or its event manager is missing, registration is skipped and the
        // flag can never be set.
        if (MonsterClient.Instance.MonsterDataCache && MonsterClient.Instance.MonsterDataCache.EventMgr)
        {
            MonsterClient.Instance.MonsterDataCache.EventMgr.RegisterForEvent(Events.EVENT_ON_ABILITY_USE, OnAbilityUsed);
        }
    }

    public override bool IsSatisfied()
    {
        return m_abilityUsed;
    }

    public override void Cleanup()
    {
        // Unregisters the same handler Start registered, and resets the flag so a reused condition
        // starts unsatisfied.
        if (MonsterClient.Instance.MonsterDataCache && MonsterClient.Instance.MonsterDataCache.EventMgr)
        {
            MonsterClient.Instance.MonsterDataCache.EventMgr.UnregisterEvent(Events.EVENT_ON_ABILITY_USE, OnAbilityUsed);
        }
        m_abilityUsed = false;
    }

    private void OnAbilityUsed(EventParticipant a_participant, Events a_event)
    {
        // Each template entry is compared by ability id. The flag is only ever set here, so a
        // later non-matching use does not undo an earlier match.
        AbilityData ability = a_participant.GetDataByType<AbilityData>();
        AbilityDataTemplate checkableAbility = m_ability.GetComponent<AbilityDataTemplate>();

        foreach (AbilityInstanceData abilityChecked in checkableAbility.m_AbilityTemplates)
        {
            if (ability.GetAbilityId() == abilityChecked.m_ability.AbilityId)
            {
                m_abilityUsed = true;
            }
        }
    }
}

/// <summary>
/// Conditions for Popups.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TriggerBoxCondition : PopupCondition
{
    /// <summary>
    /// The trigger state that IsSatisfied waits for: true means satisfied while triggered, false
    /// means satisfied while not triggered.
    /// </summary>
    public bool m_isInTrigger = false;
    
    private InstructionPopupTrigger m_trigger;
    public override void Start(GameObject a_parent)
    {
        // Gets the InstructionPopupTrigger on the parent, adding one when absent, so conditions on
        // the same parent read one component.
        m_trigger = a_parent.GetOrAddComponent<InstructionPopupTrigger>();
    }
    
    public override bool IsSatisfied()
    {
        return m_trigger.IsTriggered == m_isInTrigger;
    }
}

/// <summary>
/// Lasts a certain duration and will be satisfied 
/// For popup if the duration has elapsed.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DurationElapsedCondition : PopupCondition
{
    /// <summary>
    /// Length handed to TimerWheel.AddTimer; the condition becomes satisfied once that timer fires
    /// its callback.
    /// </summary>
    public float m_lifetime = 0;
    
    private int m_timerID;
    private bool m_timerElapsed = false;
    public override void Start(GameObject a_parent)
    {
        // The callback only sets the flag that IsSatisfied reads, and the returned timer id is
        // kept in m_timerID.
        m_timerID = TimerWheel.sm_Instance.AddTimer(m_lifetime, false, false, delegate(TimerWheel.Timer timer)
        {
            m_timerElapsed = true;
        });
    }
    
    public override bool IsSatisfied()
    {
        return m_timerElapsed;
    }
}

/// <summary>
/// Supplied that satisfied as a trigger object in the scene.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ExternalTriggerBoxCondition : PopupCondition
{
    public bool m_isInTrigger = false;
    /// <summary>
    /// Looked up with GameObject.Find at Start. The found object then gets the same
    /// InstructionPopupTrigger handling that TriggerBoxCondition gives its parent.
    /// </summary>
    public string m_triggerObjectName;
    
    private InstructionPopupTrigger m_trigger;
    public override void Start(GameObject a_parent)
    {
        m_trigger = GameObject.Find(m_triggerObjectName).GetOrAddComponent<InstructionPopupTrigger>();
    }
    
    public override bool IsSatisfied()
    {
        return m_trigger.IsTriggered == m_isInTrigger;
    }
}

/// <summary>
/// A client event triggers (but not server)
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ClientEventCondition : PopupCondition
{
    public Events m_event;

    private bool m_eventTriggered = false;
    public override void Start(GameObject a_parent)
    {
        if (MonsterClient.Instance.ClientEventManager)
        {
            // Skipped when the client event manager is absent, and in that case the condition
            // never becomes satisfied.
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(m_event, OnEvent);
        }
    }

    public override bool IsSatisfied()
    {
        return m_eventTriggered;
    }

    public override void Cleanup()
    {
        if (MonsterClient.Instance.ClientEventManager)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(m_event, OnEvent);
        }
        m_eventTriggered = false;
    }

    private void OnEvent(EventParticipant a_participant, Events a_event)
    {
        // Any delivery of m_event latches the flag, whatever the participant; only Cleanup resets
        // it.
        m_eventTriggered = true;
    }
}

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class PreviewModeCondition : PopupCondition
{
    public bool m_inPreviewMode = false;
    
    public override bool IsSatisfied()
    {
        // False when there is no actor view, whatever m_inPreviewMode is set to.
        return MonsterClient.Instance.MonsterActorView &&
                MonsterClient.Instance.MonsterActorView.IsInPreviewMode() == m_inPreviewMode;
    }
}

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ElementActiveCondition : PopupCondition
{
    //Note: may cause issues if there are more than one elements active.
    public bool m_elementActive = false;
    
    public override bool IsSatisfied()
    {
        // Reads only the current monster's own ElementBehavior. A missing monster or a missing
        // component gives false whichever state m_elementActive asks for.
        GameObject monster = (GameObject)MonsterClient.Instance.CurrentMonster;
        if (!monster)
        {
            return false;
        }
        ElementBehavior elementBehavior = monster.GetComponent<ElementBehavior>();
        return elementBehavior && elementBehavior.IsActive == m_elementActive;
    }
}

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class PreviewCameraMovedCondition : PopupCondition
{
    public override bool IsSatisfied()
    {
        // True only while the follow camera is panning, so the result can fall back to false once
        // panning stops.
        FollowCamera followCamera = MonsterClient.Instance.FollowGameCamera;
        return followCamera != null && followCamera.IsPanning;
    }
}
