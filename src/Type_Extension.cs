using System;

/// <summary>
/// ClassAlias look-ups on a type: the first class of its alias chain, and its last replacement.
/// </summary>
public static class Type_Extension
{
	public static Type ResolveParent(this Type a_pType)
	{
		return ClassAlias.ResolveParent(a_pType);
	}

	public static Type ResolveChild(this Type a_pType)
	{
		return ClassAlias.ResolveChild(a_pType);
	}
}
