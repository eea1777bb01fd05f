/*
 * Axis-aligned rectangle on the X/Z plane, stored as min, center and max points.
 */
using UnityEngine;
public struct QuadBounds
{
    public QuadPoint min;
    public QuadPoint center;
    public QuadPoint max;
    
	/// <summary>
	/// Swaps per axis so min ≤ max; for example min.x 4 and max.x 2 become 2 and 4. The center is
	/// kept as given.
	/// </summary>
	public QuadBounds(QuadPoint min, QuadPoint center, QuadPoint max)
    {
        if (min.x > max.x)
        {
            var t = min.x;
            min.x = max.x;
            max.x = t;
        }
        if (min.z > max.z)
        {
            var t = min.z;
            min.z = max.z;
            max.z = t;
        }
        this.min = min;
        this.center = center;
        this.max = max;
    }

    public QuadBounds(float minX, float minZ, float centerX, float centerZ, float maxX, float maxZ)
    {   
        if (minX > maxX)
        {
            var t = minX;
            minX = maxX;
            maxX = t;
        }
        if (minZ > maxZ)
        {
            var t = minZ;
            minZ = maxZ;
            maxZ = t;
        }
        min = new QuadPoint(minX, minZ);
        center = new QuadPoint(centerX, centerZ);
        max = new QuadPoint(maxX, maxZ);
    }
    
	/// <summary>
	/// Size is the full width, so center (0,0) with size (4,2) gives min (-2,-1) and max (2,1).
	/// </summary>
	public static QuadBounds FromCenterSize(QuadPoint center, QuadPoint size)
    {
        return new QuadBounds(center - size * 0.5f, center, center + size * 0.5f);
    }

    /// <summary>
    /// Extent is the half-width: center (0,0) with extent (4,2) gives min (-4,-2) and max (4,2).
    /// </summary>
    public static QuadBounds FromCenterExtent(QuadPoint center, QuadPoint extent)
    {
        return new QuadBounds(
            center.x - extent.x, center.z - extent.z, 
            center.x, center.z,
            center.x + extent.x, center.z + extent.z);
    }

    public bool Intersects(QuadBounds bounds)
    {
        // Inclusive on every edge, so rectangles that only touch count as intersecting.
        return min.x <= bounds.max.x &&
               max.x >= bounds.min.x &&
               min.z <= bounds.max.z &&
               max.z >= bounds.min.z;
    }

    /// <summary>
    /// Implicit, so a Unity Bounds can be passed wherever a QuadBounds is expected.
    /// </summary>
    public static implicit operator QuadBounds(Bounds rh)
    {
        return new QuadBounds((QuadPoint)rh.min, (QuadPoint)rh.center, (QuadPoint)rh.max);
    }
}
