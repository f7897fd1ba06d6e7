/*
 * Process-wide authentication settings, all static. The connection mode, the privacy-policy flag
 * and the per-session consent record are read from and written to SettingsDataContainer.Local on
 * each access. PIN and the first-run callback live only in memory. The consent record holds one
 * session handle at a time: a setter called with a different handle discards the stored record and
 * starts a new one, and the getters return false for any other handle.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using VeltaLio.Configuration;
using System.Threading.Tasks;

namespace VeltaLio.Auth
{
    public class AuthProperties
    {
        /// <summary>
        /// Optional callback. While it is unset, GetHasPrivacyPolicyShownAsync only reports the
        /// stored flag.
        /// </summary>
        public static Func<Task<bool>> GetIsFirstRunFuncAsync { get; set; }

        /// <summary>
        /// Holds the last mode read or written. It stays Attended until GetIsUnAttendedMode or
        /// SetConnectionMode runs.
        /// </summary>
        public static ushort connectionMode = (ushort)ConnectionMode.Attended;

        public static bool GetIsUnAttendedMode()
        {
            // Re-reads storage on every call, so the field mirrors the stored value from here on.
            connectionMode = SettingsDataContainer.Local.GetValue<ushort>("AuthenticationMode");
            VeltaLio.Diagnostics.Logger.LogVerbose(nameof(AuthProperties), nameof(GetIsUnAttendedMode), $"Connection mode: {connectionMode}");
            return connectionMode == ConnectionMode.UnAttended ? true : false;
        }

        public static void SetConnectionMode(ushort connMode)
        {
            try
            {
                if (connMode == ConnectionMode.UnAttended)
                {
                    connectionMode = ConnectionMode.UnAttended;
                }
                else
                {
                    // connection mode falls backs to attended for any values other than UnattendedConnectionMode(2)
                    connectionMode = ConnectionMode.Attended;
                }

                // Persists the normalised value rather than connMode, while the log line below
                // reports the raw argument.
                SettingsDataContainer.Local.SetValue("AuthenticationMode", connectionMode);
                VeltaLio.Diagnostics.Logger.LogVerbose(nameof(AuthProperties), nameof(SetConnectionMode), $"Set Connection mode as {connMode}");
            }
            catch (Exception ex)
            {
                VeltaLio.Diagnostics.Logger.LogCritical(nameof(AuthProperties), nameof(SetConnectionMode), $"Failed To set connMode{connMode}, default as attended ex: {ex.Message}");
            }
        }

        public static bool HasPrivacyPolicyShown
        {
            get
            {
                // A setting that was never written reads through GetValue<bool>, and
                // GetHasPrivacyPolicyShownAsync builds on whatever it returns.
                return SettingsDataContainer.Local.GetValue<bool>("HasPrivacyPolicyShown");
            }

            set
            {
                SettingsDataContainer.Local.SetValue("HasPrivacyPolicyShown", value);
            }
        }
        
        /// <summary>
        /// Kept in memory only; Authenticator reads it when checking a PIN challenge response.
        /// </summary>
        public static string PIN { get; set; }

        public static async Task<bool> GetHasPrivacyPolicyShownAsync()
        {
            // when this is not the first run, the privacy policy is treated as already shown
            if (!HasPrivacyPolicyShown && GetIsFirstRunFuncAsync != null)
            {
                // A false first-run answer also persists the flag, so later calls skip the
                // callback.
                if (!await GetIsFirstRunFuncAsync().SuppressContextFlow())
                {
                    HasPrivacyPolicyShown = true;
                    return true;
                }
            }
            return HasPrivacyPolicyShown;
        }

        public static bool GetIsInitialAuthenticationCompleted(string handle, ushort moduleId)
        {
            var userConsentedTools = SettingsDataContainer.Local.GetValue<UserConsentedTools>("UserConsentedTools");

            // A missing record, or a record for another session handle, reads as not completed.
            if (userConsentedTools != null && userConsentedTools.SessionHandle == handle)
            {
                return userConsentedTools?.IsInitialAuthenticationCompleted ?? false;
            }
            return false;
        }

        public static void SetIsInitialAuthenticationCompleted(string handle, ushort moduleId)
        {
            var userConsentedTools = SettingsDataContainer.Local.GetValue<UserConsentedTools>("UserConsentedTools");

            // A different handle discards the stored record, so only the latest session's consents
            // survive.
            if (userConsentedTools == null || userConsentedTools.SessionHandle != handle)
            {
                userConsentedTools = new UserConsentedTools(handle);
            }

            // Adds the module id only if it is not already stored.
            if (!userConsentedTools.Tools.Contains(moduleId))
            {
                // Completing initial authentication also adds the module to Tools, so
                // GetIsUserConsented then reports it as consented.
                userConsentedTools.Tools.Add(moduleId);
            }
            userConsentedTools.IsInitialAuthenticationCompleted = true;
            SettingsDataContainer.Local.SetValue("UserConsentedTools", userConsentedTools);
        }

        public static bool GetIsUserConsented(string handle, ushort moduleId)
        {
            var userConsentedTools = SettingsDataContainer.Local.GetValue<UserConsentedTools>("UserConsentedTools");

            if (userConsentedTools != null && userConsentedTools.SessionHandle == handle)
            {
                // True only when SetIsUserConsented or SetIsInitialAuthenticationCompleted added
                // this module id under the same handle.
                return (userConsentedTools?.Tools ?? new List<ushort>()).Contains(moduleId);
            }

            return false;
        }

        public static void SetIsUserConsented(string handle, ushort moduleId, bool value)
        {
            var userConsentedTools = SettingsDataContainer.Local.GetValue<UserConsentedTools>("UserConsentedTools");

            if (userConsentedTools == null || userConsentedTools.SessionHandle != handle)
            {
                userConsentedTools = new UserConsentedTools(handle);
            }

            // Adding an id that is already present, or removing one that is absent, leaves the
            // list unchanged. No duplicates are stored.
            if (value == true)
            {
                if (!userConsentedTools.Tools.Contains(moduleId))
                {
                    userConsentedTools.Tools.Add(moduleId);
                }
            }
            else
            {
                if (userConsentedTools.Tools.Contains(moduleId))
                {
                    userConsentedTools.Tools.Remove(moduleId);
                }
            }

            // Removing the last module clears completion. The next AuthenticateAsync call for this
            // handle then runs eligibility and the PIN challenge again.
            if (userConsentedTools.Tools.Count == 0)
            {
                userConsentedTools.IsInitialAuthenticationCompleted = false;
            }

            SettingsDataContainer.Local.SetValue("UserConsentedTools", userConsentedTools);
        }

        /// <summary>
        /// Stored whole under the UserConsentedTools setting: one session handle, a completion flag
        /// and the list of consented module ids.
        /// </summary>
        internal class UserConsentedTools
        {
            public UserConsentedTools(string handle)
            {
                SessionHandle = handle;
                Tools = new List<ushort>();
            }

            internal UserConsentedTools()
            {
            }

            public bool IsInitialAuthenticationCompleted { get; set; }

            public string SessionHandle { get; set; }

            /// <summary>
            /// Get-only, so callers change the list in place rather than replacing it.
            /// </summary>
            public List<ushort> Tools { get; }
        }
    }
}
