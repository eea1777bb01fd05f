using UnityEngine;
using System;
using System.Runtime.InteropServices;

/* class declarations *************************************************************************************************/
/// <summary>
/// Template ID.
/// </summary>
/// <remarks>
/// This is just a component wrapper around a unique ID.
/// The unique ID value is assigned to a prefab.
/// The prefab is then cloned at runtime, but the clone still has the same ID.
/// </remarks>
[AddComponentMenu("Game/TemplateID")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TemplateID : MonoBehaviour
{
	[SerializeField]
	private int	m_uniqueID = 0;

	/* inline methods *************************************************************************************************/

	public bool IsNull()
	{
		// Zero is reserved for "no ID"; Generate never leaves it at zero.
		return m_uniqueID == 0;
	}

	public static bool IsNull(TemplateID a_templateID)
	{
		return a_templateID == null || a_templateID.IsNull();
	}

	public override string ToString()
	{
		// Printed unsigned; since Generate clears the sign bit, this matches the int value for
		// generated IDs.
		return ((uint)this).ToString();
	}

	/* public methods *************************************************************************************************/

	public void Clear()
	{
		m_uniqueID = 0;
	}

	public void Generate()
	{
		// Retries until the hash is nonzero, so zero stays free to mean null.
		do
		{
			Clear();
			Guid guid = Guid.NewGuid();
			if (guid != Guid.Empty)
			{
				// Clearing the top bit keeps the ID non-negative, so the int and uint views agree.
				m_uniqueID = (int)HashAlgorithms.DJBHash(guid.ToString()) & 0x7fffffff;    // Twiddle the MSB off.
			}
		}
		while (IsNull());
	}

	/* public operators ***********************************************************************************************/

	public static explicit operator int(TemplateID a_templateID)
	{
		return a_templateID != null ? a_templateID.m_uniqueID : 0;
	}

	public static explicit operator uint(TemplateID a_templateID)
	{
		return a_templateID != null ? (uint)a_templateID.m_uniqueID : 0;
	}
}
