/*
 * Output-only assigner function, shown as a check box, that mirrors a redundant MADI port pair's
 * active-redundancy flag. It subscribes to the pair's StatusChanged event and resends On or Off to
 * displays on each change.
 */
namespace BulkIO.GenericControl
{
    #region Usings
    using System;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    #endregion

    /// <summary>
    /// Relays the status of a '<see cref="RedundantMadiPortPairDriver"/>' over a network.
    /// </summary>
    internal sealed class RedundantCardStatusFunction : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver pairDriver;

        /// <summary>
        /// The function index is the pair's zero-based Index plus one, so pair 0 gets index 1. The
        /// name prefix defaults to empty.
        /// </summary>
        public RedundantCardStatusFunction(AssignerRegularity regularity, int instance, RedundantMadiPortPairDriver pairDriver, String namePrefix = "")
            : base(namePrefix + "CardRedundantPairStatus", regularity, instance, pairDriver.Index + 1, DisplayAs.CheckBox, LedValueEventArgs.Off)
        {
            this.pairDriver = pairDriver;
            this.pairDriver.StatusChanged += this.OnStatusChanged;
            // Sends the current state at once so displays are correct before the first
            // StatusChanged event.
            this.UpdateDisplays();
        }

        private void OnStatusChanged(Object sender, EventArgs e)
        {
            this.UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            this.SendToDisplays(this.pairDriver.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
