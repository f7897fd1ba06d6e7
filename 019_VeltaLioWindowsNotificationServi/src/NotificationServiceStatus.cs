/*
 * Defines the integer result codes the notification service returns as its process exit code. Each
 * code is an offset from a shared base, so Success is 0x8401 and UnknownArgument is 0x8408, and no
 * code is zero.
 */
using System;
using System.Runtime.CompilerServices;

namespace VeltaLio.Windows.NotificationService
{
    public class NotificationServiceStatus
    {
        private const Int32 _baseCode = 0x8400;
        public const Int32 Success = _baseCode + 0x1;
        public const Int32 Failure_FileOperation = _baseCode + 0x2;
        public const Int32 Failure_CreatePushNotificationChannel = _baseCode + 0x3;
        public const Int32 Failure_Internet = _baseCode + 0x4;
        public const Int32 Failure_WindowsIdentity = _baseCode + 0x5;
        public const Int32 Failure_UserSid = _baseCode + 0x6;
        public const Int32 FatalException = _baseCode + 0x7;
        public const Int32 UnknownArgument = _baseCode + 0x8;
    }
}
