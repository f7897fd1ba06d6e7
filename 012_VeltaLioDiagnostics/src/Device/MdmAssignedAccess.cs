namespace VeltaLio.Diagnostics.Device;

/// <summary>
/// Mdm AssignedAccess
/// Doc: https://docs.microsoft.com/en-us/windows/client-management/mdm/assignedaccess-csp
/// </summary>
public class MdmAssignedAccess
{
    /// <summary>
    /// Every property starts as an empty string rather than null, so a default instance can be read
    /// or copied without null checks.
    /// </summary>
    public string InstanceID { get; set; } = string.Empty;
    public string ParentID { get; set; } = string.Empty;
    public string KioskModeApp { get; set; } = string.Empty;
    public string Configuration { get; set; } = string.Empty;

    /// <summary>
    /// default constructor
    /// </summary>
    public MdmAssignedAccess()
    {
        
    }
    
    /// <summary>
    /// copy constructor
    /// </summary>
    /// <param name="assignedAccess">assigned access to copy</param>
    public MdmAssignedAccess(MdmAssignedAccess assignedAccess)
    {
        // Strings are immutable, so copying the references gives an independent copy; later
        // changes to either instance do not affect the other.
        InstanceID = assignedAccess.InstanceID;
        ParentID = assignedAccess.ParentID;
        KioskModeApp = assignedAccess.KioskModeApp;
        Configuration = assignedAccess.Configuration;
    }
}
