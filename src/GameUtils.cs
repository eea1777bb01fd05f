using System;
using System.Collections.Generic;

public static class GameUtils
{
	private static readonly object sm_lock = new object();
	private static readonly HashSet<int> sm_usedIds = new HashSet<int>();
	private static readonly Random sm_random = new Random();

	/// <summary>
	/// A positive ID not handed out before in this run; random so that IDs saved by an earlier run
	/// are unlikely to be met again.
	/// </summary>
	public static int GetUniqueId()
	{
		lock (sm_lock)
		{
			int id;
			do
			{
				id = sm_random.Next(1, int.MaxValue);
			}
			while (!sm_usedIds.Add(id));
			return id;
		}
	}

	/// <summary>
	/// Every concrete class deriving from T, in the loaded assemblies.
	/// </summary>
	public static List<Type> FindAllDerivedTypes<T>()
	{
		List<Type> result = new List<Type>();
		Type baseType = typeof(T);
		foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (System.Reflection.ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			foreach (Type type in types)
			{
				if (type != null && type != baseType && type.IsClass && !type.IsAbstract && baseType.IsAssignableFrom(type))
				{
					result.Add(type);
				}
			}
		}
		return result;
	}
}
