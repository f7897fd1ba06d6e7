/*
 * Holds lowercase trace source names as compile-time constants, so callers in other assemblies
 * keep old values until they are rebuilt.
 */
namespace VeltaLio.Diagnostics;

public static class TraceSourceConstant
{
    public const string UI_CONNECT_AUTO = "ui_connect_auto";
    public const string UI_CONNECT_CLICK_ACTION = "ui_connect_click_action";
    public const string AWCM = "awcm";
    public const string PLATFORM_CLOUD_NOTIFICATION = "platform_cloud_notification";
    public const string AGENT_STARTUP = "agent_startup";
}
