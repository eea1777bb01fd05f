using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These classes make up several different targeting logics that an ability will use to determine what can be
/// targeted and what cannot be targeted using the provided parent game object.
/// </summary>
public abstract class AbilityTargetLogic 
{
    // Protected Constructor
    protected AbilityTargetLogic()
        {
        }

    /// <summary>
    /// Get a list of viable targets for this ability using the specific logic. Scaling Value such as # of targets or Aoe will already be factored in.
    /// </summary>
    /// <param name="a_abilityInstance"></param>
    /// <param name="a_bUseSourceLocation"></param>
    /// <returns></returns>
    public abstract List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false);

    /// <summary>
    /// Get a list of viable targets for this ability using the specific logic. 
    /// </summary>
    /// <param name="a_abilityInstance"></param>
    /// <param name="a_fValueOverride">Use to pass in the distance instead of the instances scaling value.</param>
    /// <param name="a_bUseSourceLocation"></param>
    /// <returns></returns>
    public abstract List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false);

    /// <summary>
    /// Ensures the Active Target from an AcquireObject behavior is in received list
    /// </summary>
    /// <param name="a_currentList"></param> List of Targets queried in normal manner
    /// <param name="a_sourceTargetBeh"></param> AcquireTargetBehavior of object casting ability
    /// <returns></returns> Final list of validated Targets
    public List<GameObject> PrioritizeCurrentTarget(List<GameObject> a_currentList, AcquireTargetBehavior a_sourceTargetBeh)
    {
        // Null or empty input is returned unchanged, and so is input with no acquire logic. The
        // list is reordered in place, not copied.
        if (a_currentList != null && a_currentList.Count > 0 && a_sourceTargetBeh != null && a_sourceTargetBeh.m_pAcquireLogic != null)
        {
            GameObject currentTarget = a_sourceTargetBeh.m_pAcquireLogic.GetCurrentTarget();

            // The current target is moved to index 0 only when the query already found it. It is
            // never added here, so it is never duplicated.
            if (currentTarget != null && a_currentList.Contains(currentTarget))
            {
                a_currentList.Remove(currentTarget);
                a_currentList.Insert(0, currentTarget);
            }
        }
        return a_currentList;
    }

    /// <summary>
    /// Draw gizmos for this ability and its target logic. Some logics do not use this so you do not
    /// have to implement it for all of them.
    /// </summary>
    /// <param name="a_abilityInstance">The ability instance</param>
    /// <param name="a_bUseSourceLocation"></param>
    public virtual void DrawGizmos(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {        
    }
}


/// <summary>
/// Will simply target whoever the ability's source is.
/// </summary>
public class SelfTargetLogic : AbilityTargetLogic
{
    public SelfTargetLogic()
    {
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
    {
        return GetTargets(a_abilityInstance, a_bUseSourceLocation);
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
		List<GameObject> gos = new List<GameObject>();

        // An empty list means no valid target. Callers get an empty list rather than null.
        if (a_abilityInstance == null || a_abilityInstance.Source == null || a_abilityInstance.Template == null)
        {
            return gos;
        }

        // Source can still be rejected by the template's rules, for example when self is not a
        // valid target.
        if (a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, a_abilityInstance.Source))
        {
            gos.Add(a_abilityInstance.Source);
        }

		return gos;
    }
}

/// <summary>
/// Will perform a linecast from the source object that casted the ability.
/// </summary>
public class LineTargetLogic : AbilityTargetLogic
{
    public LineTargetLogic()
    {
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
    {
        return GetTargets(a_abilityInstance, a_bUseSourceLocation);
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        List<GameObject> gos = new List<GameObject>();

        if (a_abilityInstance == null || a_abilityInstance.Template == null)
        {
            return gos;
        }

        AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;
        if (pSourceBehavior == null || pSourceBehavior.gameObject == null)
        {
            return gos;
        }

        // use the character controller to get position of attacker.
        CharacterController sourceController = pSourceBehavior.gameObject.GetComponent<CharacterController>();

        if (sourceController == null)
        {
            return gos;
        }

        // The cast starts at the controller's center, not at the transform's pivot, so it runs at
        // body height.
        Vector3 sourcePos = pSourceBehavior.gameObject.transform.position + sourceController.center;
        Transform sourceTransform = pSourceBehavior.gameObject.transform;
        // SphereCastAll takes a radius, so half the line width gives a swept tube as wide as the
        // line.
        float halfRadius = (a_abilityInstance.GetLineWidth() / 2.0f);
        float distance = a_abilityInstance.GetLineTargetDistance();
        // Only actor and fodder layers are hit. One object with several colliders can appear more
        // than once, which is why the Contains check below exists.
        RaycastHit[] hits = Physics.SphereCastAll(sourcePos, halfRadius, sourceTransform.forward,
                          distance, Constants.ACTOR_MASK | Constants.FODDER_MASK);

        // Hits are sorted nearest first, so the returned list is in distance order along the line.
        if (hits.Length > 0)
        {
            // sort the hits by distance
            Array.Sort(hits, delegate(RaycastHit hit1, RaycastHit hit2) { return hit1.distance.CompareTo(hit2.distance); });

            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.gameObject)
                {
                    GameObject go = hit.collider.gameObject;

                    // add the target to the target list if we don't already have it listed
                    if (!gos.Contains(go) && a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, go))
                    {
                        gos.Add(go);
                    }
                }
            }
        }

        return gos;        
    }

    public override void DrawGizmos(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        if (a_abilityInstance != null)
        {
            AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;

            CharacterController sourceController = pSourceBehavior.gameObject.GetComponent<CharacterController>();

            if (sourceController == null)
            {
                return;
            }

            Vector3 sourcePos = pSourceBehavior.gameObject.transform.position + sourceController.center;
            Transform sourceTransform = pSourceBehavior.gameObject.transform;
            float halfRadius = (a_abilityInstance.GetLineWidth() / 2.0f);
            float distance = a_abilityInstance.GetLineTargetDistance();

            // # of spheres = distance / diameter
            // direction
            Vector3 direction = sourceTransform.forward.normalized;
            // This is the number of width-sized steps that fit in the distance. For example, a
            // distance of 10 with a width of 2 draws 5 spheres, at 2, 4, 6, 8 and 10.
            int spheres = (int)(distance / a_abilityInstance.GetLineWidth());
            Gizmos.color = Color.yellow;
            for (int dist = 0; dist < spheres; dist++)
            {
                Vector3 pos = sourcePos + direction * ((dist + 1) * a_abilityInstance.GetLineWidth());
                Gizmos.DrawSphere(pos, halfRadius);
            }
        }
    }
}

/// <summary>
/// Will perform a cone cast to the target objects forward of the casting source object.
/// </summary>
public class ConeTargetLogic : AbilityTargetLogic
{
    public ConeTargetLogic()
    {
    }


    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fDistanceOverride, bool a_bUseSourceLocation = false)
    {
        List<GameObject> gos = new List<GameObject>();

        if (a_abilityInstance == null || a_abilityInstance.Template == null)
        {
            return gos;
        }

        AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;
        if (pSourceBehavior == null || pSourceBehavior.gameObject == null)
        {
            return gos;
        }

        // use the character controller to get position of attacker.
        CharacterController sourceController = pSourceBehavior.gameObject.GetComponent<CharacterController>();

        if (sourceController == null)
        {
            return gos;
        }

        Vector3 sourcePos = pSourceBehavior.gameObject.transform.position + sourceController.center;
        Transform sourceTransform = pSourceBehavior.gameObject.transform;
        // This constant only decides how many sweep directions the cone uses. It is not a
        // distance.
        int sphereAngle = 4; 
        float distance = a_fDistanceOverride;
        float coneAngle = a_abilityInstance.GetConeAngle();

        // The sphere radius and the shortened cast are set so that the sphere's edge reaches the
        // full distance. For example, a distance of 8 gives a radius of 1 and a cast length of 7.
        float halfRadius = distance / 8.0f; // uses one eighth of distance for radius.
        float coneCastDist = distance - halfRadius;

        // This count is used as the angle step in degrees. For example, a 60 degree cone gives a
        // step of 15, so sweeps run at -30, -15, 0, 15 and 30.
        int numberOfSpheres = (int)(coneAngle / sphereAngle);
        int startAngle = (int)(-coneAngle * 0.5f);
        int endAngle = (int)(coneAngle * 0.5f);

        // The step is clamped to 1 so cones narrower than 4 degrees still advance. With a 0 step
        // the loop would never end.
        for(int angle = startAngle; angle <= endAngle; angle += Math.Max(1, numberOfSpheres))
        {
            Vector3 direction = (Quaternion.AngleAxis(angle, sourceTransform.up) * sourceTransform.forward).normalized;
            RaycastHit[] hits = Physics.SphereCastAll(sourcePos, halfRadius, direction,
                                                      coneCastDist, Constants.ACTOR_MASK | Constants.FODDER_MASK);

            if (hits.Length > 0)
            {
                // sort the hits by distance
                Array.Sort(hits, delegate(RaycastHit hit1, RaycastHit hit2) {return hit1.distance.CompareTo(hit2.distance);});

                foreach(RaycastHit hit in hits)
                {
                    if (hit.collider.gameObject)
                    {
                        GameObject go = hit.collider.gameObject;
    
                        // add the target to the target list if we don't already have it listed
                        if (!gos.Contains(go) && a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, go))
                        {
                            gos.Add(go);
                        }
                    }
                }
            }
        }
        // Hits are collected sweep by sweep, so order follows angle and then distance. The current
        // target is then moved to the front.
        gos = PrioritizeCurrentTarget(gos, a_abilityInstance.ParentBehavior.gameObject.GetComponent<AcquireTargetBehavior>());

        return gos;
    }
    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        if (a_abilityInstance == null || a_abilityInstance.Template == null)
        {
            return new List<GameObject>();
        }

        // This uses the instance's cone distance. Callers needing another reach can use the
        // overload with a value.
        return GetTargets(a_abilityInstance, a_abilityInstance.GetConeDistance(), a_bUseSourceLocation);
    }


    public override void DrawGizmos(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        if (a_abilityInstance != null)
        {
            AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;

            CharacterController sourceController = pSourceBehavior.gameObject.GetComponent<CharacterController>();

            Vector3 sourcePos = pSourceBehavior.gameObject.transform.position + sourceController.center;
            Transform sourceTransform = pSourceBehavior.gameObject.transform;
            float distance = a_abilityInstance.GetConeDistance();
            float coneAngle = a_abilityInstance.GetConeAngle();
            int sphereAngle = 4;
            int numberOfSpheres = (int)(coneAngle / sphereAngle);
            int startAngle = (int)(-coneAngle * 0.5f);
            int endAngle = (int)(coneAngle * 0.5f);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(sourceTransform.position, a_abilityInstance.GetConeDistance(a_abilityInstance.CurrentLevel));

            Gizmos.color = Color.red;
            for(int angle = startAngle; angle <= endAngle; angle += Math.Max(1, numberOfSpheres))
            {
                Vector3 alignedVector = (Quaternion.AngleAxis(angle, sourceTransform.up) * sourceTransform.forward).normalized;
                Vector3 endPos = sourceTransform.position + alignedVector * distance;
                Gizmos.DrawLine(sourcePos, endPos);
            }
        }
    }
}

/// <summary>
/// Will perform a 360 area spell around the caster of the ability if it has an angle of 360.
/// If you set the angle to 180, it will do an area spell that encapsulates the entire front 180
/// degrees of the area sphere
/// </summary>
public class ArcTargetLogic : AbilityTargetLogic
{
    public ArcTargetLogic()
    {
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
    {
        return GetTargets(a_abilityInstance, a_bUseSourceLocation);
    }
    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        List<GameObject> gos = new List<GameObject>();
        if (a_abilityInstance == null || a_abilityInstance.Template == null)
        {
            return gos;
        }

        AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;
        if (pSourceBehavior == null || pSourceBehavior.gameObject == null)
        {
            return gos;
        }

        // An angle of zero or less yields no targets and skips the physics query entirely.
        float coneAngle = a_abilityInstance.GetConeAngle();
        if (coneAngle <= 0.0f)
        {
            return gos;
        }

        // The arc is measured from the transform's pivot, unlike the cone and line logics, which
        // start at the controller center.
        Vector3 sourcePos = pSourceBehavior.gameObject.transform.position;
        /// ---- first pass: go by sphere overlap AoE
        Collider[] colls =
            Physics.OverlapSphere(sourcePos, a_abilityInstance.GetConeDistance(),
                                  Constants.ACTOR_MASK | Constants.FODDER_MASK);

        if (colls.Length == 0)
        {
            return gos;
        }

        // Half the arc is converted to radians. For example, a 90 degree arc gives about 0.785.
        float halfRadFwd = (float)(coneAngle / 2.0f * Math.PI / 180.0f);
        Vector3 sourceFwd= pSourceBehavior.gameObject.transform.forward;
        // Forward is flattened so the arc test works only in the horizontal plane and ignores
        // height differences.
        sourceFwd.y = 0.0f;

        /// ---- prepare 2nd pass: easiest way to visualize this is with 
        ///  coneAngle = 180. This will encompass 180 degrees around the front of my 
        ///  character, when viewing the scene from the top. To replicate this, we use the dot
        ///  product of the sourceFwd vector and the 90 degree vector. This will get all vectors that are within the 180 degree arch in front of the
        ///  character
        ///  
        ///  If coneAngle is > 180, we take the first vector and rotate it half the angle to the right and then the 90 degree vector is rotated
        ///  to the opposite left to give us the > 180 angle. We take the product of the vector of the target and this 90 degree vector and verify
        ///  that the dot product is negative. Same procedure is also done with the Left Facing Vector
        ///  
        ///  Eg.     ^                                          ^
        ///          | 90 Degree                                |
        ///          | Vector      ^ (forward)                  |
        ///          |             |                            | Negative Direction to 90 Degree Vector
        ///  <-------.----Target-------> 
        ///          |     1       |                            |
        ///          |             |                            |
        ///          |             |                            |
        ///          0 => on the 90 degree side of the vector      
        Vector3 leftVector;
        // This rotates forward by plus half the angle about the vertical axis to find one edge of
        // the arc.
        leftVector.x  = sourceFwd.x * (float)Math.Cos(halfRadFwd) - sourceFwd.z * (float)Math.Sin(halfRadFwd);
        leftVector.y  = 0.0f;
        leftVector.z  = sourceFwd.x * (float)Math.Sin(halfRadFwd) + sourceFwd.z * (float)Math.Cos(halfRadFwd);
        
        Vector3 rightFacingVector;
        // This is a perpendicular to that edge in the horizontal plane. A non-negative dot product
        // with it puts a target on the inner side of the edge.
        rightFacingVector.x = leftVector.z;
        rightFacingVector.y = 0.0f;
        rightFacingVector.z = -leftVector.x;
        
        // Past 180 degrees the inner side flips, so the normal is negated. Targets on the inner
        // side of both negated normals lie in the excluded wedge.
        if (coneAngle > 180.0f)
            rightFacingVector *= -1.0f;
        //for left facing vector -------
        leftVector.x  = sourceFwd.x * (float)Math.Cos(-halfRadFwd) - sourceFwd.z * (float)Math.Sin(-halfRadFwd);
        leftVector.y  = 0.0f;
        leftVector.z  = sourceFwd.x * (float)Math.Sin(-halfRadFwd) + sourceFwd.z * (float)Math.Cos(-halfRadFwd);

        Vector3 leftFacingVector;
        // This is the perpendicular to the opposite edge. It is rotated the other way so that both
        // normals face into the arc.
        leftFacingVector.x = -leftVector.z;
        leftFacingVector.y = 0.0f;
        leftFacingVector.z = leftVector.x;

        if(coneAngle > 180.0f)
            leftFacingVector *= -1.0f;

        /// ---- second pass: test each target to see if its in the circle and also
        /// within the cone angle
        foreach (var target in colls)
        {
            GameObject go = target.gameObject;
            if (go == null)
            {
                continue;
            }

            // add the target to the target list if we dont already have it
            if (gos.Contains(go) || !a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, go))
            {
                continue;
            }
            

            // At 360 degrees or more, every validated target in the sphere is taken without any
            // angle test.
            if (coneAngle >= 360.0f)
            { // center, included
                gos.Add(go);
            }
            else
            { // verify the target is within 2 vectors
                // Height is not zeroed here. Since both normals have y of 0, height still has no
                // effect on the dot products.
                Vector3 toTarget = go.transform.position - sourcePos;
                //for angle == 180 degrees, we simply use dot product with 90 degree vector
                //for < 180 degrees we use 2 vector checks
                if(coneAngle.Equals(180.0f))
                {
                    if (Vector3.Dot(sourceFwd, toTarget) >= 0.0f)
                    {
                        gos.Add(go);
                    }
                }
                else if(coneAngle > 180.0f ?
                        !(Vector3.Dot(rightFacingVector, toTarget) > 0.0f && Vector3.Dot(leftFacingVector, toTarget) > 0.0f) :
                        (Vector3.Dot(rightFacingVector, toTarget) >= 0.0f && 
                        Vector3.Dot(leftFacingVector, toTarget) >= 0.0f))
                { // test for all angles below 180 deg to ensure target is within the 2 vector directions
                  // 180 deg is special case
                    gos.Add(go);
                }
            }
        }

        // Order follows the overlap results. Only the current target is moved to the front.
        gos = PrioritizeCurrentTarget(gos, a_abilityInstance.ParentBehavior.gameObject.GetComponent<AcquireTargetBehavior>());
        return gos;
    }

    public override void DrawGizmos(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        if (a_abilityInstance != null)
        {
            AbilityBehavior pSourceBehavior = a_abilityInstance.ParentBehavior;

            CharacterController sourceController = pSourceBehavior.gameObject.GetComponent<CharacterController>();
            Vector3 sourcePos = pSourceBehavior.gameObject.transform.position + sourceController.center;
            Transform sourceTransform = pSourceBehavior.gameObject.transform;
            float coneAngle = a_abilityInstance.GetConeAngle();
            if (coneAngle <= 0.0f)
            {
                return;
            }

            float halfRadFwd = (float)(coneAngle / 2.0f * Math.PI / 180.0f);
            Vector3 sourceFwd = pSourceBehavior.gameObject.transform.forward;
            sourceFwd.y = 0.0f;
            Vector3 leftVector;
            leftVector.x = sourceFwd.x * (float)Math.Cos(halfRadFwd) - sourceFwd.z * (float)Math.Sin(halfRadFwd);
            leftVector.y = 0.0f;
            leftVector.z = sourceFwd.x * (float)Math.Sin(halfRadFwd) + sourceFwd.z * (float)Math.Cos(halfRadFwd);

            // This is the same edge rotation as in GetTargets, used here only to draw the two edge
            // lines.
            Vector3 rightEdgeVector = leftVector;

            leftVector.x = sourceFwd.x * (float)Math.Cos(-halfRadFwd) - sourceFwd.z * (float)Math.Sin(-halfRadFwd);
            leftVector.y = 0.0f;
            leftVector.z = sourceFwd.x * (float)Math.Sin(-halfRadFwd) + sourceFwd.z * (float)Math.Cos(-halfRadFwd);

            Vector3 leftEdgeVector = leftVector;

            Gizmos.color = Color.green;
            float distance = a_abilityInstance.GetConeDistance(a_abilityInstance.CurrentLevel);
            Gizmos.DrawWireSphere(sourceTransform.position, distance);

            Gizmos.color = Color.red;
            Vector3 rightEndPos = sourceTransform.position + rightEdgeVector * distance;
            Vector3 leftEndPos = sourceTransform.position + leftEdgeVector * distance;
            Gizmos.DrawLine(sourcePos, rightEndPos);
            Gizmos.DrawLine(sourcePos, leftEndPos);
        }
    }
}


/// <summary>
/// Will perform a sphere cast at a given position. This sphere cast will obtain all targets
/// in its radius.
/// </summary>
public class RadialTargetLogic : AbilityTargetLogic
{
    public RadialTargetLogic()
    {
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
    {
        List<GameObject> gos = new List<GameObject>();
        if (a_abilityInstance == null || a_abilityInstance.Template == null || a_abilityInstance.Source == null)
        {
            return gos;
        }

        // The caster's position is the default. When a command position exists, it replaces it
        // unless a_bUseSourceLocation forces the caster.
        Vector3 sourcePos = a_abilityInstance.Source.transform.position;

        // Use command position (target const pos or point cast pos) as source, if available
        if (!a_bUseSourceLocation && a_abilityInstance.Context != null)
        {
            CommandPositionData commandPositionData = a_abilityInstance.Context.GetDataByType<CommandPositionData>() as CommandPositionData;

            if (commandPositionData != null)
                sourcePos = commandPositionData.TargetPosition;
        }

        // This query also includes aerial actors, unlike the line, cone and arc logics.
        Collider[] colls =
            Physics.OverlapSphere(sourcePos, a_fValueOverride,
                                  Constants.ACTOR_MASK | Constants.FODDER_MASK | Constants.AERIAL_MASK);
        if (colls.Length > 0)
        {
            foreach (var target in colls)
            {
                // Trigger colliders are skipped so that sensor volumes on an actor do not count as
                // hits.
                if (!target.gameObject || target.isTrigger)
                {
                    continue;
                }

                // add the target to the target list if we dont already have it
                if (!gos.Contains(target.gameObject) && a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, target.gameObject))
                {
                    gos.Add(target.gameObject);
                }
            }
        }

        gos = PrioritizeCurrentTarget(gos, a_abilityInstance.ParentBehavior.gameObject.GetComponent<AcquireTargetBehavior>());
        return gos;
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        List<GameObject> gos = new List<GameObject>();
        if (a_abilityInstance == null || a_abilityInstance.Template == null || a_abilityInstance.Source == null)
        {
            return gos;
        }

        // This uses the instance's point AoE radius. The other overload lets callers pass a radius
        // directly.
        return GetTargets(a_abilityInstance, a_abilityInstance.GetPointAoeRadius(), a_bUseSourceLocation);
    }

    public override void DrawGizmos(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        if (a_abilityInstance != null && a_abilityInstance.Source != null)
        {
            AbilityLevelData level = a_abilityInstance.GetLevelData();
            if (level != null)
            {
                GameObject pCenter = a_abilityInstance.Source;
                // Nothing is drawn when the instance was invoked but has no command position.
                float mRadius = a_abilityInstance.GetPointAoeRadius();

                ///Circle AoE will be drawn at TargetConstant position instead of parent if 
                ///instance was actually invoked and has a valid context
                if (a_abilityInstance.Invoked && a_abilityInstance.Context != null)
                {
                    CommandPositionData commandPositionData = a_abilityInstance.Context.GetDataByType<CommandPositionData>() as CommandPositionData;

                    if (commandPositionData != null)
                        Gizmos.DrawWireSphere(commandPositionData.TargetPosition, mRadius);
                }
                else
                    Gizmos.DrawWireSphere(pCenter.transform.position, mRadius);
            }
        }
    }
}

/// <summary>
/// Will look up the tile of the target (or of the source) and obtain all actors on the tile map
/// that are tagged as human.
/// </summary>
public class TileTargetLogic : AbilityTargetLogic
{
    public TileTargetLogic()
    {
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
    {
        return GetTargets(a_abilityInstance, a_bUseSourceLocation);
    }

    public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
    {
        List<GameObject> returnTargets = new List<GameObject>();
        if (a_abilityInstance == null || a_abilityInstance.Source == null || a_abilityInstance.Template == null)
        {
            return returnTargets;
        }

        // Get the target game object
        GameObject pTargetGO = null;
        // With the source flag, the caster's own tile is used. Otherwise the acquired target's
        // tile is used, and the call returns empty when there is none.
        if (a_bUseSourceLocation)
        {
            pTargetGO = a_abilityInstance.Source;
        }
        else
        {
            // Get the starting point for the cast. The target for this will be on the source
            // GameObject of the command that invoke this ability.
            AcquireTargetBehavior targetBehavior = a_abilityInstance.Source.GetComponent<AcquireTargetBehavior>();
            if (!targetBehavior)
            {
                return returnTargets;
            }

            pTargetGO = targetBehavior.TargetObject;
            if (pTargetGO == null)
            {
                return returnTargets;
            }
        }

        // Get the center of the target object
        Vector3 targetPos = pTargetGO.transform.position;
        // Actors are gathered by tile and tag alone. This skips Template.ValidateTarget and does
        // not move the current target to the front.
        TileCoord targetCoord = MonsterClient.Instance.TileMap.GetCoord(targetPos);

        // obtain a list of all human actors from the target tile
        returnTargets = MonsterClient.Instance.TileMap.FindActors(targetCoord, new GameTileMap.TileMapSearchCriteria
            ((a_targetActor) => { return GameTileMap.ActorHasTag(a_targetActor, new string[] { Constants.TAG_HUMAN }); }));

        return returnTargets;
    }
}
