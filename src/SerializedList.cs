using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// A list of polymorphic entries kept in a template. The entries are stored in m_cache and made live
/// on first use (or by LoadList): plain objects are created, MonoBehaviour entries are added to the owner
/// if one is set, and template references (TID:n) are resolved through AssetFactory.LoadAssetByID.
/// </summary>
/// <remarks>
/// m_cache holds either a SerializerArray cache (first line "V1", the list written by SerializerArray.Save),
/// or JSON: an array of objects each naming its class in "_Type", as SerializerJSON writes them, e.g.
/// ["[", "{ \"_Type\": \"KeyFrame\", \"m_fTime\": \"1.5\" }", "]"] (the lines are joined before parsing);
/// a list inside an entry is a plain JSON array there. As an IList the serializers save and load the entries
/// themselves; OnPreSave rewrites the cache from them for a save of the owner's fields.
/// </remarks>
[Serializable]
[PropertyFlags(PropertyFlags.PF_DEFAULT)]
public class SerializedList : IList
{
	public string[] m_cache;

	[NonSerialized] private List<object>	m_list;
	[NonSerialized] private Type			m_listType;
	[NonSerialized] private GameObject		m_pOwner;

	public SerializedList()
	{
	}

	public SerializedList(Type a_pListType)
	{
		m_listType = a_pListType;
	}

	/* type and owner *************************************************************************************************/

	public void SetListType(Type a_pListType)	{ m_listType = a_pListType; }
	public Type GetListType()					{ return m_listType; }

	/// <summary>
	/// Game object that receives MonoBehaviour entries when the list is loaded.
	/// </summary>
	public void SetOwner(GameObject a_pOwner)	{ m_pOwner = a_pOwner; }

	/* loading ********************************************************************************************************/

	public bool IsLoaded { get { return m_list != null; } }

	/// <summary>
	/// Makes the stored entries live; does nothing once loaded. Entries that are not of the list type are dropped.
	/// </summary>
	public void LoadList()
	{
		if (m_list != null) { return; }
		m_list = new List<object>();
		if (m_cache == null || m_cache.Length == 0) { return; }

		IList aLoaded = null;
		string sFirst = m_cache[0].TrimStart();
		if (sFirst.StartsWith("[") || sFirst.StartsWith("{"))
		{
			JToken pToken = JToken.Parse(string.Join("\n", m_cache));
			JArray aEntries = pToken as JArray ?? new JArray(pToken);
			aLoaded = new List<object>();
			foreach (JToken pEntry in aEntries)
			{
				JObject pObjects = new JObject();
				pObjects.Add(new JProperty("Objects", pEntry));
				SerializerJSON pSerializer = new SerializerJSON();
				pSerializer.SetGameObject(m_pOwner);
				pSerializer.ParseJSON(pObjects.ToString());
				aLoaded.Add(pSerializer.Load(PropertyFlags.PF_SAVE));
			}
		}
		else
		{
			aLoaded = SerializerArray.Instantiate(m_pOwner, typeof(List<object>), m_cache) as IList;
		}
		if (aLoaded == null) { return; }
		foreach (object pEntry in aLoaded)
		{
			if (pEntry == null || m_listType == null || m_listType.IsInstanceOfType(pEntry))
			{
				m_list.Add(pEntry);
			}
		}
	}

	private List<object> List
	{
		get
		{
			if (m_list == null) { LoadList(); }
			return m_list;
		}
	}

	public void OnPreSave()
	{
		if (m_list == null) { return; }
		SerializerArray.Save(new List<object>(m_list), ref m_cache, PropertyFlags.PF_SAVE);
	}

	/* list ***********************************************************************************************************/

	public int Count { get { return List.Count; } }

	public object this[int a_nIndex]
	{
		get { return List[a_nIndex]; }
		set { List[a_nIndex] = value; }
	}

	public int Add(object a_pEntry)				{ List.Add(a_pEntry); return List.Count - 1; }
	public void Insert(int a_nIndex, object a_pEntry)	{ List.Insert(a_nIndex, a_pEntry); }
	public void Remove(object a_pEntry)				{ List.Remove(a_pEntry); }
	public void RemoveAt(int a_nIndex)				{ List.RemoveAt(a_nIndex); }
	public bool Contains(object a_pEntry)			{ return List.Contains(a_pEntry); }
	public int IndexOf(object a_pEntry)				{ return List.IndexOf(a_pEntry); }
	public void Clear()								{ List.Clear(); }

	public IEnumerator GetEnumerator()				{ return List.GetEnumerator(); }
	public bool IsFixedSize							{ get { return false; } }
	public bool IsReadOnly							{ get { return false; } }
	public bool IsSynchronized						{ get { return false; } }
	public object SyncRoot							{ get { return this; } }
	public void CopyTo(Array a_aArray, int a_nIndex)	{ ((ICollection)List).CopyTo(a_aArray, a_nIndex); }

	public Iterator<T> GetIterator<T>() where T : class
	{
		return new Iterator<T>(this, false);
	}

	public ReverseIterator<T> GetReverseIterator<T>() where T : class
	{
		return new ReverseIterator<T>(this);
	}

	/* iterators ******************************************************************************************************/

	/// <summary>
	/// Walks the entries as T (entries of another type read as null).
	/// </summary>
	public class Iterator<T> where T : class
	{
		private SerializedList	m_owner;
		private bool			m_bReverse;
		private int				m_nIndex;

		public Iterator(SerializedList a_owner, bool a_bReverse)
		{
			m_owner = a_owner;
			m_bReverse = a_bReverse;
			m_nIndex = a_bReverse ? a_owner.Count : -1;
		}

		public int Index { get { return m_nIndex; } }

		public T Item
		{
			get { return (m_owner != null && m_nIndex >= 0 && m_nIndex < m_owner.Count) ? m_owner[m_nIndex] as T : null; }
		}

		public bool MoveNext()
		{
			if (m_owner == null) { return false; }
			m_nIndex += m_bReverse ? -1 : 1;
			return m_nIndex >= 0 && m_nIndex < m_owner.Count;
		}

		/// <summary>
		/// Moves to the next entry that is a T, skipping nulls.
		/// </summary>
		public bool MoveNextNotNull()
		{
			while (MoveNext())
			{
				if (Item != null) { return true; }
			}
			return false;
		}

		public void Close()
		{
			m_owner = null;
		}
	}

	public class ReverseIterator<T> : Iterator<T> where T : class
	{
		public ReverseIterator(SerializedList a_owner) : base(a_owner, true)
		{
		}
	}
}

/// <summary>
/// Typed view of a SerializedList: enumerates its entries that are T.
/// </summary>
public class SerializedList<T> : IEnumerable<T> where T : class
{
	private SerializedList m_list;

	public SerializedList(SerializedList a_list)
	{
		m_list = a_list ?? new SerializedList(typeof(T));
	}

	public static implicit operator SerializedList<T>(SerializedList a_list)
	{
		return a_list == null ? null : new SerializedList<T>(a_list);
	}

	public int Count { get { return m_list.Count; } }
	public T this[int a_nIndex] { get { return m_list[a_nIndex] as T; } }

	public IEnumerator<T> GetEnumerator()
	{
		foreach (object pEntry in m_list)
		{
			T pItem = pEntry as T;
			if (pItem != null) { yield return pItem; }
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
