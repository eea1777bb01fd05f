/*
 * Models conditions that a game action can test against a context. ActionCondition is the base: it
 * stores serialized flags such as m_bNot, and by default it always passes. ActionConditionList is
 * itself a condition, so lists can nest, and it combines its children with AND or OR, applying
 * each child's IsNot flag. OnPostLoad restores and loads the child list after deserialization.
 */
using System;

///////////////////////////////////////////
// ActionCondition Class.
///////////////////////////////////////////

[Serializable]
public class ActionCondition
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bCheckAttacker;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bCheckTargets;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bNot;
    
    /// <summary>
    /// Not save-flagged. It is set by the base Initialize and read by ActionConditionList to skip
    /// children already initialized.
    /// </summary>
    public bool             m_bInitialized;    
    
    public ActionCondition( )
    {
        
    }
    
    public bool IsNot
    {
        get { return m_bNot; }
    }
    
    public bool CheckAttacker
    {
        get { return m_bCheckAttacker; }
        set { m_bCheckAttacker = value; }
    }
    
    public bool CheckTargets
    {
        get { return m_bCheckTargets; }
        set { m_bCheckTargets = value; }
    }
    
    public virtual void Initialize( )
    {
        this.m_bInitialized = true;
    }
    
    public virtual bool Evaluate( GameActionContext a_pContext )
    {
        return true;
    }
}

[Serializable]
public class ActionConditionList : ActionCondition
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList   m_conditions = new SerializedList(typeof(ActionCondition));
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public EvaluationType   m_eEvaluation;
    
    public enum EvaluationType { EVALUATE_AND, EVALUATE_OR }
    
    public ActionConditionList( ) : base()
    {
        
    }

    /// <summary>
    /// Initializes only the children not yet marked initialized. This override does not call the
    /// base, so a nested list keeps its own flag unset and is visited again each time.
    /// </summary>
    public override void Initialize( )
    {
        foreach( ActionCondition condition in m_conditions )
        {
            if( !condition.m_bInitialized )
            {
                condition.Initialize();
            }
        }
    }

    public void OnPostLoad()
    {
        m_conditions.SetListType(typeof(ActionCondition));
        m_conditions.LoadList();
    }
    
    /// <summary>
    /// An empty list passes. AND returns false at the first child whose result, flipped by its
    /// IsNot, is false. OR returns true at the first flipped result that is true. Otherwise the
    /// value left by the last child decides. Example: OR over a child that evaluates false with
    /// IsNot set gives true ^ false, so it returns true immediately. This list's own IsNot is not
    /// applied here.
    /// </summary>
    public override bool Evaluate( GameActionContext a_pContext )
    {
        if( m_conditions.Count == 0 )
        {
            return true;
        }

        bool bResult = true;
        foreach (ActionCondition condition in m_conditions)
        {
            switch( m_eEvaluation )
            {
                case EvaluationType.EVALUATE_AND:
                    if( !(condition.IsNot ^ condition.Evaluate( a_pContext )) )
                    {
                        return false;
                    }
                    bResult = true;
                    break;
                case EvaluationType.EVALUATE_OR:
                    if( condition.IsNot ^ condition.Evaluate( a_pContext ) )
                    {
                        return true;
                    }
                    bResult = false;
                    break;
            }
        }
        
        return bResult;
    }
    
    public void AddCondition( ActionCondition a_pCondition )
    {
        m_conditions.Add( a_pCondition );
    }
    
    /// <summary>
    /// True when no child conditions are stored; Evaluate then always passes.
    /// </summary>
    public bool IsEmpty
    {
        get { return (m_conditions.Count == 0); }
    }
}
