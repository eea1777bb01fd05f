/*
 * Spawns a weapon from the pool at a named node on the source and hands it over through a
 * weapon-grab event. The weapon's template id is resolved from the prefab once, during
 * initialisation. When a target is required, the first target must exist. If that target is a
 * building, it may also need to be in a damaged state and occupy a single tile. Any failed check
 * ends the action without spawning.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class CreateWeaponAction : KeyFrameAction
{
    /// <summary>
    /// Name of the transform, found through the source's DataCacheBehavior, at which the weapon is
    /// created and aligned.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_WeaponNodeID = "Weapon_Node";

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GameObject m_WeaponPrefab = null;

    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public bool m_bRequiresTarget = true;

    /// <summary>
    /// Checked only when a target is required and that target is a building; other targets pass
    /// regardless.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bTargetMustBeDamaged = true;

    /// <summary>
    /// When false, building targets whose template spans more than one tile are rejected.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bAllowMultiTile = false;

    /// <summary>
    /// Resolved from m_WeaponPrefab in InitializeAction; RunCommand requests the pool by this id.
    /// </summary>
    protected uint m_weaponTemplateId = 0;

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        m_weaponTemplateId = CoreObject.GetTemplateID(m_WeaponPrefab);
        if (m_weaponTemplateId == 0)
        {
            return;
        }

        if (!m_bRequiresTarget && m_bTargetMustBeDamaged)
        {
            
        }
    }

    public override bool RunCommand( GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject source = a_context.SourceGameObject;
        if (!source)
        {
            return true;
        }


        DataCacheBehavior dataCacheBehavior = source.GetComponentInChildren<DataCacheBehavior>();
        if (!dataCacheBehavior)
        {
            return true;
        }


        if (m_bRequiresTarget)
        {
            CommandTargetData commandTargetData = a_context.GetDataByType<CommandTargetData>();
            if (commandTargetData == null)
            {
                return true;
            }

            List<GameObject> targets = commandTargetData.GetTargets();
            if (targets == null || targets.Count == 0)
            {
                return true;
            }

            // Only the first target is checked; any others are ignored.
            GameObject target = targets[0];
            if (!target)
            {
                return true;
            }

            if (target.CompareTag(Constants.TAG_BUILDING))
            {
                if (m_bTargetMustBeDamaged)
                {
                    MeshSwapBehavior targetMeshSwap = target.GetComponentInChildren<MeshSwapBehavior>();
                    if (!targetMeshSwap)
                    {
                        return true;
                    }

                    if (targetMeshSwap.DamageState != DamageState.DAMAGED)
                    {
                        return true;
                    }

                   
                }
                if (!m_bAllowMultiTile)
                {
                    TileOccupant targetTileOccupant = target.GetComponentInChildren<TileOccupant>();
                    // A building without a TileOccupant or template is treated as single-tile and
                    // passes.
                    if (targetTileOccupant && targetTileOccupant.Template)
                    {
                        if (targetTileOccupant.Template.IsMultiTile)
                        {
                            return true;
                        }
                    }
                }
            }
        }



        Transform weaponNode = dataCacheBehavior.GetTransform(m_WeaponNodeID);
        if (!weaponNode)
        {
            return true;
        }

        // The pool gets the node along with the template id; the position and facing are still set
        // explicitly below.
        GameObject weaponGameObject = MonsterClient.Instance.PoolManager.RequestObject( m_weaponTemplateId, weaponNode );
        if (!weaponGameObject)
        {
            return true;
        }

        CoreObject weaponCoreObject = weaponGameObject.GetComponent<CoreObject>();
        if (!weaponCoreObject)
        {
            return true;
        }
        // The add-to-world hook runs before the WeaponBehavior check, so an object lacking that
        // behavior goes back to the pool after the hook has fired.
        weaponCoreObject.OnAddToWorld();

        WeaponBehavior weaponBehavior = weaponGameObject.GetComponentInChildren<WeaponBehavior>();
        if (!weaponBehavior)
        {
            MonsterClient.Instance.PoolManager.ReturnObject(weaponGameObject);
            return true;
        }


        // Owner, position and facing are all set before the grab event is sent to the source.
        weaponBehavior.Owner = source;

        Transform weaponObjectTransform = weaponGameObject.transform;
        weaponObjectTransform.position = weaponNode.position;
        weaponObjectTransform.forward = weaponNode.forward;

        WeaponData weaponData = new WeaponData();
        weaponData.Weapon = weaponGameObject;
        EventManager.NotifyEvent(source, Events.EVENT_ON_WEAPON_GRAB, weaponData);

        return true;
    }
}
