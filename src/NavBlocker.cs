/*
 * Marks an object as blocking navigation on one movement layer, Ground by default.
 */
using Platform.Logging;
using UnityEngine;

[AddComponentMenu("Game/Navgiation/Naviagation Blocker")]
public class NavBlocker : MonoBehaviour
{
    public MoveToBehaviorTemplate.MovementLayer m_movementLayerBlocked = MoveToBehaviorTemplate.MovementLayer.Ground;
}
