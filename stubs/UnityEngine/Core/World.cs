// Stand-in for the Unity engine: the scene's object registry and the MonoBehaviour life cycle
// (Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy and messages called by name through reflection),
// Invoke timers and end-of-frame destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class World
	{
		static readonly List<GameObject> sm_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> sm_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> sm_pendingStart = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> sm_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> sm_methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<string, Type> sm_types = new Dictionary<string, Type>();

		sealed class InvokeEntry
		{
			public MonoBehaviour m_owner;
			public string m_method;
			public float m_time;
			public float m_repeat;
		}
		static readonly List<InvokeEntry> sm_invokes = new List<InvokeEntry>();

		internal static List<GameObject> Objects { get { return sm_objects; } }

		internal static void AddObject(GameObject a_go) { sm_objects.Add(a_go); }

		//--- lookup -----------------------------------------------------------

		/// <summary>Scene objects (not templates) of a type; a_inactive includes inactive ones.</summary>
		internal static IEnumerable<Object> FindAll(Type a_type, bool a_inactive)
		{
			bool wantGo = a_type.IsAssignableFrom(typeof(GameObject));
			foreach (GameObject go in sm_objects.ToArray())
			{
				if (go.m_destroyed || go.m_isAsset || (!a_inactive && !go.activeInHierarchy))
				{
					continue;
				}
				if (wantGo)
				{
					yield return go;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					if (!c.m_destroyed && a_type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		/// <summary>Finds a loaded type by its full name or its simple name, derived from a_base if given.</summary>
		internal static Type FindType(string a_name, Type a_base = null)
		{
			if (string.IsNullOrEmpty(a_name))
			{
				return null;
			}
			a_base = a_base ?? typeof(object);
			string key = a_base.Name + ":" + a_name;
			Type found;
			if (sm_types.TryGetValue(key, out found))
			{
				return found;
			}
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType(a_name, false);
				if (t != null && a_base.IsAssignableFrom(t))
				{
					found = t;
					break;
				}
			}
			if (found == null)
			{
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (asm.IsDynamic || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft"))
					{
						continue;
					}
					Type[] types;
					try
					{
						types = asm.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && t.Name == a_name && !t.IsNested && a_base.IsAssignableFrom(t))
						{
							found = t;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			if (found != null)
			{
				sm_types[key] = found;
			}
			return found;
		}

		//--- calling methods by name ------------------------------------------

		internal static MethodInfo FindMethod(Type a_type, string a_name)
		{
			var key = (a_type, a_name);
			MethodInfo found;
			if (sm_methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = a_type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name == a_name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						if (found == null || m.GetParameters().Length == 0)
						{
							found = m;
						}
					}
				}
			}
			sm_methods[key] = found;
			return found;
		}

		static object Call(MonoBehaviour a_target, MethodInfo a_method, object a_value)
		{
			object[] args = null;
			ParameterInfo[] ps = a_method.GetParameters();
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args = new object[] { a_value != null || !pt.IsValueType ? a_value : Activator.CreateInstance(pt) };
			}
			try
			{
				return a_method.Invoke(a_target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls a method by name on a behaviour if it has one; returns its result.</summary>
		internal static object CallByName(MonoBehaviour a_target, string a_name, object a_value = null)
		{
			MethodInfo m = FindMethod(a_target.GetType(), a_name);
			return m != null ? Call(a_target, m, a_value) : null;
		}

		static bool Message(MonoBehaviour a_target, string a_name, object a_value = null)
		{
			MethodInfo m = FindMethod(a_target.GetType(), a_name);
			if (m == null)
			{
				return false;
			}
			object result = Call(a_target, m, a_value);
			if (result is System.Collections.IEnumerator routine && a_target != null && a_target.gameObject.activeInHierarchy)
			{
				Scheduler.Start(a_target, routine, null);
			}
			return true;
		}

		/// <summary>SendMessage to every behaviour of an active object; true if any had the method.</summary>
		internal static bool Send(GameObject a_go, string a_name, object a_value)
		{
			if (a_go == null || !a_go.activeInHierarchy)
			{
				return false;
			}
			bool any = false;
			foreach (Component c in a_go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					any |= Message(mb, a_name, a_value);
				}
			}
			return any;
		}

		/// <summary>Sends a message to every live behaviour of the scene (application events).</summary>
		internal static void SendToAll(string a_name, object a_value = null)
		{
			foreach (MonoBehaviour mb in sm_behaviours.ToArray())
			{
				if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				{
					Message(mb, a_name, a_value);
				}
			}
		}

		//--- life cycle -------------------------------------------------------

		internal static void ComponentAdded(Component a_c)
		{
			if (a_c.m_gameObject.m_isAsset || !(a_c is MonoBehaviour mb))
			{
				return;
			}
			sm_behaviours.Add(mb);
			if (a_c.m_gameObject.activeInHierarchy)
			{
				Wake(mb);
				if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				{
					Enable(mb);
				}
			}
		}

		/// <summary>Registers the behaviours of a hierarchy that stopped being a template (Instantiate).</summary>
		internal static void Register(GameObject a_go)
		{
			sm_objects.Add(a_go);
			foreach (Component c in a_go.m_components)
			{
				if (c is MonoBehaviour mb)
				{
					sm_behaviours.Add(mb);
				}
			}
			foreach (Transform child in a_go.m_transform.m_children)
			{
				Register(child.m_gameObject);
			}
		}

		static void Wake(MonoBehaviour a_mb)
		{
			if (!a_mb.m_awoken)
			{
				a_mb.m_awoken = true;
				Message(a_mb, "Awake");
			}
		}

		static void Enable(MonoBehaviour a_mb)
		{
			if (!a_mb.m_enableCalled)
			{
				a_mb.m_enableCalled = true;
				if (!a_mb.m_started)
				{
					sm_pendingStart.Add(a_mb);
				}
				Message(a_mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour a_mb)
		{
			if (a_mb.m_enableCalled)
			{
				a_mb.m_enableCalled = false;
				Message(a_mb, "OnDisable");
			}
		}

		/// <summary>The object just became active in the hierarchy: Awake and OnEnable down the tree.</summary>
		internal static void Activate(GameObject a_go)
		{
			foreach (Component c in a_go.m_components.ToArray())
			{
				if (!a_go.activeInHierarchy)
				{
					return;
				}
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					Wake(mb);
					if (mb.m_enabled && !mb.m_destroyed && a_go.activeInHierarchy)
					{
						Enable(mb);
					}
				}
			}
			foreach (Transform child in a_go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf && a_go.activeInHierarchy)
				{
					Activate(child.m_gameObject);
				}
			}
		}

		/// <summary>The object just became inactive: OnDisable down the tree, coroutines stopped.</summary>
		internal static void Deactivate(GameObject a_go)
		{
			foreach (Component c in a_go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					Disable(mb);
					Scheduler.Stop(mb, null, null);
				}
			}
			foreach (Transform child in a_go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf)
				{
					Deactivate(child.m_gameObject);
				}
			}
		}

		internal static void ActiveChanged(GameObject a_go, bool a_before)
		{
			bool after = a_go.activeInHierarchy;
			if (!a_before && after)
			{
				Activate(a_go);
			}
			else if (a_before && !after)
			{
				Deactivate(a_go);
			}
		}

		internal static void EnabledChanged(Behaviour a_b)
		{
			if (!(a_b is MonoBehaviour mb) || mb.m_destroyed || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.m_enabled)
			{
				Wake(mb);
				Enable(mb);
			}
			else
			{
				Disable(mb);
			}
		}

		//--- frame phases -----------------------------------------------------

		internal static void RunStarts()
		{
			for (int guard = 0; sm_pendingStart.Count > 0 && guard < 100; guard++)
			{
				MonoBehaviour[] pending = sm_pendingStart.ToArray();
				sm_pendingStart.Clear();
				foreach (MonoBehaviour mb in pending)
				{
					if (!mb.m_started && mb.m_enableCalled && !mb.m_destroyed)
					{
						mb.m_started = true;
						Message(mb, "Start");
					}
				}
			}
		}

		/// <summary>Calls a per-frame message on every started, enabled and active behaviour.</summary>
		internal static void RunUpdate(string a_name)
		{
			foreach (MonoBehaviour mb in sm_behaviours.ToArray())
			{
				if (mb.m_started && mb.m_enableCalled && !mb.m_destroyed)
				{
					MethodInfo m = FindMethod(mb.GetType(), a_name);
					if (m != null)
					{
						Call(mb, m, null);
					}
				}
			}
		}

		/// <summary>OnGUI is called on enabled behaviours once per frame and once per queued key event.</summary>
		internal static void RunGUI()
		{
			List<Event> events = Input.TakeEvents();
			if (events.Count == 0)
			{
				// When no key event is queued, OnGUI runs once with only a Repaint event, and this
				// method never adds a Layout event itself; Unity sends a Layout event ahead of
				// each event to behaviours that use GUILayout.
				events.Add(new Event { type = EventType.Repaint });
			}
			foreach (Event e in events)
			{
				Event.current = e;
				foreach (MonoBehaviour mb in sm_behaviours.ToArray())
				{
					if (mb.m_enableCalled && !mb.m_destroyed && FindMethod(mb.GetType(), "OnGUI") != null)
					{
						CallByName(mb, "OnGUI");
					}
				}
			}
			Event.current = null;
		}

		//--- Invoke -----------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour a_owner, string a_method, float a_time, float a_repeat)
		{
			sm_invokes.Add(new InvokeEntry { m_owner = a_owner, m_method = a_method, m_time = Time.time + a_time, m_repeat = a_repeat });
		}

		internal static void CancelInvoke(MonoBehaviour a_owner, string a_method)
		{
			sm_invokes.RemoveAll(e => (object)e.m_owner == a_owner && (a_method == null || e.m_method == a_method));
		}

		internal static bool IsInvoking(MonoBehaviour a_owner, string a_method)
		{
			return sm_invokes.Exists(e => (object)e.m_owner == a_owner && (a_method == null || e.m_method == a_method));
		}

		internal static void RunInvokes()
		{
			foreach (InvokeEntry e in sm_invokes.ToArray())
			{
				if (e.m_owner == null)
				{
					sm_invokes.Remove(e);
					continue;
				}
				if (e.m_time > Time.time || !sm_invokes.Contains(e))
				{
					continue;
				}
				if (e.m_repeat > 0f)
				{
					e.m_time += e.m_repeat;
				}
				else
				{
					sm_invokes.Remove(e);
				}
				if (FindMethod(e.m_owner.GetType(), e.m_method) == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.m_owner.GetType().Name + "." + e.m_method + " couldn't be called.");
					continue;
				}
				CallByName(e.m_owner, e.m_method);
			}
		}

		//--- destruction ------------------------------------------------------

		internal static void QueueDestroy(Object a_obj, float a_delay)
		{
			sm_destroyQueue.Add(new KeyValuePair<Object, float>(a_obj, Time.time + Math.Max(0f, a_delay)));
		}

		internal static void RunDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> e in sm_destroyQueue.ToArray())
			{
				if (e.Value <= Time.time)
				{
					sm_destroyQueue.Remove(e);
					DestroyNow(e.Key);
				}
			}
			sm_objects.RemoveAll(g => g.m_destroyed);
			sm_behaviours.RemoveAll(b => b.m_destroyed);
		}

		internal static void DestroyNow(Object a_obj)
		{
			if (a_obj == null)
			{
				return;
			}
			if (a_obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					Deactivate(go);
				}
				SendDestroy(go);
				Transform parent = go.m_transform.m_parent;
				if (parent != null)
				{
					parent.m_children.Remove(go.m_transform);
				}
				MarkDestroyed(go);
			}
			else if (a_obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
			}
			else if (a_obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.m_gameObject.activeInHierarchy)
					{
						Disable(mb);
					}
					if (mb.m_awoken && !mb.m_gameObject.m_isAsset)
					{
						Message(mb, "OnDestroy");
					}
					Forget(mb);
				}
				c.m_gameObject.m_components.Remove(c);
				c.OnDestroyedByWorld();
			}
			else
			{
				a_obj.OnDestroyedByWorld();
			}
		}

		static void SendDestroy(GameObject a_go)
		{
			foreach (Component c in a_go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed && !a_go.m_isAsset)
				{
					Message(mb, "OnDestroy");
				}
			}
			foreach (Transform child in a_go.m_transform.m_children.ToArray())
			{
				SendDestroy(child.m_gameObject);
			}
		}

		static void MarkDestroyed(GameObject a_go)
		{
			foreach (Transform child in a_go.m_transform.m_children.ToArray())
			{
				MarkDestroyed(child.m_gameObject);
			}
			foreach (Component c in a_go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Forget(mb);
				}
				c.OnDestroyedByWorld();
			}
			a_go.OnDestroyedByWorld();
		}

		static void Forget(MonoBehaviour a_mb)
		{
			Scheduler.Stop(a_mb, null, null);
			CancelInvoke(a_mb, null);
		}

		/// <summary>Destroys every root that DontDestroyOnLoad or a DontSave hide flag did not keep (scene change).</summary>
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in sm_objects.ToArray())
			{
				if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_keepOnLoad && (go.hideFlags & HideFlags.DontSaveInBuild) == 0)
				{
					DestroyNow(go);
				}
			}
			sm_objects.RemoveAll(g => g.m_destroyed);
			sm_behaviours.RemoveAll(b => b.m_destroyed);
		}

		/// <summary>Destroys everything (OnDisable/OnDestroy run, no OnApplicationQuit) and clears all state (tests).</summary>
		internal static void Clear()
		{
			for (int pass = 0; pass < 3 && sm_objects.Count > 0; pass++)
			{
				foreach (GameObject go in sm_objects.ToArray())
				{
					if (!go.m_destroyed && go.m_transform.m_parent == null)
					{
						DestroyNow(go);
					}
				}
				sm_objects.RemoveAll(g => g.m_destroyed);
			}
			foreach (GameObject go in sm_objects)
			{
				MarkDestroyed(go);
			}
			sm_objects.Clear();
			sm_behaviours.Clear();
			sm_pendingStart.Clear();
			sm_destroyQueue.Clear();
			sm_invokes.Clear();
			Scheduler.Clear();
		}
	}
}
