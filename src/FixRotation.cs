/*
 * Holds an object at the world rotation it had on Awake by reapplying it each LateUpdate; with
 * fixOnce it applies once and disables itself until PoolManagerReset re-enables it.
 */
using UnityEngine;

public class FixRotation : MonoBehaviour
{
	public bool fixOnce = false;
	#region Private memeber

	Quaternion rotation;
	Transform cachedTransform;

	#endregion

	#region Unity Member

	void Awake()
	{
		cachedTransform = transform;
		rotation = cachedTransform.rotation;
	}

	#endregion
	#region Pool Manager Required Functions

	void PoolManagerReset()
	{
		enabled = true;
	}
	
	void LateUpdate ()
	{
		cachedTransform.rotation = rotation;
		if(fixOnce)
		{
			enabled = false;
		}
	}

	#endregion
}
