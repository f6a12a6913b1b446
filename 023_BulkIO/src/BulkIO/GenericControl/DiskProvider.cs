/*
 * Mirrors whether a redundant MADI port pair is active as an on or off LED value on the assigner
 * displays. The constructor subscribes to the pair's StatusChanged event and then pushes the
 * current state. From then on, every status change re-reads RedundancyIsActive and sends the
 * matching value.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    /// <summary>
    /// Represents a <see cref="RedundantMadiPortPairDriver"/> connected via <see cref="PRIRORA.SolraLor"/>.
    /// </summary>
    internal sealed class DiskProvider : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver port_pair;

        /// <summary>
        /// The function index is one-based: the pair's Index plus one, so pair 0 is exposed as
        /// index 1. The name is the optional prefix followed by "CardRedundantPairStatus".
        /// </summary>
        public DiskProvider(AssignerRegularity regularityOfParentAssigner, int parentRankIndex,
                            RedundantMadiPortPairDriver portPair, string functionNamePrefix = "")
            : base(functionNamePrefix + "CardRedundantPairStatus",
                   regularityOfParentAssigner,
                   parentRankIndex,
                   portPair.Index + 1,
                   DisplayAs.Text,
                   LedValueEventArgs.Off)
        {
            port_pair = portPair;
            port_pair.StatusChanged += handle_state_changed;

            // Sends the current state once here so the displays are right before the first
            // StatusChanged event arrives.
            send_new_display_value();
        }

        private void handle_state_changed(object sender, EventArgs e)
        {
            send_new_display_value();
        }

        private void send_new_display_value()
        {
            SendToDisplays(port_pair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
