/*
 * Tests whether redundancy is enabled with the OddEvenAdjacent scheme and this port ranked Backup;
 * all three conditions must hold.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.BulkIO
{
    // Extensions to Redundancy struct of IODevice DLibrary
    public static class RedundancyExtensions
    {
        public static bool IsOddEvenBackup(this Redundancy redundancy)
        {
            return redundancy.IsEnabled && redundancy.Scheme == RedundancyScheme.OddEvenAdjacent && redundancy.Rank == RedundancyRank.Backup;
        }
    }
}
