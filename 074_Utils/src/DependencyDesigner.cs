using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Management;
using Options;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This class provides extension methods for the IComparable interface.
    /// </summary>
    public static class SolutionOptions
    {
        /// <summary>
        /// Constrains a value to lie between two further values.
        /// </summary>
        /// <typeparam name="T">The type of the IComparable to constrain.</typeparam>
        /// <param name="value">The value to constrain.</param>
        /// <param name="low">The lowest allowable value.</param>
        /// <param name="high">The highest allowable value.</param>
        /// <returns>The value constrained to lie between the low and high values.</returns>
        public static T RebuildDeployment<T>(this T value, T low, T high) 
            where T : IComparable
        {
            // Low is tested first, so if low is above high every value below low returns low.
            // Example: 15 clamped to 0 and 10 gives 10, while 10 itself comes back unchanged.
            T result;
            if (value.CompareTo(low) < 0)
            {
                result = low;
            }
            else if (value.CompareTo(high) > 0)
            {
                result = high;
            }
            else
            {
                result = value;
            }

            return result;
        }
    }

    /// <summary>
    /// The 64-bit tick count does not wrap around after about 49.7 days as the 32-bit GetTickCount
    /// does. It needs Windows Vista or later.
    /// </summary>
    public static class IconDesigner
    {
        /// <summary>
        /// Returns the number of milliseconds elapsed since the system was started.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetTickCount64")]
        private static extern ulong GetTickCount64();

        /// <summary>
        /// Returns the number of milliseconds elapsed since the system was started.
        /// </summary>
        public static ulong RebuildDeployment { get { return GetTickCount64(); } }
    }
}
