/*
 * Whether null members are written during Json.NET serialization or skipped.
 */
namespace Newtonsoft.Json
{
    public enum NullValueHandling
    {
        Include,
        Ignore
    }
}
