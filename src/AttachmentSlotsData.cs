/*
 * Tracks which objects are attached to which slots on an actor. Each saved AttachmentSlot names a
 * transform on the parent's DataCacheBehavior and a capacity. Initialization resolves that
 * transform and the centre of the tile one step toward it, retrying on a timer until the
 * DataCacheBehavior is ready. The outer data sums capacities into MaxSlots, maps users to slots
 * with a running UserCount, and places each new user in the nearest slot that is not full.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttachmentSlotsData : ExtendedActorData
{
	[Serializable]
	public class AttachmentSlot
	{
		private enum SlotInitializationStatus
		{
			Invalid,
			Waiting,
			Complete
		}

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string 			m_transformID = null;
		/// <summary>
		/// The capacity below; zero or less means the slot never reports full.
		/// </summary>
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int 				m_slotCount = 0;

		public List<GameObject> UserList { get; private set; }
		public Transform 		Transform { get; private set; }
		public DataCacheBehavior ParentDCB { get; private set; }
		public Vector3 			AdjacentTileCenter { get; private set; }

		//
		// Public instance methods
		//

		public bool Initialize(DataCacheBehavior a_parentDCB)
		{
			// UserList is created before any check, so even an Invalid slot has an empty list.
			// Waiting still counts as success: WaitForDCB keeps retrying, and until it completes
			// Transform stays null, so IsFull reports false.
			UserList = new List<GameObject>();
			ParentDCB = a_parentDCB;
			SlotInitializationStatus status = InitializeInternal();

			if (status == SlotInitializationStatus.Waiting)
			{
				TimerWheel.sm_Instance.AddTimer(0.1f, true, false, WaitForDCB);
			}

			return status != SlotInitializationStatus.Invalid;
		}

		private SlotInitializationStatus InitializeInternal()
		{
			if (ParentDCB == null)
			{
				return SlotInitializationStatus.Invalid;
			}
			
			if (string.IsNullOrEmpty(m_transformID))
			{
				return SlotInitializationStatus.Invalid;
			}

			if (!ParentDCB.Initialized)
			{
				return SlotInitializationStatus.Waiting;
			}

			Transform = ParentDCB.GetTransform(m_transformID);
			if (Transform == null)
			{
				return SlotInitializationStatus.Invalid;
			}
			
			TileOccupant tileOccupant = ParentDCB.gameObject.GetComponent<TileOccupant>();
			if (tileOccupant == null)
			{
				return SlotInitializationStatus.Invalid;
			}

			if (MonsterClient.Instance == null)
			{
				return SlotInitializationStatus.Invalid;
			}
			
			GameTileMap tileMap = MonsterClient.Instance.TileMap;
			if (tileMap == null)
			{
				return SlotInitializationStatus.Invalid;
			}
			
			// Steps one tile from the actor's own tile, in the direction from the actor's position
			// to the slot transform. That tile's centre is the point FindClosestAvailable measures
			// users against.
			TileCoord adjacentCoord = tileMap.GetAdjacent(
				tileOccupant.Coord,
				tileMap.GetDirection(ParentDCB.gameObject.transform.position, Transform.position),
				DirectionModification.Forward);
			AdjacentTileCenter = tileMap.Template.GetTileCenter(adjacentCoord);

			return SlotInitializationStatus.Complete;
		}

		public bool IsFull()
		{
			// Example: m_slotCount 2 with two users is full; m_slotCount 0 is never full.
			return Transform != null && m_slotCount > 0 && UserList.Count >= m_slotCount;
		}

		public bool IsUser(GameObject a_object)
		{
			return UserList != null && UserList.Contains(a_object);
		}

		public bool AddUser(GameObject a_object)
		{
			bool added = a_object != null;
			// An object already in this slot returns true with no change. A new user needs an
			// AttachmentSlotUserData with no AttachSlot, so an object sits in at most one slot at
			// a time.
			if (added && !IsUser(a_object))
			{
				AttachmentSlotUserData attachSlotUserData = 
					ActorData.GetRequiredDataByType<AttachmentSlotUserData>(a_object);
				added = attachSlotUserData.AttachSlot == null && !IsFull();
				if (added)
				{
					UserList.Add(a_object);
					attachSlotUserData.AttachSlot = this;
				}
			}
			return added;
		}

		public bool RemoveUser(GameObject a_object)
		{
			bool removed = a_object != null && IsUser(a_object);
			if (removed)
			{
				AttachmentSlotUserData attachSlotUserData = 
					ActorData.GetRequiredDataByType<AttachmentSlotUserData>(a_object);
				attachSlotUserData.AttachSlot = null;
				UserList.Remove(a_object);
			}
			return removed;
		}

		//
		// Private methods
		//

		private void WaitForDCB(TimerWheel.Timer a_timer)
		{
			SlotInitializationStatus slotInitializationStatus = InitializeInternal();
			// Stops the recurring timer once an attempt gives a final Complete or Invalid.
			if (slotInitializationStatus != SlotInitializationStatus.Waiting)
			{
				a_timer.m_bRecurring = false;
			}
		}
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<AttachmentSlot> m_slotList = new List<AttachmentSlot>();

	//
	// Private users
	//

	private Dictionary<GameObject, AttachmentSlot> UserToSlotMap { get; set; }
	private int MaxSlots { get; set; }
	private int UserCount { get; set; }

	//
	// Public instance methods
	//

	public override bool Initialize(ActorData a_parentActorData)
	{
		// Stays true unless some slot fails. A null slot list or parent also returns true, with
		// MaxSlots 0, so HasFreeSlots is false.
		bool slotsInitialized = true;

		UserToSlotMap = new Dictionary<GameObject, AttachmentSlot>();
		MaxSlots = 0;
		UserCount = 0;
		
		if (m_slotList != null && a_parentActorData != null)
		{
			DataCacheBehavior parentDCB = a_parentActorData.gameObject.GetComponent<DataCacheBehavior>();
			List<AttachmentSlot> invalidSlotList = new List<AttachmentSlot>();
			foreach (AttachmentSlot slot in m_slotList)
			{
				if (slot.Initialize(parentDCB))
				{
					// MaxSlots -1 means unlimited and, once set, is never added to again. Example:
					// counts 2 and 3 give 5; counts 2, 0 and 3 give -1.
					if (slot.m_slotCount <= 0)
					{
						MaxSlots = -1;
					}
					else if (MaxSlots >= 0)
					{
						MaxSlots += slot.m_slotCount;
					}
				}
				else
				{
					invalidSlotList.Add(slot);
					slotsInitialized = false;
				}
			}

			// Remove invalid slots
			if (invalidSlotList.Count > 0)
			{
				// Removal waits until after the loop because m_slotList cannot change while it is
				// being enumerated.
				foreach (AttachmentSlot deadSlot in invalidSlotList)
				{
					m_slotList.Remove(deadSlot);
				}
			}
		}

		return slotsInitialized;
	}

	public bool HasFreeSlots()
	{
		return MaxSlots == -1 || MaxSlots > UserCount;
	}

	public bool IsUser(GameObject a_object)
	{
		return UserToSlotMap.ContainsKey(a_object);
	}

	public AttachmentSlot FindClosestAvailable(GameObject a_object)
	{
		AttachmentSlot closestSlot = null;

		if (a_object == null)
		{
			return closestSlot;
		}

		Transform ourTF = a_object.transform;
		float dist = 0.0f;

		foreach (AttachmentSlot slot in m_slotList)
		{
			if (slot != null && !slot.IsFull())
			{
				// Squared distance from the object to each non-full slot's adjacent tile centre.
				// The strict comparison keeps the earliest slot on a tie, and null comes back when
				// every slot is full.
				float slotDist = (slot.AdjacentTileCenter - ourTF.position).sqrMagnitude;
				if (closestSlot == null || slotDist < dist)
				{
					dist = slotDist;
					closestSlot = slot;
				}
			}
		}

		return closestSlot;
	}

	public AttachmentSlot AddUser(GameObject a_object)
	{
		AttachmentSlot addedSlot = null;

		if (m_slotList != null && a_object != null)
		{
			// A known user gets its current slot back. Otherwise UserCount and the map change only
			// if the chosen slot accepts the object, which it refuses when the object already
			// names a slot.
			if (!IsUser(a_object))
			{
				if (HasFreeSlots())
				{
					AttachmentSlot closestSlot = FindClosestAvailable(a_object);
					if (closestSlot != null)
					{
						if (closestSlot.AddUser(a_object))
						{
							UserCount++;
							UserToSlotMap[a_object] = closestSlot;
							addedSlot = closestSlot;
						}
					}
				}
			}
			else
			{
				addedSlot = UserToSlotMap[a_object];
			}
		}

		return addedSlot;
	}

	public AttachmentSlot AddUser(GameObject a_object, AttachmentSlot a_slot)
	{
		// Only the slot records the user; UserToSlotMap and UserCount are left unchanged.
		if (a_slot != null && !a_slot.IsFull() && a_slot.AddUser(a_object))
		{
			return a_slot;
		}

		return null;
	}

	public bool RemoveUser(GameObject a_object)
	{
		bool removed = false;

		AttachmentSlot slot;
		if (UserToSlotMap.TryGetValue(a_object, out slot))
		{
			removed = slot.RemoveUser(a_object);
			UserCount--;
			UserToSlotMap.Remove(a_object);
		}

		return removed;
	}
}
