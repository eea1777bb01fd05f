/*
 * Wraps one Animator found on the object or its children and gates every parameter read and write
 * on a registry of names and hashed IDs. InitBehavior must run first: it rebuilds that registry
 * from the template and any AnimatorDataTemplate. Until then every setter does nothing and every
 * getter returns false or zero. State, layer and controller calls skip the registry and only need
 * an Animator. SwapController and RestoreController share m_originalController, which holds the
 * actor's own controller while another one runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The actor's access to its Animator: parameters by name or ID, states, layer weights and the
/// weapon controller swap. Parameters are set only when the object's data defines them
/// (AnimationBehaviorTemplate.m_animationParameters or an AnimatorDataTemplate).
/// </summary>
public class AnimationBehavior : BehaviorInstance
{
	/// <summary>
	/// Cached by the Animator property. Unity's overloaded null test also reports a destroyed
	/// component as null, so the property searches again after one is destroyed.
	/// </summary>
	private Animator m_animator;
	private RuntimeAnimatorController m_originalController;
	/// <summary>
	/// Names and their StringToHash IDs are filled together by AddParameter, so the string and int
	/// overloads accept the same parameters.
	/// </summary>
	private HashSet<string> m_parameterNames = new HashSet<string>();
	private HashSet<int> m_parameterIds = new HashSet<int>();

	public Animator Animator
	{
		get
		{
			if (m_animator == null)
			{
				m_animator = gameObject.GetComponentInChildren<Animator>();
			}
			return m_animator;
		}
	}

	/// <summary>
	/// Null or empty names give 0 rather than a hash. Other names give the same ID that
	/// AddParameter stores, so the result can be passed to the int overloads.
	/// </summary>
	public static int GetAnimationParameterId(string a_name)
	{
		return string.IsNullOrEmpty(a_name) ? 0 : Animator.StringToHash(a_name);
	}

	public override void InitBehavior(BehaviorTemplate a_template)
	{
		base.InitBehavior(a_template);

		// Cleared first so a second InitBehavior does not keep the parameters of an earlier
		// template. The hash sets drop names that both sources list.
		m_parameterNames.Clear();
		m_parameterIds.Clear();
		AnimationBehaviorTemplate template = a_template as AnimationBehaviorTemplate;
		if (template != null)
		{
			foreach (AnimationBehaviorTemplate.ParameterInfo info in template.m_animationParameters)
			{
				AddParameter(info.name);
			}
		}
		AnimatorDataTemplate data = gameObject.GetComponentInChildren<AnimatorDataTemplate>();
		if (data != null)
		{
			foreach (AnimatorControllerParam param in data.GetAnimationParameterList())
			{
				AddParameter(param.m_name);
			}
		}

		if (template != null && Animator != null)
		{
			// This can only turn the Animator on. With m_bEnableOnStart false it keeps its current
			// state, so an already enabled Animator stays enabled.
			Animator.enabled = template.m_bEnableOnStart || Animator.enabled;
		}
	}

	private void AddParameter(string a_name)
	{
		if (!string.IsNullOrEmpty(a_name))
		{
			m_parameterNames.Add(a_name);
			m_parameterIds.Add(Animator.StringToHash(a_name));
		}
	}

	public bool ContainsData(string a_name)
	{
		return a_name != null && m_parameterNames.Contains(a_name);
	}

	/// <summary>
	/// Every name-based setter and getter goes through this. A parameter missing from the data is
	/// silently ignored on write and reads back as false or zero.
	/// </summary>
	private bool CanSet(string a_name)
	{
		return Animator != null && ContainsData(a_name);
	}

	private bool CanSet(int a_id)
	{
		return Animator != null && m_parameterIds.Contains(a_id);
	}

	public void EnableAnimator()
	{
		if (Animator != null)
		{
			Animator.enabled = true;
		}
	}

	// Parameters -------------------------------------------------------------------------------

	public void SetValue(string a_name, bool a_value)
	{
		if (CanSet(a_name)) Animator.SetBool(a_name, a_value);
	}

	public void SetValue(string a_name, float a_value)
	{
		if (CanSet(a_name)) Animator.SetFloat(a_name, a_value);
	}

	public void SetValue(string a_name, int a_value)
	{
		if (CanSet(a_name)) Animator.SetInteger(a_name, a_value);
	}

	public void SetValue(int a_id, bool a_value)
	{
		if (CanSet(a_id)) Animator.SetBool(a_id, a_value);
	}

	public void SetValue(int a_id, float a_value)
	{
		if (CanSet(a_id)) Animator.SetFloat(a_id, a_value);
	}

	public void SetTriggerValue(string a_name)
	{
		if (CanSet(a_name)) Animator.SetTrigger(a_name);
	}

	public bool GetBoolValue(string a_name)
	{
		return CanSet(a_name) && Animator.GetBool(a_name);
	}

	public float GetFloatValue(string a_name)
	{
		return CanSet(a_name) ? Animator.GetFloat(a_name) : 0.0f;
	}

	public float GetFloatValue(int a_id)
	{
		return CanSet(a_id) ? Animator.GetFloat(a_id) : 0.0f;
	}

	public int GetIntegerValue(string a_name)
	{
		return CanSet(a_name) ? Animator.GetInteger(a_name) : 0;
	}

	/// <summary>
	/// Puts every bool parameter back to false, numbers to zero, as when the actor was made.
	/// </summary>
	public void ResetData()
	{
		// Only the template's own list is reset, so names added from an AnimatorDataTemplate keep
		// their values. Types other than the three handled fall through the switch untouched.
		AnimationBehaviorTemplate template = m_pTemplate as AnimationBehaviorTemplate;
		if (template == null || Animator == null)
		{
			return;
		}
		foreach (AnimationBehaviorTemplate.ParameterInfo info in template.m_animationParameters)
		{
			switch (info.type)
			{
				case AnimationBehaviorTemplate.ParameterType.Bool: Animator.SetBool(info.name, false); break;
				case AnimationBehaviorTemplate.ParameterType.Float: Animator.SetFloat(info.name, 0.0f); break;
				case AnimationBehaviorTemplate.ParameterType.Int: Animator.SetInteger(info.name, 0); break;
			}
		}
	}

	// States -----------------------------------------------------------------------------------

	public void Play(string a_state)
	{
		if (Animator != null) Animator.Play(a_state);
	}

	public void Play(string a_state, float a_normalizedTime)
	{
		// Layer -1 makes Unity play the first state of that name on any layer. It starts at the
		// given normalized time, where 0 is the start and 1 the end.
		if (Animator != null) Animator.Play(a_state, -1, a_normalizedTime);
	}

	public void CrossFade(string a_state, float a_transitionTime)
	{
		// Unity's CrossFade takes this duration as a fraction of the state's length, not as
		// seconds.
		if (Animator != null) Animator.CrossFade(a_state, a_transitionTime);
	}

	public bool IsInState(string a_state)
	{
		// Only base layer 0 is checked, so a state playing on another layer returns false.
		return Animator != null && Animator.GetCurrentAnimatorStateInfo(0).IsName(a_state);
	}

	/// <summary>
	/// True when the object's AnimatorDataTemplate lists the state.
	/// </summary>
	public bool IsStateDefined(string a_state)
	{
		// The component is searched again on every call, and names are compared exactly, case
		// included.
		AnimatorDataTemplate data = gameObject.GetComponentInChildren<AnimatorDataTemplate>();
		if (data == null)
		{
			return false;
		}
		foreach (AnimatorStateData state in data.GetStateList())
		{
			if (state != null && state.m_name == a_state)
			{
				return true;
			}
		}
		return false;
	}

	// Layers -----------------------------------------------------------------------------------

	private int GetLayerIndex(string a_layerName)
	{
		// Returns -1 when there is no Animator or no layer has that name. Callers that test for a
		// non-negative index therefore also know the Animator exists.
		if (Animator != null)
		{
			for (int i = 0; i < Animator.layerCount; i++)
			{
				if (Animator.GetLayerName(i) == a_layerName)
				{
					return i;
				}
			}
		}
		return -1;
	}

	public float GetLayerWeightByName(string a_layerName)
	{
		int layer = GetLayerIndex(a_layerName);
		return layer >= 0 ? Animator.GetLayerWeight(layer) : 0.0f;
	}

	public void SetLayerWeightByName(string a_layerName, float a_weight)
	{
		int layer = GetLayerIndex(a_layerName);
		if (layer >= 0)
		{
			Animator.SetLayerWeight(layer, a_weight);
		}
	}

	// Controller swap --------------------------------------------------------------------------

	/// <summary>
	/// Runs a_controller (a weapon's override controller) in place of the actor's own until
	/// RestoreController. The blend time is not used.
	/// </summary>
	public void SwapController(RuntimeAnimatorController a_controller, float a_blendTime)
	{
		if (Animator == null || a_controller == null)
		{
			return;
		}
		// The actor's own controller is saved only on the first swap. After swapping to B and then
		// to C, RestoreController still returns to the original A rather than to B.
		if (m_originalController == null)
		{
			m_originalController = Animator.runtimeAnimatorController;
		}
		Animator.runtimeAnimatorController = a_controller;
	}

	public void RestoreController()
	{
		if (Animator != null && m_originalController != null)
		{
			Animator.runtimeAnimatorController = m_originalController;
			// Cleared so the next SwapController captures whatever controller is current at that
			// time.
			m_originalController = null;
		}
	}
}
