/*
 * LED function showing whether a redundant MADI port pair has redundancy active. It sends On or
 * Off again each time the pair raises StatusChanged.
 */
using SolraLor.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using System;

namespace BulkIO.GenericControl
{
    sealed class PartitionSet
        : PackageEventArgsServerLayout
    {
        private readonly RedundantMadiPortPairDriver m_MadiPortPair;

        /// <summary>
        /// The function index is pair.Index + 1, so pair 0 maps to index 1. The prefix is prepended
        /// to "CardRedundantPairStatus".
        /// </summary>
        public PartitionSet(AssignerRegularity regularity, int section, RedundantMadiPortPairDriver pair, string prefix = "")
			: base(prefix + "CardRedundantPairStatus", regularity, section, pair.Index + 1, DisplayAs.Led, LedValueEventArgs.Off)
        {
            m_MadiPortPair = pair;
            m_MadiPortPair.StatusChanged += OnPairStatusChanged;

			// Sends the current state at construction, so the LED is correct before any change
			// event fires.
			UpdateStatus();
        }

        private void OnPairStatusChanged(object sender, EventArgs e)
        {
			UpdateStatus();
        }

        private void UpdateStatus()
        {
            SendToDisplays(m_MadiPortPair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
