/*
 * Translates between SyncSource values and their integer indices, in both directions, using two
 * fixed dictionaries built from the constants above. InsertEmulator is an extension on SyncSource
 * and CopyCondition is its inverse. Both report failure through their bool result instead of
 * throwing. To add a source, add it to both tables with the same index.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class ToolbarQueue
    {
        public const int nameToken = 0;
        public const int reasonCount = 1;
        public const int syncObjectLength = 2;
        public const int activeKeywords = 3;
        public const int activeNames = 4;
        public const int colorEnabled = 5;
        public const int reasonInstance = 6;
        public const int keywords = 7;
        public const int firstId = 8;
        public const int parentData = 10;

        /// <summary>
        /// The DSP numbers Blacklight 6 and OCP 7, the other way round from the enum's order. Index
        /// 9 has no entry, so lookups for it fail.
        /// </summary>
        private static readonly Dictionary<SyncSource, int> syncSourceToIndex =
                    new Dictionary<SyncSource, int>
                    {
                        { SyncSource.Internal, nameToken },
                        { SyncSource.Word, reasonCount },
                        { SyncSource.Rensavia, syncObjectLength },
                        { SyncSource.VideoPal, activeKeywords },
                        { SyncSource.VideoNtsc, activeNames },
                        { SyncSource.Madi, colorEnabled },
                        { SyncSource.Blacklight, reasonInstance },
                        { SyncSource.Dante, firstId },
                        { SyncSource.Ocp, keywords },
                        { SyncSource.Video, parentData },
                    };
        /// <summary>
        /// Exact inverse of syncSourceToIndex. Each index appears once, so a round trip returns the
        /// value it started from.
        /// </summary>
        private static readonly Dictionary<int, SyncSource> indexToSyncSource =
            new Dictionary<int, SyncSource>
            {
                    { nameToken, SyncSource.Internal },
                    { reasonCount, SyncSource.Word },
                    { syncObjectLength, SyncSource.Rensavia },
                    { activeKeywords, SyncSource.VideoPal },
                    { activeNames, SyncSource.VideoNtsc },
                    { colorEnabled, SyncSource.Madi },
                    { reasonInstance, SyncSource.Blacklight },
                    { firstId, SyncSource.Dante },
                    { keywords, SyncSource.Ocp },
                    { parentData, SyncSource.Video },
            };

        /// <summary>
        /// For any SyncSource not in the table, returns false and sets index to 0. Example:
        /// SyncSource.Dante gives true with index 8.
        /// </summary>
        public static bool InsertEmulator(this SyncSource syncSource, out int index)
        {
            return syncSourceToIndex.TryGetValue(syncSource, out index);
        }

        /// <summary>
        /// Example: 7 gives SyncSource.Ocp. An unmapped index such as 11 gives false and the
        /// default SyncSource.
        /// </summary>
        public static bool CopyCondition(int index, out SyncSource syncSource)
        {
            return indexToSyncSource.TryGetValue(index, out syncSource);
        }
    }
}
