/*
 * Whether JSON members with no matching .NET member raise an error or are ignored.
 */
namespace Newtonsoft.Json
{
    public enum MissingMemberHandling
    {
        Error,
        Ignore
    }
}
