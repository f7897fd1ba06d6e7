/*
 * Declares an internal contract of two parameterless, bool-returning operations for elevating and
 * dropping privileges.
 */
namespace VeltaLio.Utils
{
    internal interface IProcessElevation
    {
        bool ElevatePrivileges();
        bool DropPrivileges();
    }
}
