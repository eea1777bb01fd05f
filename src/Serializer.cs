/*
 * Gives the concrete serializers a shared reflection layer over the data they write.
 * GetPropertyList decides which fields of a type take part and caches them with a name-hash ID.
 * The type helpers map types to and from names and hash IDs through static indexes filled on first
 * use. MakeObject and InvokeObjectFunction create load targets and call their hooks. The cast
 * helpers turn simple values into invariant-culture strings and back. All static caches are shared
 * across threads and guarded by locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the serializers (array, binary, JSON, XML): reflection over the flagged fields of a class,
/// type names and IDs, string casts of simple values, and the OnPreLoad/OnPostLoad/OnPreSave/OnPostSave calls.
/// </summary>
/// <remarks>
/// A field takes part when it carries [PropertyFlags(..)] itself, or when it is public or [SerializeField]
/// and the nearest class of its declaring chain carries [PropertyFlags(..)], whose flags it then takes.
/// </remarks>
public abstract class Serializer
{
	/// <summary>
	/// Prefix of asset references written as template IDs ("TID:12345").
	/// </summary>
	public const string TID_PREFIX = "TID:";

	protected GameObject m_pGameObject = null;

	public abstract byte[] GetData();
	public abstract void SetData(byte[] a_Data);
	public abstract void Save(object a_pObject, PropertyFlags a_nFlags);
	public abstract object Load(PropertyFlags a_nFlags);

	/// <summary>
	/// Game object that receives MonoBehaviour instances and resolves Transform names while loading.
	/// </summary>
	public void SetGameObject(GameObject a_pGameObject)
	{
		m_pGameObject = a_pGameObject;
	}

	/* nested types ***************************************************************************************************/

	public class Property
	{
		public FieldInfo		m_pField;
		public PropertyFlags	m_eFlags;
		/// <summary>
		/// Hash of the field name, so the same name gives the same ID in every run, and renaming a
		/// field changes it.
		/// </summary>
		public uint				m_nID;
	}

	public class PropertyList
	{
		public Type				m_pType;
		public Property[]		m_Properties;
	}

	/* property lists *************************************************************************************************/

	private static readonly Dictionary<Type, PropertyList> sm_propertyLists = new Dictionary<Type, PropertyList>();
	/// <summary>
	/// Both type indexes are filled by IndexTypes on first use. sm_typesIndexed is read and written
	/// only under the sm_typesByName lock. GetTypeID adds any type it is asked about to the ID map.
	/// </summary>
	private static readonly Dictionary<uint, Type> sm_typesByID = new Dictionary<uint, Type>();
	private static readonly Dictionary<string, Type> sm_typesByName = new Dictionary<string, Type>();
	private static bool sm_typesIndexed = false;

	public static PropertyList GetPropertyList(Type a_pType)
	{
		if (a_pType == null) { return null; }
		// The whole build runs under the lock, so two threads asking for the same type get the
		// same cached PropertyList, whose array all callers share.
		lock (sm_propertyLists)
		{
			PropertyList pList;
			if (sm_propertyLists.TryGetValue(a_pType, out pList)) { return pList; }

			List<Property> aProperties = new List<Property>();
			List<Type> aChain = new List<Type>();
			// The walk stops at object and the Unity base classes, so their fields never take
			// part. Inserting at 0 puts the base first: C : B : MonoBehaviour gives [B, C], so
			// base-class fields come before derived ones.
			for (Type t = a_pType; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(UnityEngine.Object) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				aChain.Insert(0, t);
			}
			foreach (Type t in aChain)
			{
				PropertyFlags? eClassFlags = null;
				// A class's default flags come from the nearest type carrying the attribute,
				// starting with the class itself and continuing past the stop types above.
				for (Type c = t; c != null && eClassFlags == null; c = c.BaseType)
				{
					eClassFlags = ReadFlags(c.GetCustomAttributesData());
				}
				foreach (FieldInfo pField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Readonly and [NonSerialized] fields are always skipped. A field's own
					// attribute wins over the class flags, and a private field without its own
					// attribute needs [SerializeField] to inherit them.
					if (pField.IsInitOnly || pField.IsDefined(typeof(NonSerializedAttribute), false)) { continue; }
					PropertyFlags? eFlags = ReadFlags(pField.GetCustomAttributesData());
					if (eFlags == null && eClassFlags != null && (pField.IsPublic || pField.IsDefined(typeof(SerializeField), false)))
					{
						eFlags = eClassFlags;
					}
					if (eFlags == null) { continue; }
					Property pProperty = new Property();
					pProperty.m_pField = pField;
					pProperty.m_eFlags = eFlags.Value;
					// A derived field that hides a base field of the same name gets the same ID.
					// Both lookups below then return the base field, because it comes first.
					pProperty.m_nID = Hash(pField.Name);
					aProperties.Add(pProperty);
				}
			}
			pList = new PropertyList();
			pList.m_pType = a_pType;
			pList.m_Properties = aProperties.ToArray();
			sm_propertyLists[a_pType] = pList;
			return pList;
		}
	}

	// Reads [PropertyFlags(flags)] / [PropertyFlags(Save = true)] from attribute data, so only the attribute's
	// constructor and named arguments matter, not its members.
	private static PropertyFlags? ReadFlags(IList<CustomAttributeData> a_aData)
	{
		foreach (CustomAttributeData pData in a_aData)
		{
			if (pData.AttributeType.Name != "PropertyFlagsAttribute") { continue; }
			int nFlags = 0;
			foreach (CustomAttributeTypedArgument pArg in pData.ConstructorArguments)
			{
				if (pArg.Value is int || pArg.ArgumentType == typeof(PropertyFlags)) { nFlags |= Convert.ToInt32(pArg.Value); }
			}
			foreach (CustomAttributeNamedArgument pArg in pData.NamedArguments)
			{
				if (pArg.TypedValue.Value is bool && (bool)pArg.TypedValue.Value)
				{
					object eFlag;
					// A named bool set to true maps to the flag of the same name; for example,
					// Save = true gives PF_SAVE. Names without a matching flag, and false values,
					// add nothing.
					if (Enum.TryParse(typeof(PropertyFlags), "PF_" + pArg.MemberName.ToUpperInvariant(), out eFlag)) { nFlags |= (int)eFlag; }
				}
				else if (pArg.TypedValue.ArgumentType == typeof(PropertyFlags))
				{
					nFlags |= Convert.ToInt32(pArg.TypedValue.Value);
				}
			}
			// Only the first matching attribute counts. One whose arguments add no flags yields 0,
			// not null, so the field or class still takes part, with no flags.
			return (PropertyFlags)nFlags;
		}
		return null;
	}

	public static Property GetPropertyByName(PropertyList a_pList, string a_sName)
	{
		if (a_pList == null || a_pList.m_Properties == null) { return null; }
		foreach (Property pProperty in a_pList.m_Properties)
		{
			if (pProperty.m_pField.Name == a_sName) { return pProperty; }
		}
		return null;
	}

	public static Property GetPropertyByID(PropertyList a_pList, uint a_nID)
	{
		if (a_pList == null || a_pList.m_Properties == null) { return null; }
		foreach (Property pProperty in a_pList.m_Properties)
		{
			if (pProperty.m_nID == a_nID) { return pProperty; }
		}
		return null;
	}

	/* types **********************************************************************************************************/

	public static string GetSerializedName(Type a_pType)
	{
		return a_pType.FullName;
	}

	public static uint GetTypeID(Type a_pType)
	{
		if (a_pType == null) { return 0; }
		IndexTypes();
		// The ID is the hash of the full name. Recording it here lets GetTypeFromID resolve types
		// outside the indexed assemblies, but only after GetTypeID has seen them in this run.
		uint nID = Hash(GetSerializedName(a_pType));
		lock (sm_typesByID) { sm_typesByID[nID] = a_pType; }
		return nID;
	}

	public static Type GetTypeFromID(uint a_nID)
	{
		IndexTypes();
		Type pType;
		lock (sm_typesByID) { sm_typesByID.TryGetValue(a_nID, out pType); }
		return pType;
	}

	public static Type GetTypeFromName(string a_sName)
	{
		if (string.IsNullOrEmpty(a_sName)) { return null; }
		a_sName = a_sName.Trim();
		IndexTypes();
		Type pType;
		lock (sm_typesByName)
		{
			if (sm_typesByName.TryGetValue(a_sName, out pType)) { return pType; }
		}
		// Falls back to Type.GetType, which returns null on failure because throwOnError is false.
		// Names without an assembly are searched only in the calling assembly and the core
		// library.
		return Type.GetType(a_sName, false);
	}

	private static void IndexTypes()
	{
		lock (sm_typesByName)
		{
			if (sm_typesIndexed) { return; }
			// Set inside the lock before indexing, so concurrent callers wait and the index is
			// built at most once. Where both locks are held, sm_typesByName is always taken first.
			sm_typesIndexed = true;
			List<Assembly> aAssemblies = new List<Assembly>();
			aAssemblies.Add(typeof(Serializer).Assembly);
			aAssemblies.Add(typeof(GameObject).Assembly);
			aAssemblies.Add(typeof(object).Assembly);
			foreach (Assembly pAssembly in aAssemblies)
			{
				Type[] aTypes;
				try { aTypes = pAssembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { aTypes = e.Types; }
				foreach (Type pType in aTypes)
				{
					if (pType == null || pType.FullName == null) { continue; }
					sm_typesByName[pType.FullName] = pType;
					sm_typesByName[pType.FullName.Replace('+', '.')] = pType;
					// Full names overwrite earlier entries, but a short name keeps the first type
					// seen with it, in assembly order. When two full names share a hash, the later
					// type stays in the ID map.
					if (!sm_typesByName.ContainsKey(pType.Name)) { sm_typesByName[pType.Name] = pType; }
					lock (sm_typesByID) { sm_typesByID[Hash(pType.FullName)] = pType; }
				}
			}
		}
	}

	/// <summary>
	/// DJB hash of a name: the stable ID of a property or type.
	/// </summary>
	private static uint Hash(string a_sText)
	{
		uint nHash = 5381;
		// Computes h * 33 + c for each char, wrapping modulo 2^32 in C#'s default unchecked
		// context. "a" gives 5381 * 33 + 97 = 177670, and "ab" gives 177670 * 33 + 98 = 5863208.
		foreach (char c in a_sText) { nHash = ((nHash << 5) + nHash) + c; }
		return nHash;
	}

	public static Type GetContainedType(Type a_pType)
	{
		// Arrays give their element type, other types the argument of the first IList<T> they
		// implement (List<int> gives int), and anything else gives object.
		if (a_pType.IsArray) { return a_pType.GetElementType(); }
		foreach (Type pInterface in a_pType.GetInterfaces())
		{
			if (pInterface.IsGenericType && pInterface.GetGenericTypeDefinition() == typeof(IList<>))
			{
				return pInterface.GetGenericArguments()[0];
			}
		}
		return typeof(object);
	}

	/// <summary>
	/// The type an element of a container of type a_pType is saved as: the declared element type when that is an asset
	/// type, else the element's own type.
	/// </summary>
	public static Type GetElementSaveType(Type a_pType, object a_pElement)
	{
		Type pContainedType = GetContainedType(a_pType);
		// Asset references are saved as the declared element type. Other elements keep their
		// runtime type so that a derived object loads back as itself; a_pElement must be non-null
		// in that case.
		return typeof(UnityEngine.Object).IsAssignableFrom(pContainedType) ? pContainedType : a_pElement.GetType();
	}

	/// <summary>
	/// Makes an instance to load into: a component on the game object for MonoBehaviours (null without one),
	/// a ScriptableObject instance, or a plain object; null for abstract types.
	/// </summary>
	public static object MakeObject(Type a_pType, GameObject a_pGameObject)
	{
		if (a_pType == null || a_pType.IsAbstract) { return null; }
		if (typeof(Component).IsAssignableFrom(a_pType))
		{
			if (a_pGameObject == null) { return null; }
			Component pComponent = a_pGameObject.GetComponent(a_pType);
			return pComponent != null ? pComponent : a_pGameObject.AddComponent(a_pType);
		}
		if (typeof(ScriptableObject).IsAssignableFrom(a_pType))
		{
			return ScriptableObject.CreateInstance(a_pType);
		}
		// nonPublic true lets a private parameterless constructor be used. A type without one
		// throws MissingMethodException.
		return Activator.CreateInstance(a_pType, true);
	}

	/// <summary>
	/// Calls the parameterless method of that name on the object, if it has one.
	/// </summary>
	public static void InvokeObjectFunction(object a_pObject, string a_sFunction)
	{
		if (a_pObject == null) { return; }
		// The search starts at the runtime type and moves down through the bases, so the most
		// derived declaration is the one called. Exceptions thrown inside it arrive wrapped in
		// TargetInvocationException.
		for (Type t = a_pObject.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo pMethod = t.GetMethod(a_sFunction, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (pMethod != null)
			{
				pMethod.Invoke(a_pObject, null);
				return;
			}
		}
	}

	/* string casts ***************************************************************************************************/

	public static bool CanCastToString(Type a_pType)
	{
		return a_pType.IsPrimitive || a_pType.IsEnum || a_pType == typeof(string) || a_pType == typeof(decimal)
			|| a_pType == typeof(DateTime) || a_pType == typeof(Vector2) || a_pType == typeof(Vector3)
			|| a_pType == typeof(Vector4) || a_pType == typeof(Quaternion) || a_pType == typeof(Color);
	}

	public static string CastPropertyToString(object a_pData)
	{
		if (a_pData == null) { return string.Empty; }
		// Invariant culture keeps '.' as the decimal point, and "R" gives float and double strings
		// that parse back to the same value.
		CultureInfo c = CultureInfo.InvariantCulture;
		// Vectors, quaternions and colours become comma-joined components; for example, Vector3(1,
		// 0.5, -2) gives "1,0.5,-2". DateTime is written as its tick count.
		if (a_pData is Vector2) { Vector2 v = (Vector2)a_pData; return Join(v.x, v.y); }
		if (a_pData is Vector3) { Vector3 v = (Vector3)a_pData; return Join(v.x, v.y, v.z); }
		if (a_pData is Vector4) { Vector4 v = (Vector4)a_pData; return Join(v.x, v.y, v.z, v.w); }
		if (a_pData is Quaternion) { Quaternion v = (Quaternion)a_pData; return Join(v.x, v.y, v.z, v.w); }
		if (a_pData is Color) { Color v = (Color)a_pData; return Join(v.r, v.g, v.b, v.a); }
		if (a_pData is DateTime) { return ((DateTime)a_pData).Ticks.ToString(c); }
		if (a_pData is float) { return ((float)a_pData).ToString("R", c); }
		if (a_pData is double) { return ((double)a_pData).ToString("R", c); }
		IConvertible pConvertible = a_pData as IConvertible;
		return pConvertible != null ? pConvertible.ToString(c) : a_pData.ToString();
	}

	private static string Join(params float[] a_aValues)
	{
		string[] aParts = new string[a_aValues.Length];
		for (int i = 0; i < a_aValues.Length; ++i) { aParts[i] = a_aValues[i].ToString("R", CultureInfo.InvariantCulture); }
		return string.Join(",", aParts);
	}

	private static float[] Split(string a_sValue, int a_nCount)
	{
		// Brackets, parentheses and spaces are trimmed, so Unity's "(1.0, 2.0, 3.0)" form also
		// parses. Missing parts stay 0 and extra parts are ignored; for example, "1,2" read as a
		// Vector3 gives (1, 2, 0). A part that is not a number throws FormatException.
		string[] aParts = a_sValue.Trim('(', ')', '[', ']', ' ').Split(',');
		float[] aValues = new float[a_nCount];
		for (int i = 0; i < a_nCount && i < aParts.Length; ++i)
		{
			aValues[i] = float.Parse(aParts[i].Trim(), CultureInfo.InvariantCulture);
		}
		return aValues;
	}

	public static object CastPropertyToType(Type a_pType, string a_sValue)
	{
		CultureInfo c = CultureInfo.InvariantCulture;
		if (a_pType == typeof(string) || a_pType == typeof(object)) { return a_sValue; }
		// A null value gives the type's default for value types, such as 0 for int and false for
		// bool, and null for reference types.
		if (a_sValue == null) { return a_pType.IsValueType ? Activator.CreateInstance(a_pType) : null; }
		if (a_pType.IsEnum) { return Enum.Parse(a_pType, a_sValue.Trim(), true); }
		if (a_pType == typeof(bool))
		{
			string s = a_sValue.Trim();
			// Only "1" and "true", in any case, are true; "yes" or "0" give false.
			return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}
		if (a_pType == typeof(Vector2)) { float[] v = Split(a_sValue, 2); return new Vector2(v[0], v[1]); }
		if (a_pType == typeof(Vector3)) { float[] v = Split(a_sValue, 3); return new Vector3(v[0], v[1], v[2]); }
		if (a_pType == typeof(Vector4)) { float[] v = Split(a_sValue, 4); return new Vector4(v[0], v[1], v[2], v[3]); }
		if (a_pType == typeof(Quaternion)) { float[] v = Split(a_sValue, 4); return new Quaternion(v[0], v[1], v[2], v[3]); }
		if (a_pType == typeof(Color)) { float[] v = Split(a_sValue, 4); return new Color(v[0], v[1], v[2], v[3]); }
		if (a_pType == typeof(DateTime)) { return new DateTime(long.Parse(a_sValue, c)); }
		// Checked before the blank test, so an empty string gives '\0'. Longer strings keep only
		// their first char.
		if (a_pType == typeof(char)) { return a_sValue.Length > 0 ? a_sValue[0] : '\0'; }
		if (a_sValue.Trim().Length == 0) { return Activator.CreateInstance(a_pType); }
		// Blank text gives a default instance. Everything else goes through Convert.ChangeType
		// with invariant culture; for example, " 12 " becomes 12 for int.
		return Convert.ChangeType(a_sValue.Trim(), a_pType, c);
	}
}
