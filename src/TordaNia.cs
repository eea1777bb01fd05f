/*
 * String keys for login-related values; LastServerTime's key text is "ServerTime", not its member
 * name.
 */
using System;


public static class TordaNia
{
    public const String TransactionToken = "TransactionToken";
    public const String CID = "CID";
    public const String PID = "PID";
    public const String Social = "Social";
    public const String SupportID = "SupportID";
    public const String LastServerTime = "ServerTime";
};
