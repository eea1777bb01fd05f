/*
 * Snaps a transform, found through the source object's data cache, to a fixed position and/or
 * Euler rotation. InitializeAction packs the six saved float fields into two vectors, and
 * RunCommand later looks up the transform by its saved id and applies whichever of the two is
 * enabled. Every exit returns true, including when the context, source object, cache or transform
 * is missing.
 */
using UnityEngine;


public class ResetTransformAction : KeyFrameAction {

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bResetPosition = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fXPositionVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fYPositionVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fZPositionVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bResetRotation = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fXRotationVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fYRotationVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fZRotationVal = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sTransformId = string.Empty;

    /// <summary>
    /// Filled only by InitializeAction; until then both vectors are zero, so an earlier RunCommand
    /// would apply the origin and an identity rotation.
    /// </summary>
    protected Vector3 m_position = new Vector3();
    protected Vector3 m_rotation = new Vector3();


    // ***********************************************************************
    public ResetTransformAction() {
    }

    // ***********************************************************************
    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        m_position.Set( m_fXPositionVal, m_fYPositionVal, m_fZPositionVal );
        m_rotation.Set( m_fXRotationVal, m_fYRotationVal, m_fZRotationVal );
    }

    // ***********************************************************************
    public override bool RunCommand(GameActionContext a_context)
    {
        if ( a_context == null )
        {
            return true;
        }

        var sourceGameObject = a_context.SourceGameObject;
        if ( sourceGameObject == null )
        {
            return true;
        }

        // Reset character position to timeline position.
        var dataCache = sourceGameObject.GetComponentInChildren< DataCacheBehavior >();
        if ( dataCache == null )
        {
            return true;
        }

        // Only the transform registered under m_sTransformId is moved, not the source object's own
        // transform.
        var xform = dataCache.GetTransform( m_sTransformId );
        if ( xform == null )
        {
            return true;
        }

        // Position and rotation flags are independent; with both false the action does only the
        // lookups.
        if ( m_bResetPosition )
        {
            xform.position = m_position;
        }

        if ( m_bResetRotation )
        {
            // Quaternion.Euler reads the vector as degrees, applied about Z, then X, then Y; e.g.
            // (0, 90, 0) turns the object to face world +X.
            xform.rotation = Quaternion.Euler( m_rotation );
        }

        return true;
    }
}
