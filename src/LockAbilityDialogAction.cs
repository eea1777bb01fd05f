/*
 * Dialog action that locks one ability on the client's monster. It reads the AbilityDataTemplate
 * from the configured GameObject, picks the ability instance for the monster's current level, and
 * passes that ability id to LockAbility, logging and stopping at the first missing piece.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class LockAbilityDialogAction : DialogAction
{
    public GameObject m_monsterAbilityTemplate;

    public override void Execute(DialogUIData dialogData)
    {
        if (m_monsterAbilityTemplate == null)
        {
            Logger.LogError("Dialog", "[UnlockAbilityDialogAction] AbilityTemplate GameObject is null.");
            return;
        }

        AbilityDataTemplate def = m_monsterAbilityTemplate.GetComponent<AbilityDataTemplate>();
        if (def == null)
        {
            Logger.LogError("Dialog", "[UnlockAbilityDialogAction] AbilityDataTemplate gameObject doesn't have an AbilityTemplate Component - " + def);
            return;
        }

        DataCacheBehavior cache = MonsterClient.Instance.MonsterDataCache;
        if (cache == null || cache.AbilityBehavior == null)
        {
            Logger.LogError("Dialog", "[UnlockAbilityDialogAction] Default Monster isn't in a correct state.");
            return;
        }

        // A monster with no leveling behavior counts as level 1, so the template needs a level-1
        // entry for it.
        int currentLevel = 1;
        if (cache.MonsterLevelingBehavior != null)
        {
            currentLevel = cache.MonsterLevelingBehavior.Level;
        }

        AbilityInstanceData instanceDef = def.GetAbilityForLevel(currentLevel);
        if (instanceDef == null)
        {
            Logger.LogError("Dialog", "[UnlockAbilityDialogAction] No ability found for level " + currentLevel);
            return;
        }

        // Only the ability for the current level is locked; entries for other levels are left
        // untouched.
        cache.AbilityBehavior.LockAbility(instanceDef.m_ability.AbilityId);
    }
}
