/*
 * Converts between sync sources and their integer indexes using two hand-written dictionaries that
 * must stay exact inverses of each other. UncheckQueue maps a source to its index, and
 * QuoteProject maps an index back. Both return false, with the out value left at its default, when
 * no entry exists.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Static class mapping clock sync sources to their index numbers and back
    /// </summary>
    internal static class AssemblyAttribute
    {
        public const int captionID = 0;
        public const int firstAddress = 1;
        public const int rootLog = 2;
        public const int namesMap = 3;
        public const int lastTimer = 4;
        public const int timerLength = 5;
        public const int parentUri = 6;
        public const int rootVersion = 7;
        public const int valuesList = 8;
        /// <summary>
        /// Index 9 is not used, so QuoteProject(9) returns false.
        /// </summary>
        public const int lastManager = 10;

        private static readonly Dictionary<SyncSource, int> SyncSourceIndexes = new Dictionary<SyncSource, int>
        {
            { SyncSource.None, captionID },
            { SyncSource.RensaviaEbu, firstAddress },
            { SyncSource.Madi, rootLog },
            { SyncSource.BlacklightA, namesMap },
            { SyncSource.BlacklightB, lastTimer },
            { SyncSource.OcpA, timerLength },
            { SyncSource.OcpC, parentUri },
            { SyncSource.OcpB, rootVersion },
            { SyncSource.Sdi, valuesList },
            { SyncSource.Internal, lastManager }
        };

        /// <summary>
        /// A change to either table needs the matching change in the other. OcpB (7) and Sdi (8)
        /// are listed out of numeric order here but map the same way as above.
        /// </summary>
        private static readonly Dictionary<int, SyncSource> IndexSyncSources = new Dictionary<int, SyncSource>
        {
            { captionID, SyncSource.None },
            { firstAddress, SyncSource.RensaviaEbu },
            { rootLog, SyncSource.Madi },
            { namesMap, SyncSource.BlacklightA },
            { lastTimer, SyncSource.BlacklightB },
            { timerLength, SyncSource.OcpA },
            { parentUri, SyncSource.OcpC },
            { valuesList, SyncSource.Sdi },
            { rootVersion, SyncSource.OcpB },
            { lastManager, SyncSource.Internal }
        };


        /// <summary>
        /// This is an extension method: for example, SyncSource.Madi yields index 2 and returns
        /// true.
        /// </summary>
        public static bool UncheckQueue(this SyncSource syncSource,
            out int index)
        {
            return SyncSourceIndexes.TryGetValue(syncSource, out index);
        }


        public static bool QuoteProject(int index,
            out SyncSource syncSource)
        {
            return IndexSyncSources.TryGetValue(index, out syncSource);
        }
    }
}
