/*
 * Spawns a UI marker that follows a target object at an offset, optionally swaps in an icon and
 * starts its bobbing tween. Create instantiates the marker and runs Init on it.
 */
using UnityEngine;

public class FloatingMarker : MonoBehaviour 
{
	private static readonly int TG_BOB = 2;

	public void Init(GameObject a_target, Vector3 a_offset, NGUITexture a_icon)
	{
		Placard placard = GetComponent<Placard>();
		placard.m_target = a_target.transform;
		placard.m_targetOffset = a_offset;

		if (a_icon != null)
		{
			// set the icon
			UISprite textureIcon = gameObject.GetComponentWithName<UISprite>("sprite_icon", false);
			NGUITexture.SetSprite(textureIcon, a_icon);
		}

		// animate in the icon
		UIUtils.ReenableTweens(gameObject, TG_BOB);
	}

	/// <summary>
	/// Hands the object back to the pool instead of destroying it, so the marker must not be used
	/// after this call.
	/// </summary>
	public void Destroy()
	{
		MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
	}

	public static FloatingMarker Create(GameObject a_target, Vector3 a_offset, NGUITexture a_icon = null)
	{
		GameObject markerObject = UIUtils.InstantiateFromString("UI/PreviewMode/UI_PreviewModeMarker", false);
		FloatingMarker marker = markerObject.GetComponent<FloatingMarker>();
		marker.Init(a_target, a_offset, a_icon);
		return marker;
	}
}
