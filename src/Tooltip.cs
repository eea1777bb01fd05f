/*
 * Shows one shared tooltip, loaded from the UI/UI_Tooltip resource on first use and attached to
 * the UI camera. ShowTooltip places it at the target plus an offset, wraps text wider than
 * m_maxWidth and shifts it sideways to stay on screen. Update hides it after m_displayTime
 * seconds, and any input hides it unless the forced-timer flag was passed. OnDestroy clears the
 * static instance, so the next ShowTooltip loads a fresh one.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour 
{
    public UILabel m_textLabel;

    public Vector3 m_displayOffset = new Vector3(0.0f, 50.0f, 0.0f);
    public float m_displayTime = 5.0f;
    /// <summary>
    /// Widest label width before the text is wrapped onto more lines.
    /// </summary>
    public int m_maxWidth = 160;
    
    private Transform m_target;
    private float m_displayStartTime;
    private bool m_bForceTimer;
    
    // The Tooltip instance.
    private static Tooltip sm_instance;

    /// <summary>
    /// If the loaded object has no Tooltip component, sm_instance stays null and no input handler
    /// is added.
    /// </summary>
    private static void CreateInstance()
    {
        // Load the Tooltip.
        GameObject tooltipObj = UIUtils.InstantiateFromString("UI/UI_Tooltip", false);
        
        if(tooltipObj != null)
        {
            sm_instance = tooltipObj.GetComponent<Tooltip>();
            if(sm_instance == null)
            {
                return;
            }
            
            // Attach the tooltip to the UI camera.
            UIUtils.AttachToUICamera(tooltipObj.transform);

            // Added once per created instance and removed in OnDestroy.
            InputSystem.onAnyInput += sm_instance.OnAnyInputEvent;
        }
    }

    // Show the tooltip on the target
    public static void ShowTooltip(Transform a_target, string a_text, bool a_bForceTimer = false)
    {
        if (sm_instance == null)
            CreateInstance();

        ShowTooltip(a_target, a_text, sm_instance.m_displayOffset, a_bForceTimer);
    }

    // Show the tooltip on the target with the defined offset
    public static void ShowTooltip(Transform a_target, string a_text, Vector3 a_displayOffset, bool a_bForceTimer = false)
    {
        if (sm_instance == null)
            CreateInstance();

        if(sm_instance == null)
        {
            return;
        }

        // The target's world position is copied first, then the offset is added in local space.
        sm_instance.transform.position = a_target.position;
        sm_instance.transform.localPosition += a_displayOffset;

        // The label is laid out at its natural width first so it can be measured, e.g. a width of
        // 240 exceeds 160, so it switches to ResizeHeight at width 160 and the text wraps.
        sm_instance.m_textLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        sm_instance.m_textLabel.text = a_text;
        sm_instance.gameObject.SetActive(true);
        sm_instance.m_displayStartTime = Time.time;
        sm_instance.m_target = a_target;
        sm_instance.m_bForceTimer = a_bForceTimer;

        if (sm_instance.m_textLabel.width > sm_instance.m_maxWidth)
        {
            sm_instance.m_textLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
            sm_instance.m_textLabel.width = sm_instance.m_maxWidth;
            sm_instance.m_textLabel.ProcessText();
        }

        // Need to reset the label to get new bounds values.
        foreach (UIWidget widget in sm_instance.GetComponentsInChildren<UIWidget>())
        {
            widget.ResetAndUpdateAnchors();
        }

        Bounds boundaries = NGUIMath.CalculateAbsoluteWidgetBounds(sm_instance.transform);
        // Index 3 gives the screen's right edge and index 1 its left edge; both checks run, so a
        // tooltip wider than the screen ends up aligned to the left edge.
        Vector3[] corners = UICamera.currentCamera.GetWorldCorners();

        // Check if part of it is outside of the screen
        if (boundaries.max.x > corners[3].x)
        {
            // Move it left until the boundaries are inside the screen
            sm_instance.transform.position += Vector3.right * (corners[3].x - boundaries.max.x);
        }
        if (boundaries.min.x < corners[1].x)
        {
            // Move it right until the boundaries are inside the screen
            sm_instance.transform.position += Vector3.right * (corners[1].x - boundaries.min.x);
        }
    }

    public static void CloseTooltip()
    {
        if (sm_instance == null || !sm_instance.gameObject.activeInHierarchy)
        {
            return;
        }

        sm_instance.gameObject.SetActive(false);
    }

    public static void DestroyTooltip()
    {
        if(sm_instance == null)
        {
            return;
        }

        // Destroying the object runs OnDestroy, which clears sm_instance.
        GameObject.DestroyImmediate(sm_instance.gameObject);
    }

    public static bool IsSameTarget(Transform a_target)
    {
        if (sm_instance == null || sm_instance.m_target == null)
            return false;

        return (sm_instance.m_target == a_target);
    }
    
    // Update is called once per frame
    void Update () 
    {
        if(!gameObject.activeInHierarchy)
        {
            return;
        }
        
        // With m_displayTime 5, the tooltip closes on the first frame more than 5 seconds after it
        // was shown.
        if(Time.time - m_displayStartTime > m_displayTime)
        {
            CloseTooltip();    
        }    
    }

    void OnDestroy()
    {
        sm_instance = null;
        InputSystem.onAnyInput -= OnAnyInputEvent;
    }

    void OnAnyInputEvent()
    {
        // A forced timer keeps the tooltip open through input until the display time ends.
        if (m_bForceTimer)
            return;

        CloseTooltip();
    }
}
