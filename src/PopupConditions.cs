/*
 * Defines conditions a popup waits on before it shows. A caller runs Start once with the owning
 * object, polls IsSatisfied, and calls Cleanup when done. The base class is satisfied at once, and
 * its Start and Cleanup do nothing. One condition waits out a time span, either from Time.time or
 * from a PersistentUseTimer. Another waits for the shop window to load, and a third waits for
 * named UI buttons to be pressed, optionally disabling every other UI collider until Cleanup
 * restores them.
 */
using UnityEngine;

public abstract class PopupCondition
{
  public virtual void Start( GameObject a_parent ) { }
  public virtual bool IsSatisfied()
  {
    return true;
  }
  public virtual void Cleanup() { }
}

[System.Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class TimerCondition : PopupCondition
{
  /// <summary>
  /// Seconds to wait. In real-time mode it is cast to int for the persistent timer, so 2.9 becomes
  /// 2.
  /// </summary>
  public float m_time = 0.0f;
  public bool m_realTime = false;
  private float m_startTime;
  private PersistentUseTimer m_realTimer;

  public override void Start( GameObject a_parent )
  {
    if ( m_realTime )
    {
      m_realTimer = new PersistentUseTimer( 0, (int)m_time );
    }
    else
    {
      m_startTime = Time.time;
    }
  }

  public override bool IsSatisfied()
  {
    if ( m_realTime )
    {
      return m_realTimer.IsDone();
    }

    // The comparison is strict, so with m_time 0 the condition fails in the frame Start ran and
    // passes once Time.time has advanced.
    return Time.time - m_startTime > m_time;
  }
}

[System.Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class ShopLoadedCondition : PopupCondition
{
  public override void Start( GameObject a_parent )
  {
    
  }

  public override bool IsSatisfied()
  {
    return ShopWindow.IsLoaded();
  }
}

[System.Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class ButtonPressedCondition : PopupCondition
{
  public System.Collections.Generic.List<string> m_buttonNames = new System.Collections.Generic.List<string>();
  public bool m_lockOtherButtons = false;

  private bool m_buttonHit;
  private UIPopupHelper m_helper;

  private System.Collections.Generic.List<GameObject> m_buttons = new System.Collections.Generic.List<GameObject>();
  private System.Collections.Generic.List<BoxCollider> m_lockedButtons = new System.Collections.Generic.List<BoxCollider>();

  public override void Start( GameObject a_parent )
  {
    // The helper on the parent is a second completion path: buttons that have a UIButton activate
    // it instead of setting m_buttonHit.
    m_helper = a_parent.GetOrAddComponent<UIPopupHelper>();
    // Scans every active BoxCollider in the scene, but only colliders on the UI layer are watched
    // or locked.
    foreach ( BoxCollider col in Object.FindObjectsOfType<BoxCollider>() )
    {
      GameObject obj = col.gameObject;
      if ( obj.layer == Constants.UI_LAYER )
      {
        if ( m_buttonNames.Contains( obj.name ) )
        {
          AddButton( obj );
        }
        else if ( m_lockOtherButtons && col.enabled )
        {
          // Only colliders that were enabled are recorded, so Cleanup re-enables just the ones
          // this condition turned off.
          m_lockedButtons.Add( col );
          col.enabled = false;
        }
      }
    }
  }

  public override bool IsSatisfied()
  {
    return m_buttonHit || m_helper.IsActivated();
  }

  public override void Cleanup()
  {
    foreach ( GameObject obj in m_buttons )
    {
      if ( !obj )
      {
        continue;
      }

      UIButton button = obj.GetComponent<UIButton>();
      if ( button )
      {
        // Detaches with the same UIButton test AddButton used, so each button is unhooked the way
        // it was hooked.
        EventDelegate.Remove( button.onClick, m_helper.Activate );
      }
      else
      {
        UIEventListener listener = UIEventListener.Get( obj );
        listener.onClick -= OnButtonClicked;
        listener.onPress -= OnButtonHit;
      }

      UIDragScrollView drag = obj.GetComponent<UIDragScrollView>();
      if ( drag )
      {
        drag.enabled = true;
      }
    }
    m_buttons.Clear();

    foreach ( BoxCollider col in m_lockedButtons )
    {
      if ( !col )
      {
        continue;
      }

      col.enabled = true;
    }
    m_lockedButtons.Clear();

    m_buttonHit = false;

    // Resets the shared helper so a later Start on this condition does not see the earlier
    // activation.
    m_helper.Reset();
  }

  private void OnButtonClicked( GameObject a_object )
  {
    OnButtonHit( a_object, true );
  }

  private void OnButtonHit( GameObject a_object, bool a_pressed )
  {
    if ( a_pressed )
    {
      m_buttonHit = true;
    }
  }

  private void AddButton( GameObject a_button )
  {
    // Don't lock close buttons
    if ( a_button.name == "btn_close_sm2" || a_button.name == "btn_next" )
    {
      return;
    }

    // Drag-scroll on a watched button is switched off below and switched back on in Cleanup.
    m_buttons.Add( a_button );

    UIButton button = a_button.GetComponent<UIButton>();
    if ( button )
    {
      EventDelegate.Add( button.onClick, m_helper.Activate );
    }
    else
    {
      UIEventListener listener = UIEventListener.Get( a_button );
      // If the listener already has click handlers, onClick is hooked; otherwise onPress is
      // hooked, and only the press-down (a_pressed true) counts as a hit.
      if ( listener.onClick != null )
      {
        listener.onClick += OnButtonClicked;
      }
      else
      {
        listener.onPress += OnButtonHit;
      }
    }

    UIDragScrollView drag = a_button.GetComponent<UIDragScrollView>();
    if ( drag )
    {
      drag.enabled = false;
    }
  }
}
