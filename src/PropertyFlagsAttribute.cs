using System;

/// <summary>
/// Marks a class or field with the PropertyFlags that the serializers and the editor read
/// (PF_SAVE: the field is saved and loaded). Written either [PropertyFlags(flags)] or
/// [PropertyFlags(Save = flags)].
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public class PropertyFlagsAttribute : Attribute
{
	private PropertyFlags m_eFlags = PropertyFlags.PF_NONE;

	public PropertyFlagsAttribute()
	{
	}

	public PropertyFlagsAttribute(PropertyFlags a_eFlags)
	{
		m_eFlags = a_eFlags;
	}

	public PropertyFlags Flags
	{
		get { return m_eFlags; }
	}

	/// <summary>
	/// The flags, set by name.
	/// </summary>
	public PropertyFlags Save
	{
		get { return m_eFlags; }
		set { m_eFlags = value; }
	}
}
