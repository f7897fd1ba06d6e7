/*
 * Defines the action words accepted as the first command-line argument, which Program.Main matches
 * to pick an operation.
 */
namespace VeltaLio.MSIX.Launcher
{
    public class ModernAppActions
    {
        public const string Install = "install";
        public const string Uninstall = "uninstall";
        public const string AcquirePushNotificationHandle = "pnh";

        public const string Provision = "provision";
        public const string Deprovision = "deprovision";
    }
}
