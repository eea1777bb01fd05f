using UnityEngine;

/// <summary>
/// Animates one texture property on one material slot of the renderer. Only Scroll and Scale change
/// anything in LateUpdate.
/// </summary>
public class TextureAnimation : MonoBehaviour
{
	public enum TextureAnimationType
	{
		None,
		Scroll,
		Scale,
		Timed,
		PingPong,
	};
	
	public enum TextureAnimationTarget
	{
		None,
		Diffuse,
		ShadowMap,
		Falloff,
		Warp,
		Emissive,
	};
	
	// Animation settings
	public TextureAnimationType m_animationType = TextureAnimationType.None;
	public TextureAnimationTarget m_animationTarget = TextureAnimationTarget.None;
	
	// Index into material array on the object's renderer
	public int m_materialIndex = 0;
	
	// Scroll and Scale speed
	public Vector2 m_animationRate = new Vector2(1.0f, 0.0f);
	
	// Private
	private string m_propertyName = "_MainTex";
	private Vector2 m_UVOffset = Vector2.zero;
	
	// Use this for initialization
	private void Start ()
	{
		// Determine what the texture property name of the target is
		switch (m_animationTarget)
		{
			case TextureAnimationTarget.Diffuse:
				m_propertyName = "_MainTex";
				break;
				
			case TextureAnimationTarget.ShadowMap:
				m_propertyName = "_ShadowTex";
				break;
				
			case TextureAnimationTarget.Falloff:
				m_propertyName = "_FalloffTex";
				break;
				
			case TextureAnimationTarget.Warp:
				m_propertyName = "_WarpTex";
				break;
				
			case TextureAnimationTarget.Emissive:
				m_propertyName = "_EmisTex";
				break;
									
			default:
				m_propertyName = "_MainTex";
				break;
		}
		
		// Destroy if invalid material index or material array empty, or invalid material object
		if (m_materialIndex >= renderer.materials.Length ||
			m_materialIndex < 0 ||
			renderer.materials.Length <= 0)
		{
			Destroy(this);
		}
		// Destroy if invalid property
		else if (!renderer.materials[m_materialIndex].HasProperty(m_propertyName))
		{
			Destroy(this);
		}
		// Scale starts from the material's current scale
		else if (m_animationType == TextureAnimationType.Scale)
		{
			m_UVOffset = renderer.materials[m_materialIndex].GetTextureScale(m_propertyName);
		}
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		switch (m_animationType)
		{
			case TextureAnimationType.Scroll:
				// Wraps each component into [0,1) so the offset never grows unbounded. For
				// example, 0.9 + 0.3 = 1.2 becomes 0.2.
				m_UVOffset += m_animationRate * Time.deltaTime;
				m_UVOffset[0] -= Mathf.Floor(m_UVOffset[0]);
				m_UVOffset[1] -= Mathf.Floor(m_UVOffset[1]);
				// The offset keeps advancing while the renderer is hidden, so it is current when
				// the renderer is shown again.
				if (renderer.enabled)
				{
					renderer.materials[m_materialIndex].SetTextureOffset(m_propertyName, m_UVOffset);
				}
				break;
			
			case TextureAnimationType.Scale:
				// Scale accumulates without wrapping, so it keeps growing or shrinking at
				// m_animationRate per second.
				m_UVOffset += m_animationRate * Time.deltaTime;
				if (renderer.enabled)
				{
					renderer.materials[m_materialIndex].SetTextureScale(m_propertyName, m_UVOffset);
				}
				break;
		}
	}
}
