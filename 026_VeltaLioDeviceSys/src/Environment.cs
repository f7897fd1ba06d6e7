using System;
namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Defines information about environment
    /// </summary>
    public static class Environment
    {
    }
}
