/*
 * Holds one value of any type and writes it to a BinaryBuffer as a type ID followed by the data,
 * so Load can read back the same type. A type ID of 0 marks a null value, with no data after it.
 * SetType converts the stored value to a requested type.
 */
using UnityEngine;
using System;

/* class declaration **************************************************************************************************/
/// <summary>
/// Wrapper around an arbitrary value that is saved together with its type ID.
/// </summary>
public class Value : IBinarySaveLoad
{
	/// <summary>
	/// Null means no value; Save then writes only the ID 0.
	/// </summary>
	public object m_Data;

	/* constructor ****************************************************************************************************/

	public Value()
	{}

	public Value(object a_Data)
	{
		m_Data = a_Data;
	}

	/* public methods *************************************************************************************************/

	public override string ToString()
	{
		return m_Data == null ? string.Empty : m_Data.ToString();
	}

	public void SetType(Type a_pType)
	{
		// Converts only when the runtime type differs: an int 5 with typeof(float) becomes 5f, a
		// null value is left alone, and an unconvertible value makes ChangeType throw.
		if (m_Data != null && m_Data.GetType() != a_pType)
		{
			m_Data = Convert.ChangeType(m_Data, a_pType);
		}
	}

	public object Load(BinaryBuffer a_Buffer)
	{
		// The type ID is read first, and an ID of 0 leaves m_Data unchanged.
		uint nTypeID = (uint)(a_Buffer.Read(typeof(IndexedValue<uint>), false) as IndexedValue<uint>);
		if (nTypeID != 0)
		{
			Type pType = Serializer.GetTypeFromID(nTypeID);
			if (pType == null) { throw new Exception("Unable to find type from ID"); }
			// The ID is mapped back to a Type, and that type decides how the buffer reads the
			// data.
			m_Data = a_Buffer.Read(pType, false);
		}
		// Returns itself, so the caller receives the loaded Value.
		return this;
	}

	public void Save(BinaryBuffer a_Buffer)
	{
		if (m_Data != null)
		{
			// The type ID is written before the data so Load knows which type to read.
			IndexedValue<uint> pTypeID = (IndexedValue<uint>)Serializer.GetTypeID(m_Data.GetType());
			a_Buffer.Write((object)pTypeID);
			// Write returning false means no writer exists for this type; by then the type ID has
			// already been written.
			if (!a_Buffer.Write(m_Data))
			{
				throw new Exception("Unable to write value type " + m_Data.GetType().Name);
			}
		}
		else
		{
			// 0 is the null marker that Load checks for.
			IndexedValue<uint> pNullID = (IndexedValue<uint>)0u;
			a_Buffer.Write((object)pNullID);
		}
	}

	/* public operators ***********************************************************************************************/

	public static implicit operator string(Value a_Value)
	{
		// A null m_Data gives an empty string, the same as ToString.
		return a_Value.m_Data == null ? string.Empty : a_Value.m_Data.ToString();
	}
}

/* class declaration **************************************************************************************************/
[AttributeUsage(AttributeTargets.Enum, AllowMultiple = true, Inherited = true)]
public class BitEnumAttribute : Attribute
{
	/* constructor ****************************************************************************************************/

	public BitEnumAttribute()
	{
	}
}

public class AssetIncludeReference : MonoBehaviour 
{
	public UnityEngine.Object m_reference;
}
