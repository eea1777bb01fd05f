/*
 * Passes the other object of each trigger or solid contact upward as a
 * DestroyGameObjectFromCollision message.
 */
using UnityEngine;

public class DestroyOnTriggerEnter : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
		gameObject.SendMessageUpwards("DestroyGameObjectFromCollision", other.gameObject);
	}
	
	void OnCollisionEnter(Collision collision) {
		gameObject.SendMessageUpwards("DestroyGameObjectFromCollision", collision.gameObject);
	}
}
