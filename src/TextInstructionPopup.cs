/*
 * Shows a text instruction popup with an optional close button and one direction arrow. OnInit
 * fits the label to the text, shows the arrow matching the requested direction and samples the
 * open tweens at time 0 so the popup starts in its pre-open pose. OnOpen and OnClose play the open
 * and close groups, and the end of the close group calls DestroyPopup. Closing by the button sets
 * m_clickedToClose, which skips the close-sound group.
 */
using UnityEngine;

class TextInstructionPopup : InstructionPopup
{
    public UILabel m_instructionText;
    public UIButton m_closeButton;
    public int m_defaultWidth;

    public UISprite[] m_arrows = new UISprite[4];

    private bool m_clickedToClose;

    private static readonly int OPEN_TWEEN_GROUP = 1;
    private static readonly int CLOSE_TWEEN_GROUP = 2;
    private static readonly int CLOSE_SOUND_TWEEN_GROUP = 3;

    protected override void OnInit(InstructionPopupParams a_popupParams)
    {
        // Width is reset to the default before fitting, so each text is fitted from the same
        // starting width.
        m_instructionText.width = m_defaultWidth;
        m_instructionText.text = a_popupParams.text.Text.Trim();

        UIUtils.FitToWords(m_instructionText);
        UIUtils.FitForPunctuation(m_instructionText);

        // Setup the arrow
        int index;
        // m_arrows needs one entry per InstructionPopupArrowDirection value; only the matching
        // index stays active.
        for (index = 0; index < System.Enum.GetValues(typeof(InstructionPopupArrowDirection)).Length; ++index)
        {
            m_arrows[index].gameObject.SetActive(index == (int)a_popupParams.m_arrowDirection);
        }

        m_closeButton.gameObject.SetActive(a_popupParams.m_closable);
        EventDelegate.Set(m_closeButton.onClick, OnCloseButton);
        BoxCollider col = m_closeButton.GetComponent<BoxCollider>();
        if (col && a_popupParams.m_closable)
        {
            col.enabled = true;
        }

        // Prepare the animations to go off screen, and call the animation initialization
        UIUtils.SampleTweens(gameObject, OPEN_TWEEN_GROUP, 0.0f, false, false);
    }

    protected override void OnOpen()
    {
        UIUtils.ReenableTweens(gameObject, OPEN_TWEEN_GROUP, false, true, true, false);
    }

    protected override void OnClose()
    {
        // The sound group plays only when the close did not come from the close button.
        if (!m_clickedToClose)
        {
            UIUtils.ReenableTweens(gameObject, CLOSE_SOUND_TWEEN_GROUP, false, true, true, false);
        }
        UIUtils.SetLastTweenCallback(gameObject, CLOSE_TWEEN_GROUP, DestroyPopup);
        UIUtils.ReenableTweens(gameObject, CLOSE_TWEEN_GROUP, false, true, true, false);
    }

    public void OnCloseButton()
    {
        m_clickedToClose = true;
        CloseWindow(false);
    }
}
