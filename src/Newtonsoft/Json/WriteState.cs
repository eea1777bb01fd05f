/*
 * Json.NET writer position: error, closed, inside an object, array, constructor or property, or at
 * the start.
 */
namespace Newtonsoft.Json
{
    public enum WriteState
    {
        Error,
        Closed,
        Object,
        Array,
        Constructor,
        Property,
        Start
    }
}
