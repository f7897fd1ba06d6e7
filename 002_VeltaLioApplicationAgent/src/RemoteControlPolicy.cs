namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// How the client treats the remote control's security notices: TryConsent asks the user
    /// first. Its value is the ACL security policy type it is sent as.
    /// </summary>
    public enum ClientRCPermissionPolicy
    {
        TryConsent = 2,
    }

    /// <summary>
    /// Remote control features the agent answers for the user; ScreenSharing is the request for
    /// control of the screen (ElevateRequestType.RequestControl).
    /// </summary>
    public enum RemoteControlJMessageFeatures
    {
        ScreenSharing = 10,
    }
}
