/*
 * Json.NET member selection: all members unless excluded, or only opted-in ones.
 */
namespace Newtonsoft.Json
{
    public enum MemberSerialization
    {
        OptOut,
        OptIn
    }
}
