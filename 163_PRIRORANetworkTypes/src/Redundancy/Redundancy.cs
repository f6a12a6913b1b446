/*
 * Extension helpers for redundancy: they map a rank to a DSP engine number and convert between
 * RedundancyStatus and a bool.
 */
using System;

namespace PRIRORA.NetworkTypes.Redundancy
{
    public static class RedundancyRankEx
    {
        public static int GetDspEngineNumberFromRank(this RedundancyRank rank)
        {
            // Main maps to engine 1 and Backup to engine 2; any other rank throws
            // ArgumentOutOfRangeException.
            switch (rank)
            {
                case RedundancyRank.Main:
                    return 1;
                case RedundancyRank.Backup:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException("rank", rank, null);
            }
        }
    }

    public static class Extensions
    {
        public static bool IsActive(this RedundancyStatus redundancyStatus)
        {
            return redundancyStatus == RedundancyStatus.Active;
        }

        public static RedundancyStatus ToRedundancyStatus(this bool isActive)
        {
            // false becomes Dormant, so calling IsActive on the result returns the original bool.
            return isActive ? RedundancyStatus.Active : RedundancyStatus.Dormant;
        }
    }
}
