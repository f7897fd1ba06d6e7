/*
 * Integer codes naming device ownership categories, held in static fields.
 */
namespace VeltaLio.Application
{
    namespace Communication
    {
        public static class DeviceOwnershipType
        {
            /// <summary>
            /// Zero matches the default of an unassigned int field.
            /// </summary>
            public static int ANY = 0;

            public static int CORPORATE_DEDICATED = 1;

            public static int EMPLOYEE_OWNED = 2;

            public static int CORPORATE_SHARED = 3;

            public static int UNKNOWN = 4;
        }
    }
}
