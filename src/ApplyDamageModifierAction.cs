/// <summary>
/// Gives every target of the context the damage modifiers of m_DamageModifiers, on the damage it
/// receives or deals as m_applyType says, through an ApplyDamageModifierResult effect that lasts
/// m_duration seconds (for good when m_duration is zero or less).
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyDamageModifierAction : ApplyTargetEffectAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_DamageModifiers = new SerializedList(typeof(DamageModifier));

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageModifierResult.ApplyDamageType m_applyType = ApplyDamageModifierResult.ApplyDamageType.ADT_DAMAGE_RECEIVED;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_duration;

	public ApplyDamageModifierAction()
	{
	}

	protected override MonsterEffect CreateEffect()
	{
		ApplyDamageModifierResult result = new ApplyDamageModifierResult();
		result.m_DamageModifiers = m_DamageModifiers;
		result.m_applyType = m_applyType;
		return NewSingleTargetEffect(result, m_duration, MonsterEffect.DurationType.DT_CONSTANT);
	}
}
