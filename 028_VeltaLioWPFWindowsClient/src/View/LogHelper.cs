/*
 * Turns on the aplog-ui log channel at Debug when the log status asks for it, otherwise at the
 * level named in the loglevel app setting, and can report the status to the agent over IPC.
 */
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Windows.Net;
using VeltaLio.WPF.WindowsClient.Helper;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace VeltaLio.WPF.WindowsClient.View
{
    public class LogHelper
    {
        public static async Task EnableLogging(LogStatus logInfo, bool flagSetLogStatus = false)
        {
            if (logInfo.IsDebugEnabled)
            {
                Logger.EnableChannel("aplog-ui", LogLevel.Debug);
            }
            else
            {
                // If the setting is absent or is not a LogLevel name, no channel is enabled here.
                if (Enum.TryParse<LogLevel>(ConfigurationManager.AppSettings.Get("loglevel"), out var loglevelconfig))
                {
                    Logger.EnableChannel("aplog-ui", loglevelconfig);
                }
            }
            if (flagSetLogStatus)
            {
                // Stamps the time debug logging began, or clears it, then sends the updated status
                // as view.setlogstatus.
                logInfo.DebugLogEnabledTime = logInfo.IsDebugEnabled ? DateTime.Now.ToString("MMM-dd-yyyy HH:mm:ss") : string.Empty;
                var jsonMessage = new JMessage
                {
                    Action = "view.setlogstatus"
                };
                jsonMessage.SetData(logInfo);
                await AgentIPCClient.SendAsync(jsonMessage);
            }
        }
    }
}
