/*
 * Converts an object graph to and from a JSON tree held in m_JSON, using the base Serializer's
 * reflection helpers for property lists, type names and object construction. Save builds a root
 * whose "Objects" property receives the top object, and SaveObject and SaveProperty then recurse,
 * writing a "_Type" name before the fields whose flags contain every requested flag. Load reverses
 * this through LoadObject and LoadProperty. Unity assets are stored as TID_PREFIX plus an
 * AssetFactory ID, and Transforms by name, resolved among m_pGameObject's children. Load, GetData
 * and SaveJSON all work on the tree left by the last Save, SetData, ParseJSON or LoadJSON call.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Security;

public class SerializerJSON : Serializer
{
	/// <summary>
	/// Null until Save or one of the parse and load methods sets it; while null, Load returns null
	/// and GetJSON yields an empty string.
	/// </summary>
	private JObject m_JSON = null;

	public SerializerJSON()
	{}

	public override byte[] GetData()
	{
		string sJSON = string.Empty;
		// GetJSON gives an empty string when there is no tree, so GetData then returns an empty
		// array.
		GetJSON(ref sJSON);
		return System.Text.Encoding.UTF8.GetBytes(sJSON);
	}

	public override void SetData(byte[] a_Data)
	{
		// Encrypted input is decoded first, and plain JSON bytes pass straight to the UTF-8 parse.
		if (SecureFile.IsEncrypted(a_Data))
		{
			a_Data = SecureFile.Decode(a_Data);
		}
		ParseJSON(a_Data);
	}

	public override object Load(PropertyFlags a_nFlags)
	{
		if (m_JSON == null)
		{
			return null;
		}
		// The top object sits under "Objects", the property that Save adds to the root.
		JToken objectNode = m_JSON["Objects"];
		if (objectNode == null)
		{
			return null;
		} return LoadObject(objectNode, a_nFlags);
	}

	public override void Save(object a_Object, PropertyFlags a_nFlags)
	{
		// SaveObject writes nothing for null, so without this check the root would hold an empty
		// "Objects" object.
		if (a_Object == null) { throw new Exception("null object");	}
		// Each Save replaces the previous tree instead of adding to it.
		m_JSON = new JObject();
		JObject pObjectsObject = new JObject();
		m_JSON.Add(new JProperty("Objects", pObjectsObject));
		// SaveObject fills pObjectsObject in place, giving {"Objects":{"_Type":...,fields...}}.
		SaveObject(pObjectsObject, a_Object, a_nFlags);
	}

	public void LoadJSON(string a_sFileName)
	{
		StreamReader pStreamReader = new StreamReader(a_sFileName);
		JsonTextReader pJsonTextReader = new JsonTextReader(pStreamReader);
		// The whole file is read into a new tree, and its top-level token must be a JSON object.
		m_JSON = JObject.Load(pJsonTextReader);
		pJsonTextReader.Close();
		pStreamReader.Close();
	}

	public void SaveJSON(string a_sFileName)
	{
		StreamWriter pStreamWriter = new StreamWriter(a_sFileName);
		JsonTextWriter pJsonTextWriter = new JsonTextWriter(pStreamWriter);
		// A default JsonTextWriter writes without indentation, while GetJSON's ToString output is
		// indented.
		m_JSON.WriteTo(pJsonTextWriter);
		pJsonTextWriter.Close();
		pStreamWriter.Close();
	}

	public void ParseJSON(string a_sJSON)
	{
		// Parse throws if the text is not a JSON object, and m_JSON then keeps its previous value.
		m_JSON = JObject.Parse(a_sJSON);
	}

	public void ParseJSON(byte[] a_sJSON)
	{
		ParseJSON(System.Text.Encoding.UTF8.GetString(a_sJSON));
	}

	public void GetJSON(ref string a_sJSON)
	{
		if (m_JSON != null)	{ a_sJSON = m_JSON.ToString();	}
		else				{ a_sJSON = string.Empty; }
	}

	/* static methods *************************************************************************************************/

	public static object LoadJObject(JObject a_Object, PropertyFlags a_nFlags = PropertyFlags.PF_SAVE)
	{
		SerializerJSON serializer = new SerializerJSON();
		// The given tree is used as it stands, so it must have the "Objects" root that Save
		// produces.
		serializer.m_JSON = a_Object;
		return serializer.Load(a_nFlags);
	}

	public static JObject SaveJObject(object a_Object, PropertyFlags a_nFlags = PropertyFlags.PF_SAVE)
	{
		SerializerJSON serializer = new SerializerJSON();
		serializer.Save(a_Object, a_nFlags);
		// Returns the tree built by Save, which throws when a_Object is null.
		return serializer.m_JSON;
	}

	/* private methods ************************************************************************************************/

	private object LoadObject(JToken a_pObject, PropertyFlags a_nFlags)
	{
		// A null node throws, but a missing or empty "_Type" or an unknown type name makes the
		// object load as null.
		if (a_pObject == null) { throw new Exception("Element node is null."); }

		string sClassName = a_pObject.Value<string>("_Type");
		if (string.IsNullOrEmpty(sClassName)) { return null; }
		
		Type pType = GetTypeFromName(sClassName);
		if (pType == null) { return null; }
		// ResolveChild maps the saved type to the one actually constructed; it is the counterpart
		// of ResolveParent in SaveObject.
		pType = ClassAlias.ResolveChild(pType);

		object pObject = MakeObject(pType, m_pGameObject);
		if (pObject == null) { return null; }

		// OnPreLoad runs before any field is set and OnPostLoad after all of them, so the hooks
		// see the object empty and then filled.
		InvokeObjectFunction(pObject, "OnPreLoad");

		PropertyList pProperties = GetPropertyList(pType);
		foreach(JProperty pProperty in a_pObject.Children<JProperty>())
		{
			string sPropertyName = pProperty.Name;
			// "_Type" is the type marker, not a field. Names not in the property list are skipped
			// silently, so stale fields in older data do not break loading.
			if (string.IsNullOrEmpty(sPropertyName) || sPropertyName == "_Type") { continue; }
			
			Property pPropertyInfo = GetPropertyByName(pProperties, sPropertyName);
			// Every bit of a_nFlags must be set on the property: a property flagged PF_SAVE plus
			// other bits loads under PF_SAVE, while one lacking PF_SAVE is skipped.
			if (pPropertyInfo != null && (pPropertyInfo.m_eFlags & a_nFlags) == a_nFlags)
			{
				// The rethrown message carries the class, the field and the original exception
				// text.
				try { pPropertyInfo.m_pField.SetValue(pObject, LoadProperty(pProperty.Value, pPropertyInfo.m_pField.FieldType, a_nFlags));	}
				catch (Exception e)	{ throw new Exception(string.Format("Error loading field {0}::{1}: {2}", sClassName, sPropertyName, e.ToString()));	}
			}
		}

		InvokeObjectFunction(pObject, "OnPostLoad");

		return pObject;
	}

	private object LoadProperty(JToken a_PropertyNode, Type a_pType, PropertyFlags a_nFlags)
	{
		object pData = null;

		// Branches are tried in a fixed order: arrays, lists, Transform, the listed asset types,
		// string-castable types, then other classes. The asset test is exact type equality, so
		// only fields declared as one of those types take it.
		if (a_pType.IsArray)
		{
			JArray pArray = a_PropertyNode as JArray;
			if (pArray == null) { throw new Exception("SerializerJSON -- Expected ArrayList type for type:" + a_pType.Name); }
			// The array is sized to the JSON element count, and each element is loaded recursively
			// with the element type.
			pData = Array.CreateInstance(a_pType.GetElementType(), pArray.Count());
			Array pArrayInstance = (Array)pData;
			for (int i = 0; i < pArray.Count(); i++)
			{
				pArrayInstance.SetValue(LoadProperty(pArray[i], a_pType.GetElementType(), a_nFlags), i);
			}
		}
		else if (typeof(IList).IsAssignableFrom(a_pType))
		{
			// The list needs a parameterless constructor, and GetContainedType supplies the type
			// used for each item.
			pData = Activator.CreateInstance(a_pType);
			IList pList = (IList)pData;
			JArray pArray = a_PropertyNode as JArray;
			if (pArray != null)
			{	
				System.Type containedType = GetContainedType(a_pType);
				for (int i = 0; i < pArray.Count(); i++)
				{
					pList.Add(LoadProperty(pArray[i], containedType, a_nFlags));
				}
			}
			else { throw new Exception("SerializerJSON -- Expected ArrayList type for type:" + a_pType.Name); }
		}
		else if (a_pType == typeof(Transform))
		{
			// With no live m_pGameObject the field stays null. The search includes inactive
			// children, the first name match wins, and no match also leaves null.
			if (m_pGameObject)
			{
				JValue pValueNode = a_PropertyNode as JValue;
				if (pValueNode != null)
				{
					string sTrim = pValueNode.Value<string>();
					Transform[] atTransforms = m_pGameObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform pComponent in atTransforms)
					{
						if (pComponent.name == sTrim)
						{
							pData = pComponent;
							break;
						}
					}
				}
				else { throw new Exception("SerializerJSON -- Expected Value type for type:" + a_pType.Name); }
			}
		}
		// Default case to Unity type assets
		else if (a_pType == typeof(GameObject)				||
				 a_pType == typeof(AudioClip)				||
				 a_pType == typeof(AnimationClip)			||
				 a_pType == typeof(Font)					||
				 a_pType == typeof(Material)				||
				 a_pType == typeof(Mesh)					||
				 a_pType == typeof(ScriptableObject)		||
				 a_pType == typeof(Shader)					||
				 a_pType == typeof(TerrainData)				||
				 a_pType == typeof(TextAsset)				||
				 a_pType == typeof(Texture))
		{
			JValue pValueNode = a_PropertyNode as JValue;
			// A non-value node counts as "0", the null ID. For example, TID_PREFIX followed by 42
			// is stripped to 42 and loaded by ID, while text that does not parse as an int also
			// leaves null.
			string sInstanceID = pValueNode == null ? "0" : pValueNode.Value<string>();
			if (sInstanceID.StartsWith(TID_PREFIX))
			{
				sInstanceID = sInstanceID.Remove(0, TID_PREFIX.Length);
			}
			int nInstanceID;
			if (int.TryParse(sInstanceID, out nInstanceID))
			{
				// Null IDs are 0.
				if (nInstanceID != 0)
				{
					pData = AssetFactory.Instance().LoadAssetByID(nInstanceID);
				}
			}
		}
		else if (CanCastToString(a_pType))
		{
			JValue pValueNode = a_PropertyNode as JValue;
			if (pValueNode == null) { throw new Exception("SerializerJSON -- Expected Value type for type:" + a_pType.Name); }
			// The value is read as text, whatever its JSON type, and CastPropertyToType converts
			// it.
			pData = CastPropertyToType(a_pType, pValueNode.Value<string>());
		}
		else if (a_pType.IsClass)
		{			
			// A nested class is a JSON object carrying its own "_Type", which LoadObject reads.
			pData = LoadObject(a_PropertyNode, a_nFlags);
		}
		else
		{
			// Value types that are neither arrays nor string-castable end here.
			throw new Exception("SerializerJSON -- LoadProperty() - Unsupported type:" + a_pType.Name);
		}

		return pData;
	}

	private void SaveObject(JObject a_pParent, object a_pObject, PropertyFlags a_nFlags)
	{
		// A null object adds nothing to a_pParent.
		if (a_pObject != null)
		{
			InvokeObjectFunction(a_pObject, "OnPreSave");

			Type pType = a_pObject.GetType();
			// ResolveParent picks the type whose name is written; LoadObject maps it back with
			// ResolveChild.
			pType = ClassAlias.ResolveParent(pType);
			// "_Type" is added before the fields, so it precedes them in the output.
			a_pParent.Add(new JProperty("_Type", GetSerializedName(pType)));
			
			PropertyList pProperties = GetPropertyList(pType);
			// Without a property list only "_Type" is written.
			if (pProperties != null)
			{
				foreach(Property pPropertyInfo in pProperties.m_Properties)
				{
					if ((pPropertyInfo.m_eFlags & a_nFlags) == a_nFlags)
					{
						FieldInfo pFieldInfo = pPropertyInfo.m_pField;
						SaveProperty(a_pParent, pFieldInfo.Name, pFieldInfo.FieldType, pFieldInfo.GetValue(a_pObject), a_nFlags);
					}
				}
			}

			InvokeObjectFunction(a_pObject, "OnPostSave");
		}
	}
		
	private void SaveProperty(JToken a_Parent, string a_sPropertyName, Type a_pType, object a_pData, PropertyFlags a_nFlags)
	{
		// Null values write no property, so on load the field keeps whatever value it had after
		// construction.
		if (a_pData == null) { return; }

		if (a_pType.IsArray)
		{
			Array pArray = a_pData as Array;
			// Empty arrays are omitted like nulls, and null elements are dropped: [a,null,b] saves
			// two entries and loads back with length 2.
			if (pArray != null && pArray.Length > 0)
			{
				JArray pNode = new JArray();
				if (a_Parent is JContainer)
				{
					JContainer pContainer = a_Parent as JContainer;
					pContainer.Add(new JProperty(a_sPropertyName, pNode));
				}
				else { throw new Exception("SerializerJSON - Unsupported parent object type."); }
				foreach (object pElement in pArray)
				{
					if (pElement != null)
					{
						// GetElementSaveType picks the type for each element from the declared
						// type and the element itself.
						SaveProperty(pNode, a_sPropertyName, GetElementSaveType(a_pType, pElement), pElement, a_nFlags);
					}
				}
			}
		}
		else if (a_pData is IList )
		{
			IList pList = (IList)a_pData;
			if (pList.Count > 0)
			{
				JArray pNode = new JArray();
				if (a_Parent is JContainer)
				{
					JContainer pContainer = a_Parent as JContainer;
					pContainer.Add(new JProperty(a_sPropertyName, pNode));
				}
				else { throw new Exception("SerializerJSON - Unsupported parent object type."); }
				foreach (object pElement in pList)
				{
					if (pElement != null)
					{
						SaveProperty(pNode, a_sPropertyName, GetElementSaveType(a_pType, pElement), pElement, a_nFlags);
					}
				}
			}
		}
		else if (a_pType == typeof(Transform))
		{
			if (a_pData != null)
			{
				Transform pTransform = (Transform)a_pData;
				// The Transform's name is saved through the string path, and LoadProperty looks it
				// up by that name.
				SaveProperty(a_Parent, a_sPropertyName, pTransform.name.GetType(), pTransform.name, a_nFlags);
			}
		}
		// Default case to Unity type assets
		else if (a_pType == typeof(GameObject)				||
				 a_pType == typeof(AudioClip)				||
				 a_pType == typeof(AnimationClip)			||
				 a_pType == typeof(Font)					||
				 a_pType == typeof(Material) 				||
				 a_pType == typeof(Mesh)					||
				 a_pType == typeof(ScriptableObject)		||
				 a_pType == typeof(Shader)					||
				 a_pType == typeof(TerrainData)				||
				 a_pType == typeof(TextAsset)				||
				 a_pType == typeof(Texture))
		{
			UnityEngine.Object pObject = a_pData as UnityEngine.Object;
			if (pObject != null)
			{
				// JArray must be tested before JContainer because a JArray is a JContainer: array
				// items are bare values, while object members are named properties.
				if (a_Parent is JArray)
				{
					JArray pArrayContainer = a_Parent as JArray;
					// The ID is looked up by the asset's object name and written with TID_PREFIX,
					// the form LoadProperty strips.
					pArrayContainer.Add(new JValue(TID_PREFIX + AssetFactory.Instance().FindIDByObjectName(pObject.name, false)));
				}
				else if (a_Parent is JContainer)
				{
					JContainer pContainer = a_Parent as JContainer;
					pContainer.Add(new JProperty(a_sPropertyName, TID_PREFIX + AssetFactory.Instance().FindIDByObjectName(pObject.name, false)));
				}
				else { throw new Exception("SerializerJSON - Unsupported parent object type."); }
			}
		}
		else if (CanCastToString(a_pType))
		{
			if (a_Parent is JArray)
			{
				JArray pArrayContainer = a_Parent as JArray;
				pArrayContainer.Add(new JValue(CastPropertyToString(a_pData)));
			}
			else if (a_Parent is JContainer)
			{
				JContainer pContainer = a_Parent as JContainer;
				pContainer.Add(new JProperty(a_sPropertyName, CastPropertyToString(a_pData)));
			}
			else { throw new Exception("SerializerJSON - Unsupported parent object type."); }
		}
		else if (a_pType.IsClass)
		{
			// The node is attached to its parent first, then SaveObject fills it in place.
			JObject pNode = new JObject();
			if (a_Parent is JArray)
			{
				JArray pArrayContainer = a_Parent as JArray;
				pArrayContainer.Add(pNode);
			}
			else if (a_Parent is JContainer)
			{
				JContainer pContainer = a_Parent as JContainer;
				pContainer.Add(new JProperty(a_sPropertyName, pNode));
			}
			else { throw new Exception("SerializerJSON - Unsupported parent object type."); }
			SaveObject(pNode, a_pData, a_nFlags);
		}
		else
		{
			// Value types that match no branch end here.
			throw new Exception("SerializerJSON -- SaveProperty() - Unsupported type:" + a_pType.Name);
		}
	}
}
