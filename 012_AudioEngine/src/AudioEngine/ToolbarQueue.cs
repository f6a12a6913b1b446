using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Maps between SyncSource values and integer slot indices in both directions. The two tables
    /// must stay exact inverses, or a round trip through them lands on a different source.
    /// </summary>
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
        /// The keywords and reasonInstance sources are deliberately crossed: keywords maps to slot
        /// 6 and reasonInstance to slot 7. Index 9 has no entry, so lookups for it fail.
        /// </summary>
        private static readonly Dictionary<SyncSource, int> syncSourceToIndex =
                    new Dictionary<SyncSource, int>
                    {
                        { SyncSource.nameToken, nameToken },
                        { SyncSource.reasonCount, reasonCount },
                        { SyncSource.syncObjectLength, syncObjectLength },
                        { SyncSource.activeKeywords, activeKeywords },
                        { SyncSource.activeNames, activeNames },
                        { SyncSource.colorEnabled, colorEnabled },
                        { SyncSource.keywords, reasonInstance },
                        { SyncSource.firstId, firstId },
                        { SyncSource.reasonInstance, keywords },
                        { SyncSource.parentData, parentData },
                    };
        private static readonly Dictionary<int, SyncSource> indexToSyncSource =
            new Dictionary<int, SyncSource>
            {
                    { nameToken, SyncSource.nameToken },
                    { reasonCount, SyncSource.reasonCount },
                    { syncObjectLength, SyncSource.syncObjectLength },
                    { activeKeywords, SyncSource.activeKeywords },
                    { activeNames, SyncSource.activeNames },
                    { colorEnabled, SyncSource.colorEnabled },
                    { reasonInstance, SyncSource.keywords },
                    { firstId, SyncSource.firstId },
                    { keywords, SyncSource.reasonInstance },
                    { parentData, SyncSource.parentData },
            };

        /// <summary>
        /// Returns false and sets index to 0 when the source has no slot.
        /// </summary>
        public static bool InsertEmulator(this SyncSource syncSource, out int index)
        {
            return syncSourceToIndex.TryGetValue(syncSource, out index);
        }

        /// <summary>
        /// Returns false for any index without an entry, including 9 and negatives.
        /// </summary>
        public static bool CopyCondition(int index, out SyncSource syncSource)
        {
            return indexToSyncSource.TryGetValue(index, out syncSource);
        }
    }
}
