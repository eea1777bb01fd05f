/*
 * Drags a cloned portrait instead of the item itself. On drag start it reads the character from
 * the item's DataHolder, lets ShouldStartDrag veto the drag, and builds a non-interactive portrait
 * clone under UIDragDropRoot.root. Move events shift the clone by each delta, and release
 * re-enables the clone's input part, removes it and resets the drag state through ClearDragging.
 */
using UnityEngine;

public class CloneDragDropItem : UIDragDropItem
{
    protected Transform m_clonedButtonTrans;
    protected CharacterDataInstance m_currentCharacter;

    protected override void OnDragDropStart()
    {
        // The 'as' cast yields null when the held data is not a CharacterDataInstance, which the
        // next check treats like a veto.
        m_currentCharacter = GetComponent<DataHolder>().m_data as CharacterDataInstance;

        if (m_currentCharacter == null || !ShouldStartDrag())
        {
            // Aborting clears both the cached character and the base drag flags, so later move and
            // release calls find no clone and do nothing but reset.
            m_currentCharacter = null;
            ClearDragging();
            return;
        }

        // The clone is created under the original item's parent, so copying the item's local
        // position below places it exactly over the item before it is reparented.
        GameObject portrait = CharacterSelectionWindow.CreateCharacterPortraitButton(m_currentCharacter, this.mTrans.parent,
                                CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE);

        CharacterSelectionWindow.UpdateDynamicButton(portrait, CharacterSelectionWindow.DynamicButtonType.None);

        m_clonedButtonTrans = portrait.transform;
        m_clonedButtonTrans.localPosition = this.mTrans.localPosition;
        m_clonedButtonTrans.localRotation = this.mTrans.localRotation;
        m_clonedButtonTrans.localScale = Vector3.one;
        // Unity's parent setter keeps the world position, so the clone stays over the original
        // item while now living under the drag root.
        m_clonedButtonTrans.parent = UIDragDropRoot.root;

        Vector3 position = m_clonedButtonTrans.localPosition;
        // Flattening z keeps the clone on the drag root's plane whatever depth the original item
        // had in its table.
        position.z = 0;
        m_clonedButtonTrans.localPosition = position;

        // We need to reset the scale of the ballons to make sure they're
        // scaled correctly after attaching a new parent object
        m_clonedButtonTrans.localScale = Vector3.one;
        
        // Only the first of UIButton, 3D collider or 2D collider found is disabled;
        // OnDragDropRelease re-enables in the same order, so both pick the same part.
        UIButton button = portrait.GetComponent<UIButton>();
        if (button != null)
        {
            button.isEnabled = false;
        }
        else if (portrait.collider != null)
        {
            portrait.collider.enabled = false;
        }
        else if (portrait.collider2D != null)
        {
            portrait.collider2D.enabled = false;
        }

        // notify the table of the new sprite.
        NGUITools.MarkParentAsChanged(m_clonedButtonTrans.gameObject);
        
        // Stores the UI root and the touch that began this drag in the base class fields used
        // while dragging.
        mRoot = NGUITools.FindInParents<UIRoot>(mTrans);
        mTouchID = UICamera.currentTouchID;
    }
    protected override void OnDragDropMove(Vector2 delta)
    {
        if (m_clonedButtonTrans == null)
        {
            return;
        }

        // The delta is added straight to the clone's local position, so the clone moves in the
        // drag root's local units.
        m_clonedButtonTrans.localPosition += new Vector3(delta.x, delta.y);
    }
    protected override void OnDragDropRelease(GameObject surface)
    {
        if (m_clonedButtonTrans != null)
        {
            UIButton button = m_clonedButtonTrans.GetComponent<UIButton>();
            if (button != null)
            {
                button.isEnabled = true;
            }
            else if (m_clonedButtonTrans.collider != null)
            {
                m_clonedButtonTrans.collider.enabled = true;
            }
            else if (m_clonedButtonTrans.collider2D != null)
            {
                m_clonedButtonTrans.collider2D.enabled = true;
            }


            m_clonedButtonTrans.localScale = Vector3.one;

            // Clearing the reference after removal makes later move calls return early until a new
            // drag creates another clone.
            CharacterSelectionWindow.RemovePortraitButton(m_clonedButtonTrans.gameObject);
            m_clonedButtonTrans = null;
        }

        m_currentCharacter = null;

        ClearDragging();
    }
    /// <summary>
    /// Subclasses override this to refuse a drag for a valid character; returning false runs the
    /// abort path in OnDragDropStart.
    /// </summary>
    protected virtual bool ShouldStartDrag()
    {
        return true;
    }
    protected void ClearDragging()
    {
        mDragging = false;
        mPressed = false;
        // int.MinValue marks that no touch owns the drag any more.
        mTouchID = int.MinValue;
    }
}
