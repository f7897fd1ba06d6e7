using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Helper;
using System;
using System.IO;
using System.Security.AccessControl;

namespace VeltaLio.Application.Agent.Services
{
    public class Security : VeltaLio.Device.Sys.ISecurity
    {
        /// <summary>
        /// Gets the file system security.
        /// </summary>
        /// <value>The file system security.</value>
        public VeltaLio.Device.Sys.IFileSystemSecurity FileSystemSecurity { get; } = new FileSystemSecurity();
    }

    public class FileSystemSecurity : VeltaLio.Device.Sys.IFileSystemSecurity
    {
        /// <summary>
        /// Events the system request the notification  for changing system state.
        /// </summary>
        /// <param name="name">The name if File or Directory.</param>
        /// <param name="isDirectory">If set to <c>true</c> [is directory], if set to <c>false</c> [is directory].</param>
        public void Event(string name, bool isDirectory)
        {
            try
            {
                // Only a service running as SYSTEM changes permissions. Otherwise the event is
                // ignored.
                if (DesktopHelper.Instance.IsRunningAsSystem)
                {
                    if (isDirectory)
                    {
                        var directoryInfo = new DirectoryInfo(name);
                        var security = directoryInfo.GetAccessControl();
                        // Turns protection off so the entry inherits its parent's rules again. The
                        // second argument is ignored when protection is removed.
                        security.SetAccessRuleProtection(false, false);
                        directoryInfo.SetAccessControl(security);
                    }
                    else
                    {
                        var fileInfo = new FileInfo(name);
                        var fileSecurity = fileInfo.GetAccessControl();
                        fileSecurity.SetAccessRuleProtection(false, false);
                        fileInfo.SetAccessControl(fileSecurity);
                    }
                }
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                // Failures are logged and swallowed, so callers never see an exception and cannot
                // tell whether inheritance was restored.
                Logger.LogError(nameof(FileSystemSecurity), nameof(Event), unauthorizedAccessException);
            }
            catch (System.IO.IOException iOException)
            {
                Logger.LogError(nameof(FileSystemSecurity), nameof(Event), iOException);
            }
            catch (Exception exception)
            {
                Logger.LogError(nameof(FileSystemSecurity), nameof(Event), exception);
            }
        }
    }
}
