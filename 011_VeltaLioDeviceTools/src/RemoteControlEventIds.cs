namespace VeltaLio.Device.Tools
{
  /// <summary>
  /// This class consolidates all the event ids for the RemoteControl
  /// so that it is easy to keep track of all the events we need to
  /// troubleshoot remote control related issues.
  /// </summary>
  public static class RemoteControlEventIds
  {
    /// <summary>
    /// The link to the RemoteControl server is down.
    /// </summary>
    public static readonly int LinkDown = 100;

    /// <summary>
    /// The link to the RemoteControl server is up.
    /// </summary>
    public static readonly int LinkUp = 101;

    /// <summary>
    /// A remote side feature of the RemoteControl is requested.
    /// </summary>
    public static readonly int FeatureRequested = 102;

    /// <summary>
    /// The RemoteControl is sending it's streaming state.
    /// </summary>
    public static readonly int StreamingState = 2;

    /// <summary>
    /// Authenticate against an authentication token.
    /// </summary>
    public static readonly int Authenticate = 3;

    /// <summary>
    /// Pause the remote control (remote mode).
    /// </summary>
    public static readonly int Pause = 7;

    /// <summary>
    /// Resume the remote control (from remote mode).
    /// </summary>
    public static readonly int Resume = 8;

    /// <summary>
    /// Device is disconnecting from the remote control.
    /// </summary>
    public static readonly int Disconnect = 10;

    /// <summary>
    /// The display changed.
    /// </summary>
    public static readonly int DisplayChanged = 11;

    /// <summary>
    /// The remote control has requested a start of the remote streaming.
    /// </summary>
    public static readonly int StartStreaming = 12;

    /// <summary>
    /// Result of a clipboard allowed request.
    /// </summary>
    public static readonly int ClipboardAllowed = 13;
  }
}
