/*
 * An output-only LED that shows whether redundancy is active on a port pair. The constructor
 * subscribes to the pair's status changes and then sends the current state, so the LED is correct
 * from the start and is updated on every change.
 */
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl
{
    internal sealed class TextFileSettings : OutputOnlyAssignerFunction
    {
        public TextFileSettings
            (AssignerRegularity regularity, int section, RedundantMadiPortPairDriver pairDriver, string namePrefix = "")
            : base(namePrefix + "CardRedundantPairStatus", regularity, section, pairDriver.Index + 1,
                PRIRORA.NetworkTypes.DisplayAs.LED, LedValueEventArgs.Off)
        {
            this.pairDriver = pairDriver;
            this.pairDriver.StatusChanged += this.OnStatusChanged;
            // The first state is sent here because no status change may come for some time.
            this.UpdateDisplays();
        }

        private void OnStatusChanged(object sender, System.EventArgs e)
        {
            this.UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            this.SendToDisplays(this.pairDriver.RedundancyIsActive ? (ValueEventArgs)LedValueEventArgs.On : (ValueEventArgs)LedValueEventArgs.Off);
        }

        private readonly RedundantMadiPortPairDriver pairDriver;
    }
} // namespace PRIRORA.BulkIO.GenericControl
