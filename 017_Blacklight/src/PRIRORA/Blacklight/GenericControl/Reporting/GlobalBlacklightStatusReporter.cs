/*
 * Single shared holder of per-rank error aggregators. The constructor creates one
 * BlacklightErrorStatusReporter for every value of RedundancyRank, each bound to the global
 * Blacklight controller. GetReporterByCoreRank returns the aggregator for a rank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.Blacklight.GenericControl.Reporting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GlobalBlacklightStatusReporter
    {
        private readonly Dictionary<RedundancyRank, BlacklightErrorStatusReporter> m_reporters;

        [ImportingConstructor]
        private GlobalBlacklightStatusReporter(GlobalBlacklightController blacklightController)
        {
            // The capacity equals the number of enum values, which is exactly the number of
            // entries added.
            m_reporters = new Dictionary<RedundancyRank, BlacklightErrorStatusReporter>(Enum.GetValues(typeof(RedundancyRank)).Length);
            foreach (RedundancyRank dspCoreRedundancyRank in Enum.GetValues(typeof(RedundancyRank)))
            {
                m_reporters.Add(dspCoreRedundancyRank, new BlacklightErrorStatusReporter(dspCoreRedundancyRank, blacklightController));
            }
        }

        public BlacklightErrorStatusReporter GetReporterByCoreRank(RedundancyRank dspCoreRedundancyRank)
        {
            // Every defined rank has an entry; an undefined value cast to RedundancyRank makes the
            // indexer throw KeyNotFoundException.
            return m_reporters[dspCoreRedundancyRank];
        }
    }
}
