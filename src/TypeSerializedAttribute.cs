using UnityEngine;
using System;

/* class declaration **************************************************************************************************/
/// <summary>
/// Attribute indicates the serializer to use for serializing values.
/// </summary>
/// <example>
/// [TypeSerialized()]
/// public class MyClass
/// {}
/// </example>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class TypeSerializedAttribute : Attribute
{
	/* constructor ****************************************************************************************************/

	public TypeSerializedAttribute()
	{}

	public TypeSerializedAttribute(PropertyFlags a_eFlags)
	{
		m_nFlags = a_eFlags;
	}

	/// <summary>
	/// The serializer object is taken as given; the field initializer instance is replaced by it.
	/// </summary>
	public TypeSerializedAttribute(Serializer a_pSerializer, PropertyFlags a_eFlags = PropertyFlags.PF_SAVE)
	{
		m_pSerializer = a_pSerializer;
		m_nFlags = a_eFlags;
	}

	/* fields *********************************************************************************************************/

	public Serializer		m_pSerializer	= new SerializerBinary(false);	//!< Serializer that saves/loads the class.
	public PropertyFlags	m_nFlags		= PropertyFlags.PF_SAVE;		//!< Flags that determine whether the type should be saved/exported.
}
