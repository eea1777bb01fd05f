/*
 * Turns an object graph into a flat list of text lines and back. SaveProperty writes one record
 * per value: a line with the record's own length (itself included), then a CacheType kind, then a
 * payload. Class, array and list records nest their members' records inside that length.
 * Instantiate reads the same layout through a CacheFeed cursor, using each length to stop reads at
 * the record's end and to skip lines it did not use. GetData and SetData wrap the lines as UTF-8
 * text led by the top-level type name.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Platform.Security;

#pragma warning disable 618		// 'type' is obsolete


/// <summary>
/// Functions for (De)serialization of objects using an array of strings.
/// </summary>
[Serializable]
public class SerializerArray : Serializer
{
	/// <summary>
	/// Implementation details.
	/// </summary>
	public enum CacheType
	{
		/// <summary>
		/// SaveProperty writes these numeric values as each record's second line; Instantiate also
		/// accepts the member names.
		/// </summary>
		Null=0,
		Class=201,
		String=203,
		Template=204,
		Transform=205,
		Array=206,
		List=207,
	}

	/// <summary>
	/// Version tag written as the first line of a serialized cache.
	/// </summary>
	public const string CURRENT_VERSION = "V1";

	/// <summary>
	/// Lines as produced by the static Save, beginning with the version line; m_pType is the
	/// top-level type they describe.
	/// </summary>
	string[] m_pDataArray;
	Type m_pType;


	/// <summary>
	/// Returns the serialized set as a byte array.
	/// </summary>
	public override byte[] GetData()
	{
		// Returns null until Save, SetData or SetDataArray has supplied both the type and the
		// lines.
		if (m_pType == null || m_pDataArray == null)
			return null;

		StringBuilder data = new StringBuilder();
		// The type name goes first so that SetData can recover the type; it is not part of the
		// array, which starts at the version line.
		data.Append(GetSerializedName(m_pType) + "\r\n");
		
		foreach (string line in m_pDataArray)
			data.Append(line + "\r\n");
		
		return System.Text.Encoding.UTF8.GetBytes(data.ToString());
	}
	
	/// <summary>
	/// Returns the serialized array.
	/// </summary>
	public string[] GetDataArray() { return m_pDataArray; }

	/// <summary>
	/// Load serialized data from a byte array.
	/// </summary>
	/// <param name="a_Data">Serialized data as byte array.</param>
	public override void SetData(byte[] a_Data)
	{
		// Data that SecureFile recognises as encrypted is decoded first; other bytes are read as
		// they are.
		if (SecureFile.IsEncrypted(a_Data))
			a_Data = SecureFile.Decode(a_Data);
		
		List<string> lineList = new List<string>();
		// Normalising CRLF before splitting keeps a stray '\r' off each line; GetData's trailing
		// line break leaves an empty last entry, which Instantiate never reaches because it reads
		// by record lengths.
		lineList.AddRange(System.Text.Encoding.UTF8.GetString(a_Data).Replace("\r\n", "\n").Split('\n'));
		
		Type type = GetTypeFromName(lineList[0]);
		if (type == null)
			throw new Exception("Type not found: " + lineList[0]);
		// Removing the type line leaves the array starting at the version line, as Save produces
		// it.
		lineList.RemoveAt(0);
		
		SetDataArray(lineList.ToArray(), type);
	}
	
	/// <summary>
	/// Sets the serialized array.
	/// </summary>
	public void SetDataArray(string[] a_pData, Type a_pType)
	{
		m_pDataArray = a_pData;
		m_pType = a_pType;
	}
	
	/// <summary>
	/// Serializes the class hierarchy into the array.
	/// </summary>
	public override void Save(object a_pObject, PropertyFlags a_nFlags)
	{
		m_pType = a_pObject.GetType();
		Save(a_pObject, ref m_pDataArray, a_nFlags);
	}
	
	/// <summary>
	/// Returns a live instantiation of the serialized class hierarchy.
	/// </summary>
	/// <returns>The class object.</returns>
	public override object Load(PropertyFlags a_nFlags)
	{
		return Instantiate(m_pGameObject, m_pType, m_pDataArray);
	}
	
	/// <summary>
	/// An empty cache list.
	/// </summary>
	public static readonly string[] EMPTY_CACHE_LIST = new string[0];

	
	/// <summary>
	/// Returns a live instantiation of the serialized class hierarchy.
	/// </summary>
	/// <param name="a_pListOwner">GameObject that may add the script; no components added if null.</param>
	/// <param name="a_pType">Type of the serialized object.</param>
	/// <param name="a_pCacheList">Serialized array of data.</param>
	/// <returns>Object instantiating the class.</returns>
	/// <exception cref="System.Exception">A chained exception will occur if the cache is missing data.</exception>
	public static object Instantiate(GameObject a_pListOwner, Type a_pType, string[] a_pCacheList)
	{
		// The feed is declared outside the try so the catch can report where reading stopped.
		CacheFeed feed = new CacheFeed();
		try
		{
			feed.Data = a_pCacheList;
			// While At is 0, Pop(0, 1) returns Data[0], the version line.
			string version = feed.Pop(0, 1);
			if (version != CURRENT_VERSION)
				throw new Exception("SerializedArray cache version " + version + " not recognized.");

			return Instantiate(a_pListOwner, a_pType, feed);
		}
		catch (Exception ex)
		{
			// Rewraps any failure with the cursor index and that line's text (null past the end),
			// keeping the original as the inner exception.
			throw new Exception(ex.Message + " thrown @ line " + feed.At + " = " + feed.Peek(), ex);
		}
	}

	static object Instantiate(GameObject go, Type type, CacheFeed feed)
	{
// !!!!!! DO NOT FORMAT THIS FILE !!!!!!  You'll waste your time and mine.

		int at = feed.At;
		// at marks the record's first line and count is its total line count. Count 1 is the lone
		// line written for a null element or null array, and 0 comes from a missing or unreadable
		// line, so both load as null.
		int count = feed.PopInt();
		if (count <= 1)
			return null;

		CacheType kind;
		int kindflag;
		// Pop returns an empty string once the cursor reaches at + count, so reads never spill
		// into the next record.
		string kindStr = feed.Pop(at, count);
		// The empty string from a too-short record fails both parses, and Enum.Parse throws on it.
		if (Int32.TryParse(kindStr, out kindflag))
			kind = (CacheType)kindflag;
		else
			kind = (CacheType)Enum.Parse(typeof(CacheType), kindStr);

		switch (kind)
		{
		case CacheType.Null:
			// A Null record has count 2 and kind 0; it is written for null class-valued fields.
			feed.SkipUnusedLines(at, count);
			return null;

		case CacheType.String:
		{
			// The single payload line is converted to the requested type.
			object prop = CastPropertyToType(type, feed.Pop(at, count));
			feed.SkipUnusedLines(at, count);
			return prop;
		}

		case CacheType.Class:
		{
			// Get or create class layout.
			ClassInfo info = ClassInfo.FindOrCreate(feed.Pop(at, count));

			object instance = null;
			// For an unknown class name the whole record is skipped, nested field records
			// included, so reading resumes at the next sibling record.
			if (info.ClassType == null)
			{
				feed.SkipUnusedLines(at, count);

				// Cache has class of unknown type.
				return null;
			}
			if (info.IsMonoBehaviour)
			{
				if (go == null)
					throw new Exception("No GameObject to add new MonoBehaviour!");

				// A component of that type already on the owner or its children is reused before a
				// new one is added.
				instance = go.GetComponentInChildren(info.ClassType);
				if (instance == null)
					instance = go.AddComponent(info.ClassType);
			}
			else if (info.IsScriptableObject)
				instance = ScriptableObject.CreateInstance(info.ClassType);
			else
				instance = Activator.CreateInstance(info.ClassType);
			
			bool isNotPrimitive = !info.ClassType.IsPrimitive;
			if (isNotPrimitive)
				InvokeObjectFunction(instance, "OnPreLoad");
			
			// Load its properties from the (rest of the) cache list
			string propCount = feed.Pop(at, count);
			int prop;
			if (!Int32.TryParse(propCount, out prop))
				throw new Exception("Unexpected " + kind + " count value " + propCount);

			// Each pass reads a field name, then recursively reads that field's value record; the
			// value is stored only when the name matches a field of the current layout.
			for (int i=0; i<prop; i++)
			{
				Property p = GetPropertyByName(info.Properties, feed.Pop(at, count));
				if (p != null)
					p.m_pField.SetValue(instance,
						Instantiate(go, p.m_pField.FieldType, feed));
			}
			if (isNotPrimitive)
				InvokeObjectFunction(instance, "OnPostLoad");
			
			feed.SkipUnusedLines(at, count);
			return instance;
		}

		case CacheType.Template:
		{
			string tidStr = feed.Pop(at, count);
			// The prefix is optional. An id of 0, or text that does not parse, loads as null.
			if (tidStr.StartsWith(TID_PREFIX))
				tidStr = tidStr.Remove(0, TID_PREFIX.Length);
			object addObject = null;
			
			int tid;
			if (Int32.TryParse(tidStr, out tid))
			{
				if (tid != 0)
					addObject = AssetFactory.Instance().LoadAssetByID(tid);
			}
			feed.SkipUnusedLines(at, count);
			return addObject;
		}
			
		case CacheType.Array:
		{
			int length = 0;
			string arrayLength = feed.Pop(at, count);
			if (!Int32.TryParse(arrayLength, out length))
				throw new Exception("Unexpected " + kind + " count value " + arrayLength);
			// The length line is followed by one element record per slot, each read as the type
			// GetContainedType reports.
			Type elementType = GetContainedType(type);
			IList list = Array.CreateInstance(elementType, length);
			for (int i=0; i<length; ++i)
			{
				list[i] = Instantiate(go, elementType, feed);
			}
			feed.SkipUnusedLines(at, count);
			return list;
		}
			
		case CacheType.List:
		{
			int length = 0;
			string listLength = feed.Pop(at, count);
			if (!Int32.TryParse(listLength, out length))
				throw new Exception("Unexpected " + kind + " count value " + listLength);
			// A list record can fill an array-typed field; otherwise the target type must
			// implement IList and have a parameterless constructor.
			if (type.IsArray)
			{
				Type elementType = GetContainedType(type);
				IList list = Array.CreateInstance(elementType, length);
				for (int i=0; i<length; ++i)
				{
					list[i] = Instantiate(go, elementType, feed);
				}
				feed.SkipUnusedLines(at, count);
				return list;
			}
			else
			{
				IList list = (IList)Activator.CreateInstance(type);
				Type elementType = GetContainedType(type);
				for (int i=0; i<length; ++i)
				{
					list.Add(Instantiate(go, elementType, feed));
				}
				feed.SkipUnusedLines(at, count);
				return list;
			}
		}

		case CacheType.Transform:
		{
			// Transform properties are not contained by the object,
			// so we must create a Transform subobject.

			Transform[] kids = go.GetComponentsInChildren<Transform>(true);
			string name = feed.Pop(at, count);
			Transform addTransform = null;
			foreach (Transform subkid in kids)
				if (subkid.name == name)
				{
					addTransform = subkid;
					break;
				}

			feed.SkipUnusedLines(at, count);
			return addTransform;
		}

		}

		// Reached for numeric kinds outside the enum, such as 202.
		throw new Exception("SerializedArray CacheType of " + ((int)kind) + " " + kind + " not recognized.");
	}






	public static void Save(object a_pObject, ref string[] a_pCacheList, PropertyFlags a_nFlags)
	{
		// With a null object, a_pCacheList keeps whatever it held before.
		if (a_pObject == null)
			return;

		List<string> cacheList = new List<string>();
		cacheList.Add(CURRENT_VERSION);
		SaveProperty(a_pObject, cacheList, a_pObject.GetType(), a_nFlags);
		a_pCacheList = cacheList.ToArray();
	}

	static bool SaveProperty(object data, List<string> cacheList, Type type, PropertyFlags flags)
	{
			// The "??" placeholder is replaced in the finally block, so every path, including
			// early false returns and exceptions, leaves a length there.
			int countMark = cacheList.Count;
			cacheList.Add("??");
			try
			{
			// Order matters: arrays also implement IList, so they are tested first, and the
			// Transform and asset checks run before the string check.
			if (type.IsArray)
			{
				// A false return leaves a one-line record; the class loop removes it together with
				// the field name.
				if (data == null)
					return false;
				cacheList.Add(((int)CacheType.Array).ToString());
				Array array = (Array)data;
				cacheList.Add(array.Length.ToString());
				foreach (object element in array)
					if (element != null)
						SaveProperty(element, cacheList, GetElementSaveType(type, element), flags);
					else
						cacheList.Add("1");
				return true;
			}
			if (data is IList)
			{
				cacheList.Add(((int)CacheType.List).ToString());
				IList list = (IList)data;
				cacheList.Add(list.Count.ToString());
				foreach (object element in list)
					if (element != null)
						SaveProperty(element, cacheList, GetElementSaveType(type, element), flags);
					else
						cacheList.Add("1");
				return true;
			}
			if (type == typeof(Transform))
			{
				if (data == null)
					return false;
				Transform tform = (Transform)data;

				cacheList.Add(((int)CacheType.Transform).ToString());
				cacheList.Add(tform.name);
				return true;
			}
			// The field type must match exactly, so a Texture2D-typed field does not take this
			// branch. A null asset is written as "0", which loads back as null.
			if (type == typeof(GameObject)
				|| type == typeof(AudioClip)
				|| type == typeof(AnimationClip)
				|| type == typeof(Font)
				|| type == typeof(Material)
				|| type == typeof(Mesh)
				|| type == typeof(ScriptableObject)
				|| type == typeof(Shader)
				|| type == typeof(TerrainData)
				|| type == typeof(TextAsset)
				|| type == typeof(Texture))
			{
				cacheList.Add(((int)CacheType.Template).ToString());
				UnityEngine.Object addObject = data as UnityEngine.Object;
				string tid = "0";
				if (addObject != null)
					tid = TID_PREFIX + AssetFactory.Instance().FindIDByObjectName(addObject.name, true);
				cacheList.Add(tid);
				return true;
			}

			if (CanCastToString(type))
			{
				cacheList.Add(((int)CacheType.String).ToString());
				cacheList.Add(CastPropertyToString(data));
				return true;
			}


			// Value types that cannot be cast to a string, such as plain structs, are rejected
			// here.
			if (type.IsClass == false)
				throw new Exception("SerializerXML -- SaveProperty() - Unsupported type:" + type.Name);

			if (data == null)
			{
				cacheList.Add(((int)CacheType.Null).ToString());
				return true;
			}


			// ClassAlias.ResolveParent chooses the type whose name and fields are written;
			// FindOrCreate maps it back with ResolveChild when loading.
			Type useType = ClassAlias.ResolveParent(data.GetType());

			// Object-type properties define a class/struct.
			PropertyList properties = GetPropertyList(useType);
			
// Write class name.
			cacheList.Add(((int)CacheType.Class).ToString());
			cacheList.Add(GetSerializedName(useType));

// Notify class that it is being saved.
			InvokeObjectFunction(data, "OnPreSave");

// Count its properties and write that out to the list.
			int propertyCountMark = cacheList.Count;
			cacheList.Add("??");
			int propertyCount = 0;
			if (properties != null)
				for (int i=0; i<properties.m_Properties.Length; i++)
				{
					// A field is saved only if its flags contain every bit of flags, so flags of 0
					// saves every listed field.
					if ((properties.m_Properties[i].m_eFlags & flags) != flags)
						continue;

					Property prop = properties.m_Properties[i];
					FieldInfo pf = prop.m_pField;

					// On failure the name line and the failed record are removed, keeping
					// propertyCount equal to the name/record pairs actually written.
					int nameMark = cacheList.Count;
					cacheList.Add(pf.Name);

					bool success = SaveProperty(pf.GetValue(data), cacheList, pf.FieldType, flags);
					if (success)
						propertyCount++;
					else if (nameMark < cacheList.Count)
						cacheList.RemoveRange(nameMark, cacheList.Count - nameMark);
				}
			cacheList[propertyCountMark] = propertyCount.ToString();

// Notify class that it has been saved.
			InvokeObjectFunction(data, "OnPostSave");

			return true;
		}
		finally
		{
			// Length is counted from countMark itself. A class with one string field gives count,
			// 201, name, 1, field name, 3, 203, value, which is 8 lines.
			cacheList[countMark] = (cacheList.Count - countMark).ToString();
		}
	}


	/// <summary>
	/// Structure to assist in maintaining bookkeeping for class info, reducing function calls for every class instantiation.
	/// </summary>
	public class ClassInfo
	{
		/// <summary>
		/// If false, this is an erroneous or wayward class name.
		/// </summary>
		public bool IsValid;
		/// <summary>
		/// Class type to instantiate.
		/// </summary>
		public Type ClassType;
		/// <summary>
		/// Is the class a MonoBehaviour (single component attached to a GameObject).
		/// </summary>
		public bool IsMonoBehaviour;
		/// <summary>
		/// Is the class a ScriptableObject (different instantiation style).
		/// </summary>
		public bool IsScriptableObject;
		/// <summary>
		/// List of serialized data properties.
		/// </summary>
		public PropertyList Properties;
		
		/// <summary>
		/// Shared by every load in the process. Names whose type is not found are never stored, so
		/// they are resolved again on each lookup.
		/// </summary>
		static readonly Dictionary<string, ClassInfo> sm_classLayouts = new Dictionary<string, ClassInfo>();

		/// <summary>
		/// Finds an existing ClassInfo, or creates a new instance.
		/// </summary>
		public static ClassInfo FindOrCreate(string a_sClassName)
		{
			ClassInfo completedInfo;
			if (sm_classLayouts.TryGetValue(a_sClassName, out completedInfo))
				return completedInfo;

			completedInfo = new ClassInfo();
			completedInfo.ClassType = GetTypeFromName(a_sClassName);
			if (completedInfo.ClassType == null)
				return completedInfo;

			// ResolveChild() is evil and dangerous, and exists here only because children wrote their data to the cache,
			// but are instantiated as parent instances of the wrong class.
			completedInfo.ClassType = ClassAlias.ResolveChild(completedInfo.ClassType);
			completedInfo.Properties = GetPropertyList(completedInfo.ClassType);

			// A class is marked as either a MonoBehaviour or a ScriptableObject, never both, which
			// chooses how Instantiate creates it.
			if (completedInfo.ClassType.IsSubclassOf(typeof(MonoBehaviour)))
				completedInfo.IsMonoBehaviour = true;
			else if (completedInfo.ClassType.IsSubclassOf(typeof(ScriptableObject)))
				completedInfo.IsScriptableObject = true;

			completedInfo.IsValid = true;

			sm_classLayouts[a_sClassName] = completedInfo;
			return completedInfo;
		}
	}

	/// <summary>
	/// Helper class to handle 'popping' the serializable string array.
	/// Advances an offset and provides an interface for straight-ahead 'popping'.
	/// </summary>
	public class CacheFeed
	{
		/// <summary>
		/// The serialized array of data to be converted into usable live objects.
		/// </summary>
		public string[] Data;
		/// <summary>
		/// Offset from start of the array for 'Pop'ping.
		/// </summary>
		public int At;

		/// <summary>
		/// True once the cursor has passed the last line.
		/// </summary>
		public bool IsEndOfFeed { get { return Data.Length <= At; } }

		public string Peek(int ahead = 0)
		{
			// Looks ahead without moving the cursor and returns null past the end; Instantiate
			// uses it for error text.
			int at = At + ahead;
			if (at >= Data.Length)
				return null;

			return Data[at];
		}

		public string Pop(int start, int length)
		{
			// start and length bound the current record; at its end this returns an empty string
			// and leaves the cursor where it is.
			if (At >= start + length)
				return string.Empty;

			return Data[At++];
		}

		public int PopInt()
		{
			// Returns 0 past the end; an unparsable line also yields 0 but still advances the
			// cursor.
			if (At >= Data.Length)
				return 0;
			int ret;
			Int32.TryParse(Data[At++], out ret);
			return ret;
		}
		
		public void SkipUnusedLines(int start, int length)
		{
			// The cursor only moves forward, to the first line after the record.
			if (At < start + length)
				At = start + length;
		}
	}

#pragma warning restore 618		// 'type' is obsolete
}
