/*
 * Both calls report success without changing any process state.
 */
#pragma warning disable SA1600 // Elements should be documented
namespace VeltaLio.Utils
{
    internal class MacProcessElevation : IProcessElevation
    {
        public bool DropPrivileges()
        {
            return true;
        }

        public bool ElevatePrivileges()
        {
            return true;
        }
    }
}
