/*
 * Drives an LED output that mirrors whether a redundant port pair has redundancy active. The
 * constructor subscribes to the pair's StatusChanged event and then pushes the current state at
 * once, so displays are right before the first change arrives.
 */
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    /// <summary>
    ///   Displays the current status of a <see cref="RedundantMadiPortPairDriver" />
    ///   on <see cref="IAssignerFunction" />s.
    /// </summary>
    internal sealed class FormInvoker : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver pairDriver;

        /// <summary>
        /// The base receives the pair's Index plus one, so pair 0 is passed as 1, and the LED
        /// starts Off.
        /// </summary>
        public FormInvoker( AssignerRegularity regularity, int index, RedundantMadiPortPairDriver pairDriver, string namePrefix = "" )
            : base( $"{namePrefix}CardRedundantPairStatus", regularity, index, pairDriver.Index + 1, DisplayAs.Led,
                LedValueEventArgs.Off )
        {
            this.pairDriver = pairDriver;
            this.pairDriver.StatusChanged += OnStatusChanged;
            UpdateDisplays();
        }

        private void OnStatusChanged( object sender, System.EventArgs e )
        {
            UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            // The cast gives both branches of the conditional a common type; true maps to On,
            // false to Off.
            SendToDisplays( pairDriver.RedundancyIsActive ? ( ValueEventArgs )LedValueEventArgs.On : LedValueEventArgs.Off );
        }
    }
}
