using UnityEngine;

/// <summary>
/// Tints mesh vertex colors by multiplying the mesh's original colors with m_vertexColor.
/// </summary>
public class VertexColors : MonoBehaviour {
	// variables set in the inspector
	public Color m_vertexColor = new Color(1,1,1,1); // Vertex color
	
	// local variables
	protected Mesh m_currentMesh = null;   // mesh to operate on
	protected Color[] m_initialColors; // used to set the colors back to what they were from the model
	/// <summary>
	/// Starts as white, so while m_vertexColor is white no colors are written.
	/// </summary>
	protected Color m_previousColor = new Color(1,1,1,1); // last color value used to set the vertices

	/// <summary>
	/// Raises the enable event.
	/// 
	/// When enabled, call GetMesh to start the ball rolling. 
	/// </summary>
	void OnEnable()
	{
		GetMesh();
		UpdateColors();
	}
	
	/// <summary>
	/// Raises the update event.
	/// 
	/// Check to see if we should update colors.
	/// </summary>
	void Update()
	{
		// A mesh without vertex colors gives an empty array. There is nothing to tint, so the
		// component turns itself off.
		if(m_currentMesh == null || m_initialColors.Length == 0)
		{
			enabled = false;
			return;
		}
		UpdateColors();
	}
	
	
	/// <summary>
	/// Get the mesh filter component from an attached object.
	/// </summary>
	void GetMesh()
	{
		if(m_currentMesh != null)
		{
			return;
		}
		MeshFilter meshFilter = GetComponent(typeof(MeshFilter)) as MeshFilter;
		if(meshFilter == null)
		{
			return;
		}
		// meshFilter.mesh gives this object its own mesh instance, so tinting does not affect
		// other users of the mesh.
		m_currentMesh = meshFilter.mesh;
		if(m_currentMesh != null)
		{
			m_initialColors = m_currentMesh.colors;
		}
	}
	
	/// <summary>
	/// Updates the colors. This multiplies all of the vertices with the new color value then sets the color so it only
	/// is called every time we change the value.
	/// </summary>
	void UpdateColors()
	{
		if(m_currentMesh != null && m_initialColors != null)
		{
			if(m_vertexColor != m_previousColor)
			{
				Color[] colors = new Color[m_currentMesh.vertices.Length];
				// If the mesh has more vertices than stored colors, the extra vertices keep the
				// default Color (all zeros).
				for(int i=0;i<colors.Length && i<m_initialColors.Length;i++)
				{
					// Component-wise product, for example (1,0.5,0,1) * (0.5,0.5,0.5,1) =
					// (0.5,0.25,0,1).
					colors[i] = m_vertexColor * m_initialColors[i];
				}
				m_currentMesh.colors = colors;
				m_previousColor = m_vertexColor;
			}
		}
	}
}
