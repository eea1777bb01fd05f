/*
 * Attribute for classes and structs storing the byte version passed to its constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ETLVersionAttribute : Attribute
{
	public byte m_version = 0x01;

	public ETLVersionAttribute(byte a_version)
	{
		m_version = a_version;
	}
}
