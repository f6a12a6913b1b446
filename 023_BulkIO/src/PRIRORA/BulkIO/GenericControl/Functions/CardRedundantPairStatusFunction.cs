/*
 * Mirrors a redundant port pair's redundancy state onto output-only displays as a switch LED. The
 * constructor subscribes to the pair driver's StatusChanged event and pushes the current state at
 * once, and every later event resends On while RedundancyIsActive is true and Off otherwise.
 */
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    internal sealed class CardRedundantPairStatusFunction : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver portPair;

        /// <summary>
        /// The function index is the pair's zero-based Index plus one, so pair 0 becomes function
        /// 1.
        /// </summary>
        public CardRedundantPairStatusFunction(AssignerRegularity regularity, int instance, RedundantMadiPortPairDriver pairDriver, string namePrefix = "")
            : base(string.Concat(namePrefix, "CardRedundantPairStatus"), regularity, instance, pairDriver.Index + 1, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
            portPair = pairDriver;
            portPair.StatusChanged += OnStatusChanged;
            UpdateDisplays();
        }

        private void OnStatusChanged(object sender, System.EventArgs e)
        {
            UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            SendToDisplays(portPair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
