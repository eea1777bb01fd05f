/*
 * Inherits all DestroyAllObjective behavior unchanged.
 */
using UnityEngine;

[System.Obsolete("This objective is deprecated. Use DestroyAllObjective instead.")]
public class DestructionObjective : DestroyAllObjective
{
}
