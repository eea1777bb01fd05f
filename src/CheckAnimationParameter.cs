/*
 * Conditions that read a parameter of an object's Animator. CheckBoolAnimationParameter returns a
 * bool parameter directly, while the int and float checks hand their value to
 * ActionConditionNumeric as a numeric argument. Both abstract bases follow one pattern: Initialize
 * hashes m_sParameterName once into m_iParameterId, and GetAnimator finds the Animator on the
 * context's source object. Initialize must run before evaluation, because an id of 0 is treated as
 * an invalid parameter, and every check then logs an error and fails.
 */
using UnityEngine;
using System;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public abstract class CheckAnimationParameterBase : ActionCondition 
{
	#region Member Variables  
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sParameterName = string.Empty;
	/// <summary>
	/// Hash of m_sParameterName. It stays 0 when the name is empty or Initialize has not run, and
	/// the derived checks reject 0.
	/// </summary>
	protected int m_iParameterId = 0;
	#endregion Member Variables  
	
	#region Functions
	public override void Initialize()
	{
		base.Initialize ();
		if(!string.IsNullOrEmpty(m_sParameterName))
		{
			m_iParameterId = Animator.StringToHash(m_sParameterName);
		}
	}

	/// <summary>
	/// Looks up the Animator in a fixed order. An AnimationBehavior's Animator wins, even if that
	/// reference is null; otherwise it takes an Animator on the object itself, then the first one
	/// found in its children. Returns null for a missing object.
	/// </summary>
	protected Animator GetAnimator(GameObject a_targetObject)
	{
		Animator animator = null;
		if(a_targetObject)
		{
			AnimationBehavior abilityAnimation = a_targetObject.GetComponent<AnimationBehavior>();
			if(abilityAnimation)
			{
				animator = abilityAnimation.Animator;
			}
			else
			{
				animator = a_targetObject.GetComponent<Animator>();
				if(!animator)
				{
					animator = a_targetObject.GetComponentInChildren<Animator>();
				}
			}
		}
		return animator;
	}
	#endregion Functions
}

public abstract class CheckNumericAnimationParameterBase : ActionConditionNumeric 
{
	#region Member Variables  
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sParameterName = string.Empty;
	/// <summary>
	/// Same meaning as in CheckAnimationParameterBase: 0 marks an unset parameter.
	/// </summary>
	protected int m_iParameterId = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_numericValue = 0;
	#endregion Member Variables  
	
	#region Functions
	public override void Initialize()
	{
		base.Initialize ();
		if(!string.IsNullOrEmpty(m_sParameterName))
		{
			m_iParameterId = Animator.StringToHash(m_sParameterName);
		}
	}

	/// <summary>
	/// Same lookup order as CheckAnimationParameterBase.GetAnimator.
	/// </summary>
	protected Animator GetAnimator(GameObject a_targetObject)
	{
		Animator animator = null;
		if(a_targetObject)
		{
			AnimationBehavior abilityAnimation = a_targetObject.GetComponent<AnimationBehavior>();
			if(abilityAnimation)
			{
				animator = abilityAnimation.Animator;
			}
			else
			{
				animator = a_targetObject.GetComponent<Animator>();
				if(!animator)
				{
					animator = a_targetObject.GetComponentInChildren<Animator>();
				}
			}
		}
		return animator;
	}
	#endregion Functions
}

public class CheckBoolAnimationParameter : CheckAnimationParameterBase
{
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bValueToTest = false;
	#endregion
	
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError("CheckBoolAnimationParameter","No Context provided");
			return false;
		}
		if(m_iParameterId == 0)
		{
			Logger.LogError("CheckBoolAnimationParameter","Invalid Parameter");
			return false;
		}
		GameObject sourceAnimatedObject = a_context.SourceGameObject;
		if(!sourceAnimatedObject)
		{
			Logger.LogError("CheckBoolAnimationParameter","No Source actor provided");
			return false;
		}
		
		Animator animator = GetAnimator (sourceAnimatedObject);
		// No Animator found gives false, the same result as a parameter that is false.
		return animator && animator.GetBool(m_iParameterId);

	}
	#endregion Functions
}

public class CheckIntAnimationParameter : CheckNumericAnimationParameterBase
{
	#region Functions
	protected override float GetNumericArgument(GameActionContext a_context,ref bool a_valid)
	{
		// a_valid becomes true only once an Animator is found, so every error path returns 0
		// flagged invalid.
		a_valid = false;
		float returnVal = 0;
		if(a_context == null)
		{
			Logger.LogError("CheckIntAnimationParameter","No Context provided");
		}
		else if(m_iParameterId == 0)
		{
			Logger.LogError("CheckIntAnimationParameter","Invalid Parameter");
		}
		else 
		{
			GameObject sourceAnimatedObject = a_context.SourceGameObject;
			if(!sourceAnimatedObject)
			{
				Logger.LogError("CheckIntAnimationParameter","No Source actor provided");
			}
			else
			{
				Animator animator = GetAnimator (sourceAnimatedObject);
			
				if(animator)
				{
					a_valid = true;
					// The int parameter is widened to float, so 3 is compared as 3.0.
					returnVal = animator.GetInteger(m_iParameterId);
				}
			}
		}
		return returnVal;
	}
	#endregion Functions
}

public class CheckFloatAnimationParameter : CheckNumericAnimationParameterBase
{
	#region Functions
	protected override float GetNumericArgument(GameActionContext a_context,ref bool a_valid)
	{
		// Mirrors CheckIntAnimationParameter, but reads the float parameter unchanged.
		a_valid = false;
		float returnVal = 0;
		if(a_context == null)
		{
			Logger.LogError("CheckFloatAnimationParameter","No Context provided");
		}
		else if(m_iParameterId == 0)
		{
			Logger.LogError("CheckFloatAnimationParameter","Invalid Parameter");
		}
		else 
		{
			GameObject sourceAnimatedObject = a_context.SourceGameObject;
			if(!sourceAnimatedObject)
			{
				Logger.LogError("CheckFloatAnimationParameter","No Source actor provided");
			}
			else
			{
				Animator animator = GetAnimator (sourceAnimatedObject);
			
				if(animator)
				{
					a_valid = true;
					returnVal = animator.GetFloat(m_iParameterId);
				}
			}
		}
		return returnVal;
	}
	#endregion Functions
}
