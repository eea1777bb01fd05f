using System;
using UnityEngine;

/// <summary>
/// Base class for extra logic that an ability behavior runs alongside its parent ability.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public abstract class ExtendedAbilityLogic
{
    // members -----------------------------------------------------------------
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bRunOnce;                         ///< should this logic only run once?

    // protected ---------------------------------------------------------------
    protected bool m_enabled;                       ///< is the logic currently running
    /// <summary>
    /// Set through ParentInstance by the owner, or in StartLogic by subclasses. It is needed before
    /// any scheduled or spawn logic can reach its AbilityBehavior.
    /// </summary>
    protected AbilityInstance m_parentInstance;     ///< the ability instance this logic belongs to

    /// <summary>
    /// Default constructor
    /// </summary>
    public ExtendedAbilityLogic()
    {
    }

    // properties --------------------------------------------------------------
    public bool Enabled
    {
        // Only a flag. Setting it starts or stops nothing; StartLogic and StopLogic do that work.
        get { return m_enabled; }
        set { m_enabled = value; }
    }

    public AbilityInstance ParentInstance
    {
        get { return m_parentInstance; }
        set { m_parentInstance = value; }
    }

    /// <summary>
    /// Read-only here. Only the serialized m_bRunOnce sets it, and Clone copies it across.
    /// </summary>
    public bool RunOnce
    {
        get { return m_bRunOnce; }
    }

    // function definitions ----------------------------------------------------

    /// <summary>
    /// Allows an ability logic to clone itself
    /// </summary>
    public abstract ExtendedAbilityLogic Clone();

    /// <summary>
    /// Invoked when parent ability starts
    /// </summary>
    public abstract void StartLogic(AbilityInstance a_parentInstance);

    /// <summary>
    /// Invoked when parent ability ends
    /// </summary>
    public abstract void StopLogic();
}
