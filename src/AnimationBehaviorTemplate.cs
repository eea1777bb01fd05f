/*
 * Describes an animation behavior by a flag for enabling it on start and a list of named, typed
 * parameters, and reports its behavior name as AnimationBehavior.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Game/Behaviors/AnimationBehaviorTemplate")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AnimationBehaviorTemplate : BehaviorTemplate
{
	public enum ParameterType : int
	{
		Bool,
		Float,
		Int
	}

    [Serializable]
    public class ParameterInfo
    {
		/// <summary>
		/// The value fields are neither serialized nor shown in the inspector, so only a
		/// parameter's name and type persist.
		/// </summary>
		[NonSerialized]
		[HideInInspector] public float floatValue;

		[NonSerialized]
		[HideInInspector] public bool boolValue;

		[NonSerialized]
		[HideInInspector] public int intValue;

        public string name;
        public ParameterType type;
    }

    public bool m_bEnableOnStart;
    public List<ParameterInfo> m_animationParameters = new List<ParameterInfo>();


	/// <summary>
	/// Gets the name of this behavior.
	/// </summary>
	/// <returns>The behavior name.</returns>
	public override string BehaviorName()
	{
		return "AnimationBehavior";
	}
}
