using UnityEngine;

/// <summary>
/// Saved half of a behaviour: a component on a prefab holding the [PropertyFlags] data. When the
/// prefab is made into a core object, CoreObjectFactory adds the BehaviorInstance that
/// BehaviorName() names and initialises it with this template.
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class BehaviorTemplate : MonoBehaviour
{
	/// <summary>
	/// Type name of the BehaviorInstance built from this template; empty adds no instance.
	/// </summary>
	public virtual string BehaviorName()
	{
		return string.Empty;
	}
}
