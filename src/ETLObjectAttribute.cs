/*
 * Class-level attribute carrying a name fixed at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ETLObjectAttribute : Attribute
{
	public ETLObjectAttribute(string a_name)
	{
		this.Name = a_name;
	}

	public string Name { get; private set; }
}
