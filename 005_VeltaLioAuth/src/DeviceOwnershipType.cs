/*
 * Integer codes for device ownership, from ANY (0) to UNKNOWN (4).
 */
namespace VeltaLio.Auth
{
    public static class DeviceOwnershipType
    {
        public static int ANY = 0;
        public static int CORPORATE_DEDICATED = 1;
        public static int EMPLOYEE_OWNED = 2;
        public static int CORPORATE_SHARED = 3;
        public static int UNKNOWN = 4;
    }
}
