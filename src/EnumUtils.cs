// EnumUtils.cs

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A set of utility functions for manipulating enums.
/// </summary>
public static class EnumUtils
{
	/// <summary>
	/// Returns an IEnumerable list containing the values in an enum
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <returns></returns>
	public static IEnumerable<T> GetValues<T>()
	{
		// T must be an enum type, or Enum.GetValues throws ArgumentException. Values come sorted
		// by underlying value.
		return Enum.GetValues(typeof(T)).Cast<T>();
	}
}
