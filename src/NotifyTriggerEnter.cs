/*
 * Passes the other object of each trigger or solid contact upward as a StartCollisionAction
 * message.
 */
using UnityEngine;

public class NotifyTriggerEnter : MonoBehaviour {

	public void OnTriggerEnter(Collider other) {
		gameObject.SendMessageUpwards("StartCollisionAction", other.gameObject);
	}

	void OnCollisionEnter(Collision collision) {
		gameObject.SendMessageUpwards("StartCollisionAction", collision.gameObject);
	}
}
