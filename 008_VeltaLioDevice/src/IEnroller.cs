/*
 * Declares the asynchronous enrollment operations: enrolling from a request, unenrolling,
 * verifying enrollment, checking and updating device information, and fetching user-interface
 * policies. The enroll and device-information calls take the environment and the registered tools
 * as a sequence of ushort numbers.
 */
using VeltaLio.Device.Sys;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VeltaLio.Device
{
    public interface IEnroller
    {
        Task<bool> CheckUpdateDeviceInfoAsync(IEnvironment environment, IEnumerable<ushort> registeredTools);
        /// <summary>
        /// The result pairs an int with a string; forceEnroll is passed alongside the request
        /// rather than stored in it.
        /// </summary>
        Task<System.Tuple<int, string>> EnrollAsync(EnrollmentRequest request, bool forceEnroll, IEnvironment environment, IEnumerable<ushort> registeredTools);
        Task<bool> UnEnrollAsync();
        Task<bool> UpdateDeviceInfoAsync(IEnvironment environment, IEnumerable<ushort> registeredTools);
        Task<bool> UpdateDeviceInfoAsync_V2(IEnvironment environment, IEnumerable<ushort> registeredTools);
        Task<bool> VerifyEnrollmentAsync();
        /// <summary>
        /// Fetches the newest user-interface policies in the locale; true when newer ones came.
        /// </summary>
        Task<bool> GetLatestPolicyAsync(string locale);
    }
}
