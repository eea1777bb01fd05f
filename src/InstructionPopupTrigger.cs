using UnityEngine;

/// <summary>
/// Reports whether a monster is currently inside the volume; handles both trigger and solid
/// colliders.
/// </summary>
public class InstructionPopupTrigger : MonoBehaviour
{
	private bool m_triggered = false;
	public bool IsTriggered
	{
		get
		{
			return (m_triggered);
		}
	}

	// Uses trigger events since this should be a trigger volume
	private void OnTriggerEnter(Collider other)
	{
		// Tests the collision before pushing back
		TestState(other.gameObject, true);
	}
	private void OnCollisionEnter(Collision collision)
	{
		// Tests the collision before pushing back
		TestState(collision.gameObject, true);
	}

	private void OnTriggerExit(Collider other)
	{
		// Checks when collision is exited
		TestState(other.gameObject, false);
	}
	private void OnCollisionExit(Collision collision)
	{
		// Checks when collision is exited
		TestState(collision.gameObject, false);
	}

	private void TestState(GameObject collidingObject, bool state)
	{
		if (!CanTriggerPopup(collidingObject))
		{
			return;
		}

		// A single flag, not a count: with two monsters inside, the first to leave clears it.
		m_triggered = state;
	}

	private bool CanTriggerPopup(GameObject collidingObject)
	{
		// Get the core object
		GameObject coreObject = CoreObject.GetCoreObject(collidingObject);

		// If there is no core object, return
		if (!coreObject)
		{
			return (false);
		}

		// Get actor data
		ActorData actorData = coreObject.GetComponent<ActorData>();

		// Only monsters can trigger the popup
		return (actorData != null && actorData.m_ActorType == ActorType.AT_Monster);
	}
}
