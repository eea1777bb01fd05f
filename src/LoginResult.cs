/// <summary>
/// Login results
/// </summary>
public enum LoginResult
{
    /// <summary> Login was success and has been approved by the platform.  All zones and maybe login server are all go. </summary>
    LR_OK,
    /// <summary> Platform network is unavailable. </summary>
    LR_NETWORK_UNAVAILABLE,
    /// <summary> Currently loggin in. </summary>
    LR_CONNECTING,
    /// <summary> An account or machine ban is present. </summary>
    LR_BANNED,
    /// <summary> The network has been turned off from the admin user interface. </summary>
    LR_DISABLED,
    /// <summary> The network is in an maintenance "sandbox" of time or an admin force prompted a logout. </summary>
    LR_QUARANTINED,
    /// <summary> Login Failed for an unspecified reason. </summary>
    LR_FAIL,
    /// <summary> Login Failed because login process could not create an account. </summary>
    LR_CREATE_FAILED,
    /// <summary> login processes experience a local error. </summary>
    LR_INTERNAL_ERROR,
    /// <summary> login processes experience an unhandled error. </summary>
    LR_UNKNOWN_ERROR,
    /// <summary> @obsolete. </summary>
    LR_INVALID_CID,
    /// <summary> The client.  Is to old and a more up to date client is required. </summary>
    LR_CLIENT_OUT_OF_DATE,
    /// <summary> The data is out of sync between client and server in terms of schema. </summary>
    LR_DATA_OUT_OF_DATE,
};
