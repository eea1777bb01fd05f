/*
 * Copies the inspector alpha onto this object's UIWidget and UIPanel in Awake, skipping whichever
 * is absent.
 */
using UnityEngine;

public class InitialAlpha : MonoBehaviour
{
    public float alpha;
    
    void Awake()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if(widget)
        {
            widget.alpha = alpha;
        }
        
        UIPanel panel = GetComponent<UIPanel>();
        if(panel)
        {
            panel.alpha = alpha;
        }
    }
}
