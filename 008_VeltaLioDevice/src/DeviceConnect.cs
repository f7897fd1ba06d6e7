/*
 * Exposes device and session settings as static properties over the key-value store in
 * SettingsDataContainer.Local, with one key per property. No values are cached here, so every get
 * and set goes straight to the store. The policy file name property falls back to a default and
 * saves it. GetClientPolicyFile reads the file that name points to and converts its JSON text into
 * an XML string. DeviceConnectModel is a separate, read-only holder for device ownership and
 * optional trace details.
 */
using VeltaLio.Configuration;
using Newtonsoft.Json;
using System;

namespace VeltaLio.Device
{
    public static class ClientPolicyInformation
    {
        public static string ClientPolicyFile
        {
            get
            {
                // A stored name that is null, empty or whitespace triggers the fallback below.
                string file = SettingsDataContainer.Local.GetValue<string>("ClientPolicyFile");
                if (string.IsNullOrWhiteSpace(file))
                {
                    // Writing the default through the property's own setter saves it to the store.
                    // Later reads then get "clientpolicy.json" directly instead of taking this
                    // branch again.
                    ClientPolicyFile = file = "clientpolicy.json";
                }
                return file;
            }
            set => SettingsDataContainer.Local.SetValue("ClientPolicyFile", value);
        }

        public static string GetClientPolicyFile()
        {
            // Despite its name, this variable holds the raw JSON read from the policy file.
            string xmlString;
            // Going through ClientPolicyFile means a missing file name setting is replaced by the
            // saved default before reading. A false result from ReadAllText gives an empty string.
            if (SettingsDataContainer.Local.ReadAllText(ClientPolicyFile, out xmlString))
            {
                // Newtonsoft's JSON-to-XML conversion needs a single root property to build a
                // valid document. Any exception it throws is not caught here and reaches the
                // caller.
                var doc = JsonConvert.DeserializeXmlNode(xmlString);
                // A null document becomes an empty string, the same result as a failed read.
                return doc?.InnerXml.ToString() ?? string.Empty;
            }
            return string.Empty;
        }
        /// <summary>
        /// Compares the current and previous session handles ignoring case, so "AB12" and "ab12"
        /// count as the same. Two null handles also compare equal and give true.
        /// </summary>
        public static bool IsSameSessionHandle => string.Equals(ClientPolicyInformation.SessionHandle, ClientPolicyInformation.PreviousSessionHandle, StringComparison.InvariantCultureIgnoreCase);
        public static ushort AuthenticationMode
        {
            // This property and those below pass values to and from the store under a key matching
            // the property name. No validation is done and no default is supplied here.
            get { return SettingsDataContainer.Local.GetValue<ushort>("AuthenticationMode");}
            set { SettingsDataContainer.Local.SetValue("AuthenticationMode", value); }
        }
        public static string SessionHandle
        {
            get { return SettingsDataContainer.Local.GetValue<string>("SessionHandle");}
            set { SettingsDataContainer.Local.SetValue("SessionHandle", value);}
        }

        public static string PreviousSessionHandle
        {
            get { return SettingsDataContainer.Local.GetValue<string>("PreviousSessionHandle");}
            set { SettingsDataContainer.Local.SetValue("PreviousSessionHandle", value);}
        }

        public static bool IsStreamingStatePaused
        {
            get { return SettingsDataContainer.Local.GetValue<bool> ("IsStreamingStatePaused");}
            set { SettingsDataContainer.Local.SetValue("IsStreamingStatePaused", value);}
        }
        public static bool IsScreenPreviewEnabled
        {
            get { return SettingsDataContainer.Local.GetValue<bool>("IsScreenPreviewEnabled");}
            set {SettingsDataContainer.Local.SetValue("IsScreenPreviewEnabled", value);}
        }
        public static int TimerPolicyRetryInterval
        {
            get { return SettingsDataContainer.Local.GetValue<int>("TimerPolicyRetryInterval");}
            set {  SettingsDataContainer.Local.SetValue("TimerPolicyRetryInterval", value);  }
        }

        public static int TimerPolicyRetryDuration
        {
            get { return SettingsDataContainer.Local.GetValue<int>("TimerPolicyRetryDuration");}
            set {  SettingsDataContainer.Local.SetValue("TimerPolicyRetryDuration", value);  }
        }
        public static bool IsPollingEnabled
        {
            get { return SettingsDataContainer.Local.GetValue<bool>("IsPollingEnabled"); }
            set { SettingsDataContainer.Local.SetValue("IsPollingEnabled", value); }
        }
        public static int ClientSecurityPolicyType
        {
            get { return SettingsDataContainer.Local.GetValue<int> ("ClientSecurityPolicyType");}
            set { SettingsDataContainer.Local.SetValue("ClientSecurityPolicyType", value);}
        }
        public static bool WhiteBoardInSession
        {
            get { return SettingsDataContainer.Local.GetValue<bool>("WhiteBoardInSession"); }
            set { SettingsDataContainer.Local.SetValue("WhiteBoardInSession", value);}
        }
        public static string RemoteControlElevateType
        {
            get { return SettingsDataContainer.Local.GetValue<string>("RemoteControlElevateType");}
            set { SettingsDataContainer.Local.SetValue("RemoteControlElevateType", value);}
        }

        public static string AnchorUrl
        {
            get {
                // The value is returned exactly as stored, with no fallback, unlike
                // ClientPolicyFile.
                var anchorUrl = SettingsDataContainer.Local.GetValue<string>("AnchorUrl");
                return anchorUrl;
            }
            set
            {
                SettingsDataContainer.Local.SetValue("AnchorUrl", value);
            }
        }

        public static string AuditLogFileName
        {
            get { return SettingsDataContainer.Local.GetValue<string>("AuditLogFileName"); }
            set {  SettingsDataContainer.Local.SetValue("AuditLogFileName", value);}
        }
        public static bool UninstallOnExit
        {
            get { return SettingsDataContainer.Local.GetValue<bool>("UninstallOnExit");}
            set {  SettingsDataContainer.Local.SetValue("UninstallOnExit", value);}
        }

        public static string EMMID
        {
            get { return SettingsDataContainer.Local.GetValue<string>("EMMID"); }
            set  { SettingsDataContainer.Local.SetValue("EMMID", value);}
        }
        public static bool IsDebugEnabled
        {
            get { return SettingsDataContainer.Local.GetValue<bool>("IsDebugEnabled");}
            set { SettingsDataContainer.Local.SetValue("IsDebugEnabled", value);}
        }
        public static string DebugLogEnabledTime
        {
            get { return SettingsDataContainer.Local.GetValue<string>("DebugLogEnabledTime"); }
            set{ SettingsDataContainer.Local.SetValue("DebugLogEnabledTime", value);}
        }
        
    }

    /// <summary>
    /// Carries device ownership and optional trace details. The private setters mean the values
    /// can't change after construction.
    /// </summary>
    public class DeviceConnectModel
    {
        /// <summary>
        /// Both trace arguments are optional and stay null when omitted.
        /// </summary>
        public DeviceConnectModel(int deviceOwnership, string traceCorrelationId = null, string traceSource = null)
        {
            DeviceOwnership = deviceOwnership;
            TraceCorrelationId = traceCorrelationId;
            TraceSource = traceSource;
        }

        public int DeviceOwnership { get; private set; }
        public string TraceCorrelationId { get; private set; }
        public string TraceSource { get; private set; }
    }
}
