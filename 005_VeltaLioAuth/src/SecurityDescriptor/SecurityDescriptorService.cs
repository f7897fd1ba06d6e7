namespace VeltaLio.Auth.SecurityDescriptor
{
    using System;
    using System.Linq;

    /// <summary>
    /// The Security Descriptor Service
    /// allows the caller to check if a named <see cref="AccessControlEntry"/> is supported by the
    /// <see cref="SecurityDescriptor"/> downloaded from the Agent Service upon authentication.
    /// </summary>
    public class SecurityDescriptorService
    {
        /// <summary>
        /// Eagerly created singleton; the version and descriptor it holds are shared process-wide
        /// mutable state with no locking.
        /// </summary>
        private static readonly SecurityDescriptorService _instance = new SecurityDescriptorService();

        private SecurityDescriptorService()
        {
        }

        /// <summary>
        /// Gets the Singleton instance of this type.
        /// </summary>
        public static SecurityDescriptorService Instance => _instance;

        /// <summary>
        /// Gets or Sets the session handle API version.
        /// </summary>
        public int SessionHandleApiVersion { get; set; }

        /// <summary>
        /// Null until assigned; both checks below treat null or an empty list as no access.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor { get; set; }

        /// <summary>
        /// Validates if Security Descriptor API support is compatible.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if supported otherwise <see langword="false"/>.
        /// </returns>
        public bool IsSecurityDescriptorCompatibleApiVersion()
        {
            // Same rule as SessionHandleVersion.IsSupportedSecurityDescriptorApiVersion; the
            // default of 0 or a version of 1 means not compatible.
            return SessionHandleApiVersion > SessionHandleVersion.DefaultApiResponseVersionValue;
        }

        /// <summary>
        /// This API allows the caller to check if a named resource is supported based on the
        /// Access Control Entry in the downloaded SecurityDescriptor.<br/>It assumes that the
        /// Security Descriptor is already downloaded.
        /// </summary>
        /// <typeparam name="T">The Enum Type that represents a feature.</typeparam>
        /// <param name="feature">The enum value of the feature to be checked.</param>
        /// <returns>
        /// <see langword="true"/> - if feature is supported or the API version is not compatible.
        /// <see langword="false"/> - is feature is not supported.
        /// </returns>
        /// <remarks>
        /// It will be the responsibility of the caller to handle the unsupported feature appropriately
        /// in cases where this API returns <see langword="false"/>.
        /// </remarks>
        public bool IsFeatureSupportedSecurityDescriptor<T>(T feature)
            where T : Enum
        {
            // Check the API version and if not supported fallback to default support.
            if (!this.IsSecurityDescriptorCompatibleApiVersion())
            {
                // Old servers send no access list, so every feature stays enabled.
                return true;
            }

            // The agent service supports API version but SecurityDescriptor was set to empty.
            // This can happen in revoked cases where server could not determine the access information
            // to be downloaded. In this case the feature must be disabled.
            return this.SecurityDescriptor?.AccessControlList?.Count > 0 && this.SecurityDescriptor.AccessControlList.Any(x => x.Name.Equals(feature.ToString(), StringComparison.OrdinalIgnoreCase) &&
                    x.Permission == AccessMasks.All && x.Disposition ==
                    SecurityDisposition.InheritedAuthentication);
        }

        /// <summary>
        /// Checks whether the access control list holds the DeviceUnattendedAccess entry together with
        /// the DeviceUnattendedAdminAccess or DeviceUnattendedGuestAccess entry.
        /// </summary>
        /// <returns>
        /// true - if the unattended access entry and the admin or guest access entry are present.
        /// false - otherwise, or if the API version is not compatible.
        /// </returns>
        public bool IsUnattendedAdminAndGuestModeSupportCompatibility()
        {
            // Check the API version and if not supported disable unattended.
            if (!this.IsSecurityDescriptorCompatibleApiVersion())
            {
                // Opposite of the feature default: unattended access is off when the server
                // predates access lists.
                return false;
            }

            if (this.SecurityDescriptor?.AccessControlList?.Count > 0)
            {
                var accessControlList = this.SecurityDescriptor.AccessControlList;
                // Only names are compared here; the Permission and Disposition of these entries
                // are ignored.
                return accessControlList.Any(x => x.Name.Equals(ToolActions.DeviceUnattendedAccess.ToString(), StringComparison.OrdinalIgnoreCase)) && accessControlList.Any(x => x.Name.Equals(ToolActions.DeviceUnattendedAdminAccess.ToString(), StringComparison.OrdinalIgnoreCase)
                    || x.Name.Equals(ToolActions.DeviceUnattendedGuestAccess.ToString(), StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }
    }

    /// <summary>
    /// The encapsulated representation of the Security Descriptor Access List. The list contains
    /// a collection of <see cref="AccessControlEntry"/> each of which represents the Name of the
    /// resource along with the resource disposition and permission.
    /// </summary>
    public class SecurityDescriptor
    {
        /// <summary>
        /// Gets the collection of authentication policies for the named resource.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<AuthenticationPolicy> AuthenticationPolicies { get; set; }

        /// <summary>
        /// Gets the collection of named resource access control.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<AccessControlEntry> AccessControlList { get; set; }
    }
}
