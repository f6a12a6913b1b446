/*
 * Translates between SyncSource values and fixed integer indices in both directions using two
 * hand-kept dictionaries. TryGetIndex is an extension on SyncSource, and TryGetSyncSource is its
 * inverse; both return false for a value not in the tables. The two dictionaries must list the
 * same pairs, or a round trip fails.
 */
using PRIRORA.DspSupport;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioEngine
{
    static class SyncSourceIndices
    {
        /// <summary>
        /// Index 9 is unassigned, so TryGetSyncSource(9, ...) returns false. Note that 48k-to-192k
        /// is 7 and 192k-to-48k is 8.
        /// </summary>
        public const int MadiInputIndex = 0, BlacklightInputIndex = 1, OcpInputIndex = 2, VideoFormatIndex = 3, MasterClockSourceIndex = 4, Sample96kTo48kIndex = 5, Sample48kTo96kIndex = 6, Sample48kTo192kIndex = 7, Sample192kTo48kIndex = 8, BothSignalsMissingIndex = 10;

        /// <summary>
        /// A repeated key throws during type initialisation, so each SyncSource can appear only
        /// once.
        /// </summary>
        private static readonly Dictionary<SyncSource, int> indexBySource = new Dictionary<SyncSource, int>() { { SyncSource.MadiInput, MadiInputIndex }, { SyncSource.BlacklightInput, BlacklightInputIndex }, { SyncSource.OcpInput, OcpInputIndex }, { SyncSource.VideoFormat, VideoFormatIndex }, { SyncSource.MasterClockSource, MasterClockSourceIndex }, { SyncSource.Sample96kTo48kModeSetting, Sample96kTo48kIndex }, { SyncSource.Sample48kTo96kResyncSource, Sample48kTo96kIndex }, { SyncSource.Sample192kTo48kModeSetting, Sample192kTo48kIndex }, { SyncSource.Sample48kTo192kResyncSource, Sample48kTo192kIndex }, { SyncSource.BothParentSignalMissing, BothSignalsMissingIndex } };
        private static readonly Dictionary<int, SyncSource> sourceByIndex = new Dictionary<int, SyncSource>() { { MadiInputIndex, SyncSource.MadiInput }, { BlacklightInputIndex, SyncSource.BlacklightInput }, { OcpInputIndex, SyncSource.OcpInput }, { VideoFormatIndex, SyncSource.VideoFormat }, { MasterClockSourceIndex, SyncSource.MasterClockSource }, { Sample96kTo48kIndex, SyncSource.Sample96kTo48kModeSetting }, { Sample48kTo96kIndex, SyncSource.Sample48kTo96kResyncSource }, { Sample192kTo48kIndex, SyncSource.Sample192kTo48kModeSetting }, { Sample48kTo192kIndex, SyncSource.Sample48kTo192kResyncSource }, { BothSignalsMissingIndex, SyncSource.BothParentSignalMissing } };

        public static bool TryGetIndex(this SyncSource source, out int index)
        {
            return indexBySource.TryGetValue(source, out index);
        }

        public static bool TryGetSyncSource(int index, out SyncSource source)
        {
            return sourceByIndex.TryGetValue(index, out source);
        }
    }
}
