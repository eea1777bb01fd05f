/*
 * Spawns a pooled reticle at the first command target and stores it on the context as
 * ReticleActionData, so Stop can return it to the pool. It can also start a TimedAimObject that
 * turns a named rotator on the source toward the reticle over the aim time.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class PlaceReticleAction : KeyFrameAction 
{

	#region Constructors/Destructor
	
	
	public PlaceReticleAction()
	{
	}
	#endregion
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_reticalPrefab = null;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_aimTime = 2.0f;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_rotatorTransformName = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_angleTransformName = string.Empty;
	

	// used to geneate a reticle to represent the aoe when it hits the ground.
	public override bool RunCommand(GameActionContext a_context)
	{
        if (a_context == null) return true;

        if ( m_reticalPrefab == null )
        {
            return true;
        }

        GameObject sourceObject = a_context.SourceGameObject;
        if (!sourceObject)
            return true;

        // The count check guards the index used below; both lines read the same target list from
        // the context.
        List<GameObject> l_targets = a_context.GetRequiredDataByType<CommandTargetData>().GetTargets();
        if (l_targets.Count <= 0)
        {
            LogAction(a_context, LogLevel.Error, "No targets in list!");
            return true;
        }

        GameObject l_target = a_context.GetRequiredDataByType<CommandTargetData>().GetTargets()[0];

        //Create the object
        GameObject l_spawnedObject = BaseClient.Instance.PoolManager.RequestObject(m_reticalPrefab, null, null);
        if (l_spawnedObject == null)
        {
            LogAction(a_context, LogLevel.Error, "Unable to instantiate retical object");
            return true;
        }

        l_spawnedObject.SetActive(true);

        // toggle looping on our potential particle animator
        Animator l_animator = l_spawnedObject.GetComponentInChildren<Animator>();
        if (l_animator != null)
            l_animator.SetBool("Loop", true);

        l_spawnedObject.transform.position = l_target.transform.position;

        // The reticle is recorded on the context rather than in a field, so Stop, given the same
        // context, can find and return this exact instance.
        ReticleActionData l_reticleData = new ReticleActionData();
        l_reticleData.ReticleObject = l_spawnedObject;
        a_context.AddData(l_reticleData);

        //Also rotate the object
        Transform l_rotator = sourceObject.transform.Find(m_rotatorTransformName);
        if (l_rotator != null)
        {
            // The TimedAimObject is not stored anywhere here; it does its work through the timer
            // callback it registers. The angle transform is looked up beneath the rotator and may
            // be null.
            new TimedAimObject(sourceObject, l_spawnedObject.transform, 0.02f, m_aimTime, l_rotator, l_rotator.FindChild(m_angleTransformName));
        }

		return true ;
	}

    /// <summary>
    /// Drives a gradual aim. Each tick slerps from the rotations captured at construction toward
    /// the look-at rotation, using elapsed time divided by the aim time as the blend fraction. With
    /// a 2 second aim time, a tick 1 second in gives a halfway blend.
    /// </summary>
    public class TimedAimObject
    {
        Transform m_target;
        Quaternion m_origRotator;
        Quaternion m_origAngle;
        float m_startTime;
        Transform m_rotator;
        Transform m_angle;
        float m_aimTime = 2;

		public TimedAimObject( GameObject a_turret, Transform a_target, float a_time, float a_aimTime, Transform a_rotator, Transform a_angle )
        {
            m_target = a_target;
            m_aimTime = a_aimTime;
            TimerWheel.sm_Instance.AddTimer(a_time, true, false, CallBack );
            m_rotator = a_rotator;
            m_origRotator = m_rotator.rotation;
            m_angle = a_angle;
            m_origAngle = (m_angle != null ? m_angle.rotation : Quaternion.identity);
			
            m_startTime = Time.timeSinceLevelLoad;
        }

        protected void CallBack( TimerWheel.Timer a_timer )
        {
            float timeSinceLevelLoad = Time.timeSinceLevelLoad;
            if (m_rotator)
            {
                // Quaternion.Slerp clamps its fraction to the range 0 to 1, so ticks after the aim
                // time hold the final look rotation.
                Quaternion newRot = Quaternion.LookRotation(m_target.position - m_rotator.position);
                m_rotator.rotation = Quaternion.Slerp(m_origRotator, newRot, (timeSinceLevelLoad - m_startTime) / m_aimTime);

                if( m_angle )
                {
                    // The angle transform aims at a point 30 units above the target, still
                    // measured from the rotator's position, so it ends up with a raised aim
                    // compared with the rotator.
                    Vector3 AimPoint = new Vector3(m_target.position.x, m_target.position.y + 30.0f, m_target.position.z);
                    newRot = Quaternion.LookRotation(AimPoint - m_rotator.position);
                    m_angle.rotation = Quaternion.Slerp(m_origAngle, newRot, (timeSinceLevelLoad - m_startTime) / m_aimTime);
                }

            }

            // The timer stops recurring on the first tick after the aim time has fully elapsed.
            if (Time.timeSinceLevelLoad - m_startTime > m_aimTime)
            {
                a_timer.m_bRecurring = false;
            }

        }

    }
	

	/// <summary>
	/// Returns the reticle that RunCommand stored on this context to the pool.
	/// </summary>
	public override void Stop( GameActionContext a_pContext )
	{
        ReticleActionData l_reticleData = a_pContext.GetDataByType<ReticleActionData>(null);
        if (l_reticleData != null)
        {
            GameObject l_reticleObject = l_reticleData.ReticleObject;
            if (l_reticleObject)
            {
                BaseClient.Instance.PoolManager.ReturnObject(l_reticleObject);
            }
        }
    }

}
