/*
 * Holds two serialized lists, one of AnimatorControllerParam entries and one of AnimatorStateData
 * entries, and returns each through a getter.
 */
using UnityEngine;

public class AnimatorDataTemplate : MonoBehaviour
{
	public SerializedList m_animationParamList = new SerializedList (typeof(AnimatorControllerParam));
	public SerializedList m_animationStateList = new SerializedList (typeof(AnimatorStateData));
	
	public SerializedList GetAnimationParameterList()
	{
		return m_animationParamList;
	}

	public SerializedList GetStateList()
	{
		return m_animationStateList;
	}
}
