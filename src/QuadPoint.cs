using UnityEngine;

/// <summary>
/// A point or size on the ground plane (x and z) for the navigation quadtree.
/// </summary>
public struct QuadPoint
{
	public static readonly QuadPoint zero = new QuadPoint(0f, 0f);
	public static readonly Vector2 v2zero = Vector2.zero;

	public float x;
	public float z;

	public QuadPoint(float a_x, float a_z)
	{
		x = a_x;
		z = a_z;
	}

	public float sqrMagnitude
	{
		get { return x * x + z * z; }
	}

	public static QuadPoint operator +(QuadPoint a_left, QuadPoint a_right)
	{
		return new QuadPoint(a_left.x + a_right.x, a_left.z + a_right.z);
	}

	public static QuadPoint operator -(QuadPoint a_left, QuadPoint a_right)
	{
		return new QuadPoint(a_left.x - a_right.x, a_left.z - a_right.z);
	}

	public static QuadPoint operator -(QuadPoint a_point)
	{
		return new QuadPoint(-a_point.x, -a_point.z);
	}

	public static QuadPoint operator *(QuadPoint a_point, float a_scale)
	{
		return new QuadPoint(a_point.x * a_scale, a_point.z * a_scale);
	}

	/// <summary>
	/// Drops y.
	/// </summary>
	public static implicit operator QuadPoint(Vector3 a_vector)
	{
		return new QuadPoint(a_vector.x, a_vector.z);
	}

	/// <summary>
	/// Puts the point on the ground (y = 0).
	/// </summary>
	public static implicit operator Vector3(QuadPoint a_point)
	{
		return new Vector3(a_point.x, 0f, a_point.z);
	}

	public override string ToString()
	{
		return string.Format("({0}, {1})", x, z);
	}
}
