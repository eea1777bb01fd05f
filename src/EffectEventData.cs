using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The countainer that will be passed with the effect start and stop events.
/// Contains: owner, effect, target, target list (optional), orgination position (for fire events), and effect chain (for attack combos for knockback).
/// </summary>
public class EffectEventData : EventData
{
    GameObject m_pOwner;                //owner of the effect
    GameObject m_pTarget;               //target
    MonsterEffect m_pEffect;            //effect that is starting or stoping
    /// <summary>
    /// Null means no origination position was given.
    /// </summary>
    Vector3? m_vOriginationPos;          //origination position (fire event)
    List<GameObject> m_pTargetList = new List<GameObject>();    //target list
    Vector3 m_pTargetPos = Vector3.zero;                      //target, used if there is no game object target
    List<MonsterEffect> m_effectChain;                      //effect chain

    // Sometimes we don't want the direction of the attack to be based off the originator
    // because the originator isn't actually what's dealing the damage.
    public bool UseOriginatorForAttackDir { get; set; }

    /// <summary>
    /// Constructer
    /// </summary>
    public EffectEventData()
    {
        UseOriginatorForAttackDir = false;
    }

    ~EffectEventData()
    {
        if (m_effectChain != null)
        {
            m_effectChain.Clear();
        }

        m_pOwner = null;
        m_pTarget = null;
        m_pTargetList = null;
        m_pEffect = null;
    }

    //Getters and Setters
    public GameObject GetOwner()
    {
        return m_pOwner;
    }

    public GameObject GetTarget()
    {
        return m_pTarget;
    }

    public MonsterEffect GetEffect()
    {
        return m_pEffect;
    }

    public Vector3? GetOriginationPos()
    {
        return m_vOriginationPos;
    }

    public Vector3 GetTargetPosition()
    {
        return m_pTargetPos;
    }

    public List<GameObject> GetTargetList()
    {
        return m_pTargetList;
    }

    /// <summary>
    /// Null until an effect or a non-null chain has been set.
    /// </summary>
    public List<MonsterEffect> GetChain()
    {
        return m_effectChain;
    }

    public void SetOwner(GameObject a_pOwner)
    {
        m_pOwner = a_pOwner;
    }

    public void SetTarget(GameObject a_pTarget)
    {
        m_pTarget = a_pTarget;
    }

    /// <summary>
    /// Also appends the effect to the chain, skipping it only when it is already the last entry.
    /// Setting null appends null.
    /// </summary>
    public void SetEffect(MonsterEffect a_pEffect)
    {
        m_pEffect = a_pEffect;
        AddToChain(a_pEffect);
    }

    public void SetOriginationPos(Vector3 a_vPosition)
    {
        m_vOriginationPos = a_vPosition;
    }

    public void SetTargetPosition(Vector3 a_pPosition)
    {
        m_pTargetPos = a_pPosition;
    }

    /// <summary>
    /// Keeps the caller's list itself, not a copy, so changes on either side are shared.
    /// </summary>
    public void SetTargetList(List<GameObject> a_list)
    {
        m_pTargetList = a_list;
    }

    /// <summary>
    /// Copies the list, so later edits by the caller don't reach this chain. A null argument keeps
    /// the current chain. Call this before SetEffect, because replacing the chain drops an effect
    /// that was already added.
    /// </summary>
    public void SetChain(List<MonsterEffect> a_effectChain)
    {
        if (a_effectChain != null)
        {
            m_effectChain = new List<MonsterEffect>(a_effectChain);
        }
    }

    public void AddToChain(MonsterEffect a_effect)
    {
        if (m_effectChain == null)
        {
            m_effectChain = new List<MonsterEffect>();
        }

        // Only an adjacent repeat is skipped. With chain [A, B], adding B keeps [A, B], while
        // adding A gives [A, B, A].
        if (m_effectChain.Count > 0 && m_effectChain[m_effectChain.Count-1] == a_effect)
        {
            // We're already the last effect, so let's not add us again.
            return;
        }

        m_effectChain.Add(a_effect);
    }
}
