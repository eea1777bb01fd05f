/*
 * Passes only when the participant's own object, taken from its ObjectData rather than from an
 * effect's target or owner, is built from a monster data template flagged premium. It walks
 * ObjectData, the game object, its DataCacheBehavior and leveling behavior, the leveling template
 * and then the referenced monster template, in that order. Each missing link logs an error under
 * sm_SUB_SYSTEM and returns false, so a failed lookup reads the same as a non-premium monster.
 */
using Platform.Logging;
using UnityEngine;

public class ReqIsPremiumMonster : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsPremiumMonster"/> object using default values.
	/// </summary>
	public ReqIsPremiumMonster()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsPremiumMonster"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsPremiumMonster(ReqIsPremiumMonster a_copy) : base(a_copy) {}

    /// <summary>
    /// Subsystem tag passed to every error log in this class.
    /// </summary>
    private static readonly string sm_SUB_SYSTEM = "ReqIsPremiumMonster"; 

    /// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsPremiumMonster(this);
	}

	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
            Logger.LogError(sm_SUB_SYSTEM, "Participant is null");
			return false;
		}

		ObjectData objectData = a_participant.GetDataByType<ObjectData>();

		if (objectData == null)
		{
            Logger.LogError(sm_SUB_SYSTEM, "ObjectData is null");
			return false;
		}

		GameObject gameObj = objectData.GetGameObject();

        if (gameObj == null)
        {
            Logger.LogError(sm_SUB_SYSTEM, "gameObj is null");
            return false;
        }

        var cache = gameObj.GetComponent<DataCacheBehavior>();

        if (cache == null || cache.MonsterLevelingBehavior == null)
        {
            Logger.LogError(sm_SUB_SYSTEM, "DataCacheBehavior is null on - " + gameObj);
            return false;
        }

        // m_pTemplate is cast with as, so a template of any other type falls into the null branch
        // below.
        var template = cache.MonsterLevelingBehavior.m_pTemplate as MonsterLevelingBehaviorTemplate;

        if (template == null)
        {
            Logger.LogError(sm_SUB_SYSTEM, "MonsterLevelingBehaviorTemplate is null on - " + cache);
            return false;
        }

        var monsterTemplate = template.m_monsterDataTemplateRef.GetComponent<MonsterDataTemplate>();

        if (monsterTemplate == null)
        {
            Logger.LogError(sm_SUB_SYSTEM, "Unable to get MonsterDataTemplate from MonsterLevelingBehaviorTemplate - " + template);
            return false;
        }

        return monsterTemplate.m_premiumMonster;
	}
}
