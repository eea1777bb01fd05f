using Platform.Logging;
using UnityEngine;

/// <summary>
/// This nodes AOE will scale with energy being applied to it.
/// </summary>
public class ElementalNodeBehavior : BehaviorInstance
{
    /// <summary>
    /// Every early return below leaves the node unregistered and its parameter id at zero, so the
    /// range modifier reads as 0 and the radius falls back to the minimum.
    /// </summary>
    protected DataCacheBehavior m_dataCacheBehavior = null;
    protected AnimationBehavior m_animationBehavior = null;
    protected int m_fTimerId = 0;
    protected int m_iAoeParameterId = 0;
    protected string m_sCritMassParameter = string.Empty;
    protected float m_fMinRadius = 0;
    protected float m_fMaxRadius = 0;
    protected float m_fLastValue = 0;
    protected float m_fDeathRadius = 0f;
    protected float m_fCriticalMassCheckValue = 1;
    protected bool m_bIsInPreviewMode = false;

    public bool IsCriticalMass { get; set; }
    public ElementalNodeBehaviorTemplate Template { get; set; }

    public float Radius
    {
        get { return GetCurrentRadius(); }
    }
    
    public float RangeModifier
    {
        get { return GetRangeModifier(); }
    }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();

        m_dataCacheBehavior = this.gameObject.GetComponent<DataCacheBehavior>();
        if( m_dataCacheBehavior == null )
            return;

        m_animationBehavior = m_dataCacheBehavior.AnimationBehavior;
        if( m_animationBehavior == null )
            return;
        
        Template = m_pTemplate as ElementalNodeBehaviorTemplate;
        if( Template == null)
        {
            return;
        }
        
        // Does it have the data for the animation?
        if( !m_animationBehavior.ContainsData( Template.m_sAnimationParameter ) )
            return;

        // Now get the id and store it!
        m_iAoeParameterId = AnimationBehavior.GetAnimationParameterId( Template.m_sAnimationParameter );
        // An id of zero is treated as "no parameter"; GetRangeModifier relies on the same sentinel
        // to return 0.
        if( m_iAoeParameterId == 0 )
            return;

        m_sCritMassParameter = Template.m_sCriticalMassAnimParameter;
        m_fMinRadius = Template.m_fMinExplosionRadius;
        m_fMaxRadius = Template.m_fMaxExplosionRadius;
        m_fCriticalMassCheckValue = Template.m_fCriticalMassCheckValue;

        // Registration happens last, so death and preview events only arrive once every cached
        // field has been filled in.
        IsCriticalMass = false;

        RegisterForEvents();
    }

    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        UnregisterEvents();

        m_dataCacheBehavior = null;
        Template = null;
    }

    void OnEnable()
    {
        // -1 marks "no death radius captured yet"; GetCurrentRadius only trusts the cached value
        // once OnDeath has overwritten it.
        m_fDeathRadius = -1f;
    }

    /// <summary>
    /// This function will check for critical mass when the animator parameter reaches the check value and changes.
    /// Nothing happens while the node is dead.
    /// </summary>
    protected void Update()
    {
        //Quick check for death
        if (m_dataCacheBehavior && m_dataCacheBehavior.ActorData && m_dataCacheBehavior.ActorData.IsDead)
            return;


        // The check needs both the threshold and a changed value, so a parameter held at or above
        // the check value only rolls once rather than every frame.
        float newRadiusVal = GetRangeModifier();

        if (!IsCriticalMass && newRadiusVal >= m_fCriticalMassCheckValue && newRadiusVal != m_fLastValue)
        {
            CheckCriticalMass();
        }

        // This is stored every frame, including while critical, so the value seen when critical
        // mass ends does not count as a fresh change.
        m_fLastValue = newRadiusVal;
    }


    public void ApplyNodeAOE()
    {
        if (m_dataCacheBehavior == null || m_dataCacheBehavior.ElementBehavior == null || m_dataCacheBehavior.ElementBehavior.Element == null || m_dataCacheBehavior.ElementBehavior.Element.m_targetAreaEffect == null)
            return;
    
        // The element's effect is copied so that setting the radius does not alter the shared
        // element data.
        AreaEffects elementNodeAreaEffect = new AreaEffects(m_dataCacheBehavior.ElementBehavior.Element.m_targetAreaEffect);
        elementNodeAreaEffect.m_radius = Radius;
        m_dataCacheBehavior.ApplyAreaEffectsBehavior.CreateAreaEffect(elementNodeAreaEffect, 0f);
    }

    /// <summary>
    /// This radius calc uses the percentage value from the synergy circle/animator to decide the radius that the node explodes at
    /// </summary>
    protected float GetCurrentRadius()
    {
        float radius = 0;

        if (IsCriticalMass)
        {
            // Critical mass ignores both the animator value and the min/max range; it uses the
            // template radius directly.
            radius = Template.m_fCriticalMassRadius;
        }
        else
        {
            //If we are dead then return out last known radius, this is to alleviate the death animation sscale oddity
            if (m_dataCacheBehavior && m_dataCacheBehavior.ActorData && m_dataCacheBehavior.ActorData.IsDead && m_fDeathRadius > -1f)
                return m_fDeathRadius;

            // Example with the template defaults: a modifier of 0.5 gives 50 * 0.5 = 25; a
            // modifier of 0.1 gives 5, which is raised to the minimum of 10.
            radius = m_fMaxRadius * GetRangeModifier();
            if (radius < m_fMinRadius)
                radius = m_fMinRadius;
        }

        return radius;
    }

    //This is what determines the final range for an area effect
    //It is solely dependant on the value or the "m_sAnimationParameter" on the animation behavior.
    protected float GetRangeModifier()
    {
        if (m_iAoeParameterId != 0 && m_animationBehavior)
            return m_animationBehavior.GetFloatValue(m_iAoeParameterId);
        else
            return 0f;
    }

    /// <summary>
    /// This function will register to events so that way we can play a disable animation
    /// </summary>
    protected void RegisterForEvents()
    {
        if (m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
            m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnDeath));

        if (MonsterClient.Instance && MonsterClient.Instance.ClientEventManager)
        {
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_START, new EventManager.EventHandler(OnPreviewModeStart));
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, new EventManager.EventHandler(OnPreviewModeEnd));
        }
    }

    /// <summary>
    /// This function will unregister to events
    /// </summary>
    protected void UnregisterEvents()
    {
        if (m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
            m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnDeath));

        if (MonsterClient.Instance && MonsterClient.Instance.ClientEventManager)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_START, new EventManager.EventHandler(OnPreviewModeStart));
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, new EventManager.EventHandler(OnPreviewModeEnd));
        }
    }

    /// <summary>
    /// This function will check chance and then have the node enter crit mass
    /// </summary>
    protected void CheckCriticalMass()
    {
        // While in preview mode no roll happens, and because m_fLastValue still updates, the same
        // value will not trigger a roll after preview ends.
        if (m_bIsInPreviewMode)
            return;

        // The range starts at 0.01, so a chance of 0 never triggers and a chance of 1 or more
        // always does.
        float randVal = Random.Range(0.01f, 1f);
        if (randVal <= Template.m_fCriticalMassChance)
        {
            IsCriticalMass = true;
            // The timer id is kept so OnDeath can cancel the timer; a value of 0 means no timer is
            // pending.
            m_fTimerId = TimerWheel.sm_Instance.AddTimer(Template.m_fCriticalMassTime, false, false, new TimerWheel.TimerDelegate(OnCriticalMassEnd));

            if (m_animationBehavior && !string.IsNullOrEmpty(m_sCritMassParameter))
                m_animationBehavior.SetValue(m_sCritMassParameter, true);
        }
    }

    /// <summary>
    /// This function will turn off the crit mass once it has elapsed
    /// </summary>
    protected void OnCriticalMassEnd(TimerWheel.Timer a_timer)
    {
        if (m_animationBehavior && !string.IsNullOrEmpty(m_sCritMassParameter))
            m_animationBehavior.SetValue(m_sCritMassParameter, false);

        IsCriticalMass = false;
        m_fTimerId = 0; //clear the timer id
    }

    /// <summary>
    /// This function will be called when the monster dies.  We are hooking into this just in case we are in the middle of a critical mass
    /// </summary>
    /// <param name="a_participant">EventParticipant</param>
    /// <param name="a_event">The event being fired</param>
    protected void OnDeath(EventParticipant a_participant, Events a_event)
    {
        //If we have a death timer for crit mass kill it.
        if (m_fTimerId > 0)
            TimerWheel.sm_Instance.KillTimer(m_fTimerId);

        // Order matters: the radius is captured before the AOE is applied, and the death flag is
        // set after, so the explosion uses the radius as it was at the moment of death.
        m_fTimerId = 0;
        m_fDeathRadius = Radius;

        //Apply the AOE effect before dying
        ApplyNodeAOE();

        //Now we can turn off the node.  We are doing this here to prevent the value from jumping around during a dead state
        m_animationBehavior.SetValue(Constants.DEATH, true);
    }

    /// <summary>
    /// A function that will turn on preview mode
    /// </summary>
    protected void OnPreviewModeStart(EventParticipant a_participant, Events a_event)
    {
        m_bIsInPreviewMode = true;
    }

    /// <summary>
    /// A function that will turn off preview mode
    /// </summary>
    protected void OnPreviewModeEnd(EventParticipant a_participant, Events a_event)
    {
        m_bIsInPreviewMode = false;
    }

    /// <summary>
    /// Function to display the AOE values
    /// </summary>
    void OnDrawGizmos()
    {
        //If we are dead then don't draw anything
        if (m_dataCacheBehavior && m_dataCacheBehavior.ActorData && m_dataCacheBehavior.ActorData.IsDead)
            return;

        Gizmos.color = Color.red;
        // This calls GetCurrentRadius, which reads the animator, so the sphere shows the live
        // radius and, while critical, the critical mass radius.
        Gizmos.DrawWireSphere(this.gameObject.transform.position, GetCurrentRadius());
    }
}
