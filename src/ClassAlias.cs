/*
 * Links classes into alias chains: each class marked with this attribute names the type it
 * aliases, and the static map records the reverse link from parent to child. Because the
 * constructor does that registration, a child is only known once reflection has built its
 * attribute. Resolution then walks the chain upward or downward.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ClassAlias : Attribute
{
	public Type m_pMyType;
	public Type m_pAliasParent;
	public Type m_pAliasChild;

	/// <summary>
	/// Holds one child per parent, guarded by locking the map itself.
	/// </summary>
	private static readonly Dictionary<Type, Type> sm_pAliasChildren = new Dictionary<Type, Type>();

	private static Type GetAliasChild(Type a_pParent)
	{
		lock (sm_pAliasChildren)
		{
			Type child;
			return sm_pAliasChildren.TryGetValue(a_pParent, out child) ? child : null;
		}
	}

	public ClassAlias(Type a_pMyType, Type a_pAliasOf)
	{
		m_pMyType = a_pMyType;
		m_pAliasParent = a_pAliasOf;

		// Only a parent that carries this attribute too gets a child entry; re-registering the
		// same child is allowed, while a different child throws.
		ClassAlias[] parentAliases = (ClassAlias[])m_pAliasParent.GetCustomAttributes(typeof(ClassAlias), false);
		if (parentAliases.Length > 0)
		{
			lock (sm_pAliasChildren)
			{
				Type existing;
				if (sm_pAliasChildren.TryGetValue(m_pAliasParent, out existing) && existing != a_pMyType)
				{
					throw new Exception(string.Format("Type {0} is already aliased to another type", existing.ToString()));
				}
				sm_pAliasChildren[m_pAliasParent] = a_pMyType;
			}
			parentAliases[0].m_pAliasChild = a_pMyType;
		}
	}

	public Type ResolveParent()
	{
		// For C aliasing B aliasing A, where A has no attribute, the loop visits C, B and A, then
		// returns A.
		Type current = m_pMyType;
		while (current != null)
		{
			ClassAlias[] aliases = (ClassAlias[])current.GetCustomAttributes(typeof(ClassAlias), false);
			if (aliases.Length == 0 || aliases[0].m_pAliasParent == null)
			{
				break;
			}
			current = aliases[0].m_pAliasParent;
		}
		return current;
	}

	public static Type ResolveParent(Type a_pType)
	{
		ClassAlias[] aliases = (ClassAlias[])a_pType.GetCustomAttributes(typeof(ClassAlias), false);
		if (aliases.Length > 0)
		{
			return aliases[0].ResolveParent();
		}
		return a_pType;
	}

	public Type ResolveChild()
	{
		Type current = m_pMyType;
		while (current != null)
		{
			ClassAlias[] aliases = (ClassAlias[])current.GetCustomAttributes(typeof(ClassAlias), false);
			// The walk stops at the first type without the attribute or without a registered
			// child, returning that type.
			if (aliases.Length == 0 || GetAliasChild(current) == null)
			{
				break;
			}
			current = GetAliasChild(current);
		}
		return current;
	}

	public static Type ResolveChild(Type a_pType)
	{
		ClassAlias[] aliases = (ClassAlias[])a_pType.GetCustomAttributes(typeof(ClassAlias), false);
		if (aliases.Length > 0)
		{
			return aliases[0].ResolveChild();
		}
		return a_pType;
	}
}
