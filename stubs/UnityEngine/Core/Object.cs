// Stand-in for the Unity engine: UnityEngine.Object (base of every engine object), with Unity's
// null semantics (a destroyed object compares equal to null and converts to false).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		static int sm_nextId = 1;
		int m_instanceId = sm_nextId++;
		string m_name = "";
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value ?? ""; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_instanceId; }

		public override int GetHashCode() { return m_instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object a_obj) { return (object)a_obj == null || a_obj.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object a_obj) { return !IsNull(a_obj); }

		/// <summary>Destroys the object at the end of the current frame (or after a_delay seconds).</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj))
			{
				return;
			}
			World.QueueDestroy(obj, t);
		}

		public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (IsNull(obj))
			{
				return;
			}
			World.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (go != null)
			{
				// The object is kept; while it is a child it still goes with its root.
				go.m_keepOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in World.FindAll(type, false))
			{
				return o;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			// Unity's array is of the asked type, so callers may cast it to that type's array.
			List<Object> found = new List<Object>(World.FindAll(type, false));
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in World.FindAll(typeof(T), false))
			{
				list.Add((T)o);
			}
			return list.ToArray();
		}

		/// <summary>A shallow copy with a new instance id (Instantiate of a plain asset).</summary>
		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = sm_nextId++;
			copy.m_destroyed = false;
			return copy;
		}

		/// <summary>Called by the world when the object is really destroyed.</summary>
		internal virtual void OnDestroyedByWorld() { m_destroyed = true; }
	}
}
