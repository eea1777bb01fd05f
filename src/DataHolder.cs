/*
 * Attaches an arbitrary object to a GameObject for other components to read.
 */
using UnityEngine;

public class DataHolder : MonoBehaviour
{
	public object m_data;
}
