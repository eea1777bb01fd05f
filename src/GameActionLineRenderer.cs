/*
 * Draws a beam from a source node on the owner toward its first target, using a pooled line prefab
 * plus optional cap and hit objects. On a first run, ApplyLineRenderer.RunCommand creates these
 * objects and records them in the context's extended data under IDs hashed from m_timelineID. On a
 * later run with the same context it finds them there and only updates the beam length.
 * GetRenderEndPoint takes the length from the first target's distance, shortened by any obstacle a
 * sphere cast meets, and SwitchLineCap shows the hit object at the end when there are targets and
 * the cap otherwise. Stop returns the recorded objects to the pool, and RemoveLineRenderer does
 * the same and clears the recorded references.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class ApplyLineRenderer : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sSourceNode = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAbilityLineTargetDistanceOverride;

	/// <summary>
	/// Beam length used when no target or obstacle sets one. It is copied into m_endPoint.y at
	/// initialization and replaced by the ability's line distance when the override applies.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fMaxRenderDistance = 25.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_lineRenderPrefab;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_lineRenderCap;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_lineRenderHit;

	/// <summary>
	/// Only the y component is used: the beam runs along the line object's local y axis, and y also
	/// limits the obstacle sphere cast.
	/// </summary>
	protected Vector3 m_endPoint = Vector3.zero;

	/// <summary>
	/// Zero means no timeline ID was set. RunCommand then creates fresh objects on every run
	/// without recording them, and Stop has nothing to return.
	/// </summary>
	protected int m_hashedTimelineID = 0;

	protected int m_hashedCapId = 0;

	protected int m_hashedHitId = 0;
	/// <summary>
	/// Keys the source transform chosen on the creating run, so later runs can check that this
	/// anchor still exists.
	/// </summary>
	protected int m_hashedTransformId = 0;

	public ApplyLineRenderer()
	{
	}

	public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
	{
		base.InitializeAction(a_owner, a_parent);
		// generate the extended data id, if there is an id available
		if (!string.IsNullOrEmpty(m_timelineID))
		{
			m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
			m_hashedCapId = ExtendedContextData.GenerateID(m_timelineID+"_CAP");
			m_hashedHitId = ExtendedContextData.GenerateID(m_timelineID+"_HIT");
			m_hashedTransformId = ExtendedContextData.GenerateID(m_timelineID + "_TRANSFORM");
			// Clearing the string makes a repeated InitializeAction skip this block, keeping the
			// hashes from the first call.
			m_timelineID = null;
		}
		// Uses the current m_fMaxRenderDistance, which RunCommand may already have replaced with
		// an ability's line distance.
		m_endPoint = new Vector3(0, m_fMaxRenderDistance, 0);
	}

	/// <summary>
	/// Requests a pooled instance of the prefab and, when the hash is nonzero, records it with the
	/// parent scale in the context under that hash. A null prefab or a failed request returns null
	/// and records nothing.
	/// </summary>
	protected GameObject InitializeObject(GameObject a_object, int a_iHashId, GameActionContext a_context, float a_fParentScale)
	{
		if (a_object)
		{
			GameObject pCoreObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(a_object);
			if (pCoreObject == null)
			{
				return null;
			}
			if (0 != a_iHashId)
			{
				GameObjectContextData gameObjectContext = new GameObjectContextData();
				gameObjectContext.GameObject = pCoreObject;
				gameObjectContext.Scale = a_fParentScale;
				a_context.AddExtendedData(a_iHashId, gameObjectContext);
			}
			return pCoreObject;
		}
		return null;
	}

	public override bool RunCommand( GameActionContext a_context )
	{
		if (a_context == null)
		{
			return true;
		}
		
		GameObject ownerObject = a_context.SourceGameObject;
		if (!ownerObject)
		{
			return true;
		}
	    //get targets
	    List<GameObject> targets = null;
        CommandTargetData commandTargets = a_context.GetDataByType<CommandTargetData>();
        targets = commandTargets.GetTargets();
		//determine if we need to create a new effect or reuse the extended data
		bool bNew = true;
		GameObject lineRenderObject = null;
		GameObject lineRenderCap = null;
		GameObject lineRenderHit = null;
		Transform sourceTransform = null;
		Transform lineRenderTransform = null;
		GameObjectContextData pExtendedObject = null;
		float fParentScale = 1.0f;
		// With a timeline ID, the context may already hold objects from an earlier run; finding a
		// live line object switches to the reuse path.
		if (m_hashedTimelineID != 0)
		{
			TransformContextData transformData = a_context.GetExtendedDataByType<TransformContextData>(m_hashedTransformId);
			if (null != transformData)
			{
				sourceTransform = transformData.Transform;
				// If the recorded transform has since been destroyed, the run ends without
				// drawing.
				if (!sourceTransform)
				{
					LogAction(a_context,Platform.Logging.LogLevel.Status,"No Transform found in extended context data!");
					return true;
				}
			}
			pExtendedObject = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
			if (null != pExtendedObject)
			{
				lineRenderObject = pExtendedObject.GameObject;
				if (lineRenderObject)
				{
					bNew = false;
					lineRenderTransform = lineRenderObject.transform;
					fParentScale = pExtendedObject.Scale;
				}
				else
				{
					// An entry whose object is gone is treated as an error rather than as a reason
					// to create a new object.
					LogAction(a_context,Platform.Logging.LogLevel.Error,"Context data exists, but line renderer object is null");
					return true;
				}
			}
			// Cap and hit are looked up only when the line itself was found; either may be absent,
			// as both are optional.
			if(!bNew)
			{
				pExtendedObject = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedCapId);
				if (null != pExtendedObject)
		    {
						lineRenderCap = pExtendedObject.GameObject;
				}
				pExtendedObject = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedHitId);
				if (null != pExtendedObject)
				{
					lineRenderHit = pExtendedObject.GameObject;
				}
			}
		}
		//create a new object if necessary
		if (bNew)
		{
	        // The source node and the skin's x scale come from the owner's DataCacheBehavior. The
	        // scale later converts world distances into the line's local length.
	        DataCacheBehavior dataBhvr = ownerObject.GetComponentInChildren<DataCacheBehavior>();
			if (dataBhvr)
			{
	            sourceTransform = dataBhvr.GetTransform(m_sSourceNode);
	            if(dataBhvr.SkinBhvr)
	            {
	                GameObject tmpSkin = dataBhvr.SkinBhvr.SkinObject;
	                if (tmpSkin)
	                {
	                    fParentScale = tmpSkin.transform.localScale.x;
	                }
	            }
			}
			if (!sourceTransform)
			{
				// Without a resolvable node, the owner's own transform anchors the beam.
				LogAction(a_context,Platform.Logging.LogLevel.Warning,"No source transform found.  Setting line render base parent transform to the owner's transform!");
				sourceTransform = ownerObject.transform;
			}

			// Recorded before the prefab check, so even a run that fails below leaves the anchor
			// in the context.
			TransformContextData transformContextData = new TransformContextData();
			transformContextData.Transform = sourceTransform;
			a_context.AddExtendedData(m_hashedTransformId, transformContextData);
			if (m_lineRenderPrefab == null)
			{
				LogAction(a_context,Platform.Logging.LogLevel.Error,"Effect Prefab is null");
				return true;
			}
			lineRenderObject = InitializeObject(m_lineRenderPrefab, m_hashedTimelineID, a_context, fParentScale);
			if(!lineRenderObject)
			{
				LogAction(a_context,Platform.Logging.LogLevel.Error,"Error while Initializing Line Render!");
				return true;
			}
	        
	        // parent to the source node and set starting point
			lineRenderTransform = lineRenderObject.transform;
			// Parenting makes the line follow the source node as it moves and turns.
			PoolManager.SetObjectParent(lineRenderTransform, sourceTransform);
			lineRenderTransform.forward = sourceTransform.forward;
	        lineRenderTransform.localPosition = Vector3.zero;
	        PoolManager.RestartParticleSystems(lineRenderObject);
	        lineRenderTransform.position = sourceTransform.position;

			// Applies only to abilities whose targeting type is TS_LINE. The ability's line
			// distance replaces m_fMaxRenderDistance and the end point, and these fields keep that
			// value for later runs of this action.
			if(m_bAbilityLineTargetDistanceOverride)
			{
				AbilityInstanceActionData abilityActiondata = a_context.GetDataByType<AbilityInstanceActionData>();
				if(abilityActiondata != null && abilityActiondata.GetInstance() != null && abilityActiondata.GetInstance().Template.TargetingType == TargetType.TS_LINE)
				{
					m_fMaxRenderDistance = abilityActiondata.GetInstance().GetLineTargetDistance();
					m_endPoint.y = m_fMaxRenderDistance;
				}
			}
		
	        // Cap and hit are optional. Each is requested and recorded under its own hash, then
	        // parented to the source with zero local offset and rotation so it starts at the beam
	        // origin.
	        lineRenderCap = InitializeObject(m_lineRenderCap, m_hashedCapId, a_context, fParentScale);
			if (lineRenderCap)
			{
				lineRenderCap.transform.position = sourceTransform.position;
			}

	        lineRenderHit = InitializeObject(m_lineRenderHit, m_hashedHitId, a_context, fParentScale);
			if (lineRenderHit)
			{
				lineRenderHit.transform.position = sourceTransform.position;
			}
		    
	        if (lineRenderCap)
	        {
	            if (sourceTransform)
	            {
	                PoolManager.SetObjectParent(lineRenderCap.transform, sourceTransform);
	                lineRenderCap.transform.position = sourceTransform.position;
	                lineRenderCap.transform.localPosition = Vector3.zero;
	                lineRenderCap.transform.localRotation = Quaternion.identity;
	            }
	            else
	            {
	                PoolManager.SetObjectParent(lineRenderCap.transform, ownerObject.transform);
	            }
	            PoolManager.RestartParticleSystems(lineRenderCap);
	        }
	        
	        if (lineRenderHit)
	        {
	            if (sourceTransform)
	            {
	                PoolManager.SetObjectParent(lineRenderHit.transform, sourceTransform);
	                lineRenderHit.transform.position = sourceTransform.position;
	                lineRenderHit.transform.localPosition = Vector3.zero;
	                lineRenderHit.transform.localRotation = Quaternion.identity;
	            }
	            else
	            {
	                PoolManager.SetObjectParent(lineRenderHit.transform, ownerObject.transform);
	            }
	            PoolManager.RestartParticleSystems(lineRenderHit);
	        }
		}
		
		if (!lineRenderObject || !lineRenderTransform)
		{
			LogAction(a_context,Platform.Logging.LogLevel.Error,"LINE RENDER IS NULL!");
			return true;
		}
	
		// get the line render for the GO and set it to the appropriate length,
        LineRenderer[] lineRenderers = lineRenderObject.GetComponentsInChildren<LineRenderer>();
        if (lineRenderers.Length <= 0)
		{
			// A prefab with no LineRenderer is returned to the pool at once.
			LogAction(a_context,Platform.Logging.LogLevel.Error,"No line renderers found on "+lineRenderObject.name);
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(lineRenderObject);
			return true;
		}
        // The target distance is measured from the line object, but the sphere cast's origin and
        // direction come from the owner's transform.
        Vector3 lineRenderEndPoint = GetRenderEndPoint(lineRenderObject.transform, ownerObject.transform, targets, fParentScale, true);
		// Reset on every run, so the line keeps the source node's position and orientation on
		// reuse runs too.
		lineRenderTransform.localPosition = Vector3.zero;
		lineRenderTransform.localRotation = Quaternion.identity;
		
		foreach (LineRenderer renderer in lineRenderers)
		{
			renderer.enabled = true;
			renderer.SetPosition(1, lineRenderEndPoint);
		}
		
		// With targets, the hit object marks the end and the cap is hidden; with none, the cap
		// marks the end and the hit is hidden. TransformPoint turns the local end point into a
		// world position.
		if (null != targets && targets.Count > 0)
		{
			SwitchLineCap(lineRenderHit, lineRenderCap, lineRenderObject.transform.TransformPoint(lineRenderEndPoint));
		}
		else
		{
			SwitchLineCap(lineRenderCap, lineRenderHit, lineRenderObject.transform.TransformPoint(lineRenderEndPoint));
		}
		return true;
	}

	/// <summary>
	/// Hides the inactive object before showing the active one, then moves the active one to the
	/// world end point; either object may be null.
	/// </summary>
	protected void SwitchLineCap(GameObject a_activeCap, GameObject a_inactiveCap, Vector3 a_endPoint)
	{
		if (a_inactiveCap && a_inactiveCap.activeInHierarchy)
		{
			a_inactiveCap.SetActive(false);
		}
		if (a_activeCap)
		{
			if (!a_activeCap.activeInHierarchy)
			{
				a_activeCap.SetActive(true);
			}
			a_activeCap.transform.position = a_endPoint;
		}
	}
	
	/// <summary>
	/// Returns the beam end in the line's local space as (0, length, 0). Example: a first target 20
	/// away with no obstacle at scale 2 gives (0, 10, 0); an obstacle hit at 8 gives (0, 4, 0).
	/// </summary>
	public Vector3 GetRenderEndPoint(Transform a_renderTransform, Transform a_sourceTransform, List<GameObject> a_targetList, float a_fScale, bool a_checkLOS)
	{
		// NaN marks that no distance is known yet, so the first cast hit is taken even when there
		// is no target.
		float fDistance = System.Single.NaN;
		if (null != a_targetList && a_targetList.Count > 0)
		{
			// Only the first target counts; further targets do not affect the length.
			GameObject pObject = a_targetList[0];
			if (pObject)
			{
				fDistance = Vector3.Distance(pObject.transform.position, a_renderTransform.position);
			}
		}
		
		//check ray cast to see if we should shorten the beam
		if (a_checkLOS)
		{
			Vector3 sourcePos = a_sourceTransform.position;
			Vector3 sourceDir = a_sourceTransform.forward;
			// A sphere of radius 3 is cast along the source's forward, up to the current maximum
			// length, against obstacle layers. Any hit closer than the current distance replaces
			// it, so the nearest one wins regardless of hit order.
			RaycastHit[] hits = Physics.SphereCastAll(sourcePos, 3, sourceDir, m_endPoint.y, Constants.OBSTACLE_MASK);
			foreach (RaycastHit hit in hits)
			{
				if(System.Single.IsNaN(fDistance)||hit.distance < fDistance)
				{
					fDistance = hit.distance;
				}
			}
		}
		
		
		if (!System.Single.IsNaN(fDistance))
		{
			// A scale of zero or less leaves the distance unscaled.
			if (a_fScale > 0.0f)
			{
				fDistance = fDistance / a_fScale;
			}
			return new Vector3(0, fDistance, 0);
		}
		else
		{
			// With no target and no hit, the maximum length is used; for example, 25 at scale 2
			// gives 12.5.
			return new Vector3(0, m_endPoint.y / a_fScale, 0);
		}

	}
	
	/// <summary>
	/// Returns the line, cap and hit objects recorded in this context to the pool; the context
	/// entries themselves stay in place.
	/// </summary>
	public override void Stop( GameActionContext a_pContext )
	{
		if (m_hashedTimelineID != 0)
		{
			GameObjectContextData pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
			if (null != pExtendedObject)
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
			}
		}
		if (m_hashedCapId != 0)
		{
			GameObjectContextData pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedCapId);
			if (null != pExtendedObject)
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
			}
		}
		if (m_hashedHitId != 0)
		{
			GameObjectContextData pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedHitId);
			if (null != pExtendedObject)
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
			}
		}
	}
}
/// <summary>
/// Ends a beam started by an ApplyLineRenderer with the same m_timelineID in the same context,
/// since both hash that ID with the same suffixes.
/// </summary>
public class RemoveLineRenderer : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    protected int m_hashedTimelineID = 0;

    protected int m_hashedCapId = 0;

    protected int m_hashedHitId = 0;

    public RemoveLineRenderer()
    {
    }

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);
        // generate the extended data id, if there is an id available
        if (!string.IsNullOrEmpty(m_timelineID))
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
            m_hashedCapId = ExtendedContextData.GenerateID(m_timelineID + "_CAP");
            m_hashedHitId = ExtendedContextData.GenerateID(m_timelineID + "_HIT");
            m_timelineID = null;
        }
    }

    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
        {
            return true;
        }

        // Each recorded object is returned to the pool and its references are cleared, so the
        // entries no longer point at pooled objects.
        GameObjectContextData pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
        if (null != pExtendedObject && pExtendedObject.GameObject != null)
        {
            MonsterClient.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
            pExtendedObject.CoreObject = null;
            pExtendedObject.GameObject = null;
        }
        pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedCapId);
        if (null != pExtendedObject && pExtendedObject.GameObject != null)
        {
            MonsterClient.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
            pExtendedObject.CoreObject = null;
            pExtendedObject.GameObject = null;
        }
        pExtendedObject = a_pContext.GetExtendedDataByType<GameObjectContextData>(m_hashedHitId);
        if (null != pExtendedObject && pExtendedObject.GameObject != null)
        {
            MonsterClient.Instance.PoolManager.ReturnObject(pExtendedObject.GameObject);
            pExtendedObject.CoreObject = null;
            pExtendedObject.GameObject = null;
        }

        return true;
    }

}
