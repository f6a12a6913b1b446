/*
 * Maps each SyncSource value to an integer identifier and back, using two fixed dictionaries that
 * hold the same ten pairs in opposite directions. Both lookups use TryGetValue, so a value missing
 * from a table gives false and the default out value instead of throwing.
 */
namespace AudioEngine
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;

    internal static class AddinToken
    {
        public const int InternalTid = 0;

        public const int WordBnc1Tid = 1;
        public const int WordBnc2Tid = 2;
        public const int WordWct1Tid = 3;
        public const int WordWct2Tid = 4;
        public const int WordRensavia11Tid = 5;
        public const int PtpTid = 6;

        public const int VideoTid = 7;

        public const int AudioTid = 8;

        /// <summary>
        /// The values jump from 8 to 10 and nothing uses 9, so a reverse lookup of 9 fails.
        /// </summary>
        public const int ExternalTid = 10;

        private static readonly Dictionary<SyncSource, int> UnitToDecimalDictionary =
            new Dictionary<SyncSource, int>
            {
                { SyncSource.Internal, InternalTid },
                { SyncSource.BncWc1, WordBnc1Tid },
                { SyncSource.BncWc2, WordBnc2Tid },
                { SyncSource.WctWc1, WordWct1Tid },
                { SyncSource.WctWc2, WordWct2Tid },
                { SyncSource.RensaviaEbu1, WordRensavia11Tid },
                { SyncSource.Ptp, PtpTid },
                { SyncSource.Video, VideoTid },
                { SyncSource.Audio, AudioTid },
                { SyncSource.External, ExternalTid }
            };

        /// <summary>
        /// This mirrors the forward table. Edit the two tables together, or a round trip for the
        /// new entry will fail in one direction.
        /// </summary>
        private static readonly Dictionary<int, SyncSource> PropStoreList =
            new Dictionary<int, SyncSource>
            {
                { InternalTid, SyncSource.Internal },
                { WordBnc1Tid, SyncSource.BncWc1 },
                { WordBnc2Tid, SyncSource.BncWc2 },
                { WordWct1Tid, SyncSource.WctWc1 },
                { WordWct2Tid, SyncSource.WctWc2 },
                { WordRensavia11Tid, SyncSource.RensaviaEbu1 },
                { PtpTid, SyncSource.Ptp },
                { VideoTid, SyncSource.Video },
                { AudioTid, SyncSource.Audio },
                { ExternalTid, SyncSource.External }
            };

        /// <summary>
        /// This is an extension on SyncSource. For example, SyncSource.Video gives tid 7 and
        /// returns true; a value that has no entry returns false with tid 0.
        /// </summary>
        public static bool ReduceAction(this SyncSource source, out int tid)
        {
            return AddinToken.UnitToDecimalDictionary.TryGetValue(source, out tid);
        }

        /// <summary>
        /// This is the reverse of ReduceAction. For example, tid 10 gives SyncSource.External,
        /// while tid 9 returns false and source is left at its default.
        /// </summary>
        public static bool UnregisterXmlFile(int tid, out SyncSource source)
        {
            return PropStoreList.TryGetValue(tid, out source);
        }
    }
}
