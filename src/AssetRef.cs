using System;
using UnityEngine;

/// <summary>
/// Reference to an asset, kept as its template ID (m_id, the TemplateID on the prefab's root) or as its
/// asset path (m_path, used when set). The asset is loaded through AssetFactory on first use and cached
/// until ClearAllCached.
/// </summary>
/// <remarks>
/// Prefab form: "m_monsterRef": { "m_id": 1234 } or { "m_path": "Prefabs/Data/MonsterData/X.prefab" }.
/// </remarks>
[Serializable]
[PropertyFlags(PropertyFlags.PF_DEFAULT)]
public class AssetRef
{
	public int		m_id;
	public string	m_path;

	[NonSerialized] private UnityEngine.Object	m_cached;
	[NonSerialized] private int					m_cacheGeneration = -1;

	private static int sm_cacheGeneration = 0;

	public AssetRef()
	{
	}

	public AssetRef(int a_id)
	{
		m_id = a_id;
	}

	public AssetRef(string a_path)
	{
		m_path = a_path;
	}

	/// <summary>
	/// Template ID of the asset (0 when referenced by path only or empty).
	/// </summary>
	public int ID { get { return m_id; } }

	public bool IsEmpty { get { return m_id == 0 && string.IsNullOrEmpty(m_path); } }

	/// <summary>
	/// Forgets the assets every AssetRef has cached, so the next use loads them again.
	/// </summary>
	public static void ClearAllCached()
	{
		++sm_cacheGeneration;
	}

	public UnityEngine.Object GetObject()
	{
		if (m_cacheGeneration != sm_cacheGeneration || m_cached == null)
		{
			m_cached = null;
			if (!string.IsNullOrEmpty(m_path))
			{
				m_cached = AssetFactory.Instance().LoadAsset(m_path);
			}
			else if (m_id != 0)
			{
				m_cached = AssetFactory.Instance().LoadAssetByID(m_id);
			}
			m_cacheGeneration = sm_cacheGeneration;
		}
		return m_cached;
	}

	public GameObject GetGameObject()
	{
		return GetObject() as GameObject;
	}

	public T GetComponent<T>() where T : Component
	{
		GameObject pObject = GetGameObject();
		return pObject != null ? pObject.GetComponent<T>() : null;
	}

	public override string ToString()
	{
		return !string.IsNullOrEmpty(m_path) ? m_path : Serializer.TID_PREFIX + m_id;
	}

	/* editor hints ***************************************************************************************************/

	public enum AssetType
	{
		Any,
		GameObject,
		Prefab,
		Texture,
	}

	public enum TargetGroup
	{
		None,
		Monsters,
	}

	public enum PrefabType
	{
		None,
		InGameAssorted,
	}

	/// <summary>
	/// Says which assets a field may refer to (an editor hint; nothing reads it at run time).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SetAttribute : Attribute
	{
		public int[]	m_categories;
		public object	m_kind;

		public SetAttribute(params int[] a_categories)	{ m_categories = a_categories; }
		public SetAttribute(global::AssetType a_type)		{ m_kind = a_type; }
		public SetAttribute(AssetType a_type)				{ m_kind = a_type; }
		public SetAttribute(AssetTypes a_types)			{ m_kind = a_types; }
		public SetAttribute(AssetCategories a_category)	{ m_kind = a_category; }
		public SetAttribute(AssetRefType a_type)			{ m_kind = a_type; }
		public SetAttribute(TargetGroup a_group)			{ m_kind = a_group; }
		public SetAttribute(PrefabType a_type)				{ m_kind = a_type; }
	}
}
