/// <summary>
/// Mirrors the AnimatorControllerParameter class object with some additional functionality that helps deprecate it from the old animation states
/// </summary>

using UnityEngine;

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AnimatorControllerParam 
{
	//can't serialize AnimatorControllerParameter, so we use an extension class to hold the info
	public string   m_name;
    public AnimatorControllerParamType m_paramType;

	/// <summary>
	/// Holds the boxed value passed to the constructor; the typed fields below carry the same value
	/// for serialization.
	/// </summary>
	public object   m_value;
	public int      m_intVal;
	public float    m_floatVal;
	public bool     m_boolVal;
	public Vector3  m_VectorVal;
	
	public AnimatorControllerParam()
	{
	}
	
	public AnimatorControllerParam(string a_name, AnimatorControllerParamType a_paramType, object a_value)
	{
		m_name = a_name;
		m_paramType = a_paramType;
		m_value = a_value;
		
		// Each cast must match the declared type exactly; a boxed int passed as Float throws
		// InvalidCastException.
		switch(a_paramType)
		{
			case AnimatorControllerParamType.Bool:
				m_boolVal = 		(bool)a_value;
				break;
			case AnimatorControllerParamType.Float:
				m_floatVal = 		(float)a_value;
				break;
			case AnimatorControllerParamType.Int:
				m_intVal = 			(int)a_value;
				break;
			case AnimatorControllerParamType.Vector:
				m_VectorVal = 		(Vector3)a_value;
				break;
			// Triggers are kept as a bool, like Bool parameters.
			case AnimatorControllerParamType.Trigger:
				m_boolVal = 		(bool)a_value;
				break;
		}
	}
}
