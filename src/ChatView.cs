/*
 * Parents entry objects under a UITable and then lays the table out again. Entries come from a
 * prefab reference or, by name, from CoreObjectFactory. When m_draggableEntries is set and a
 * scroll view is assigned, each entry is also made to drag that view.
 */
using UnityEngine;

public class ChatView : MonoBehaviour
{
	public UITable m_table;
	public bool m_draggableEntries;
	public UIScrollView m_scrollView;

	private int m_labelCount = 10000;

	public GameObject CreateEntryFromPrefab(GameObject a_prefab)
	{
		if(a_prefab == null)
		{
			return null;
		}

		GameObject gameObject = Instantiate(a_prefab) as GameObject;
		
		if(gameObject == null)
		{
			return null;
		}

		PlaceEntryInTable(gameObject);

	    return gameObject;
	}

	public GameObject CreateEntryFromPrefab(string a_prefabName)
	{
		if(string.IsNullOrEmpty(a_prefabName))
		{
			return null;
		}

		GameObject gameObject = CoreObjectFactory.Instance().InstantiateByName(a_prefabName);

		if(gameObject == null)
		{
			return null;
		}

		PlaceEntryInTable(gameObject);

	    return gameObject;
	}

	public void PlaceEntryInTable(GameObject a_gameObject)
	{
		// Counts down from 10000, so the first entry is named TabelEntry9999 and the next
		// TabelEntry9998.
		a_gameObject.name = "TabelEntry" + --m_labelCount;

		UIPanel panel = a_gameObject.GetComponent<UIPanel>();

		if(panel != null)
		{
			Destroy(panel);
		}

		UIUtils.SetParentKeepLocalTransform(a_gameObject.transform,  m_table.transform);

		if(m_draggableEntries)
		{
			if(m_scrollView != null)
			{
				UIDragScrollView dragScrollView = a_gameObject.GetComponent<UIDragScrollView>();

				if(dragScrollView == null)
				{
					dragScrollView = a_gameObject.AddComponent<UIDragScrollView>();
				}
				
				dragScrollView.scrollView = m_scrollView;

				// The drag component needs a collider to receive input, so one is added when it is
				// missing.
				if(a_gameObject.collider == null)
				{
					NGUITools.AddWidgetCollider(a_gameObject);
				}
			}
		}

		m_table.Reposition();
	}
}
