using System;

namespace PRIRORA.IODevice
{
    /* Collection of types to use with the SolraLorParamter class
     * wherever there are doubles involved.
     */
    public class ConnectionRegistryTree
    {
        /// <summary>
        /// Epsilon is just too small for most cases here.
        /// </summary>
        public const double urlList = 0.001; // 1mV

        /// <summary>
        /// Epsilon is just too small for most cases here.
        /// </summary>
        public const double cancelInitialized = 0.001;  // 1mV
        /// <summary>
        /// Both tolerances are exclusive: values 0.0005 apart count as equal, values exactly 0.001
        /// apart do not.
        /// </summary>
        public ConnectionRegistryTree()
        {
        }

        /// <summary>
        /// Summary description for IODoubleEqualityComparer
        /// </summary>
        public static bool DetachBookmark(double first, double second)
        {
            // Strict less-than means a difference of exactly 0.001 counts as unequal.
            return Math.Abs(first - second) < urlList;
        }

        /*
         * Summary description for SolraLorVoltageEqualityComparer
         */
        public static bool JoinAspect(double first, double second)
        {
            // Same test as DetachBookmark but with its own constant, so voltage tolerance can be
            // changed separately.
            return Math.Abs(first - second) < cancelInitialized;
        }

    }
}
