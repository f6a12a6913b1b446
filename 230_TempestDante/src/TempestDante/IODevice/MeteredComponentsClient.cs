/*
 * Links a device's metered components to meter slot numbers supplied by the metering base class.
 * The slot range is sized once, from the component count at construction. Whenever its numbers
 * change or the provider reports updated components, each component's meter slot parameter is
 * asked to take the matching number. Both event handlers are detached when the server drops the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Metering;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Meters signal levels using <see cref="MeterSlotDeviceParameter"/> objects.
    /// </summary>
    internal class MeteredComponentsClient
        : MeteringClient
    {
        #region Private variables
        [NotNull]
        private readonly IProvidesMeteredComponents meteredComponentsProvider;
        [NotNull]
        private readonly SlotRange slotRange;
        #endregion
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MeteredComponentsClient"/> class.
        /// </summary>
        /// <param name="meteredComponentsProvider">Host of metered components.</param>
        /// <param name="deviceId">Identifier specifying the device for which to create this <see cref="MeteredComponentsClient"/>.</param>
        /// <param name="channelRanges">Channel ranges of the device.</param>
        public MeteredComponentsClient(
            [NotNull] IProvidesMeteredComponents meteredComponentsProvider,
            [NotNull] DeviceId deviceId,
            DanteChannelRanges channelRanges)
            : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            this.meteredComponentsProvider.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;

            var componentCount = this.meteredComponentsProvider.MeteredComponents.Count();
            // Count() is never negative, so the unchecked uint cast keeps its value; later updates
            // to the components do not resize the range.
            slotRange = new SlotRange(unchecked((uint)componentCount));
            slotRange.NumbersChanged += HandleSlotNumbersChanged;
        }
        #endregion
        #region MeteringClient overrides
        [NotNull]
        public override SlotRange SlotRange => slotRange;
        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Detaching after the base handling stops later slot or component events from issuing
            // set requests for a client that is no longer served.
            slotRange.NumbersChanged -= HandleSlotNumbersChanged;
            meteredComponentsProvider.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
        }
        #endregion
        #region Private methods
        private void AssignSlotNumbers(
            [NotNull] [InstantHandle] IEnumerable<int> slotNumbers)
        {
            // Components without a meter slot parameter are skipped before pairing, and Zip stops
            // at the shorter list. With parameters on 3 of 4 components and numbers 10 to 13, they
            // get 10, 11 and 12, and 13 is unused.
            foreach (var assignment in meteredComponentsProvider.MeteredComponents
                .Select(component => component.MeterSlotParameter)
                .WhereNotNull()
                .Zip(slotNumbers, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber }))
            {
                assignment.signalLevelParameter.RequestSet(assignment.slotNumber);
            }
        }
        private void HandleSlotNumbersChanged(object sender, EventArgs e) => AssignSlotNumbers(slotRange.Numbers);
        private void HandleMeteredComponentsUpdated(object sender, EventArgs e) => AssignSlotNumbers(slotRange.Numbers);
        #endregion
    }
}
