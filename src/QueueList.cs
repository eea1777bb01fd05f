/*
 * Implements a growable ring-buffer list that can be used as a queue or deque, a sorted variant of
 * it, and a small linear congruential random number generator. BaseQueueList keeps its items in
 * one array: m_head is the slot of the first item, m_tail is the slot after the last item, and
 * m_endCount counts the slots from m_head to the array's end. Logical indexes are mapped to array
 * slots from these fields, which every insert and remove must keep in step. QueueList adds plain
 * enqueue and dequeue calls. SortedQueueList binary-searches those logical indexes to insert each
 * item in order and to reject duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BaseQueueList<T> : IEnumerable, IEnumerable<T>
{
	protected const int DEFAULT_CAPACITY = 20;

	protected T[] m_array = null;
	protected int m_head = 0;
	protected int m_tail = 0;
	/// <summary>
	/// Logical indexes below m_endCount sit at m_head + index; later ones wrap to the array's
	/// start. For example, with length 8 and head 6, m_endCount is 2, so index 3 maps to slot 1.
	/// </summary>
	protected int m_endCount = 0;

	protected int m_size = 0;

	public BaseQueueList(int capacity)
	{
		m_array = new T[capacity];
		m_endCount = m_array.Length - m_head;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Clear()
	{
		// When the items wrap past the array end, they occupy two runs, [0, tail) and [head, end),
		// and both are cleared so that no references are held.
		if (m_size > 0)
		{
			if (m_tail < m_head)
			{
				Array.Clear(m_array, 0, m_tail);
				Array.Clear(m_array, m_head, m_endCount);
			}
			else if (m_tail > m_head)
			{
				Array.Clear(m_array, m_head, m_size);
			}
			else
			{
				Array.Clear(m_array, 0, m_size);
			}

			// The indexes reset to slot 0 so that the next enqueue starts a fresh, unwrapped
			// layout.
			m_tail = m_head = m_size = 0;
			m_endCount = m_array.Length;
		}
	}

	public int Count
	{
		get { return m_size; }
	}

	public int Capacity
	{
		get { return m_array.Length; }
	}

	public T this[int index]
	{
		get
		{
			return m_array[CalcArrayIndex(index)];
		}
	}

	private int CalcArrayIndex(int index)
	{
		if (index < 0 || index >= m_size)
		{
			throw new IndexOutOfRangeException("Index out of range. Should be 0" +
				" <= " + index + " < " + m_size);
		}

		// Uses the same head and wrap mapping as QuickArrayIndex, but first rejects indexes
		// outside 0 to Count - 1.
		return (index >= m_endCount) ? index - m_endCount : m_head + index;
	}

	protected void Expand(int mustHold)
	{
		int capacity = Math.Max(1, m_array.Length);
		// Doubles capacity until it reaches mustHold. A zero-length array starts from 1.
		for(;capacity < mustHold; capacity *= 2){}

		T[] newArray = new T[capacity];

		if (m_size > 0)
		{
			// Wrapped items, or a full buffer where tail equals head, are unrolled in two copies
			// so that the first item lands at slot 0. For example, with length 4, head 2 and size
			// 4, slots 2 and 3 are copied first, then slots 0 and 1.
			if (m_tail <= m_head)
			{
				Array.Copy(m_array, m_head, newArray, 0, m_endCount);
				Array.Copy(m_array, 0, newArray, m_endCount, m_tail);
			}
			else
			{
				Array.Copy(m_array, m_head, newArray, 0, m_size);
			}

			m_head = 0;
			// Expand is only called when the array is too small, so the new capacity is at least
			// size + 1 and this tail stays inside the array.
			m_tail = m_head + m_size;
		}

		m_array = newArray;
		m_endCount = m_array.Length - m_head;
	}

	public IEnumerator<T> GetEnumerator()
	{
		// An empty buffer also has head equal to tail, so it is handled here, before the loop's
		// stop test.
		if (m_size == 0)
		{
			yield break;
		}

		int at = m_head;
		while(true)
		{
			yield return m_array[at++];
			if (at >= m_array.Length)
			{
				at = 0;
			}
			// The stop test runs after a yield. When the buffer is full, tail equals head, so this
			// order still returns every item once.
			if (at == m_tail)
			{
				yield break;
			}
		}
	}

	protected void EnqueueInternal(T item)
	{
		if ((m_size + 1) > m_array.Length)
		{
			Expand(m_size + 1);
		}

		m_array[m_tail++] = item;
		m_size++;
		
		// The tail wraps to 0, so a full buffer ends with tail equal to head.
		if (m_tail >= m_array.Length)
		{
			m_tail = 0;
		}
	}

	protected T DequeueInternal()
	{
		if (m_size == 0)
		{
			throw new IndexOutOfRangeException(
				"Cannot dequeue from an empty queue.");
		}
		m_size--;
		
		T result = m_array[m_head];
		// The freed slot is reset to default so that no reference is kept alive.
		m_array[m_head] = default(T);
		
		// When the last item leaves, the indexes reset to slot 0.
		if (m_size == 0)
		{
			m_head = 0;
			m_tail = 0;
		}
		else
		{
			++m_head;
			if (m_head >= m_array.Length)
			{
				m_head = 0;
			}
		}
		
		m_endCount = m_array.Length - m_head;
		return result;
	}

	public void PushFront(T item)
	{
		InsertAt(item, 0);
	}

	public void PushEnd(T item)
	{
		InsertAt(item, this.Count);
	}

	public void InsertAt(T item, int index)
	{
		if (m_size == 0)
		{
			EnqueueInternal(item);
			return;
		}
		else if ((m_size + 1) > m_array.Length)
		{
			Expand(m_size + 1);
		}

		// Appending writes at the tail slot; the wrap check at the end of the method fixes the
		// tail if it passes the array end.
		if (index == m_size)
		{
			m_array[m_tail++] = item;
		}
		else
		{
			int insertAt = QuickArrayIndex(index);
			// Inserting before the first item moves the head back one slot, wrapping to the last
			// array slot; nothing else has to shift.
			if (m_head == insertAt)
			{
				if (m_head == 0)
				{
					m_head = m_array.Length - 1;
					insertAt = m_head;
					m_endCount = 1;
				}
				else
				{
					insertAt = --m_head;
					++m_endCount;
				}
				m_array[insertAt] = item;
			}
			else if (m_head < insertAt && m_head > 0)
			{
				//Copy items
				Array.Copy (m_array, m_head, m_array, m_head - 1, insertAt - m_head);
				--m_head;
				++m_endCount;
				m_array[insertAt - 1] = item;
			}
			else if (insertAt < m_tail)
			{
				// Shifts the items from the target slot up to the tail one slot right.
				Array.Copy (m_array, insertAt, m_array, insertAt + 1, m_tail - insertAt);
				++m_tail;
				m_array[insertAt] = item;
			}
		}

		m_size++;
		if (m_tail >= m_array.Length)
		{
			m_tail = 0;
		}
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= m_size)
		{
			throw new IndexOutOfRangeException("Index out of range. Should be 0" +
				" <= " + index + " < " + m_size);
		}

		if (index == 0)
		{
			DequeueInternal();
		}
		else if (index == m_size - 1)
		{
			--m_size;
			if (m_tail == 0)
			{
				m_tail = m_array.Length;
			}
			--m_tail;
			m_array[m_tail] = default(T);
		}
		else
		{
			int removeAt = QuickArrayIndex(index);
			if (removeAt < m_tail)
			{
				// The removed slot lies before the tail in the array, so the later items move left
				// over it.
				Array.Copy (m_array, removeAt + 1, m_array, removeAt, m_tail - removeAt);
				m_array[m_tail] = default(T);
				--m_tail;
			}
			else if (m_head < removeAt)
			{
				// Otherwise the earlier items move right over the removed slot, and the head
				// advances by one.
				Array.Copy (m_array, m_head, m_array, m_head + 1, removeAt - m_head);
				m_array[m_head] = default(T);
				++m_head;
				--m_endCount;
			}

			--m_size;
		}
	}

	protected int QuickArrayIndex(int index)
	{
		// Does no bounds check, so callers must pass an index they have already checked, or the
		// append position.
		return index < m_endCount ? m_head + index : index - m_endCount;
	}

	public T PeekFront()
	{
		if (m_size == 0)
		{
			throw new IndexOutOfRangeException(
				"Cannot peek an empty queue.");
		}
		return m_array[m_head];
	}

	public T PeekEnd()
	{
		if (m_size == 0)
		{
			throw new IndexOutOfRangeException(
				"Cannot peek an empty queue.");
		}
		// The last item sits one slot before the tail, wrapping to the array's final slot when the
		// tail is 0.
		return m_array[m_tail == 0 ? m_array.Length - 1 : m_tail - 1];
	}

	public T PopFront()
	{
		return DequeueInternal();
	}

	public T PopEnd()
	{
		if (m_size == 0)
		{
			throw new IndexOutOfRangeException(
				"Cannot dequeue from an empty queue.");
		}

		m_size--;
		--m_tail;
		if (m_tail < 0)
		{
			m_tail = m_array.Length - 1;
		}
		
		T result = m_array[m_tail];
		m_array[m_tail] = default(T);
		
		if (m_size == 0)
		{
			m_head = 0;
			m_tail = 0;
			m_endCount = m_array.Length;
		}
		
		return result;
	}
}

public class QueueList<T> : BaseQueueList<T>
{
	public QueueList() : this(DEFAULT_CAPACITY)
	{
	}

	public QueueList(int capacity) : base(capacity)
	{
	}

	public void Enqueue(T item)
	{
		EnqueueInternal(item);
	}

	public T Dequeue()
	{
		return DequeueInternal();
	}
}

/// <summary>
/// A List which is also a queue. Items are sorted when added. Index refers to
/// the item's index in the queue. Removing an item by index will shift all 
/// items in the list to preserve the sort order.
/// </summary>
public class SortedQueueList<T> : BaseQueueList<T>
	where T : IComparable<T>
{
	public SortedQueueList() : this(20)
	{
	}

	public SortedQueueList(int capacity) : base(capacity)
	{
	}

	public void Add(T item)
	{
		if(item == null)
		{
			throw new ArgumentNullException();
		}

		if(m_size == 0)
		{
			EnqueueInternal(item);
		}
		else
		{
			int indexToAdd;
			// IndexOf also returns the insertion point, which keeps the items in ascending
			// CompareTo order.
			if(IndexOf(item, out indexToAdd))
			{
				throw new Exception("Adding duplicate key not allowed.");
			}

			InsertAt(item, indexToAdd);
		}
	}

	//On Failure: index contains where the item should be
	//On Success: index contains where the item is
	public bool IndexOf(T item, out int index)
	{
		if(item == null)
		{
			throw new ArgumentNullException();
		}

		index = 0;

		if(m_size == 0)
		{
			return false;
		}

		int min = 0, max = m_size - 1;

		while(min <= max)
		{
			// Halving the difference keeps min + max from overflowing.
			int mid = min + ((max - min) >> 1);
			int comparison = item.CompareTo(m_array[QuickArrayIndex(mid)]);
			if(comparison == 0)
			{
				index = mid;
				return true;
			}
			else if(comparison < 0)
			{
				max = mid - 1;
			}
			else
			{
				min = mid + 1;
			}
		}

		// If no match is found, min is the insertion point. For example, searching for 6 in
		// [2,5,9] gives mid 1 (5, so min becomes 2), then mid 2 (9, so max becomes 1), and the
		// method returns 2.
		index = min;

		return false;
	}

	public void Remove(T item)
	{
		if(item == null)
		{
			throw new ArgumentNullException();
		}

		int indexToRemove;
		if(!IndexOf(item, out indexToRemove))
		{
			throw new Exception("Item " + item + " not found in list.");
		}

		RemoveAt(indexToRemove);
	}
}

/// <summary>
/// Random Number Genorator
/// </summary>
public class RandomNumber
{
	const int NUMBITS = 15;
	const int MAX_RANDVAL = 32767;		/* 2**numbits - 1 */

	uint m_seed;

	/// <summary>
	/// The Global methods call through this shared instance, so it must be assigned before they are
	/// used.
	/// </summary>
	public static RandomNumber m_global;

	/// <summary>
	/// initialize internal seed
	/// </summary>
	public RandomNumber(int a_seed)
	{
		SetSeed(a_seed);
	}

	/// <summary>
	/// initialize internal seed
	/// </summary>
	public void SetSeed(int a_seed)
	{
		m_seed = (uint)a_seed;
	}

	/// <summary>
	/// return the next random value
	/// 
	/// Original (pseudo code):
	/// 	seed := [seed * a + c] mod 32768 
	/// 	return seed  
	/// </summary>
	public int Value()
	{
		const uint lowMultiplier = 1103515245;
		const uint lowIncrement = 12345;
		const int BIT_ADVANCE = 10;

		// The uint arithmetic wraps modulo 2^32.
		m_seed = (m_seed * lowMultiplier) + lowIncrement;
		// Shifting away the 10 low bits and masking to 15 bits gives a value from 0 to 32767.
		int retVal = (int)(m_seed >> BIT_ADVANCE) & MAX_RANDVAL;

		return retVal;
	}

	/// <summary>
	/// return the maximum value possible in Value()
	/// </summary>
	public int MaxValue()
	{
		return MAX_RANDVAL;
	}

	/// <summary>
	/// return a random number in the range: minVal <= retValue <= maxVal
	/// 
	///   based on remainder of Value() divided by the range size
	///   
	/// </summary>
	public int RangedValue(int minVal, int maxVal)
	{
		// For example, RangedValue(1, 6) uses divisor 6, so a Value() of 100 gives 100 % 6 = 4,
		// plus 1, which returns 5.
		int modDivisor = (maxVal - minVal + 1);

		// The divisor is zero only when maxVal is minVal - 1; that case returns 0.
		if (modDivisor == 0)
		{
			return 0;
		}

		int retVal = Value() % modDivisor;

		retVal = retVal + minVal;
		
		return retVal;
	}

	/// <summary>
	/// return a random float number in the range: minVal <= retValue <= maxVal
	/// </summary>
	public float RangedValue(float minVal, float maxVal)
	{
		float modDivisor = (maxVal - minVal);

		// Value() / MAX_RANDVAL spans 0 to 1 inclusive, so the result can equal both minVal and
		// maxVal.
		float retVal = Value() * modDivisor / MAX_RANDVAL;

		retVal = retVal + minVal;

		return retVal;
	}

	/// <summary>
	/// return a random double number in the range: minVal <= retValue <= maxVal
	/// </summary>
	public double RangedValue(double minVal, double maxVal)
	{
		double modDivisor = (maxVal - minVal);

		double retVal = Value() * modDivisor / MAX_RANDVAL;

		retVal = retVal + minVal;

		return retVal;
	}

	public static int GlobalValue()
	{
		return m_global.Value();
	}

	public static int GlobalRangedValue(int minVal, int maxVal)
	{
		return m_global.RangedValue(minVal, maxVal);
	}

	public static float GlobalRangedValue(float minVal, float maxVal)
	{
		return m_global.RangedValue(minVal, maxVal);
	}

	public static double GetRangedValue(double minVal, double maxVal)
	{
		return m_global.RangedValue(minVal, maxVal);
	}

}
