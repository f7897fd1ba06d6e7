/*
 * Switches the process's effective group and user IDs between values read at construction. The
 * real IDs count as elevated, and the effective IDs at that moment count as non-elevated. Each
 * switch sets the group before the user and returns false at the first call that fails.
 */
#pragma warning disable SA1600 // Elements should be documented
namespace VeltaLio.Utils
{
    internal class LinuxProcessElevation : IProcessElevation
    {
        private readonly int nonelevatedGID;
        private readonly int nonelevatedUID;
        private readonly int elevatedGID;
        private readonly int elevatedUID;

        public LinuxProcessElevation()
        {
            // Read once into readonly fields, so every DropPrivileges returns to these starting
            // effective IDs.
            nonelevatedGID = (int)Syscall.getegid();
            nonelevatedUID = (int)Syscall.geteuid();
            elevatedGID = (int)Syscall.getgid();
            elevatedUID = (int)Syscall.getuid();
        }

        public bool ElevatePrivileges()
        {
            if (Syscall.setegid((uint)elevatedGID) != 0)
            {
                return false;
            }

            if (Syscall.seteuid((uint)elevatedUID) != 0)
            {
                return false;
            }

            return true;
        }

        public bool DropPrivileges()
        {
            if (Syscall.setegid((uint)nonelevatedGID) != 0)
            {
                return false;
            }

            if (Syscall.seteuid((uint)nonelevatedUID) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
