/*
 * Destroys its game object, rather than keeping it, when OnReturnToPool is invoked.
 */
using UnityEngine;

class UIParticleHelper : MonoBehaviour
{
	private void OnReturnToPool()
	{
		Destroy(gameObject);
	}
}
