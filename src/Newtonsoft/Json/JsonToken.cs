/*
 * Kinds of token a Json.NET reader reports while walking JSON, including start and end markers.
 */
namespace Newtonsoft.Json
{
    public enum JsonToken
    {
        None,
        StartObject,
        StartArray,
        StartConstructor,
        PropertyName,
        Comment,
        Integer,
        Float,
        String,
        Boolean,
        Null,
        Undefined,
        EndObject,
        EndArray,
        EndConstructor,
        Date
    }
}
