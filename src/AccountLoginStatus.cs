/// <summary>
/// Login result returned by platform.
/// </summary>
public enum AccountLoginStatus
{
    LoggedOut,
    /// <summary>
    /// Logging in progress.
    /// It's up to platform client, when the value should be set and cleared, but it must follow certain rule:
    /// <list type="bullet">
    /// <item><description>
    /// When login is initialized, this value must be set, and it cleared as soon as login process finish.
    /// </description></item>
    /// </list>
    /// This state doesn't change during server time synchronization.
    /// </summary>
    LoggingIn,
    /// <summary>
    /// Logged in.
    /// If platform client don't know, if client has logged in or not, it should return <see cref="LoggingIn"/> state.
    /// </summary>
    LoggedIn,
};
