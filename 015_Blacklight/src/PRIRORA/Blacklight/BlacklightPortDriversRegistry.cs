/*
 * Keeps a process-wide lookup of port drivers with one dictionary per DSP core rank, keyed by each
 * driver's GlobalIndex. Registration and lookup both lock the outer dictionary, and no code here
 * removes an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    public static class BlacklightPortDriversRegistry
    {
        /// <summary>
        /// Only the Main and Backup ranks are created up front, so a driver or lookup with any
        /// other rank makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<RedundancyRank, Dictionary<int, BlacklightPortDriver>> portDriversByDspCore = new[] { RedundancyRank.Main, RedundancyRank.Backup }.ToDictionary(rank => rank, rank => new Dictionary<int, BlacklightPortDriver>());

        internal static void AddCommand(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            lock (portDriversByDspCore)
            {
                Dictionary<int, BlacklightPortDriver> blacklightPortDriversInDspCore = portDriversByDspCore[blacklightPortDriver.DspCoreRedundancyRank];

                // Has it already been registered.
                if (blacklightPortDriversInDspCore.ContainsValue(blacklightPortDriver))
                {
                    throw new ArgumentException("Blacklight port has already been registered", "blacklightPortDriver");
                }

                // A GlobalIndex must be unique only within one core; for example, GID 3 can be
                // registered once on Main and once on Backup.
                int index = blacklightPortDriver.GlobalIndex;
                if (blacklightPortDriversInDspCore.ContainsKey(index))
                {
                    throw new ArgumentException("Index has already been registered", "blacklightPortDriver");
                }

                blacklightPortDriversInDspCore[index] = blacklightPortDriver;
            }
        }

        public static BlacklightPortDriver GetPortByGlobalIndex(RedundancyRank dspCoreRedundancyRank, int blacklightPortIndex)
        {
            lock (portDriversByDspCore)
            {
                // Null is passed as the default, so an unregistered index yields null rather than
                // an exception.
                return DictionaryHelperFunctions.TryGetValueOrDefault(portDriversByDspCore[dspCoreRedundancyRank], blacklightPortIndex, null);
            }
        }
    }
}
