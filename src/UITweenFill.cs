using UnityEngine;

/// <summary>
/// Tweens the fill amount of the UISprite on the same object from 'from' to 'to'.
/// </summary>
public class UITweenFill : UITweener
{
	public float from = 0f;
	public float to = 1f;

	private UISprite m_sprite;

	public float value
	{
		get { return Sprite != null ? Sprite.fillAmount : 0f; }
		set { if (Sprite != null) { Sprite.fillAmount = value; } }
	}

	private UISprite Sprite
	{
		get
		{
			if (m_sprite == null) { m_sprite = GetComponent<UISprite>(); }
			return m_sprite;
		}
	}

	protected override void OnUpdate(float a_factor, bool a_isFinished)
	{
		value = Mathf.Lerp(from, to, a_factor);
	}
}
