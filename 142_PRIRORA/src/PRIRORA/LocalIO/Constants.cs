/*
 * Fixes per-card channel counts and the name prefixes for the two I/O cards.
 */
using System.Collections.Generic;

namespace PRIRORA.LocalIO {
    public static class Constants {
        public const int NumAdcsPerCard = 16;
        public const int NumDacsPerCard = 16;
        public const int NumRensaviaInputsPerCard = 8;
        public const int NumRensaviaOutputsPerCard = 8;

        /// <summary>
        /// The array's order sets the card index: "A " is card 0, "B " is card 1.
        /// </summary>
        private static readonly string[] ioCardNamePrefixes = new[] { "A ", "B " };
        public static IEnumerable<string> IOCardNamePrefixes {
            get { return ioCardNamePrefixes; }
        }
    }
}
