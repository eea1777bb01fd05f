// Stand-in for the Unity engine: AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy, AndroidJNI.
// Dispatch only: a Java class name maps to a C# class marked [AndroidJavaStandIn("java.class.Name")]
// (the device stand-ins in stubs/Android, or any loaded assembly); CallStatic/GetStatic/SetStatic reach
// its static members by name, Call/Get/Set the instance members of the object an AndroidJavaObject holds.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Marks a C# class as the stand-in for the Java class of the given fully qualified name.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AndroidJavaStandInAttribute : Attribute
	{
		public AndroidJavaStandInAttribute(string javaClassName) { JavaClassName = javaClassName; }
		public string JavaClassName { get; private set; }
	}

	/// <summary>What a Java exception would be: here, a missing stand-in class or member.</summary>
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
		const BindingFlags Instance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		static readonly Dictionary<string, Type> sm_classes = new Dictionary<string, Type>();

		internal readonly string m_className;
		internal readonly Type m_type;
		internal object m_instance;

		/// <summary>Creates an instance of the stand-in for the Java class with the given constructor arguments.</summary>
		public AndroidJavaObject(string className, params object[] args) : this(className)
		{
			m_instance = Activator.CreateInstance(StandIn, Instance, null, Unwrap(args ?? new object[0]), null);
		}

		internal AndroidJavaObject(string a_className, bool a_noInstance) : this(a_className) { }

		AndroidJavaObject(string a_className)
		{
			m_className = a_className;
			m_type = FindStandIn(a_className);
		}

		/// <summary>Wraps a stand-in object that a call returned.</summary>
		internal AndroidJavaObject(object a_instance)
		{
			m_instance = a_instance;
			m_type = a_instance.GetType();
			AndroidJavaStandInAttribute a = m_type.GetCustomAttribute<AndroidJavaStandInAttribute>();
			m_className = a != null ? a.JavaClassName : m_type.FullName;
		}

		/// <summary>The stand-in object this wraps (null for a class).</summary>

		Type StandIn
		{
			get
			{
				if (m_type == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + m_className);
				return m_type;
			}
		}

		internal static Type FindStandIn(string a_className)
		{
			lock (sm_classes)
			{
				Type found;
				if (sm_classes.TryGetValue(a_className, out found) && found != null) return found;
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = asm.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
					{
						if (t == null) continue;
						foreach (AndroidJavaStandInAttribute a in t.GetCustomAttributes<AndroidJavaStandInAttribute>(false))
						{
							if (a.JavaClassName == a_className) found = t;
						}
					}
					if (found != null) break;
				}
				sm_classes[a_className] = found;
				return found;
			}
		}

		static object[] Unwrap(object[] a_args)
		{
			object[] r = new object[a_args.Length];
			for (int i = 0; i < a_args.Length; i++)
			{
				AndroidJavaObject o = a_args[i] as AndroidJavaObject;
				r[i] = o != null && o.m_instance != null ? o.m_instance : a_args[i];
			}
			return r;
		}

		static bool Fits(ParameterInfo[] a_params, object[] a_args, out object[] a_converted)
		{
			a_converted = null;
			if (a_params.Length != a_args.Length) return false;
			object[] c = new object[a_args.Length];
			for (int i = 0; i < a_args.Length; i++)
			{
				Type p = a_params[i].ParameterType;
				object a = a_args[i];
				if (a == null)
				{
					if (p.IsValueType) return false;
				}
				else if (!p.IsInstanceOfType(a))
				{
					AndroidJavaObject j = a as AndroidJavaObject;
					if (j != null && j.m_instance != null && p.IsInstanceOfType(j.m_instance)) a = j.m_instance;
					else if (a is IConvertible && (p.IsPrimitive || p == typeof(string))) a = System.Convert.ChangeType(a, p);
					else return false;
				}
				c[i] = a;
			}
			a_converted = c;
			return true;
		}

		/// <summary>Calls the method of that name whose parameters take the arguments.</summary>
		internal static object Invoke(Type a_type, object a_target, string a_method, object[] a_args, BindingFlags a_flags)
		{
			a_args = a_args ?? new object[0];
			foreach (MethodInfo m in a_type.GetMethods(a_flags))
			{
				object[] converted;
				if (m.Name == a_method && Fits(m.GetParameters(), a_args, out converted))
				{
					try { return m.Invoke(a_target, converted); }
					catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
				}
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + a_type.Name + "." + a_method + " with " + a_args.Length + " argument(s)");
		}

		internal static T Convert<T>(object a_value)
		{
			if (a_value == null) return default(T);
			if (a_value is T t) return t;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(a_value);
			return (T)System.Convert.ChangeType(a_value, typeof(T));
		}

		static object GetMember(Type a_type, object a_target, string a_name, BindingFlags a_flags)
		{
			FieldInfo f = a_type.GetField(a_name, a_flags);
			if (f != null) return f.GetValue(a_target);
			PropertyInfo p = a_type.GetProperty(a_name, a_flags);
			if (p != null) return p.GetValue(a_target);
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + a_type.Name + "." + a_name);
		}

		static void SetMember(Type a_type, object a_target, string a_name, object a_value, BindingFlags a_flags)
		{
			FieldInfo f = a_type.GetField(a_name, a_flags);
			if (f != null) { f.SetValue(a_target, a_value); return; }
			PropertyInfo p = a_type.GetProperty(a_name, a_flags);
			if (p != null) { p.SetValue(a_target, a_value); return; }
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + a_type.Name + "." + a_name);
		}

		object Target { get { if (m_instance == null) throw new AndroidJavaException("java.lang.NullPointerException: " + m_className); return m_instance; } }

		public void Call(string methodName, params object[] args) { Invoke(StandIn, Target, methodName, args, Instance); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Convert<ReturnType>(Invoke(StandIn, Target, methodName, args, Instance)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(StandIn, null, methodName, args, Static); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Convert<ReturnType>(Invoke(StandIn, null, methodName, args, Static)); }
		public FieldType Get<FieldType>(string fieldName) { return Convert<FieldType>(GetMember(StandIn, Target, fieldName, Instance)); }
		public void Set<FieldType>(string fieldName, FieldType val) { SetMember(StandIn, Target, fieldName, val, Instance); }
		public FieldType GetStatic<FieldType>(string fieldName) { return Convert<FieldType>(GetMember(StandIn, null, fieldName, Static)); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { SetMember(StandIn, null, fieldName, val, Static); }

		public virtual void Dispose() { }
	}

	/// <summary>A Java class: its static members are those of the stand-in class.</summary>
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}

	/// <summary>A C# object standing for an implementation of a Java interface: the Java side calls Invoke.</summary>
	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;

		public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
		public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

		/// <summary>Calls this object's method of that name (public or not) with the arguments; the result wrapped, or null.</summary>
		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			object r = AndroidJavaObject.Invoke(GetType(), this, methodName, args, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return r == null ? null : r as AndroidJavaObject ?? new AndroidJavaObject(r);
		}
	}

	public static class AndroidJNI
	{
		public static int PushLocalFrame(int capacity) { return 0; }
		public static IntPtr PopLocalFrame(IntPtr result) { return result; }
	}
}
