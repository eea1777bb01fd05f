/*
 * Holds the saved tuning for the volt element and the steps of a zap: a pooled lightning line
 * between two points, a pooled visual effect, a sound and an animation bool on the target, and
 * damage sent as a pulse attack event. BlastTarget sends a larger hit and swaps the target's death
 * action around it. The static helpers find targets on tiles around an owner and spread a volt to
 * one target. SpreadToTarget draws the line, and for a target not immune to volt runs the zap
 * effect, animation and sound, then queues a delayed clone of the elemental effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoltElement : Element
{
	public delegate void VoltAction(GameObject a_source, GameObject a_owner);

    public VoltElement()
    {
    }

    ///////////////////////////////////////
    // Persistent Data
    ///////////////////////////////////////

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_voltRender = null;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_zapVisualEffect = null;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_zapAnimStateName = "Volt";
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_zapEffectDuration = 0.5f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fZapDamage = 600.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fZapBlastDamage = 5000.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fZapDelay = 0.25f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementSounds m_zapSound = new ElementSounds();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fChainImmuneTime = 10.0f;
    /// <summary>
    /// Death action swapped onto a blast target while the blast is sent; null skips the swap.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameAction m_blastDeathAction = new GameAction();

    ///////////////////////////////////////
    // Methods
    ///////////////////////////////////////

    public void StartVoltLine(Vector3 a_startPos, Vector3 a_endPos)
    {
        // Each line is a pooled copy of m_voltRender, handed to a PoolManager.TimedReturnObject
        // with m_zapEffectDuration, the same duration the zap effect and animation use.
        if (m_voltRender == null)
            return;

        GameObject voltRender = MonsterClient.Instance.PoolManager.RequestObject(m_voltRender);
        if (voltRender)
        {
            VoltLineBehavior voltBehavior = voltRender.GetComponent<VoltLineBehavior>();
            if (voltBehavior)
            {
                voltBehavior.Initialize(a_startPos, a_endPos);

                PoolManager.TimedReturnObject timer = new PoolManager.TimedReturnObject(voltRender, m_zapEffectDuration);
            }
        }
    }

    public void StartZapEffect(GameObject a_target)
    {
        GameObject zapEffect = MonsterClient.Instance.PoolManager.RequestObject(m_zapVisualEffect);

        if (zapEffect)
        {
            // The effect takes the target's position and facing and is parented to it, so it moves
            // with the target.
            zapEffect.transform.position = a_target.transform.position;
            zapEffect.transform.forward = a_target.transform.forward;

            PoolManager.SetObjectParent(zapEffect.transform, a_target.transform);

            // need to restart any particle systems becuase they will be hidden until the first update loop
            PoolManager.RestartParticleSystems(zapEffect);

            PoolManager.TimedReturnObject timer = new PoolManager.TimedReturnObject(zapEffect, m_zapEffectDuration);
        }
    }

    public void PlayZapSound(GameObject a_target)
    {
        if (a_target && m_zapSound != null)
        {
            // Plays the looping-effect group and bank of m_zapSound on the target.
            AudioManager.Instance().Play(
                a_target,
                m_zapSound.m_loopingEffect.m_soundGroup,
                m_zapSound.m_loopingEffect.m_soundBank,
                1, null);
        }
    }

    public void StartZapAnim(GameObject a_owner, GameObject a_target)
    {
        if (a_target == null)
            return;

        EffectBehavior effectbehave = a_target.GetComponentInChildren<EffectBehavior>();
        if (!effectbehave)
            return;

        // apply a stun effect to the target for the duration of the zap animation
        MonsterEffect chainStunEffect = new MonsterEffect();
        chainStunEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
        chainStunEffect.Duration = m_zapEffectDuration;
        chainStunEffect.Owner = a_owner;
        chainStunEffect.GenId(false);

        // The bool named by m_zapAnimStateName is posted to the target only and reset after
        // m_zapEffectDuration, matching the effect's own lifetime.
        SetAnimationBoolResult zapAnimState = new SetAnimationBoolResult();
        zapAnimState.m_value = true;
        zapAnimState.m_variableName = @m_zapAnimStateName;
        zapAnimState.m_fResetTime = m_zapEffectDuration;
        zapAnimState.m_bPostToOwner = false;
        zapAnimState.m_bPostToTarget = true;

        chainStunEffect.AddResult(zapAnimState);

        EventParticipant chainStunParticipant = new EventParticipant();
        EffectEventData chainStunData = new EffectEventData();
        chainStunData.SetOwner(a_owner);
        chainStunData.SetTarget(a_target);
        chainStunData.SetEffect(chainStunEffect);
        chainStunParticipant.AddData(chainStunData);

        // The effect is initialized only after its result and event data are attached, then
        // applied through the target's EffectBehavior.
        chainStunEffect.Initialize();
        effectbehave.ApplyEffect(chainStunParticipant, chainStunEffect);
    }

    public void DamageTarget(GameObject a_attacker, GameObject a_target)
    {
        // Sends m_fZapDamage to the target as a pulse attack event: a volt-flagged, non-critical
        // attack with no hit notification, bundled with an attack result and this element. Unlike
        // BlastTarget, there is no ImmuneToBlast check.
        AttackData attack = new AttackData();
        attack.SetAttacker(a_attacker);
        attack.SetSource(a_attacker);
        attack.SetDamage(m_fZapDamage);
        attack.SetDamageFlags(DamageFlag.DF_VOLT);
        attack.SetIsCritical(false);
        attack.SetNotifyHit(false);

        EffectResultData result = new EffectResultData();
        result.SetEvent(Events.EVENT_ON_ATTACK);
        result.SetTarget(a_target);
        result.SetOriginator(a_attacker);

        ElementData element = new ElementData();
        element.SetElement(this);

		EventManager.NotifyEvent(
			a_target,
			Events.EVENT_ON_PULSE_ATTACK,
			new EventData[] { attack, result, element });
    }

    public void BlastTarget(GameObject a_attacker, GameObject a_target)
    {
        if (ImmuneToBlast(a_target))
            return;

        // Builds the same pulse attack as DamageTarget, but with m_fZapBlastDamage.
        AttackData attack = new AttackData();
        attack.SetAttacker(a_attacker);
        attack.SetSource(a_attacker);
        attack.SetDamage(m_fZapBlastDamage);
        attack.SetDamageFlags(DamageFlag.DF_VOLT);
        attack.SetIsCritical(false);
        attack.SetNotifyHit(false);

        EffectResultData result = new EffectResultData();
        result.SetEvent(Events.EVENT_ON_ATTACK);
        result.SetTarget(a_target);
        result.SetOriginator(a_attacker);

        ElementData element = new ElementData();
        element.SetElement(this);

        DamageBehavior targetDamage = null;
        // targetDamage stays null when there is no blast death action, which also skips the
        // restore below.
        GameAction ownDeathAction = null;
        if (m_blastDeathAction != null)
        {
            // The death action is replaced before the attack is sent, so a killing blast already
            // sees it; a unit that survives the blast gets its own back below.
            targetDamage = a_target.GetComponentInChildren<DamageBehavior>();
            if (targetDamage)
            {
                ownDeathAction = targetDamage.DeathAction;
                targetDamage.ReplaceDeathAction(m_blastDeathAction);
            }
        }

		EventManager.NotifyEvent(
			a_target,
			Events.EVENT_ON_PULSE_ATTACK,
			new EventData[] { attack, result, element });

        ActorData targetData = a_target.GetComponent<ActorData>();
        // The original death action is restored only when the target has ActorData that is not
        // dead after the attack.
        if (targetDamage && targetData && !targetData.IsDead)
        {
            targetDamage.DeathAction = ownDeathAction;
        }
    }

    public static bool ImmuneToBlast(GameObject a_targetObject)
    {
        // A null object or one without ActorData is never immune; otherwise ActorData decides.
        if (a_targetObject)
        {
            ActorData target = a_targetObject.GetComponent<ActorData>();
            if (target)
            {
                return target.ImmuneToVoltBlast();
            }
        }
        return false;
    }

    public static List<GameObject> GetObjectsInPattern(GameObject a_owner, int a_iEffectId)
    {
        // Searches the distance-one offsets and then the distance-two offsets around the owner's
        // tile, one group (dictionary entry) at a time, in each dictionary's enumeration order.
        // The found flag is checked only between groups, so the result is every valid occupant of
        // the first group that has any. Example: if the group of four orthogonal neighbours is
        // searched and two are valid, both are returned and no later group is searched. HQ
        // buildings, owners without ActorData and owners with no TileOccupant get an empty list.
        List<GameObject> listValidObjects = new List<GameObject>();
        bool bIsObjectFound = false;
        GameTileMap tileMap = MonsterClient.Instance.TileMap;
        TileOccupant tileOccupant = a_owner.GetComponentInChildren<TileOccupant>();
        if (tileOccupant)
        {
            //Need to make sure it's not an HQ building.
            ActorData ownerActorData = a_owner.GetComponent<ActorData>();
            if (ownerActorData != null && ownerActorData.m_ActorType != ActorType.AT_HQBuilding)
            {
                foreach (Dictionary<int, Vector2[]> dictOffsets in offsetList)
                {
                    if (bIsObjectFound == true)
                        break;

                    foreach (KeyValuePair<int, Vector2[]> pair in dictOffsets)
                    {
                        if (bIsObjectFound == true)
                            break;

                        Vector2[] offsets = pair.Value;

                        foreach (Vector2 vOffset in offsets)
                        {
                            // Offsets are added to the owner's tile X and Y and turned back into a
                            // coordinate through the map template.
                            int iColumn = tileOccupant.Coord.X + (int)vOffset.x;
                            int iRow = tileOccupant.Coord.Y + (int)vOffset.y;
                            TileCoord coordVoltTarget = tileMap.Template.GetCoordFromXY(iColumn, iRow);

                            GameObject target = tileMap.GetOccupant(coordVoltTarget);
                            if (IsValidTarget(target, a_iEffectId))
                            {
                                bIsObjectFound = true;
                                listValidObjects.Add(target);
                            }
                        }
                    }
                }
            }
        }
        return listValidObjects;
    }

    public static bool IsValidTarget(GameObject a_targetObject, int a_iEffectId)
    {
        if (!a_targetObject)
            return false;

        // A valid target needs a DataCacheBehavior in its children, with live ActorData and an
        // EffectBehavior to receive the effect.
        DataCacheBehavior target = a_targetObject.GetComponentInChildren<DataCacheBehavior>();
        if (!target)
            return false;

        //Act as if the target is unavailable if it's dead.
        if (!target.ActorData || target.ActorData.IsDead)
            return false;

        if (!target.EffectBehavior)
            return false;

        return true;
    }

    public static void SpreadToTarget(
        GameObject a_target,
        GameObject a_owner,
        VoltElement a_element,
        MonsterElementalEffect a_effect,
        EventParticipant a_participant,
        float a_fDelay = 0.25f)
    {
        if (!a_target)
            return;

        if (!a_element)
            return;

        DataCacheBehavior target = a_target.GetComponentInChildren<DataCacheBehavior>();

        //Need an extra check here because the previous round of Volt ticks can't be cancelled by the IsFrozen Handlers since they are
        //applied with a delay. Therefore, we need to make sure they can't be Volted through effect bounces.
        if (!target || !target.ActorData || target.ActorData.IsDead || a_target == a_owner)
            return;

        if (target && target.EffectBehavior && target.ActorData)
        {
            // The line is drawn even for an immune target; immunity only skips the zap visuals,
            // sound and effect.
            bool bImmuneToElectricity = target.ActorData.ImmuneToElement(ElementType.ELEMENT_VOLT);
            a_element.StartVoltLine(a_owner.transform.position, a_target.transform.position);

            if (!bImmuneToElectricity)
            {
                a_element.StartZapEffect(a_target);
                a_element.StartZapAnim(a_owner, a_target);
                a_element.PlayZapSound(a_target);

                EventParticipant currentParticipant = null;

                if (a_participant != null)
                {
                    // Remove EffectEventData since we're about to create the second half
                    currentParticipant = new EventParticipant(a_participant);
                    currentParticipant.RemoveDataByType<EffectEventData>();
                }
                else
                {
                    currentParticipant = new EventParticipant();
                }

                // Each target gets its own clone of the effect rather than the caller's instance.
                MonsterElementalEffect toApply = (MonsterElementalEffect)a_effect.Clone();
                EffectEventData effectData = new EffectEventData();
                effectData.SetOwner(a_owner);
                effectData.SetTarget(a_target);
                effectData.SetEffect(toApply);
                currentParticipant.AddData(effectData);

                ElementData elementData = new ElementData();
                elementData.SetPlayAnimations(true);
                // Carries the source effect's ApplicationCount forward with the element, with
                // animations enabled.
                elementData.SetApplicationCount(a_effect.ApplicationCount);
                elementData.SetElement(a_element);
                currentParticipant.AddData(elementData);

                //Actually apply the damage.
                target.EffectBehavior.ApplyDelayedEffect(currentParticipant, toApply, a_fDelay);
                target.EffectBehavior.ProcessQueues();
            }
        }
        return;
    }

    public static void DumpReport()
    {
    }

    public static int m_iPatternChecks = 0;
    public static int m_iValidTargets = 0;
    public static int m_iInvalidTargets = 0;
    /// <summary>
    /// Distance-one ring: key 0 holds the four orthogonal neighbours, key 1 the four diagonals.
    /// </summary>
    public static Dictionary<int, Vector2[]> offsetDictionaryDistOne = new Dictionary<int, Vector2[]>
    {
        {0, new Vector2[]{
            new Vector2{ x = 0, y =  1 },
            new Vector2{ x =  1, y =  0 },
            new Vector2{ x = -1, y =  0 },
            new Vector2{ x =  0, y = -1 }}},
        {1, new Vector2[]{
            new Vector2{ x =  1, y = -1 },
            new Vector2{ x =  1, y =  1 },
            new Vector2{ x = -1, y = -1 },
            new Vector2{ x = -1, y =  1 }}}
    };
    /// <summary>
    /// Distance-two ring: key 2 holds straight steps of two, key 3 the eight knight-move offsets,
    /// key 4 the far diagonals. Together with the distance-one ring this covers all 24 tiles of the
    /// 5 by 5 square around the owner, centre excluded.
    /// </summary>
    public static Dictionary<int, Vector2[]> offsetDictionaryDistTwo = new Dictionary<int, Vector2[]>
    {
        {2, new Vector2[]{
            new Vector2{ x = 0, y =  2 },
            new Vector2{ x =  2, y =  0 },
            new Vector2{ x = -2, y =  0 },
            new Vector2{ x =  0, y = -2 }}},
        {3, new Vector2[]{
            new Vector2{ x =  1, y =  2 },
            new Vector2{ x = -1, y =  2 },
            new Vector2{ x =  2, y =  1 },
            new Vector2{ x =  2, y = -1 },
            new Vector2{ x = -1, y = -2 },
            new Vector2{ x =  1, y = -2 },
            new Vector2{ x = -2, y =  1 },
            new Vector2{ x = -2, y = -1 }}},
        {4, new Vector2[]{
            new Vector2{ x =  2, y =  2 },
            new Vector2{ x =  2, y = -2 },
            new Vector2{ x = -2, y = -2 },
            new Vector2{ x = -2, y =  2 }}}
    };
    /// <summary>
    /// Sets the search order in GetObjectsInPattern: the nearer ring comes first.
    /// </summary>
    public static List<Dictionary<int, Vector2[]>> offsetList = new List<Dictionary<int, Vector2[]>>
    {
        offsetDictionaryDistOne,
        offsetDictionaryDistTwo
    };
}
