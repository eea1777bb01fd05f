/*
 * Adds no members, so it keeps every GridEquipmentBehavior default, including the empty InitGrid.
 */
using UnityEngine;

public class DecoderSlotEquipmentBehavior : GridEquipmentBehavior
{
}
