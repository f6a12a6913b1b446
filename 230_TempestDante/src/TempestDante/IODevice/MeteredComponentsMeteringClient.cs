/*
 * Metering client that sizes a slot range from the provider's metered components and writes slot
 * numbers into each component's meter slot parameter. A change in slot numbers and an update to
 * the components both rerun the same assignment with the current numbers. When the client is
 * dropped from the server, it unhooks both event handlers so that neither source can trigger
 * further assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal class MeteredComponentsMeteringClient : MeteringClient
    {
        readonly IProvidesMeteredComponents meteredComponentsProvider;
        readonly SlotRange slotRange;

        public MeteredComponentsMeteringClient(IProvidesMeteredComponents meteredComponentsProvider, DeviceId deviceId, DanteChannelRanges channelRanges) : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            this.meteredComponentsProvider.MeteredComponentsUpdated += OnMeteredComponentsUpdated;
            // The count includes components whose meter slot parameter is null and is taken only
            // once. Later component updates reassign numbers but never resize the range.
            var numSlots = this.meteredComponentsProvider.MeteredComponents.Count();
            this.slotRange = new SlotRange((uint)numSlots);
            this.slotRange.NumbersChanged += OnSlotNumbersChanged;
        }

        public override SlotRange SlotRange
        {
            get { return this.slotRange; }
        }

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            this.slotRange.NumbersChanged -= OnSlotNumbersChanged;
            this.meteredComponentsProvider.MeteredComponentsUpdated -= OnMeteredComponentsUpdated;
        }

        private void AssignSlotNumbers(IEnumerable<int> slotNumbers)
        {
            // Components without a parameter are skipped, and Zip stops at the shorter sequence.
            // For example, three parameters and two numbers set only the first two parameters, and
            // the third keeps its previous value.
            var assignments = this.meteredComponentsProvider.MeteredComponents
                .Select<IMeterable, MeterSlotDeviceParameter>(component => component.MeterSlotParameter)
                .WhereNotNull()
                .Zip(slotNumbers, (parameter, slotNumber) => new { signalLevelParameter = parameter, slotNumber });
            foreach (var assignment in assignments)
            {
                assignment.signalLevelParameter.RequestSet(assignment.slotNumber);
            }
        }

        void OnSlotNumbersChanged(object sender, EventArgs e)
        {
            AssignSlotNumbers(this.slotRange.Numbers);
        }

        void OnMeteredComponentsUpdated(object sender, EventArgs e)
        {
            AssignSlotNumbers(this.slotRange.Numbers);
        }

    }
}
