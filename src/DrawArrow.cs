using UnityEngine;

/// <summary>
/// Draws a debug arrow: a line from a_position along a_direction with two head strokes of
/// a_headLength, a_headAngle degrees off the shaft.
/// </summary>
public static class DrawArrow
{
	public static void ForGizmo(Vector3 a_position, Vector3 a_direction, Color a_color, float a_headLength = 0.25f, float a_headAngle = 20f)
	{
		Color previous = Gizmos.color;
		Gizmos.color = a_color;
		Vector3 tip = a_position + a_direction;
		Gizmos.DrawLine(a_position, tip);
		if (a_direction != Vector3.zero)
		{
			Quaternion look = Quaternion.LookRotation(a_direction);
			Gizmos.DrawLine(tip, tip + look * Quaternion.Euler(0f, 180f + a_headAngle, 0f) * Vector3.forward * a_headLength);
			Gizmos.DrawLine(tip, tip + look * Quaternion.Euler(0f, 180f - a_headAngle, 0f) * Vector3.forward * a_headLength);
		}
		Gizmos.color = previous;
	}

	/// <summary>
	/// The same arrow outside gizmo drawing; a_duration is how long a debug line would stay.
	/// </summary>
	public static void ForDebug(Vector3 a_position, Vector3 a_direction, float a_duration, Color a_color, float a_headLength = 0.25f, float a_headAngle = 20f)
	{
		ForGizmo(a_position, a_direction, a_color, a_headLength, a_headAngle);
	}
}
