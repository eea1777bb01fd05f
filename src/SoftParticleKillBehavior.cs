/*
 * Lets an effect fade out instead of vanishing at once. Detach stops particle emission and
 * looping, and can optionally unparent the object and disable its animator. LateUpdate then
 * shrinks trails and line widths each frame and waits for the particles to die out. RemoveObject
 * then restores every recorded default and returns the object to the pool or destroys it. Init
 * runs lazily on the first Detach and snapshots the children's renderer state so those defaults
 * can be restored. m_forceRemoveTimer caps the wait. When PoolManager.m_enableSoftParticleKill is
 * off, Detach skips the fade entirely.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoftParticleKillBehavior : MonoBehaviour 
{
	/// <summary>
	/// Emission and loop state of one particle system as recorded by Init.
	/// </summary>
	public struct ParticleSystemData
	{
		public ParticleSystem	m_particleSystem;
		public bool				m_isLooping;
		public bool				m_isEmitting;

		public void Reset()
		{
			m_particleSystem.enableEmission = m_isEmitting;
			// Loop is only switched back on. A system that did not loop originally stays as Detach
			// left it, with loop false.
			if( m_isLooping )
			{
				m_particleSystem.loop = true;
			}
		}
	}

	/// <summary>
	/// One trail's per-frame width decrements, plus its original widths and time, which Reset
	/// writes back if the trail still exists.
	/// </summary>
	public struct TrailRendererData
	{
		public TrailRenderer	m_trail;
		public float			m_startWidthAdjustmentRate;
		public float			m_endWidthAdjustmentRate;
		public float			m_trailStartWidthDefault;
		public float			m_trailEndWidthDefault;
		public float			m_trailTimeDefault;

		public void Reset()
		{
			if( m_trail != null)
			{
				m_trail.startWidth = m_trailStartWidthDefault;
				m_trail.endWidth = m_trailEndWidthDefault;
				m_trail.time = m_trailTimeDefault;
			}
		}
	}

	/// <summary>
	/// One wrapped line renderer and its per-frame width decrements; Reset restores the wrapper's
	/// inspector widths.
	/// </summary>
	public struct LineRendererData
	{
		public LineRendererWrapper	m_lineRendererWrapper;
		public float				m_startWidthAdjustmentRate;
		public float				m_endWidthAdjustmentRate;

		public void Reset()
		{
			m_lineRendererWrapper.Reset();
		}
	}

	public bool m_detachFromParent;
	public bool m_manageLineRenderers;
	public bool m_manageTrailRenderers;
	public bool m_collapseTrailWidth;
	public bool m_quickCollapseTrailEnd;
	public bool m_disableAnimator;
	/// <summary>
	/// Seconds of Time.time after Detach before removal happens regardless of the renderers' state.
	/// </summary>
	public float m_forceRemoveTimer = 5.0f;
	public bool m_manageParticleSystems = true;
	/// <summary>
	/// Fraction of each width captured by Init that is subtracted every frame. At 0.1, a start
	/// width of 2 shrinks by 0.2 per frame and reaches zero after about 10 frames.
	/// </summary>
	public float m_widthReductionRatePerFrame = 0.1f;
	/// <summary>
	/// Subtracted directly from the trail time every frame, not as a fraction of it.
	/// </summary>
	public float m_trailTimeReductionRatePerFrame = 0.1f;

	/// <summary>
	/// Set once by Init and never cleared, so the captured defaults and rates always come from the
	/// first Detach.
	/// </summary>
	bool				m_isInit;
	bool				m_removing;
	float				m_removeStartTime;
	/// <summary>
	/// Completion flags for the collapse; RemoveObject clears them so a reused object collapses
	/// again.
	/// </summary>
	bool				m_trailRenderersComplete;
	bool				m_lineRenderersComplete;
	List<ParticleSystemData> m_particleSystems;
	List<TrailRendererData>	m_trailRenderers;
	List<LineRendererData>	m_lineRenderers;

	/// <summary>
	/// True after Init and PoolManagerReset, and false once RemoveObject has run.
	/// </summary>
	public bool IsActive
	{
		get;
		set;
	}

	public Transform ThisTransform
	{
		get;
		set;
	}

	/// <summary>
	/// While set, LateUpdate copies its position and rotation every frame; Detach and RemoveObject
	/// clear it.
	/// </summary>
	public Transform Target
	{
		get;
		set;
	}

	private void Init()
	{
		ThisTransform = transform;
		m_removing = false;
		IsActive = true;

		if( m_manageParticleSystems )
		{
			m_particleSystems = new List<ParticleSystemData>();

			ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach( ParticleSystem particleSystem in particleSystems )
			{
				ParticleSystemData newData = new ParticleSystemData();
				newData.m_particleSystem = particleSystem;
				newData.m_isLooping = particleSystem.loop;
				newData.m_isEmitting = particleSystem.enableEmission;
				m_particleSystems.Add( newData );
			}
		}

		if( m_manageTrailRenderers )
		{
			m_trailRenderers = new List<TrailRendererData>();
		
			TrailRenderer[] trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
			foreach( TrailRenderer trailRenderer in trailRenderers )
			{
				TrailRendererData newData = new TrailRendererData();
				newData.m_trail = trailRenderer;
				// Because the rate is proportional to each trail's own width, every trail needs
				// the same number of frames to reach zero.
				newData.m_startWidthAdjustmentRate = trailRenderer.startWidth * m_widthReductionRatePerFrame;
				newData.m_endWidthAdjustmentRate = trailRenderer.endWidth * m_widthReductionRatePerFrame;
				newData.m_trailStartWidthDefault = trailRenderer.startWidth;
				newData.m_trailEndWidthDefault = trailRenderer.endWidth;
				newData.m_trailTimeDefault = trailRenderer.time;

				m_trailRenderers.Add( newData );
			}
		}

		if( m_manageLineRenderers )
		{
			m_lineRenderers = new List<LineRendererData>();

			LineRendererWrapper[] lineRenderers = gameObject.GetComponentsInChildren<LineRendererWrapper>();
			foreach( LineRendererWrapper lineRenderer in lineRenderers )
			{
				LineRendererData newData = new LineRendererData();
				newData.m_lineRendererWrapper = lineRenderer;
				// The rates are taken from the wrapper's last applied widths, not from the
				// LineRenderer itself.
				newData.m_startWidthAdjustmentRate = newData.m_lineRendererWrapper.CurrentStartWidth * m_widthReductionRatePerFrame;
				newData.m_endWidthAdjustmentRate = newData.m_lineRendererWrapper.CurrentEndWidth * m_widthReductionRatePerFrame;
				m_lineRenderers.Add( newData );
			}
		}

		m_isInit = true;
	}

	void LateUpdate()
	{
		// Nothing runs before the first Detach, because the lists and ThisTransform exist only
		// after Init.
		if( !m_isInit )
		{
			return;
		}

		if( Target != null )
		{
			ThisTransform.position = Target.position;
			ThisTransform.rotation = Target.rotation;
		}

		if( m_removing )
		{
			// The force-remove timeout wins over any collapse or particles that are still pending.
			if( Time.time - m_removeStartTime > m_forceRemoveTimer )
			{
				RemoveObject();
				return;
			}

			UpdateTrailRenderers();
			UpdateLineRenderers();

			// && binds tighter than ||, so removal waits while either managed renderer kind is
			// still incomplete.
			if( m_manageLineRenderers && !m_lineRenderersComplete || m_manageTrailRenderers && !m_trailRenderersComplete )
			{
				return;
			}

			if( m_manageParticleSystems && m_particleSystems != null )
			{
				foreach( ParticleSystemData particleSystemData in m_particleSystems )
				{
					// Any system that is still playing with live particles postpones removal to a
					// later frame.
					if( particleSystemData.m_particleSystem.isPlaying && particleSystemData.m_particleSystem.particleCount > 0 )
					{
						return;
					}
				}
			}

			RemoveObject();
		}
	}

	void UpdateTrailRenderers()
	{
		if( !m_manageTrailRenderers || m_trailRenderersComplete)
		{
			return;
		}

		// With neither collapse mode enabled, trails count as done immediately and stay at full
		// size until removal.
		if( !m_collapseTrailWidth && !m_quickCollapseTrailEnd )
		{
			m_trailRenderersComplete = true;
		}

		if( m_trailRenderers == null || m_trailRenderers.Count == 0 ) 
		{
			m_trailRenderersComplete = true;
		}

		if(!m_trailRenderersComplete)
		{
			foreach( TrailRendererData trailRenderer in m_trailRenderers)
			{
				if( m_collapseTrailWidth )
				{
					// The first trail found at zero width ends the collapse for all trails; the
					// proportional rates make the others reach zero at about the same frame.
					if( trailRenderer.m_trail.startWidth <= 0.0f && trailRenderer.m_trail.endWidth <= 0.0f )
					{
						m_trailRenderersComplete = true;
					}
					else
					{
						trailRenderer.m_trail.startWidth -= trailRenderer.m_startWidthAdjustmentRate;
						trailRenderer.m_trail.endWidth -= trailRenderer.m_endWidthAdjustmentRate;
					}
				}

				// When both modes are enabled, whichever reaches zero first completes the
				// collapse. For example, width 1 at rate 0.1 needs 10 frames, but time 0.5 at 0.1
				// per frame ends it after about 5.
				if( m_quickCollapseTrailEnd )
				{
					if( trailRenderer.m_trail.time <= 0.0f)
					{
						m_trailRenderersComplete = true;
					}
					else
					{
						trailRenderer.m_trail.time -= m_trailTimeReductionRatePerFrame;
					}
				}

				if(m_trailRenderersComplete)
				{
					break;
				}
			}
		}
	}

	void UpdateLineRenderers()
	{
		if( !m_manageLineRenderers || m_lineRenderersComplete)
		{
			return;
		}

		// An empty list is marked complete, and the loop below then runs over nothing.
		if( m_lineRenderers == null || m_lineRenderers.Count == 0) 
		{
			m_lineRenderersComplete = true;
		}

		foreach( LineRendererData lineRenderer in m_lineRenderers)
		{
			// Widths can step below zero on the last subtraction. The check uses <= so that case
			// still ends the collapse.
			if(lineRenderer.m_lineRendererWrapper.CurrentStartWidth <= 0.0f && lineRenderer.m_lineRendererWrapper.CurrentEndWidth <= 0.0f)
			{
				m_lineRenderersComplete = true;
				break;
			}

			float newStartWidth = lineRenderer.m_lineRendererWrapper.CurrentStartWidth - lineRenderer.m_startWidthAdjustmentRate;
			float newEndWidth = lineRenderer.m_lineRendererWrapper.CurrentEndWidth - lineRenderer.m_endWidthAdjustmentRate;

			lineRenderer.m_lineRendererWrapper.SetWidth( newStartWidth, newEndWidth);
		}
	}
	
	public void Detach()
	{
		if( !m_isInit )
		{
			Init();
		}

		Target = null;

		// With soft kill disabled, the object goes straight back to the pool without fading.
		if( !PoolManager.m_enableSoftParticleKill )
		{
			MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
			return;
		}

		if( m_detachFromParent )
		{
			// Unparenting stops the effect following its old parent and keeps it from being
			// destroyed along with that parent.
			ThisTransform.parent = null;
		}

		m_removing = true;
		m_removeStartTime = Time.time;

		if( m_manageParticleSystems && m_particleSystems != null )
		{
			foreach( ParticleSystemData particleSystem in m_particleSystems )
			{
				// This stops new particles only; existing ones live out their lifetime, which
				// LateUpdate waits for.
				particleSystem.m_particleSystem.enableEmission = false;
				particleSystem.m_particleSystem.loop = false;
			}
		}

		if( m_disableAnimator )
		{
			Animator animator = gameObject.GetComponent<Animator>();
			if((bool)animator)
			{
				animator.enabled = false;
			}
		}
	}

	void RemoveObject()
	{
		// These flags are cleared before the object is pooled so that the next Detach starts a
		// fresh collapse.
		Target = null;
		m_removing = false;
		m_trailRenderersComplete = false;
		m_lineRenderersComplete = false;
		IsActive = false;

		if( m_manageParticleSystems && m_particleSystems != null )
		{
			foreach( ParticleSystemData data in m_particleSystems )
			{
				data.Reset();
			}
		}

		if( m_manageTrailRenderers && m_trailRenderers != null )
		{
			foreach( TrailRendererData data in m_trailRenderers )
			{
				data.Reset();
			}
		}

		if( m_manageLineRenderers && m_lineRenderers != null )
		{
			foreach( LineRendererData data in m_lineRenderers )
			{
				data.Reset();
			}
		}

		if( m_disableAnimator )
		{
			Animator animator = gameObject.GetComponent<Animator>();
			if((bool)animator)
			{
				animator.enabled = true;
			}
		}

		// Pooled objects are returned for reuse; any other object is destroyed.
		if (MonsterClient.Instance.PoolManager.IsPooledObject(gameObject))
		{
			MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
		}
		else
		{
            Destroy( gameObject );
		}
	}

	/// <summary>
	/// Marks the component active again without redoing Init.
	/// </summary>
	public void PoolManagerReset()
	{
		IsActive = true;
	}
}
