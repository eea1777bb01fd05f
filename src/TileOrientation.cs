/// <summary>
/// Tile rotation in 90-degree steps, from no rotation at 0 to 270.
/// </summary>
public enum TileOrientation
{
    NoRotation,
    Rotate90,
    Rotate180,
    Rotate270
}
