/*
 * Plays a looping sprite animation as an instruction popup. OnInit hides every sprite and the
 * star, picks one InstructionSpriteInfo by the requested sprite enum and applies the requested
 * scale and rotation. OnOpen plays that sprite's open tween group plus a star tween; when the open
 * group ends, the default group repeats with a pause of m_repeatDelay between plays. OnClose
 * cancels the pending repeat, waits for the current default play to end, then plays the close
 * group and optionally the star, with DestroyPopup hooked to whichever finishes. m_currentSprite,
 * set in OnInit, is the state every later step reads.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Settings for one popup sprite; entries in m_sprites are indexed by the integer value of
/// InstructionPopupSprites.
/// </summary>
[System.Serializable]
class InstructionSpriteInfo
{
    //Must be a child of the script's gameobject
    public GameObject sprite;
    /// <summary>
    /// Seconds passed to Invoke between the end of one default-group play and the next.
    /// </summary>
    public float m_repeatDelay;
    
    public Vector3 starOpenOffset = Vector3.zero;
    /// <summary>
    /// When true, DestroyPopup waits for the star's tween group instead of the sprite's close
    /// group.
    /// </summary>
    public bool m_useStarOnClose = true;
    public Vector3 starCloseOffset = Vector3.zero;
    public bool m_restartParticles = true;
}

class SpriteInstructionPopup : InstructionPopup
{
    public GameObject m_starObject;
    public TweenScale m_starTween;
    public float m_starOpenDelay;
    /// <summary>
    /// Open and close share m_starTween, so each play writes its own delay before starting it.
    /// </summary>
    public float m_starCloseDelay = 0.35f;

    //The locations of the sprites should be contants,
    //    and lets try to keep them limited in use
    public List<InstructionSpriteInfo> m_sprites = new List<InstructionSpriteInfo>();
    /// <summary>
    /// Null until OnInit runs, which OnEnable checks before reopening.
    /// </summary>
    private InstructionSpriteInfo m_currentSprite;

    /// <summary>
    /// Tween group ids: 0 is the repeating idle loop, 1 open, 2 close, 3 the star.
    /// </summary>
    private static readonly int TG_DEFAULT = 0;
    private static readonly int TG_OPEN = 1;
    private static readonly int TG_CLOSE = 2;
    private static readonly int TG_STAR = 3;

    void OnEnable()
    {
        // Re-enabling the object while the chosen sprite is still active replays the whole open
        // sequence.
        if(m_currentSprite != null &&           //Not sure why this would ever happen, but just in case
            m_currentSprite.sprite.activeInHierarchy)
        {
            OnOpen();
        }
    }

    protected override void OnInit(InstructionPopupParams a_popupParams)
    {
        // m_sprites needs at least one entry per enum value, or indexing it throws
        // ArgumentOutOfRangeException.
        for (int spriteIndex = 0; spriteIndex < System.Enum.GetValues(typeof(InstructionPopupSprites)).Length; spriteIndex++)
        {
            m_sprites[spriteIndex].sprite.SetActive(false);
        }
        m_starObject.SetActive(false);

        m_currentSprite = m_sprites[(int)a_popupParams.m_spriteToUse];

        // A scale of 1.5 gives a uniform local scale of (1.5, 1.5, 1.5).
        transform.localScale = a_popupParams.m_spriteScale * Vector3.one;
        transform.localRotation = Quaternion.Euler(a_popupParams.m_spriteRotation);
    }

    protected override void OnOpen()
    {
        m_currentSprite.sprite.SetActive(true);
        m_starObject.SetActive(true);

        // The callback is set before the tweens restart so the end of the open group hands off to
        // the idle loop.
        UIUtils.SetLastTweenCallback(m_currentSprite.sprite, TG_OPEN, OnOpenAnimationComplete);
        UIUtils.ReenableTweens(m_currentSprite.sprite, TG_OPEN, false, true, true, true);

        //Set star information
        m_starObject.transform.localPosition = m_currentSprite.starOpenOffset;

        m_starTween.delay = m_starOpenDelay;
        // Clears any DestroyPopup callback left on the star by an earlier close, so the open star
        // does not destroy the popup.
        UIUtils.SetLastTweenCallback(m_starObject, TG_STAR, null, false);
        UIUtils.ReenableTweens(m_starObject, TG_STAR, false, true, true, false);
    }

    private void OnOpenAnimationComplete()
    {
        if(m_closing)   //If player clicks closed while opening
        {
            return;
        }

        // The callback stays on the default group, so each replay from ResetAnimation schedules
        // the next one, e.g. a delay of 2 gives a 2-second pause after every play.
        UIUtils.SetLastTweenCallback(m_currentSprite.sprite, TG_DEFAULT, ()=>{if (!m_closing) Invoke("ResetAnimation", m_currentSprite.m_repeatDelay);}, false);
        UIUtils.ReenableTweens(m_currentSprite.sprite, TG_DEFAULT, false, true, true, true);
    }

    private void ResetAnimation()
    {
        bool restartParticles = m_currentSprite.m_restartParticles;
        UIUtils.ReenableTweens(m_currentSprite.sprite, TG_DEFAULT, false, true, true, restartParticles);
    }

    protected override void OnClose()
    {
        // Stops a scheduled repeat from restarting the idle loop once closing has begun.
        CancelInvoke("ResetAnimation");
        UIUtils.SetLastTweenCallback(m_currentSprite.sprite, TG_DEFAULT, StartCloseAnimation, false);
        // During the repeat pause the default group is idle, so it is replayed once to make its
        // callback start the close.
        if (!UIUtils.IsTweenPlaying(m_currentSprite.sprite, TG_DEFAULT))
        {
            UIUtils.ReenableTweens(m_currentSprite.sprite, TG_DEFAULT, false, true, true, false);
        }
    }

    void StartCloseAnimation()
    {
        //Stop the bouncing and play close
        UIUtils.StopTweens(m_currentSprite.sprite, TG_DEFAULT, false, true, true, false);

        //Start close animation
        UIUtils.SetLastTweenCallback(m_currentSprite.m_useStarOnClose ? m_starObject : m_currentSprite.sprite, 
            m_currentSprite.m_useStarOnClose ? TG_STAR : TG_CLOSE, DestroyPopup, false);
        // The close group is played whether or not the star decides when the popup is destroyed.
        UIUtils.ReenableTweens(m_currentSprite.sprite, TG_CLOSE, false, true, true, true);

        //Set star information
        if (m_currentSprite.m_useStarOnClose)
        {
            m_starObject.transform.localPosition = m_currentSprite.starCloseOffset;
            m_starTween.delay = m_starCloseDelay;
            UIUtils.ReenableTweens(m_starObject, TG_STAR, false, true, true, false);
        }
    }
}
