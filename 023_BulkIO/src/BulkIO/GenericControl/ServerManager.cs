using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    internal sealed class ServerManager : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver pair;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerManager" /> class.
        /// </summary>
        /// <param name="regularity">The regularity of the function.</param>
        /// <param name="deviceIndex">The device-specific index of this instance.</param>
        /// <param name="pair">The redundant pair.</param>
        /// <param name="prefix">The prefix used for the unique function name.</param>
        /// <exception cref="System.NullReferenceException">
        /// <paramref name="pair" /> is <see langword="null" />.
        /// </exception>
        public ServerManager(AssignerRegularity regularity, int deviceIndex,
            RedundantMadiPortPairDriver pair, string prefix = "")
            : base(prefix + "CardRedundantPairStatus", regularity, deviceIndex, pair.Index + 1,
                DisplayAs.Led, LedValueEventArgs.Off)
        {
            this.pair = pair;
            // Subscribing keeps the LED in step with the pair for as long as the pair raises
            // events.
            this.pair.StatusChanged +=
                new EventHandler(OnPairStatusChanged);
            // Sets the initial LED state at once instead of waiting for the first status change.
            UpdateDisplay();
        }

        private void OnPairStatusChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            SendToDisplays(pair.RedundancyIsActive
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off);
        }
    }
}
