/*
 * Per-object link to the attachment slot it occupies, plus an optional last position.
 */
using System;
using UnityEngine;

public class AttachmentSlotUserData : ExtendedActorData
{
	//
	// Public properties
	//

	public AttachmentSlotsData.AttachmentSlot AttachSlot { get; set; }
    public Nullable<Vector3> LastPosition { get; set; }
}
