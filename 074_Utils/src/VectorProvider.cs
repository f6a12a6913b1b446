using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Management;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A simple provider for timeout values
    /// </summary>
    public static class VectorProvider
    {
        /// <summary>
        /// Calculate a value five percent above the input.
        /// </summary>
        /// <param name="value"> The value. </param>
        /// <returns> A multiple of the input. </returns>
        public static long RemoveImage(long value)
        {
            // Computed in double and truncated toward zero, for example 100 gives 105 and 10 gives
            // 10; very large values lose precision in the conversion.
            return (long)(value * 1.05);
        }
    }
}
