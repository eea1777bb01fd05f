/*
 * An empty component with no fields or methods, so adding it only marks a GameObject.
 */
using UnityEngine;

public class TargetObject : MonoBehaviour {
}
