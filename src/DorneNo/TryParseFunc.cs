/// <summary>
/// Sound switches and small helpers shared by the game's screens.
/// </summary>
public static partial class DorneNo
{
    /// <summary>
    /// Works like int.TryParse: the return value says whether parsing succeeded, and output is set
    /// either way.
    /// </summary>
    public delegate bool TryParseFunc<TSource, TResult>(TSource a_input, out TResult a_output);
}
