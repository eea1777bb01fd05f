/// <summary>
/// Client connection phases, from disconnected through login-server and zone-server stages, plus
/// the reasons a connection ended and single-player mode.
/// </summary>
enum ConnectionState
{
    Disconnected,
    ConnectingLoginServer,
    ConnectedToLoginServer,
    LoggedInLoginServer,
    ConnectingZoneServer,
    AttachingZoneServer,
    AttachedToZoneServer,
    ToResetConnection,
    ForceDisconnect,
    MaintenanceDisconnect,
    CSRDisconnect,
    ServerShutdown,
    DisconnectedDueAFK,
    AccountBanDisconnect,
    MachineBanDisconnect,
    ConnectionRetry,
    SinglePlayer
}
