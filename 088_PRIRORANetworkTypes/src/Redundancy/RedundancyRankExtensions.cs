/*
 * Extension methods that map a redundancy rank to a DSP engine number and convert between a
 * redundancy status and a bool.
 */
using System;

namespace PRIRORA.NetworkTypes.Redundancy
{
    public static class RedundancyRankEx
    {
        public static int GetDspEngineNumberFromRank(this RedundancyRank rank)
        {
            switch (rank)
            {
                case RedundancyRank.Main:
                    return 1;

                case RedundancyRank.Backup:
                    return 2;

                default:
                    // Any rank other than Main or Backup throws, passing the parameter name and
                    // the offending value.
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
            // false maps to Dormant, so a status other than Active or Dormant does not survive a
            // round trip through IsActive and back.
            return isActive ? RedundancyStatus.Active : RedundancyStatus.Dormant;
        }
    }
}
