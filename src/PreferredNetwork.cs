public enum PreferredNetwork
{
    // The game can run without this specification
    Any = 0,

    // The game requires the device to be on wi-fi
    WiFiOnly = 1,

    // The game should use the latest device specification
    UseDefault = 2
}
