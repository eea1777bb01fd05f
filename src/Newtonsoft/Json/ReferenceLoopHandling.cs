/*
 * What Json.NET does on a self-referencing loop: throw, skip it, or serialize it.
 */
namespace Newtonsoft.Json
{
    public enum ReferenceLoopHandling
    {
        Error,
        Ignore,
        Serialize
    }
}
