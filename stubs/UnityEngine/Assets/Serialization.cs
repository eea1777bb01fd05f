// Stand-in for the Unity engine: the rules of Unity's serializer that the prefab reader and Instantiate share
// (which fields are serialized, serialized values are never null, how a serialized value is copied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		static readonly Dictionary<Type, FieldInfo[]> sm_fields = new Dictionary<Type, FieldInfo[]>();
		const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Types whose own fields hold engine bookkeeping, not serialized data.</summary>
		static bool IsEngineBase(Type a_t)
		{
			return a_t == typeof(object) || a_t == typeof(Object) || a_t == typeof(Component) || a_t == typeof(Behaviour) || a_t == typeof(MonoBehaviour) || a_t == typeof(Transform) || a_t == typeof(GameObject) || a_t == typeof(ValueType);
		}

		/// <summary>Stand-in types (engine, UI plug-in) keep all their state in whatever fields they have.</summary>
		static bool IsStandIn(Type a_t) { return a_t.Assembly == typeof(Object).Assembly; }

		/// <summary>Unity's serialized fields: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
		internal static FieldInfo[] SerializedFields(Type a_type)
		{
			FieldInfo[] result;
			if (sm_fields.TryGetValue(a_type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = a_type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsNotSerialized || f.IsLiteral || (f.IsInitOnly && !IsStandIn(t)))
					{
						continue;
					}
					if (f.IsPublic || IsStandIn(t) || f.IsDefined(typeof(SerializeField), true))
					{
						list.Add(f);
					}
				}
			}
			result = list.ToArray();
			sm_fields[a_type] = result;
			return result;
		}

		internal static bool IsListType(Type a_t)
		{
			return a_t.IsGenericType && a_t.GetGenericTypeDefinition() == typeof(List<>);
		}

		internal static Type ElementType(Type a_t)
		{
			return a_t.IsArray ? a_t.GetElementType() : IsListType(a_t) ? a_t.GetGenericArguments()[0] : null;
		}

		/// <summary>A plain [Serializable] class or struct that Unity stores inline.</summary>
		internal static bool IsInlineData(Type a_t)
		{
			return !typeof(Object).IsAssignableFrom(a_t) && !a_t.IsPrimitive && !a_t.IsEnum && a_t != typeof(string) && !a_t.IsAbstract && !a_t.IsInterface
				&& !a_t.IsArray && !a_t.IsGenericType && !typeof(Delegate).IsAssignableFrom(a_t) && (a_t.IsSerializable || IsStandIn(a_t));
		}

		static bool IsSerializable(Type a_t)
		{
			Type element = ElementType(a_t);
			if (element != null)
			{
				return ElementType(element) == null && IsSerializable(element);
			}
			return a_t.IsPrimitive || a_t.IsEnum || a_t == typeof(string) || typeof(Object).IsAssignableFrom(a_t)
				|| (a_t.IsSerializable || IsStandIn(a_t)) && !a_t.IsGenericType && !typeof(Delegate).IsAssignableFrom(a_t) && !a_t.IsInterface;
		}

		/// <summary>The value Unity gives a serialized field left null: "" for strings, empty arrays and lists, new inline data.</summary>
		internal static object DefaultFor(Type a_t, int a_depth)
		{
			if (a_t == typeof(string))
			{
				return "";
			}
			if (a_t.IsArray && IsSerializable(a_t))
			{
				return Array.CreateInstance(a_t.GetElementType(), 0);
			}
			if (IsListType(a_t) && IsSerializable(a_t))
			{
				return Activator.CreateInstance(a_t);
			}
			if (a_depth < 7 && IsInlineData(a_t) && !a_t.IsValueType)
			{
				object o = Create(a_t);
				if (o != null)
				{
					FillDefaults(o, a_depth + 1);
				}
				return o;
			}
			return null;
		}

		internal static object Create(Type a_t)
		{
			try
			{
				return Activator.CreateInstance(a_t, true);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Gives every null serialized field of a game object's data its Unity default.</summary>
		internal static void FillDefaults(object a_obj, int a_depth = 0)
		{
			if (IsStandIn(a_obj.GetType()))
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(a_obj.GetType()))
			{
				if (!f.FieldType.IsValueType && f.GetValue(a_obj) == null)
				{
					object d = DefaultFor(f.FieldType, a_depth);
					if (d != null)
					{
						f.SetValue(a_obj, d);
					}
				}
			}
		}

		/// <summary>Copies the serialized fields of a_src into a_dst, remapping objects of the copied hierarchy.</summary>
		internal static void CopyFields(object a_src, object a_dst, Dictionary<Object, Object> a_map, int a_depth)
		{
			foreach (FieldInfo f in SerializedFields(a_src.GetType()))
			{
				bool skip;
				object v = CopyValue(f.GetValue(a_src), f.FieldType, a_map, a_depth, out skip);
				if (!skip)
				{
					f.SetValue(a_dst, v);
				}
			}
		}

		/// <summary>A serialized value as Unity's Instantiate copies it; a_skip when Unity would not copy it at all.</summary>
		internal static object CopyValue(object a_value, Type a_type, Dictionary<Object, Object> a_map, int a_depth, out bool a_skip)
		{
			a_skip = false;
			if (a_value == null)
			{
				a_skip = !IsSerializable(a_type);
				return a_skip ? null : DefaultFor(a_type, a_depth);
			}
			Type t = a_value.GetType();
			if (a_value is Object uo)
			{
				Object mapped;
				return a_map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			if (t.IsPrimitive || t.IsEnum || a_value is string)
			{
				return a_value;
			}
			Type element = ElementType(t);
			if (element != null)
			{
				if (!IsSerializable(t))
				{
					a_skip = true;
					return null;
				}
				IList src = (IList)a_value;
				IList dst = t.IsArray ? Array.CreateInstance(element, src.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < src.Count; i++)
				{
					bool ignored;
					object e = CopyValue(src[i], element, a_map, a_depth + 1, out ignored);
					if (t.IsArray)
					{
						dst[i] = e;
					}
					else
					{
						dst.Add(e);
					}
				}
				return dst;
			}
			if (!IsSerializable(t))
			{
				a_skip = true;
				return null;
			}
			if (a_depth >= 7)
			{
				return t.IsValueType ? a_value : null;
			}
			if (t.IsValueType && IsStandIn(t))
			{
				return a_value;
			}
			object copy = t.IsValueType ? a_value : Create(t);
			if (copy == null)
			{
				return a_value;
			}
			CopyFields(a_value, copy, a_map, a_depth + 1);
			return copy;
		}
	}
}
