/*
 * Copies a localized text into the target label each time the component is enabled, unless either
 * is unassigned.
 */
using UnityEngine;

public class UILabelLocalizedText : MonoBehaviour {

    [SerializeField]
    private UILabel m_targetLabel;

    [SerializeField]
    private LocalizationText m_text;

	public void OnEnable()
    {
		if (m_targetLabel == null || m_text == null)
        {
            return;
        }

        m_targetLabel.text = m_text.Text;
    }
}
