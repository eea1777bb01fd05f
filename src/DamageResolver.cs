using UnityEngine;
using System.Collections.Generic;
///<summary>
/// DamageResolver holds a list of damage modifiers which can be applied to a character's damage
/// This class stores a list of damage modifiers which can be added or removed. GetDamageModifications returns how much
/// damage will be modified from the original value when applied. ApplyDamageModifications is the process of
/// calling all damage modifiers to modify the accumulated value of damage to the correct value.
///</summary>
[System.Serializable]
public class DamageResolver
{
    ///<summary>
    /// List holding all modifiers currently being used by the character entity. Each frame this list is processed and the damage
    /// is modified accordingly.
    ///</summary>
    protected List<DamageModifier> m_modifierList = new List<DamageModifier>();
    ///<summary>
    /// Parent GameObject, which should be the owner of the Damage Resolver.
    ///</summary>
    public GameObject Parent { get; set; }

    ///<summary>
    /// Add a modifier to the list.
    ///</summary>
    ///<param name="a_modifier">DamageModifier.  Damage modifier to add to the list.</param>
    public void AddModifier(DamageModifier a_modifier)
    {
        // The parent is set before sorting and before OnAdded so the modifier can use it on being
        // added.
        if (a_modifier != null)
        {
            a_modifier.Parent = Parent;
            m_modifierList.Add(a_modifier);
            SortModifiers();
            a_modifier.OnAdded();
        }
    }

    ///<summary>
    /// Clean up the damage resolver.
    ///</summary>
    public void CleanUp()
    {
        m_modifierList.Clear();
    }

    ///<summary>
    /// Remove a modifier from the list.
    ///</summary>
    ///<param name="a_modifier">Damage modifier to remove from the list.</param>
    public void RemoveModifier(DamageModifier a_modifier)
    {
        //If the modifier is temporary and not already expired, then the modifier might need to clean up something.
        if (a_modifier != null && !a_modifier.Expired)
        {
            a_modifier.Expired = true;
        }
        m_modifierList.Remove(a_modifier);
    }

    ///<summary>
    /// Returns the multiply amount of damage from this modifier without applying it.
    ///</summary>
    ///<parma name="a_participant">EventParticipant. An object, which should only be character.  Receiver of the damage.</param>
    ///<param name="a_damage">float. Amount of the damage.</param>
    ///<param name="a_modifierActorData">GameObject. The source of the damage.</param>
    ///<param name="a_eDamageFlag">DamageFlag. The damage flag.</param>
    public void GetDamageModifications(EventParticipant a_participant, ref float a_damage, ActorData a_modifierActorData, ref DamageFlag a_eDamageFlags)
    {
        // Preview pass: expired modifiers are skipped but left in the list, and damage and flags
        // pass through every qualifying modifier in sorted order.
        foreach (DamageModifier modifier in m_modifierList)
        {
            if (modifier == null || modifier.Expired)
            {
                continue;
            }

            Requirement requirement = modifier.TestRequirement;

            // A modifier with no requirement always applies.
            if (requirement == null || modifier.TestRequirement.TestRequirement(a_participant))
            {
                modifier.GetModifier(a_participant, ref a_damage, a_modifierActorData, ref a_eDamageFlags);
            }
        }
    }

    ///<summary>
    /// Applies damage modifications to damage in the list.
    ///</summary>
    ///<parma name="a_participant">EventParticipant. An object, which should only be character.  Receiver of the damage.</param>
    ///<param name="a_damage">float. Amount of the damage.</param>
    ///<param name="a_modifierActorData">GameObject. The source of the damage.</param>
    ///<param name="a_eDamageFlag">DamageFlag. The damage flag.</param>
    public void ApplyDamageModifications(EventParticipant a_participant, ref float a_damage, ActorData a_modifierActorData, ref DamageFlag a_eDamageFlags)
    {
        //Damage modifiers that are expired from being temporary will be cleaned up after modifier list traversal is complete.
        List<DamageModifier> removeList = new List<DamageModifier>();

        //Apply all damage modifiers.
        foreach (DamageModifier modifier in m_modifierList)
        {
            if (modifier == null)
            {
                continue;
            }

            //If the damage modifier is expired, then it might need to do some things before it goes into removal.
            if (modifier.Expired)
            {
                removeList.Add(modifier);
                continue;
            }

            Requirement requirement = modifier.TestRequirement;

            //Check to see if the modifier meets any requirements to be applied to the character.
            if (requirement == null || modifier.TestRequirement.TestRequirement(a_participant))
            {
                // Each modifier receives the damage already changed by those before it, so
                // operator order changes the result.
                modifier.ApplyModifier(a_participant, ref a_damage, a_modifierActorData, ref a_eDamageFlags);
            }
        }

        //Remove all modifiers slated for removal on this update cycle.
        foreach (DamageModifier modifier in removeList)
        {
            m_modifierList.Remove(modifier);
        }
    }

    ///<summary>
    /// Sorts modifiers based off of their applied order
    ///</summary>
    protected void SortModifiers()
    {
        if (m_modifierList.Count <= 0)
        {
            return;
        }
        m_modifierList.Sort(delegate(DamageModifier M1, DamageModifier M2)
        {
            return M1.m_eOperator.CompareTo(M2.m_eOperator);
        });
    }

    ///<summary>
    /// Debugging function: prints the list of modifiers and their data to the log.
    ///</summary>
    public void DumpModifiers()
    {
        foreach (DamageModifier modifier in m_modifierList)
        {
            modifier.DebugDumpModifier();
        }
    }

    ///<summary>
    /// Retrieves a list of all modifiers by type if any exist.
    ///</summary>
    ///<param name="T">DamageModifier. The type of modifier to search for.</param>
    public List<T> GetModifiersByType<T>()
        where T:DamageModifier
    {
        List<T> modifierList = new List<T>();
        foreach (DamageModifier modifier in m_modifierList)
        {
            if (modifier is T)
            {
                modifierList.Add(modifier as T);
            }
        }
        return modifierList;
    }
}
