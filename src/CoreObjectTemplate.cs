using UnityEngine;

/// <summary>
/// Marks a prefab or scene object as one to be made into a core object (see
/// BaseClient.InitializeSceneObjects and CoreObjectFactory.CreateCoreObject).
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class CoreObjectTemplate : MonoBehaviour
{
}
