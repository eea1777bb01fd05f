/*
 * Breaks the owner's equipped weapon, and does nothing when there is no data cache, no weapon
 * behavior or no weapon held.
 */
using UnityEngine;

[PropertyFlags( PropertyFlags.PF_PUBLIC )]
public class RemoveWeaponAction : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
            return true;

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        DataCacheBehavior dataCache = owner.GetComponentInChildren<DataCacheBehavior>();
        if (!dataCache)
        {
            return true;
        }

        if (dataCache.EquippedWeaponBehavior && dataCache.EquippedWeaponBehavior.HasWeapon)
        {
            dataCache.EquippedWeaponBehavior.BreakWeapon();
        }

        return true;
    }
}
