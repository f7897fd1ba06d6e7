namespace VeltaLio.Auth.SecurityDescriptor
{
    using System;

    /// <summary>
    /// The action associated with the <see cref="AccessControlEntry"/> resource.
    /// The actions involved are:
    ///     <item>
    /// Access to Diagnostics Tools in module
    /// is associated with ToolManagement_Diagnostics access.
    ///     </item>
    ///     <item>
    /// Access to Tools in module
    /// is associated with ToolManagement access.
    ///     </item>
    ///     <item>
    /// Access to Remote Control in module<br/> RemoteView activity
    /// is associated with ToolManagement_RemoteControl access.
    ///     </item>
    ///     <item>
    /// Access to Remote Control in module <br/> RemoteControl activity
    /// is associated with ToolManagement_RemoteControl access.
    ///     </item>
    ///     <item>
    /// Access to Remote Control in module <br/> Record Event Action
    /// is associated with ToolManagement_RemoteControl access.
    ///     </item>
    ///     <item>
    /// Access to Remote Control in module <br/> Snapshot Event Action
    /// is associated with ToolManagement_RemoteControl access.
    ///     </item>
    ///     <item>
    /// Access to Remote Control in module <br/> White Board Event Action
    /// is associated with ToolManagement_RemoteControl access.
    ///     </item>
    ///     <item>
    /// Access to File Manager in module
    /// is associated with ToolManagement_FileManager access.
    ///     </item>
    /// </summary>
    /// <remarks>
    /// Action is a preferred over the use of strings to describe the target resource
    /// like "Module.Activity.Action.OperationName"
    /// </remarks>
    [Flags]
    public enum FeatureTypes
    {
        /// <summary>
        /// Access entries are matched by the enum member name, not by this value, so renaming a
        /// member changes which entry it matches.
        /// </summary>
        ToolManagement = 0x0020, // 32
        ToolManagement_RemoteControl = 0x0040, // 64
        ToolManagement_FileManager = 0x0080, // 128
        /// <summary>
        /// The trailing comma inside this comment and the next is text only and has no effect on
        /// the value.
        /// </summary>
        CommandLine = 0x4000, // 16384,
        ToolManagement_Diagnostics = 0x20000, // 131072,
        RemoteShell = 0x100000, // 1048576
        /// <summary>
        /// The tools by the names the server's access list gives them; each has its own bit so
        /// that its name is the one ToString gives.
        /// </summary>
        ScreenView = 0x200000,
        WindowSession = 0x400000,
        FileTransfer = 0x800000
    }

    /// <summary>
    /// Remote control module action flags for the <see cref="AccessControlEntry"/>.
    /// </summary>
    [Flags]
    public enum RemoteControlActions
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for every value.
        /// </summary>
        None = 0x0000, // 0
        Record = 0x0001, // 1
        Snapshot = 0x0002, // 2
        /// <summary>
        /// The extra leading zero does not change the value; this is 4.
        /// </summary>
        Shortcuts = 0x00004, // 4
        Chat = 0x0100, // 256
        WhiteBoard = 0x10000, // 65536
        RemoteView = 0x20000, // 131072
        RemoteControl = 0x40000, // 262144,
        /// <summary>
        /// Equals 2097152, the next bit above RemoteControl.
        /// </summary>
        Clipboard = 0x200000,
        /// <summary>
        /// Screen modes and elevations by their access-list names, each on its own bit.
        /// </summary>
        ScreenView = 0x400000,
        SecureScreenView = 0x800000,
        ReadMode = 0x1000000,
        ControlMode = 0x2000000,
        CQAllowed = 0x4000000,
        RQAllowed = 0x8000000,
        ClipboardSync = 0x10000000,
        TouchInjectActions = 0x20000000,
        OverlayDrawingAndAnnotation = 0x40000000
    }

    /// <summary>
    /// Members are looked up by name in the access list by
    /// IsUnattendedAdminAndGuestModeSupportCompatibility.
    /// </summary>
    [Flags]
    public enum ToolActions
    {
        /// <summary>
        /// Same value as FeatureTypes.ToolManagement_RemoteControl and the next one matches
        /// ToolManagement_FileManager; only the names are compared, so the overlap does not matter
        /// there.
        /// </summary>
        DeviceUnattendedAccess = 0x0040, // 64
        DeviceUnattendedAdminAccess = 0x0080, // 128
        DeviceUnattendedGuestAccess = 0x0100, // 256
        RequestAssistance = 0x0200, // 512
        AllowAnonymousSupport = 0x0400, // 1024
    }

    /// <summary>
    /// Defines the ACLs Security Disposition type for the access control entry.
    /// </summary>
    public enum SecurityDisposition
    {
        /// <summary>
        /// Represents a default disposition type usually determined based on other disposition mechanisms.
        /// This is included to avoid ambiguity when none of the disposition mechanism is fulfilled.
        /// </summary>
        None,

        /// <summary>
        /// Represents that access is explicitly granted to the named resource.
        /// </summary>
        ExplicitGrant,

        /// <summary>
        /// Represents access to the named resource is dependent on the upstream authentication
        /// process.
        /// </summary>
        InheritedAuthentication,

        /// <summary>
        /// Represents that access is explicitly denied to the named resource.
        /// </summary>
        AccessDenied
    }

    /// <summary>
    /// Security Access Mask flags for the encapsulated capability.
    /// </summary>
    [Flags]
    public enum AccessMasks
    {
        /// <summary>
        /// Represents lack of any capability.
        /// </summary>
        None = 0x0000, // 0
        /// <summary>
        /// Represents the read capability.
        /// </summary>
        Read = 0x0001, // 1
        /// <summary>
        /// Represents the write capability.
        /// </summary>
        Write = 0x0002, // 2
        /// <summary>
        /// Represents the run or execute capability.
        /// </summary>
        Execute = 0x0004, // 4
        /// <summary>
        /// Represents a combination of Read and Write capability.
        /// </summary>
        ReadWrite = 0x0003, // 3
        /// <summary>
        /// Represents a combination of Read, Write and Execute capability.
        /// </summary>
        All = 0x0007 // 7
    }

    /// <summary>
    /// Access Control Entry in the <see cref="SecurityDescriptor"/>
    /// that allows a <see cref="Name"/> of a resource to be disposed off using a
    /// <see cref="Disposition"/> with access capability denoted by <see cref="AccessMasks"/>
    /// permission.
    /// </summary>
    public class AccessControlEntry
    {
        /// <summary>
        /// Gets the resource name or a naming pattern.
        /// </summary>
        public string Name
        {
            // Compared case-insensitively with enum member names; a null Name throws in the
            // service's Any lookups.
            get; set;
        }

        /// <summary>
        /// Gets the disposition or the effect this entry represents. The default disposition
        /// can be one of <see cref="SecurityDisposition"/> types.
        /// </summary>
        public SecurityDisposition Disposition
        {
            get; set;
        }

        /// <summary>
        /// Gets the access control permission this entry represents.
        /// </summary>
        public AccessMasks Permission
        {
            // The feature check accepts only All (7); ReadWrite or Execute alone does not grant a
            // feature.
            get; set;
        }

        /// <summary>
        /// Creates and initializes a new instance of <see cref="AccessControlEntry"/>
        /// with the provided resource name the disposition and the access privileges.
        /// </summary>
        /// <param name="name">The resource name.</param>
        /// <param name="disposition">The <see cref="SecurityDisposition"/> Type</param>
        /// <param name="permission">The <see cref="AccessMasks"/>.</param>
        public AccessControlEntry(string name,
            SecurityDisposition disposition, AccessMasks permission)
        {
            this.Name = name;
            this.Disposition = disposition;
            this.Permission = permission;
        }
    }

    /// <summary>
    /// Authentication Types
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Authentication request is denied.
        /// </summary>
        None,

        /// <summary>
        /// User Consent.
        /// </summary>
        UserConsent,

        /// <summary>
        /// Pin Digest.
        /// </summary>
        PinDigest,

        /// <summary>
        /// Password.
        /// </summary>
        Password,

        /// <summary>
        /// Digital Certificate.
        /// </summary>
        Certificate
    }

    /// <summary>
    /// Represents Authentication constraints that is associated with the named
    /// resource.
    /// </summary>
    public class AuthenticationPolicy
    {
        /// <summary>
        /// Gets the authentication action scope identifier. This is dynamically generated
        /// by the Agent Service.
        /// </summary>
        /// <remarks>In some cases the scope can be a secret defined while initiating
        /// a connection.</remarks>
        public string Scope
        {
            get; set;
        }

        /// <summary>
        /// Gets the <see cref="AuthenticationType"/>.
        /// </summary>
        public AuthenticationType Type
        {
            get; set;
        }

        /// <summary>
        /// Creates and initializes a new instance of <see cref="AuthenticationPolicy"/>
        /// using the provided scope and the default authentication type of
        /// <see cref="AuthenticationType.PinDigest" /> token.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="type">The <see cref="AuthenticationType"/>.</param>
        public AuthenticationPolicy(string scope,
            AuthenticationType type = AuthenticationType.PinDigest)
        {
            // No validation; a null scope is kept as is.
            Scope = scope;
            Type = type;
        }
    }
}
