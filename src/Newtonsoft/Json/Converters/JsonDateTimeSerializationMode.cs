/*
 * How DateTime values are adjusted when converted: local, UTC, unspecified or round-trip kind.
 */
namespace Newtonsoft.Json.Converters
{
    public enum JsonDateTimeSerializationMode
    {
        Local,
        Utc,
        Unspecified,
        RoundtripKind
    }
}
