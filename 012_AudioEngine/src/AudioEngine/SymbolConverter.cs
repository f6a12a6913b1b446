/*
 * Converts between SyncSource values and integer indices using two hand-kept dictionaries that
 * must mirror each other; a value missing from either map makes the lookup return false.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class SymbolConverter
    {
        /// <summary>
        /// Uses the same numbers as the maps' indices, 0 to 8 and 10, with 9 likewise absent.
        /// </summary>
        public const int SoftwareFilter = 0;
        public const int WordClock = 1;
        public const int MadiFormat = 2;
        public const int BlacklightFormat = 3;
        public const int OcpFormat = 4;
        public const int VideoFormat = 5;
        public const int Asci = 6;
        public const int Counter = 7;
        public const int Text = 8;
        public const int OutputID = 10;


        /// <summary>
        /// Index values for each SyncSource. These must stay the exact inverse of indexPath. Index
        /// 9 is unused, and Ptp and Rensavia are listed out of numeric order.
        /// </summary>
        private static readonly Dictionary<SyncSource, int> fifoCountAndState =
            new Dictionary<SyncSource, int>
            {
                {SyncSource.Internal, 0},
                {SyncSource.WordClock, 1},
                {SyncSource.Madi, 2},
                {SyncSource.Blacklight, 3},
                {SyncSource.Ocp, 4},
                {SyncSource.Video, 5},
                {SyncSource.Dante, 6},
                {SyncSource.Ptp, 8},
                {SyncSource.Rensavia, 7},
                {SyncSource.External, 10}
            };

        /// <summary>
        /// Reverse of fifoCountAndState; changing one map without the other breaks round trips. For
        /// example, Ptp maps to 8, so 8 must map back to Ptp.
        /// </summary>
        private static readonly Dictionary<int, SyncSource> indexPath =
            new Dictionary<int, SyncSource>
            {
                {0, SyncSource.Internal},
                {1, SyncSource.WordClock},
                {2, SyncSource.Madi},
                {3, SyncSource.Blacklight},
                {4, SyncSource.Ocp},
                {5, SyncSource.Video},
                {6, SyncSource.Dante},
                {8, SyncSource.Ptp},
                {7, SyncSource.Rensavia},
                {10, SyncSource.External}
            };

        /// <summary>
        /// Extension on SyncSource; an unmapped source returns false with index 0.
        /// </summary>
        public static bool CloneView(this SyncSource source, out int index)
        {
            return fifoCountAndState.TryGetValue(source, out index);
        }

        /// <summary>
        /// Index 9, or any number not in the map, returns false with source left at its default
        /// value.
        /// </summary>
        public static bool AllocateImage(int index, out SyncSource source)
        {
            return indexPath.TryGetValue(index, out source);
        }
    }
}
