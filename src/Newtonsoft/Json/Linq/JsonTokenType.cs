/*
 * Kinds of node in a Json.NET LINQ token tree, which has no start or end markers.
 */
namespace Newtonsoft.Json.Linq
{
    public enum JsonTokenType
    {
        None,
        Object,
        Array,
        Constructor,
        Property,
        Comment,
        Integer,
        Float,
        String,
        Boolean,
        Null,
        Undefined,
        Date
    }
}
