using UnityEngine;

/// <summary>
/// Marks a character model's root for the parent scaling done in the game scenes; the UI turns it
/// off (enabled = false) when it shows the model on its own.
/// </summary>
public class HierarchyParent : MonoBehaviour
{
}
