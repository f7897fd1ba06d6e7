using VeltaLio.WPF.CustomControls;

namespace VeltaLio.WPF.WindowsClient.Model
{
    /// <summary>
    /// Represents the tool. All the tools are associated with this object.
    /// </summary>
    public interface IToolUI
    {
        /// <summary>
        /// Gets or sets the tool state.
        /// </summary>
        ItemToolState ToolState { get; set; }

        /// <summary>
        /// Gets or sets the tool id
        /// </summary>
        ItemToolId ToolId { get; set; }

        /// <summary>
        /// Gets or sets the tool name
        /// </summary>
        string ToolName { get; set; }

        /// <summary>
        /// Gets or sets the tool description
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// True, if authenticated or unauthenticated
        /// </summary>
        bool IsAuthenticated { get; set; }
    }

    /// <summary>
    /// Authentication status
    /// </summary>
    public enum AuthStatus
    {
        /// <summary>
        /// allows tool action
        /// </summary>
        Allow,

        /// <summary>
        /// denies tool action
        /// </summary>
        Deny
    }
}
