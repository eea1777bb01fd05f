/// <summary>
/// ReqIsActorType class which is used to specify Actor types.
/// </summary>
public class ReqIsActorType : Requirement
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public ReqIsActorType()
    {
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="a_copy">The object to copy values from.</param>
    public ReqIsActorType(ReqIsActorType a_copy)
        : base(a_copy)
    {
		// Only the actor type is copied; the base constructor handles the shared state.
		m_ActorType = a_copy.m_ActorType;
    }    
    public override Requirement Clone()
    {
        return new ReqIsActorType(this);
    }

    /// <see cref="Requirement.TestRequirement"/>
    public override bool TestRequirement(EventParticipant a_participant)
    {
        if (a_participant == null)
        {
            return false;
        }

        EffectEventData effectEventData = a_participant.GetDataByType<EffectEventData>();

        if (effectEventData == null)
        {            
            return false;
        }

        // get the target objective    
        UnityEngine.GameObject objective = effectEventData.GetTarget();
        if (objective == null)
        {
            return false;
        }

        // A target with no ActorData never matches, whatever actor type is set.
        ActorData actorData = objective.GetComponent<ActorData>();
        if (actorData != null)
        {
            if (actorData.m_ActorType == m_ActorType)
            {
                return true;
            }
        }
        return false;
    }

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ActorType m_ActorType;
}
