namespace PRIRORA.WelveZo.Implementation
{
    #region Namespaces

    using System.Collections.Generic;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    ///   Static class for serialisation helper methods.
    /// </summary>
    internal static class ComponentStackOutlineAttribute
    {
        #region Methods

        /// <summary>
        ///   Finds the actitivy value to be used to trigger deployment in the same way that the Default.conf is created.
        /// </summary>
        /// <param name = "deviceIds">
        ///   The enumeration of device IDs to be combined.
        /// </param>
        /// <returns>
        ///   The 32 bit unsigned CRC value.
        /// </returns>
        public static uint SearchActivity(this IEnumerable<uint> deviceIds)
        {
            // Each ID is folded in order, so the same IDs in a different order give a different
            // value. An empty sequence returns 0.
            PriroraAssert.Assert(deviceIds != null);

            /// <remarks>
            ///   Using Long so that can handle any overflow / rotate. Mask it to 32 bits each iteration.
            /// </remarks>
            long sum = 0;

            // The running value is rotated right one bit, then the ID is added and the result is
            // masked to 32 bits. Example: after 1 and then 2, the value is 0x80000000 + 2 =
            // 0x80000002.
            foreach (uint value in deviceIds)
            {
                // Cycle right by one 
                sum = (sum >> 1) + ((sum & 1) << 31);

                // Add the next value 
                sum += value;

                // Mask to 32 bits 
                sum &= 0xFFFFFFFF;
            }

            return (uint)sum;
        }

        #endregion
    }
}
