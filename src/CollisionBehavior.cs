/*
 * Runs a template's list of game actions against objects that collide with this GameObject or
 * enter its trigger. InitBehavior loads the template's action list, and OnAddToWorld, which must
 * come after it, initializes each action against this GameObject and caches it. Each collision
 * passes through StartCollisionAction. That method filters on this actor's death, the object's
 * name, its core object and the template's collision-type flags, and then starts every cached
 * action with the colliding core as its target.
 */
using System.Collections.Generic;
using UnityEngine;


public class CollisionBehavior : BehaviorInstance
{
    protected GameActionBehavior m_actionBehavior;
    /// <summary>
    /// Set by the first collision that passes the filters, whether or not m_runOnce is set; when
    /// m_runOnce is set, it blocks every later collision.
    /// </summary>
    protected bool m_ranOnce = false;
    protected List<GameAction> m_collisionActions = new List<GameAction>();

    public override void InitBehavior( BehaviorTemplate a_pTemplate )
    {        
        base.InitBehavior(a_pTemplate);

        CollisionBehaviorTemplate collisionTemplate = m_pTemplate as CollisionBehaviorTemplate;
        if (collisionTemplate != null)
            collisionTemplate.collisionActions.LoadList();
    }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();

        m_actionBehavior = gameObject.GetComponentInChildren<GameActionBehavior>();
		CollisionBehaviorTemplate pTemplate = base.m_pTemplate as CollisionBehaviorTemplate;

        foreach (GameAction action in pTemplate.collisionActions)
        {
            action.Initialize(gameObject);
            m_collisionActions.Add(action);
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        StartCollisionAction( other.gameObject );
    }

    private void OnCollisionEnter(Collision collision)
    {
        StartCollisionAction( collision.gameObject );
    }

    protected void StartCollisionAction( GameObject collidingObject )
    {
        CollisionBehaviorTemplate template = m_pTemplate as CollisionBehaviorTemplate;
        CollisionBehaviorTemplate pTemplate = template;
        if (pTemplate == null)
            return;

        // This actor's death cancels the action only when m_bIgnoreDeath is false.
        ActorData ourActorData = gameObject.GetComponentInChildren<ActorData>();
        if (pTemplate.m_bIgnoreDeath == false && ourActorData != null)
        {
            if (ourActorData.IsDead)
                return;
        }

        if (collidingObject.name == "AreaEffectObject")
            return;

        // The type checks and the started actions both use the colliding object's core object, not
        // the collider's own GameObject.
        var core = CoreObject.GetCoreObject(collidingObject);
        if (core == null)
            return;

        // ignore valid collision type check if both us and the guy we're colliding with are bit that use the "CollideAll" tag.
        if (pTemplate.m_alsoCollideWithCollideAll == false || !(gameObject.CompareTag(Constants.TAG_COLLIDEALL) && collidingObject.CompareTag(Constants.TAG_COLLIDEALL)))
        {
            ActorData actorData = core.GetComponent<ActorData>();
            // Dead actors are skipped unless they are buildings. The tag must then be monster,
            // human or building, with its flag set in m_validCollisionType. For example, with only
            // VT_MONSTER set, a colliding human has no effect, and any other tag is always
            // rejected.
            if ((actorData == null) || (actorData.IsDead && !actorData.CompareTag(Constants.TAG_BUILDING)))
            {
                return;
            }

            if (actorData.CompareTag(Constants.TAG_MONSTER))
            {
                if (!BitOperations.IsSet(pTemplate.m_validCollisionType, ValidCollisionType.VT_MONSTER))
                {
                    return;
                }
            }
            else if (actorData.CompareTag(Constants.TAG_HUMAN))
            {
                if (!BitOperations.IsSet(pTemplate.m_validCollisionType, ValidCollisionType.VT_HUMAN))
                {
                    return;
                }
            }
            else if (actorData.CompareTag(Constants.TAG_BUILDING))
            {
                if (!BitOperations.IsSet(pTemplate.m_validCollisionType, ValidCollisionType.VT_BUILDING))
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        if (m_ranOnce && pTemplate.m_runOnce)
        {
            return;
        }

        m_ranOnce = true;

        foreach (var action in m_collisionActions)
        {
            // Each action gets its own context, with the colliding core as both the attack source
            // and the only target. It is started on the GameActionBehavior found in children,
            // queued or not according to action.QueueAction.
            GameActionContext ctx = new GameActionContext(m_pCoreObject, action, null, null);
            CommandAttackData attackData = new CommandAttackData();
            attackData.SetSourceAttacker(core);
            ctx.AddData(attackData, null);
            List<GameObject> list = new List<GameObject>();
            list.Add(core);
            CommandTargetData targetData = new CommandTargetData(list);
            ctx.AddData(targetData, null);
            m_actionBehavior.StartAction(ctx, action.QueueAction);
        }
    }

}
