using UnityEngine;

public class TooltipBehavior : MonoBehaviour 
{
    public LocalizationText m_toolTipText;
    public bool m_useOffsetOverride = false;
    public Vector3 m_displayOffsetOverride;

    private Transform m_transform;

	// Use this for initialization
	void Start () 
    {
        m_transform = this.transform;
	}

    void OnDestroy()
    {
        // The tooltip is shared, so destroying any one TooltipBehavior removes it for every owner.
        // It is created again on the next show.
        Tooltip.DestroyTooltip();
    }

    /// <summary>
    /// Callback for when the tooltip is clicked. This will show the tooltip with the specified text.
    /// </summary>
    public void OnToolTipClicked()
    {
        if (m_useOffsetOverride)
            Tooltip.ShowTooltip(m_transform, m_toolTipText.Text, m_displayOffsetOverride);
        else
            Tooltip.ShowTooltip(m_transform, m_toolTipText.Text);
    }
}
