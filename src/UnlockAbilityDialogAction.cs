/*
 * Dialog action that unlocks one ability on the client's monster. It reads the AbilityDataTemplate
 * from the configured GameObject, picks the ability instance for the monster's current level, and
 * unlocks that ability id, passing m_isElement along. Each missing piece logs an error and stops
 * the action.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class UnlockAbilityDialogAction : DialogAction
{
    public GameObject   m_monsterAbilityTemplate;
    public bool         m_isElement;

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

        // Defaults to level 1 when the monster has no leveling behavior. Example: at level 3 the
        // template's level-3 instance supplies the id; if there is none, an error is logged and
        // nothing is unlocked.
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

        cache.AbilityBehavior.UnlockAbility(instanceDef.m_ability.AbilityId, m_isElement);
    }
}
