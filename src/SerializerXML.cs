/*
 * Does the same work as the JSON serializer, but with an XmlDocument. Save creates an "Objects"
 * element, and each object becomes a "Class" element with a Name attribute and one child element
 * per saved field, named after the field. Arrays and lists have no wrapper: each item is a sibling
 * element carrying the field name, and loading regroups consecutive siblings that share that name.
 * LoadProperty takes the current node by ref and advances it past what it used, and this drives
 * the field loop in LoadObject.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Xml;
using Platform.Security;

/* class declarations *************************************************************************************************/

/// <summary>
/// Serializer that serializes and deserializes to/from XML.
/// </summary>
public class SerializerXML : Serializer
{
	/// <summary>
	/// Set by Save, LoadXML or ParseXML; Load reads it directly, so one of them must run first.
	/// </summary>
	private XmlDocument	m_XML = null;

	public SerializerXML()
	{}

	public override byte[] GetData()
	{
		string sXML = string.Empty;
		GetXML(ref sXML);
		return System.Text.Encoding.UTF8.GetBytes(sXML);
	}

	public override void SetData(byte[] a_Data)
	{
		if (SecureFile.IsEncrypted(a_Data))
		{
			a_Data = SecureFile.Decode(a_Data);
		}
		ParseXML(a_Data);
	}

	public override object Load(PropertyFlags a_nFlags)
	{
		// The indexer returns the document's first child element named "Objects".
		XmlNode pObjectsElement = m_XML["Objects"];
		if (pObjectsElement == null) { return null; }
		return LoadObject(pObjectsElement, a_nFlags);
	}

	public override void Save(object a_Object, PropertyFlags a_nFlags)
	{
		if (a_Object == null)
		{
			throw new Exception("null object");
		}
		if (m_XML == null)
		{
			m_XML = new XmlDocument();
		}
		else
		{
			// The document is reused, and RemoveAll clears it so there is only one "Objects" root.
			m_XML.RemoveAll();
		}
		// CreateNode with "element" makes an XmlElement with no namespace.
		XmlNode pObjectsElement = m_XML.CreateNode("element", "Objects", string.Empty);
		m_XML.AppendChild(pObjectsElement);			
		SaveObject(pObjectsElement, a_Object, a_nFlags);
	}

	public void LoadXML(string a_sFileName)
	{
		if (m_XML == null)
		{
			m_XML = new XmlDocument();
		}
		// A null XmlResolver stops external resources such as DTDs from being fetched during the
		// load.
		m_XML.XmlResolver = null;
		m_XML.Load(a_sFileName);
	}

	public void SaveXML(string a_sFileName)
	{
		m_XML.Save(a_sFileName);
	}
	public void ParseXML(string a_sXML)
	{
		if (m_XML == null)
		{
			m_XML = new XmlDocument();
		}
		m_XML.XmlResolver = null;
		m_XML.LoadXml(a_sXML);
	}

	public void ParseXML(byte[] a_XmlData)
	{
		ParseXML(System.Text.Encoding.UTF8.GetString(a_XmlData));
	}

	public void GetXML(ref string a_sXML)
	{
		if (m_XML == null)
		{
			return;
		}
		// InnerXml is unindented text; when there is no document, a_sXML keeps the value the
		// caller passed in.
		a_sXML = m_XML.InnerXml;
	}

	/* private methods ************************************************************************************************/

	private object LoadObject(XmlNode a_pElement, PropertyFlags a_nFlags)
	{
		if (a_pElement == null) { throw new Exception("Element node is null."); }

		// Layout is <Objects><Class Name="..."><field>...</field></Class></Objects>, and a nested
		// class field looks like <field><Class Name="...">...</Class></field>.
		XmlNode pClassNode = (XmlNode)a_pElement["Class"];
		if (pClassNode == null) { return null; }
		// The type name comes from the Name attribute that SaveObject writes.
		string sClassName = pClassNode.Attributes["Name"].Value;
				
		Type pType =   GetTypeFromName(sClassName);
		if (pType == null) { return null; }
		pType = ClassAlias.ResolveChild(pType);

		object pData = MakeObject(pType, m_pGameObject);
		if (pData == null) { return null; }

		InvokeObjectFunction(pData, "OnPreLoad");

		PropertyList pProperties = GetPropertyList(pType);
		// LoadProperty moves pPropertyNode itself, so the loop steps only for skipped fields. For
		// example, three sibling <a> elements for an array field are all used by one call, which
		// leaves the node at the next differently named sibling.
		XmlNode pPropertyNode = pClassNode.FirstChild;
		while (pPropertyNode != null)
		{
			bool bSuccess = false;

			Property pPropertyInfo = GetPropertyByName(pProperties, pPropertyNode.Name);
			if (pPropertyInfo != null && (pPropertyInfo.m_eFlags & a_nFlags) == a_nFlags)
			{
				FieldInfo pFieldInfo = pPropertyInfo.m_pField;
				// Exceptions from loading a field propagate unwrapped, without the class or field
				// name.
				pFieldInfo.SetValue(pData, LoadProperty(ref pPropertyNode, pFieldInfo.FieldType, a_nFlags));
				bSuccess = true;
			}

			if (!bSuccess)
			{
				pPropertyNode = pPropertyNode.NextSibling;
			}
		}

		InvokeObjectFunction(pData, "OnPostLoad");

		return pData;
	}

	private object LoadProperty(ref XmlNode a_PropertyNode, Type a_pType, PropertyFlags a_nFlags)
	{
		object pProperty = null;

		if (a_pType.IsArray)
		{
			// CountXmlNodes counts this node and the following siblings with the same name, and
			// each recursive call uses up one of them: <v>1</v><v>2</v><w/> gives 2.
			int nCount = CountXmlNodes(a_PropertyNode);
			pProperty = Array.CreateInstance(a_pType.GetElementType(), nCount);
			Array pArrayInstance = (Array)pProperty;
			for (int i = 0; i < nCount; i++)
			{
				pArrayInstance.SetValue(LoadProperty(ref a_PropertyNode, a_pType.GetElementType(), a_nFlags), i);
			}
		}
		else if (typeof(IList).IsAssignableFrom(a_pType))
		{
			pProperty = Activator.CreateInstance(a_pType);
			IList pList = (IList)pProperty;
			// Lists are counted the same way and filled with GetContainedType's item type.
			int nCount = CountXmlNodes(a_PropertyNode);
			System.Type containedType = GetContainedType(a_pType);
			for (int i = 0; i < nCount; i++)
			{
				pList.Add(LoadProperty(ref a_PropertyNode, containedType, a_nFlags));
			}
		}
		else if (a_pType == typeof(Transform))
		{
			if (m_pGameObject)
			{
				// The element text is the Transform name. The node advances even when there is no
				// game object or no match, so the field loop still progresses.
				string sTrim = a_PropertyNode.InnerText;
				Transform[] atTransforms = m_pGameObject.GetComponentsInChildren<Transform>(true);
				foreach (Transform pComponent in atTransforms)
				{
					if (pComponent.name == sTrim)
					{
						pProperty = pComponent;
						break;
					}
				}
			}
			a_PropertyNode = a_PropertyNode.NextSibling;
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
			// Empty or non-numeric text fails TryParse and leaves the asset null.
			string sInstanceID = a_PropertyNode.InnerText;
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
					pProperty = AssetFactory.Instance().LoadAssetByID(nInstanceID);
				}
			}
			a_PropertyNode = a_PropertyNode.NextSibling;
		}
		else if (CanCastToString(a_pType))
		{
			pProperty = CastPropertyToType(a_pType, a_PropertyNode.InnerText);
			a_PropertyNode = a_PropertyNode.NextSibling;
		}
		else if (a_pType.IsClass)
		{			
			// LoadObject reads the "Class" child of this field element.
			pProperty = LoadObject(a_PropertyNode, a_nFlags);
			a_PropertyNode = a_PropertyNode.NextSibling;
		}
		else
		{
			// The throw happens before the node advances, so the field loop stops here.
			throw new Exception("SerializerXML -- LoadProperty() - Unsupported type:" + a_pType.Name);
		}

		return pProperty;
	}

	private void SaveObject(XmlNode a_pParent, object a_pObject, PropertyFlags a_nFlags)
	{
		if (a_pObject != null)
		{
			InvokeObjectFunction(a_pObject, "OnPreSave");

			Type pType = a_pObject.GetType();
			pType = ClassAlias.ResolveParent(pType);
			// The Class node is built detached, filled with fields, and attached to a_pParent only
			// afterwards.
			XmlNode pClassNode = m_XML.CreateNode("element", "Class", string.Empty);

			// Write out type information.
			XmlAttribute pAttribute = m_XML.CreateAttribute("Name");
			pAttribute.Value = GetSerializedName(pType);
			pClassNode.Attributes.Append(pAttribute);

			PropertyList pProperties = GetPropertyList(pType);
			if (pProperties != null)
			{
				foreach (Property pPropertyInfo in pProperties.m_Properties)
				{
					if ((pPropertyInfo.m_eFlags & a_nFlags) == a_nFlags)
					{
						FieldInfo pFieldInfo = pPropertyInfo.m_pField;
						SaveProperty(pClassNode, pFieldInfo.Name, pFieldInfo.FieldType, pFieldInfo.GetValue(a_pObject), a_nFlags);
					}
				}
			}

			// OnPostSave runs only after the node is in the tree.
			a_pParent.AppendChild(pClassNode);

			InvokeObjectFunction(a_pObject, "OnPostSave");
		}
	}

	private void SaveProperty(XmlNode a_Parent, string a_sPropertyName, Type a_pType, object a_pData, PropertyFlags a_nFlags)
	{
		// There is no null check up front. Null arrays and null assets write nothing, but a null
		// class value reaching the last branch writes an empty field element, which loads back as
		// null because no "Class" child is found.
		if (a_pType.IsArray)
		{
			if (a_pData != null)
			{
				Array pArray = (Array)a_pData;
				foreach (object pElement in pArray)
				{
					if (pElement != null)
					{
						// Each item becomes a sibling element named after the field, and null
						// items are dropped, so the loaded array is shorter.
						SaveProperty(a_Parent, a_sPropertyName, GetElementSaveType(a_pType, pElement), pElement, a_nFlags);
					}
				}
			}
		}
		else if (a_pData is IList)
		{
			IList pList = (IList)a_pData;
			foreach (object pElement in pList)
			{
				if (pElement != null)
				{
					SaveProperty(a_Parent, a_sPropertyName, GetElementSaveType(a_pType, pElement), pElement, a_nFlags);
				}
			}
		}
		else if (a_pType == typeof(Transform))
		{
			if (a_pData != null)
			{
				Transform pTransform = (Transform)a_pData;
				SaveProperty(a_Parent, a_sPropertyName, pTransform.name.GetType(), pTransform.name, a_nFlags);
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
			UnityEngine.Object pObject = a_pData as UnityEngine.Object;
			if (pObject != null)
			{
				XmlNode pElement = m_XML.CreateNode("element", a_sPropertyName, string.Empty);
				// The ID is looked up by the asset's object name and written with TID_PREFIX,
				// which LoadProperty strips.
				pElement.InnerText = TID_PREFIX + AssetFactory.Instance().FindIDByObjectName(pObject.name, false);
				a_Parent.AppendChild(pElement);
			}
		}
		else if (CanCastToString(a_pType))
		{
			XmlNode pElement = m_XML.CreateNode("element", a_sPropertyName, string.Empty);
			pElement.InnerText = CastPropertyToString(a_pData);
			a_Parent.AppendChild(pElement);
		}
		else if (a_pType.IsClass)
		{
			XmlNode pElement = m_XML.CreateNode("element", a_sPropertyName, string.Empty);
			// SaveObject adds a Class child to the field element, and LoadObject looks for that
			// child on load.
			SaveObject(pElement, a_pData, a_nFlags);
			a_Parent.AppendChild(pElement);
		}
		else
		{
			throw new Exception("SerializerXML -- SaveProperty() - Unsupported type:" + a_pType.Name);
		}
	}

	private static int CountXmlNodes(XmlNode a_pNode)
	{
		// The count starts at 1 for a_pNode itself and stops at the first sibling with a different
		// name.
		int nCount = 1;
		XmlNode pSibling = a_pNode.NextSibling;
		while (pSibling != null)
		{
			if (pSibling.Name != a_pNode.Name) { break; }

			++nCount;

			pSibling = pSibling.NextSibling;
		}
		return nCount;
	}
}
