/*
 * Projectile action that fires only while the owner's ShieldProjectileManager has room, and
 * registers each spawned projectile with that manager. CanFireProjectile gates on ShieldFull;
 * InitializeProjectile runs the base setup first, then requires the projectile to be a
 * ShieldProjectileBehavior and adds it to the manager.
 */
using UnityEngine;


/// <summary>
/// Projectile action that only spawns the projectile if the
/// number of shield projectiles on a character hasn't hit the max.
/// </summary>
public class SpawnShieldProjectile : FireProjectileActionBase {
    public SpawnShieldProjectile() {
    }

    /////////////////////////////////////////////////////////////////////////
    public override bool CanFireProjectile( GameActionContext a_context )
    {
        GameObject owner = a_context.SourceGameObject;
        if ( !owner )
        {
            return false;
        }

        // GetComponent looks only on the owner, not its children; with no manager nothing is
        // fired.
        ShieldProjectileManager spm = owner.GetComponent<ShieldProjectileManager>();
        if ( spm == null )
        {
            return false;
        }

        return !spm.ShieldFull;
    }

    /////////////////////////////////////////////////////////////////////////
    public override bool InitializeProjectile( ProjectileBehavior a_behavior, GameActionContext a_context )
    {
        // Base setup runs first; if it fails, the projectile is never added to the manager.
        bool result = base.InitializeProjectile( a_behavior, a_context );
        if ( !result )
        {
            return false;
        }

        // A projectile whose behavior is not a ShieldProjectileBehavior fails initialization
        // instead of being counted.
        ShieldProjectileBehavior sb = a_behavior as ShieldProjectileBehavior;
        if ( sb == null )
        {
            return false;
        }

        GameObject owner = a_context.SourceGameObject;
        if ( !owner )
        {
            return false;
        }

        ShieldProjectileManager spm = owner.GetComponent<ShieldProjectileManager>();
        if ( spm == null )
        {
            return false;
        }

        spm.AddProjectile( sb );

        return true;
    }
}
