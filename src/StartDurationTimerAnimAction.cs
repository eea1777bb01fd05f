/*
 * Overwrites the Duration of one ability on the event owner with a configured time. The ability is
 * identified by the ID that Initialize reads from an AbilityTemplate on the configured prefab.
 */
using UnityEngine;

public class StartDurationTimerAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_abilityObject;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fDurationTime = 5f;

	/// <summary>
	/// Stays zero when no prefab or template is set, and Play then does nothing.
	/// </summary>
	protected int m_abilityId;

	public StartDurationTimerAnimAction()
	{ }

	public override void Initialize( GameObject a_owner )
	{
		base.Initialize( a_owner );

		if ( m_abilityObject )
		{
			AbilityTemplate template = m_abilityObject.GetComponent<AbilityTemplate>();
			if ( template )
				m_abilityId = template.AbilityId;
		}
	}

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null )
			return;

		if( m_abilityId == 0 )
			return;

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null)
			return;

        GameObject owner = eventAction.Owner;
        if (owner)
		{
			AbilityBehavior ability = owner.GetComponentInChildren<AbilityBehavior>();
			if (ability)
			{
				AbilityInstance instance = ability.GetAbilityById(m_abilityId);
				if (instance != null)
				{
                    // Only assigns the value; how the duration is used is left to AbilityInstance.
                    instance.Duration= m_fDurationTime;
				}
			}
		}
	}
}
