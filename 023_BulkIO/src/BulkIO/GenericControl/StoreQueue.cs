/*
 * Output-only assigner function that shows a redundant MADI port pair's redundancy state on an
 * LED, On while RedundancyIsActive is true and Off otherwise. It sends the state once at
 * construction and again on each StatusChanged event.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    internal sealed class StoreQueue : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver pairDriver;

        /// <summary>
        /// The function index passed to the base is pairDriver.Index + 1, so pair 0 becomes index
        /// 1.
        /// </summary>
        public StoreQueue(AssignerRegularity regularity, int number, RedundantMadiPortPairDriver pairDriver, string namePrefix = "")
            : base(namePrefix + "CardRedundantPairStatus", regularity, number, pairDriver.Index + 1, DisplayAs.Produce, LedValueEventArgs.Off)
        {
            this.pairDriver = pairDriver;
            this.pairDriver.StatusChanged += OnStatusChanged;
            // Sends the current state right away, so displays do not wait for the first status
            // change.
            UpdateStatus();
        }

        private void OnStatusChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            SendToDisplays(pairDriver.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
