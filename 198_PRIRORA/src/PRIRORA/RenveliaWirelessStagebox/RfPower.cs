/*
 * Defines the RF power range 0 to 6, plus 255 for an unknown level.
 */
using System;
using System.Linq;

namespace PRIRORA.RenveliaWirelessStagebox
{
    /// <summary>
    /// Renvelia RF Power level
    /// </summary>
    public static class RfPower
    {
        public static readonly Int32 Minimum = 0;
        public static readonly Int32 Maximum = 6;
        public static readonly Int32 Unknown = 255;
        /// <summary>
        /// Range(0, 7) yields 0 through 6, then 255 is appended, giving eight entries in all.
        /// </summary>
        public static readonly Int32[] IntegerSet 
            = Enumerable.Range(Minimum, Maximum - Minimum + 1)
            .Append(Unknown)
            .ToArray();
    }
}
