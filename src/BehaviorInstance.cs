using UnityEngine;

/// <summary>
/// Running half of a behaviour, added by CoreObjectFactory for each BehaviorTemplate on the object.
/// The core object calls InitBehavior once, then OnAddToWorld and PostOnAddToWorld each time it
/// enters the world and OnRemoveFromWorld when it leaves.
/// </summary>
public class BehaviorInstance : MonoBehaviour
{
	/// <summary>
	/// The template this instance was initialised with; subclasses cast it to their own template.
	/// </summary>
	public BehaviorTemplate m_pTemplate = null;

	/// <summary>
	/// The core object that owns this instance.
	/// </summary>
	public CoreObject m_pCoreObject = null;

	public virtual string BehaviorName()
	{
		return GetType().Name;
	}

	public virtual void InitBehavior(BehaviorTemplate a_template)
	{
		m_pTemplate = a_template;
		if (m_pCoreObject == null)
		{
			m_pCoreObject = gameObject.GetComponent<CoreObject>();
		}
	}

	public virtual void OnAddToWorld()
	{
	}

	/// <summary>
	/// Runs after every instance of the core object has had OnAddToWorld.
	/// </summary>
	public virtual void PostOnAddToWorld()
	{
	}

	public virtual void OnRemoveFromWorld()
	{
	}

	/// <summary>
	/// Called by the core object when its transform was moved from outside.
	/// </summary>
	public virtual void OnUpdateTransform()
	{
	}
}
