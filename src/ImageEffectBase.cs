using UnityEngine;

/// <summary>
/// Base for camera image effects. Derived effects use the material property, which is built lazily
/// from the shader set in the inspector.
/// </summary>
[RequireComponent (typeof(Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour 
{
	
	/// Provides a shader property that is set in the inspector
	/// and a material instantiated from the shader
	public Shader shader;
	private Material m_Material;
	
	protected virtual void Start() 
	{
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}
		
		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (!shader || !shader.isSupported)
			enabled = false;
	}
	
	protected Material material 
	{
		get 
		{
			if (m_Material == null)
			{
				// HideAndDontSave keeps the material out of the scene and the hierarchy, so it is
				// never saved or cleaned up automatically. OnDisable has to destroy it.
				m_Material = new Material(shader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}	
			return m_Material;
		}
	}
	
	protected virtual void OnDisable() 
	{
		if(m_Material) 
		{
			// After DestroyImmediate, Unity's null check treats the field as null, so the material
			// getter rebuilds it on the next use.
			DestroyImmediate(m_Material);
		}
	}
}
