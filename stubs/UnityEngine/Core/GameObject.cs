// Stand-in for the Unity engine: UnityEngine.GameObject (components, activation, tags, lookup, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_keepOnLoad;
		/// <summary>True for prefab templates and their parts: no life cycle, not found by scene searches.</summary>
		internal bool m_isAsset;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string a_name, bool a_asset)
		{
			name = a_name;
			m_isAsset = a_asset;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!a_asset)
			{
				World.AddObject(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }

		public string tag
		{
			get { return m_tag; }
			// Any string is stored as the tag here, and null falls back to Untagged, while Unity
			// throws for a tag that is not defined in its tag manager.
			set { m_tag = value ?? "Untagged"; }
		}

		/// <summary>
		/// Any integer is kept here, while Unity rejects a layer outside 0 to 31 with an error.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// There is no check here that the tag exists, while Unity logs an error when comparing
		/// with an undefined tag.
		/// </summary>
		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy { get { return !m_isAsset && !m_destroyed && ActiveChain; } }

		/// <summary>Active itself and all its parents (ignores whether it is a template).</summary>
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
			{
				return;
			}
			bool before = activeInHierarchy;
			m_activeSelf = value;
			bool after = activeInHierarchy;
			if (!before && after)
			{
				World.Activate(this);
			}
			else if (before && !after)
			{
				World.Deactivate(this);
			}
		}

		//--- components -------------------------------------------------------

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || m_destroyed)
			{
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			// Nothing here blocks a duplicate, so a second Transform or a second component of a
			// type marked DisallowMultipleComponent is added, where Unity refuses it and returns
			// null.
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			World.ComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds a component by its class name.</summary>
		public Component AddComponent(string className)
		{
			Type t = World.FindType(className, typeof(Component));
			if (t == null)
			{
				Debug.LogError("AddComponent: no component type named " + className);
				return null;
			}
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c.GetType().Name == type)
				{
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, false, false, true);
			return list.ToArray();
		}

		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveChain)
			{
				return null;
			}
			Component c = GetComponent(type);
			if (c != null)
			{
				return c;
			}
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				if (includeInactive || child.m_gameObject.m_activeSelf)
				{
					c = child.m_gameObject.GetComponentInChildren(type, includeInactive);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, true, false, includeInactive);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component GetComponentInParent(Type type)
		{
			if (!ActiveChain)
			{
				return null;
			}
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				Component c = t.m_gameObject.GetComponent(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, false, true, includeInactive);
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }

		void Collect(Type a_type, List<Component> a_list, bool a_children, bool a_parents, bool a_inactive)
		{
			if (a_parents)
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (a_inactive || t.m_gameObject.ActiveChain)
					{
						t.m_gameObject.Collect(a_type, a_list, false, false, true);
					}
				}
				return;
			}
			if (!a_inactive && !m_activeSelf)
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && a_type.IsInstanceOfType(c))
				{
					a_list.Add(c);
				}
			}
			if (a_children)
			{
				foreach (Transform child in m_transform.m_children.ToArray())
				{
					child.m_gameObject.Collect(a_type, a_list, true, false, a_inactive);
				}
			}
		}

		internal static T[] Cast<T>(Component[] a_src)
		{
			T[] result = new T[a_src.Length];
			for (int i = 0; i < a_src.Length; i++)
			{
				result[i] = (T)(object)a_src[i];
			}
			return result;
		}

		//--- lookup -----------------------------------------------------------

		/// <summary>Finds an active object by name, or by a path "a/b/c" ("/a/b" starts at a root).</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in World.Objects)
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
				{
					continue;
				}
				Transform t = go.m_transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.m_parent;
					if (t == null || t.name != parts[i])
					{
						break;
					}
				}
				if (i < 0 && (!rooted || t.m_parent == null))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag matches nothing here and gives null, while Unity throws a
			// UnityException for it.
			foreach (GameObject go in World.Objects)
			{
				if (go.activeInHierarchy && go.m_tag == tag)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in World.Objects)
			{
				if (go.activeInHierarchy && go.m_tag == tag)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}

		//--- messages ---------------------------------------------------------

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!World.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				any |= World.Send(t.m_gameObject, methodName, value);
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		bool Broadcast(string a_method, object a_value)
		{
			bool any = World.Send(this, a_method, a_value);
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				any |= child.m_gameObject.Broadcast(a_method, a_value);
			}
			return any;
		}
	}
}
