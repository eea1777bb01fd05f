// Stand-in for the Unity engine: reads a prefab written in the stand-in's JSON format into a
// template hierarchy (no life cycle runs on it; Instantiate makes live copies). Fields are set by name:
// numbers, strings, bools, enums by name, [x,y,z(,w)] for vectors, quaternions and colours, arrays and lists,
// nested [Serializable] objects, {"ref": "path/in/prefab", "component": "Type"} and {"asset": "path/under/assets"}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PrefabReader
	{
		static readonly HashSet<string> sm_reading = new HashSet<string>();

		sealed class Pending
		{
			public object m_target;
			public JObject m_fields;
		}

		/// <summary>Loads (cached) the asset at a path under the assets folder, e.g. "UI/UI_LoginWindow.prefab".</summary>
		public static Object LoadAsset(string path, Type type = null)
		{
			string file = Path.Combine(Application.dataPath, path);
			if (!File.Exists(file))
			{
				foreach (string candidate in AssetStore.Candidates(Application.dataPath, path))
				{
					file = candidate;
					break;
				}
			}
			if (!File.Exists(file))
			{
				return null;
			}
			return AssetStore.Load(file, type ?? typeof(Object));
		}

		/// <summary>Reads a prefab file into a new template hierarchy (uncached; LoadAsset caches).</summary>
		public static GameObject Read(string file)
		{
			string key = Path.GetFullPath(file);
			if (!sm_reading.Add(key))
			{
				Debug.LogError("Prefab refers to itself: " + file);
				return null;
			}
			try
			{
				JObject json = JObject.Parse(File.ReadAllText(key));
				List<Pending> pending = new List<Pending>();
				GameObject root = Build(json, null, pending, key);
				foreach (Pending p in pending)
				{
					SetFields(p.m_target, p.m_fields, root, key);
				}
				foreach (Component c in root.GetComponentsInChildren<Component>(true))
				{
					if (!(c is Transform))
					{
						Serialization.FillDefaults(c);
					}
				}
				return root;
			}
			catch (Exception e)
			{
				Debug.LogError("Prefab " + file + " can't be read: " + e.Message);
				return null;
			}
			finally
			{
				sm_reading.Remove(key);
			}
		}

		static GameObject Build(JObject a_json, Transform a_parent, List<Pending> a_pending, string a_file)
		{
			GameObject go = new GameObject((string)a_json["name"] ?? Path.GetFileNameWithoutExtension(a_file), true);
			go.m_activeSelf = (bool?)a_json["active"] ?? true;
			go.layer = (int?)a_json["layer"] ?? 0;
			go.tag = (string)a_json["tag"] ?? "Untagged";
			Transform t = go.m_transform;
			if (a_parent != null)
			{
				t.m_parent = a_parent;
				a_parent.m_children.Add(t);
			}
			if (a_json["position"] is JArray pos)
			{
				t.localPosition = (Vector3)ToVector(pos, typeof(Vector3));
			}
			if (a_json["rotation"] is JArray rot)
			{
				t.localRotation = rot.Count == 4 ? (Quaternion)ToVector(rot, typeof(Quaternion)) : Quaternion.Euler((Vector3)ToVector(rot, typeof(Vector3)));
			}
			if (a_json["scale"] is JArray scale)
			{
				t.localScale = (Vector3)ToVector(scale, typeof(Vector3));
			}
			if (a_json["components"] is JArray components)
			{
				foreach (JObject cj in components)
				{
					string typeName = (string)cj["type"];
					// An unknown component type is logged and dropped here, whereas Unity keeps a
					// missing-script entry on the object in its place.
					Type type = World.FindType(typeName, typeof(Component));
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError("Prefab " + a_file + ": unknown component type " + typeName);
						continue;
					}
					Component c = type == typeof(Transform) ? t : null;
					if (c == null)
					{
						c = (Component)Activator.CreateInstance(type, true);
						c.m_gameObject = go;
						go.m_components.Add(c);
					}
					if (c is Behaviour b && cj["enabled"] != null)
					{
						b.m_enabled = (bool)cj["enabled"];
					}
					if (cj["fields"] is JObject fields)
					{
						a_pending.Add(new Pending { m_target = c, m_fields = fields });
					}
				}
			}
			foreach (Component c in go.m_components.ToArray())
			{
				foreach (RequireComponent req in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					{
						if (rt != null && go.GetComponent(rt) == null)
						{
							go.AddComponent(rt);
						}
					}
				}
			}
			if (a_json["children"] is JArray children)
			{
				foreach (JObject child in children)
				{
					Build(child, t, a_pending, a_file);
				}
			}
			return go;
		}

		//--- field values -----------------------------------------------------

		static void SetFields(object a_target, JObject a_fields, GameObject a_root, string a_file)
		{
			Type type = a_target.GetType();
			foreach (JProperty p in a_fields.Properties())
			{
				MemberInfo member = FindMember(type, p.Name);
				if (member == null)
				{
					// Unity drops serialized data for a field the type no longer has without any
					// warning, whereas this stub warns.
					Debug.LogWarning("Prefab " + a_file + ": " + type.Name + " has no field " + p.Name);
					continue;
				}
				FieldInfo f = member as FieldInfo;
				PropertyInfo prop = member as PropertyInfo;
				Type valueType = f != null ? f.FieldType : prop.PropertyType;
				try
				{
					object value = Convert(p.Value, valueType, a_root, a_file);
					if (f != null)
					{
						f.SetValue(a_target, value);
					}
					else
					{
						prop.SetValue(a_target, value);
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("Prefab " + a_file + ": " + type.Name + "." + p.Name + " can't take " + p.Value.ToString(Newtonsoft.Json.Formatting.None) + ": " + (e.InnerException ?? e).Message);
				}
			}
		}

		static MemberInfo FindMember(Type a_type, string a_name)
		{
			foreach (FieldInfo f in Serialization.SerializedFields(a_type))
			{
				if (f.Name == a_name)
				{
					return f;
				}
			}
			// Writable properties, public or not, can be set by name here, whereas Unity's
			// serializer never calls property setters on script types.
			for (Type t = a_type; t != null && t != typeof(Object); t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(a_name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
				{
					return p;
				}
			}
			return null;
		}

		static object Convert(JToken a_json, Type a_type, GameObject a_root, string a_file)
		{
			if (a_json == null || a_json.Type == JTokenType.Null)
			{
				return a_type.IsValueType ? Activator.CreateInstance(a_type) : null;
			}
			if (typeof(Object).IsAssignableFrom(a_type))
			{
				return Reference(a_json as JObject, a_type, a_root, a_file);
			}
			if (a_type.IsEnum)
			{
				return a_json.Type == JTokenType.String ? Enum.Parse(a_type, (string)a_json, true) : Enum.ToObject(a_type, (long)a_json);
			}
			if (a_type == typeof(Vector2) || a_type == typeof(Vector3) || a_type == typeof(Vector4) || a_type == typeof(Quaternion) || a_type == typeof(Color) || a_type == typeof(Color32) || a_type == typeof(Rect))
			{
				return ToVector((JArray)a_json, a_type);
			}
			Type element = Serialization.ElementType(a_type);
			if (element != null)
			{
				JArray items = (JArray)a_json;
				IList list = a_type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(a_type);
				for (int i = 0; i < items.Count; i++)
				{
					object v = Convert(items[i], element, a_root, a_file);
					if (a_type.IsArray)
					{
						list[i] = v;
					}
					else
					{
						list.Add(v);
					}
				}
				return list;
			}
			if (a_json is JObject obj && !a_type.IsPrimitive && a_type != typeof(string))
			{
				object data = Activator.CreateInstance(a_type, true);
				SetFields(data, obj, a_root, a_file);
				Serialization.FillDefaults(data, 1);
				return data;
			}
			return a_json.ToObject(a_type);
		}

		static object ToVector(JArray a_v, Type a_type)
		{
			float F(int i, float d) { return i < a_v.Count ? (float)a_v[i] : d; }
			if (a_type == typeof(Vector2)) return new Vector2(F(0, 0f), F(1, 0f));
			if (a_type == typeof(Vector3)) return new Vector3(F(0, 0f), F(1, 0f), F(2, 0f));
			if (a_type == typeof(Vector4)) return new Vector4(F(0, 0f), F(1, 0f), F(2, 0f), F(3, 0f));
			if (a_type == typeof(Quaternion)) return new Quaternion(F(0, 0f), F(1, 0f), F(2, 0f), F(3, 1f));
			if (a_type == typeof(Color32)) return new Color32((byte)F(0, 0f), (byte)F(1, 0f), (byte)F(2, 0f), (byte)F(3, 255f));
			if (a_type == typeof(Rect)) return new Rect(F(0, 0f), F(1, 0f), F(2, 0f), F(3, 0f));
			return new Color(F(0, 0f), F(1, 0f), F(2, 0f), F(3, 1f));
		}

		/// <summary>{"ref": path in this prefab, "component": type name} or {"asset": path under assets, "component": type name}.</summary>
		static Object Reference(JObject a_json, Type a_type, GameObject a_root, string a_file)
		{
			if (a_json == null)
			{
				return null;
			}
			string component = (string)a_json["component"];
			GameObject go = null;
			if (a_json["ref"] != null)
			{
				string path = (string)a_json["ref"];
				Transform t = string.IsNullOrEmpty(path) ? a_root.m_transform : a_root.m_transform.Find(path);
				if (t == null)
				{
					Debug.LogWarning("Prefab " + a_file + ": no object at ref \"" + path + "\"");
					return null;
				}
				go = t.m_gameObject;
			}
			else if (a_json["asset"] != null)
			{
				string path = (string)a_json["asset"];
				Object asset = LoadAsset(path, component != null || typeof(Component).IsAssignableFrom(a_type) ? typeof(Object) : a_type);
				if (asset == null)
				{
					// A missing asset that is neither a GameObject nor a component gets the object
					// AssetStore.Placeholder returns, renamed after the file, whereas Unity leaves
					// a reference that compares equal to null.
					if (!typeof(Component).IsAssignableFrom(a_type) && a_type != typeof(GameObject))
					{
						asset = AssetStore.Placeholder(a_type);
						if (asset != null)
						{
							asset.name = Path.GetFileNameWithoutExtension(path);
						}
						return asset;
					}
					Debug.LogWarning("Prefab " + a_file + ": missing asset " + path);
					return null;
				}
				go = asset as GameObject;
				if (go == null)
				{
					return a_type.IsInstanceOfType(asset) ? asset : null;
				}
			}
			if (go == null)
			{
				return null;
			}
			if (component != null)
			{
				return go.GetComponent(component);
			}
			if (a_type.IsInstanceOfType(go))
			{
				return go;
			}
			return typeof(Component).IsAssignableFrom(a_type) ? go.GetComponent(a_type) : null;
		}
	}
}
