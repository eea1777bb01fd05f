using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One dark backdrop is shared by every open menu and sits under whichever registered menu has the
/// highest UIPanel depth; it lives only while at least one menu is registered.
/// </summary>
public class MenuBackdrop : MonoBehaviour
{
	public class DepthComparer : IComparer<MenuBackdrop>
	{
		public DepthComparer()
		{
		}

#region IComparer< MenuBackdrop > implementation

		public int Compare( MenuBackdrop a_left, MenuBackdrop a_right )
		{
			UIPanel leftPanel = a_left.GetComponentInParent<UIPanel>();
			UIPanel rightPanel = a_right.GetComponentInParent<UIPanel>();
			// Ascending depth, so after sorting the last entry is the topmost menu.
			return leftPanel.depth.CompareTo(rightPanel.depth);
		}

#endregion
	}

#region Member Variables
	[PropertyFlags( PropertyFlags.PF_SAVE ) ] public UnityEngine.GameObject m_backdropParent = null;
	[PropertyFlags( PropertyFlags.PF_SAVE ) ] public List<EventDelegate> m_backdropButtonCallback = new List<EventDelegate>();
	[PropertyFlags( PropertyFlags.PF_SAVE ) ] public bool m_useButton = true;

	/// <summary>
	/// Shared by all instances; created by the first AddBackdrop and released when the stack
	/// empties.
	/// </summary>
	private static GameObject m_backdrop = null;
	private static List<MenuBackdrop> m_backdropParentStack = new List<MenuBackdrop>();
#endregion

#region Unity Functions
	// Use this for initialization.
	void Start()
	{
		AddBackdrop();
	}
#endregion

	//The pool manager will run this when it is about to reset all the objects.
	private void PoolManagerReset()
	{
		AddBackdrop();
	}

	private void OnDestroy()
	{
		RemoveBackdrop();
	}

	private void OnReturnToPool()
	{
		//If an object with a Menu Backdrop script is destroyed we need to remove it from the parent stack and find a new one.
		RemoveBackdrop();
	}

	private void AddBackdrop()
	{
		// Start and PoolManagerReset can both run for one object, so a repeat add is ignored to
		// keep each menu in the stack only once.
		if ( m_backdropParentStack.Contains( this ) )
			return;

		if ( m_backdrop == null )
		{
			m_backdrop = UIUtils.InstantiateFromString( "UI/UI_FloatingDarkScreen.prefab" );

			//attach to ui camera
			Camera uiCamera = UIUtils.GetUICamera();
			if ( uiCamera )
			{
				UISprite sprite = m_backdrop.GetComponent<UISprite>();
				sprite.SetAnchor( uiCamera.gameObject );
			}
		}


		//Add ourselves to the stack
		m_backdropParentStack.Add( this );

        //Sort the backdrop parents by panel depth
		m_backdropParentStack.Sort(new DepthComparer());

		//Get the last entry in the stack, the backdrop parent with the highest panel depth.
		MenuBackdrop backdrop_parent = m_backdropParentStack[ m_backdropParentStack.Count - 1 ];
		// The whole backdrop is re-parented to the topmost menu, which may not be the one just
		// added.
		backdrop_parent.InitBackdrop();
	}

	private void RemoveBackdrop()
	{
		//Nothing more to do than leave the stack if it is empty or there is no backdrop
		if ( m_backdropParentStack.Count == 0 || m_backdrop == null )
		{
			m_backdropParentStack.Remove( this );
			return;
		}

		//Remove ourselves from the stack
		m_backdropParentStack.Remove( this );

		//If there are no more backdrops then destroy the backdrop
		if ( m_backdropParentStack.Count == 0 )
		{
			// Pooled objects go back to the pool deactivated; without a pool manager the backdrop
			// is destroyed outright.
			if ( BaseClient.HasInstance && BaseClient.Instance.PoolManager != null )
			{
				m_backdrop.SetActive( false );
				BaseClient.Instance.PoolManager.ReturnObject( m_backdrop );
			}
			else
			{
				Destroy( m_backdrop );
			}

			// Cleared either way so the next AddBackdrop instantiates a fresh one.
			m_backdrop = null;
			return;
		}

		// The backdrop moves to the next-highest menu still open.
		MenuBackdrop backdrop_parent = m_backdropParentStack[ m_backdropParentStack.Count - 1 ];
		backdrop_parent.InitBackdrop();
	}

	private void InitBackdrop()
	{
		UIButton button = m_backdrop.GetComponent<UIButton>();
		button.enabled = m_useButton;
		// Copied so later edits to the backdrop button never change this menu's own callback list.
		button.onClick = new List<EventDelegate>( m_backdropButtonCallback );

		BoxCollider collider = m_backdrop.GetComponent<BoxCollider>();
		collider.enabled = m_useButton;

		//If the backdrop parent is specified then lets attach it to that parent
		if ( m_backdropParent )
		{
			// Re-parenting keeps the old local offset and scale, so both are reset below.
			m_backdrop.transform.parent = m_backdropParent.transform;
		}
		//Otherwise lets attach it to the uicamera
		else
		{
			UIUtils.AttachToUICamera(m_backdrop.transform);
		}

		//reset the backdrops position to 0 and 100% scale
		m_backdrop.transform.localPosition = Vector3.zero;
		m_backdrop.transform.localScale = Vector3.one;

		//enable the sprite
		UISprite sprite = m_backdrop.GetComponent<UISprite>();
		sprite.enabled = true;

		//gotta mark as changed otherwise this wont display on the UI CAmera
		NGUITools.MarkParentAsChanged(m_backdrop);
	}
}
