/*
 * Maps an AuthenProvider value to the Description attribute text on its enum member, or null.
 */
using System;
using System.Reflection;
using System.ComponentModel;

/// <summary>
/// AuthenProvider extension methods.
/// </summary>
public static class AuthenExtensions
{
	public static string GetWebName( this AuthenProvider a_eProvider )
	{
		// A value with no named member gives a numeric name, so no field is found and null comes
		// back.
		FieldInfo fi = a_eProvider.GetType().GetField(a_eProvider.ToString());
		if ( fi != null )
		{
			DescriptionAttribute da = Attribute.GetCustomAttribute( fi, typeof(DescriptionAttribute) ) as DescriptionAttribute;
			if ( da != null )
			{
				return da.Description;
			}
		}
		return null;
	}
}
