/*
 * Maps sync sources to short display labels and back. The reverse dictionary is built from the
 * forward one, so each label must stay unique or type initialization fails on a duplicate key. An
 * unlisted source displays as an empty string, and unknown or differently cased text makes
 * ToSyncSource return false with Internal.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
    public static class SyncSourceHelpers
    {
        private static readonly Dictionary<SyncSource, string> DisplayStrings = new Dictionary<SyncSource, string>
        {
            {SyncSource.Internal, "Int"},
            {SyncSource.Word, "Word"},
            {SyncSource.Rensavia, "RENSAVIA"},
            {SyncSource.VideoPal, "PAL"},
            {SyncSource.VideoNtsc, "NTSC"},
            {SyncSource.Madi, "MADI"},
            {SyncSource.Ocp, "OCP"},
            {SyncSource.Blacklight, "BLII/X-Light"},
            {SyncSource.Dante, "Dante Expander"},
            {SyncSource.MadiOnBlacklight, "BLII MADI"},
            {SyncSource.Video, "Video"},
            {SyncSource.Adat, "ADAT" }
        };

        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below
        /// DisplayStrings.
        /// </summary>
        private static readonly Dictionary<string, SyncSource> SyncSources =
            DisplayStrings.ToDictionary(f => f.Value, f => f.Key);
        
        public static string ToDisplayString(this SyncSource syncSource)
        {
            return DisplayStrings.ContainsKey(syncSource) ? DisplayStrings[syncSource] : string.Empty;
        }

        public static bool ToSyncSource(this string displayString, out SyncSource result)
        {
            if (!SyncSources.ContainsKey(displayString))
            {
                result = SyncSource.Internal;
                return false;
            }

            result = SyncSources[displayString];
            return true;
        }
        
        /// <summary>
        /// True only for MADI, OCP, Blacklight, MADI on Blacklight and Video; every other source,
        /// including an undefined value, gives false.
        /// </summary>
        public static bool HasInputs(this SyncSource syncSource)
        {
            switch (syncSource)
            {
                case SyncSource.Madi:
                case SyncSource.Ocp:
                case SyncSource.Blacklight:
                case SyncSource.MadiOnBlacklight:
                case SyncSource.Video:
                    return true;
            }
            return false;
        }
    }
}
