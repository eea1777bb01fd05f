// Stand-in for the Unity engine: Object.Instantiate, a deep copy of a GameObject hierarchy (or of a component's
// GameObject) whose serialized fields are copied as Unity copies them, with references into the copied
// hierarchy remapped to the copies. The copy wakes up (Awake/OnEnable) as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		public static Object Instantiate(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			return Clone(go, original, go.transform.position, go.transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				return Instantiate(original);
			}
			return Clone(go, original, position, rotation);
		}

		static Object Clone(GameObject a_source, Object a_original, Vector3 a_position, Quaternion a_rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneStructure(a_source, map);
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				if (pair.Key is Component src && !(src is Transform))
				{
					Serialization.CopyFields(src, pair.Value, map, 0);
					if (src is Behaviour b)
					{
						((Behaviour)pair.Value).m_enabled = b.m_enabled;
					}
				}
			}
			root.name = a_source.name + "(Clone)";
			root.m_transform.localPosition = a_position;
			root.m_transform.localRotation = a_rotation;
			root.m_transform.localScale = a_source.m_transform.localScale;
			MakeLive(root);
			World.Register(root);
			if (root.m_activeSelf)
			{
				World.Activate(root);
			}
			Object result;
			return map.TryGetValue(a_original, out result) ? result : root;
		}

		/// <summary>New objects and components (constructed, still template-like) mirroring the source tree.</summary>
		static GameObject CloneStructure(GameObject a_src, Dictionary<Object, Object> a_map)
		{
			GameObject go = new GameObject(a_src.name, true);
			go.tag = a_src.tag;
			go.layer = a_src.layer;
			go.hideFlags = a_src.hideFlags;
			go.m_activeSelf = a_src.m_activeSelf;
			Transform st = a_src.m_transform;
			go.m_transform.localPosition = st.localPosition;
			go.m_transform.localRotation = st.localRotation;
			go.m_transform.localScale = st.localScale;
			a_map[a_src] = go;
			a_map[st] = go.m_transform;
			foreach (Component c in a_src.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = go;
				copy.hideFlags = c.hideFlags;
				go.m_components.Add(copy);
				a_map[c] = copy;
			}
			foreach (Transform child in st.m_children)
			{
				if (!child.m_destroyed)
				{
					GameObject cc = CloneStructure(child.m_gameObject, a_map);
					cc.m_transform.m_parent = go.m_transform;
					go.m_transform.m_children.Add(cc.m_transform);
				}
			}
			return go;
		}

		static void MakeLive(GameObject a_go)
		{
			a_go.m_isAsset = false;
			foreach (Transform child in a_go.m_transform.m_children)
			{
				MakeLive(child.m_gameObject);
			}
		}
	}
}
