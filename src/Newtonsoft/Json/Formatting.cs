/*
 * Json.NET output layout: compact with no extra whitespace, or indented.
 */
namespace Newtonsoft.Json
{
    public enum Formatting
    {
        None,
        Indented
    }
}
