/// <summary>
/// Eight compass headings clockwise from North at 0; Invalid is -1.
/// </summary>
public enum Direction
{
    North,
    NorthEast,
    East,
    SouthEast,
    South,
    SouthWest,
    West,
    NorthWest,
    Invalid = -1 
}
