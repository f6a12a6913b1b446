using System;

namespace PRIRORA.NetworkTypes
{
    public static class WindowsVersionExtensions
    {
        /// <summary>
        /// Converts an OS version to a "simplified" windows version.
        /// </summary>
        public static WindowsVersion GetWindowsVersion(this System.Version osVersion)
        {
            // Null input gives Unknown rather than throwing.
            if (osVersion is null)
                return WindowsVersion.Unknown;

            // Only major version 10 is recognised; any other major version is Unknown.
            if (osVersion.Major == 10)
                return WindowsVersion.Windows10;
            
            return WindowsVersion.Unknown;
        }
    }
}
