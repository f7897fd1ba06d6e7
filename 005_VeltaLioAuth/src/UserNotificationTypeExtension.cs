/*
 * Tests whether a notification type has the ModalDialog flag set, whatever other flags it carries.
 */
namespace VeltaLio.Auth
{
    public static class UserNotificationTypeExtension
    {
        public static bool IsModal(this UserNotificationType notificationType)
        {
            return (notificationType & UserNotificationType.ModalDialog) == UserNotificationType.ModalDialog;
        }
    }
}
