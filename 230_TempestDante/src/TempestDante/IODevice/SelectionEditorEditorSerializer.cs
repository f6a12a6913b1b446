/*
 * Keeps the meter slot parameters of the metered components in line with a SlotRange. Whenever the
 * slot numbers change or the provider reports updated components, each non-null MeterSlotParameter
 * is paired in order with a slot number and set to it. The handlers are attached in the
 * constructor and detached in HandleDroppedFromServer.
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
    internal class SelectionEditorEditorSerializer : MeteringClient
    {
        private readonly IProvidesMeteredComponents meteredComponentsProvider;
        private readonly SlotRange slotRange;

        public SelectionEditorEditorSerializer(IProvidesMeteredComponents meteredComponentsProvider, DeviceId deviceId, DanteChannelRanges channelRanges)
                : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            this.meteredComponentsProvider.MeteredComponentsUpdated += OnMeteredComponentsUpdated;
            int count = this.meteredComponentsProvider.MeteredComponents.Count();

            // The range is sized once from the component count at construction, and later
            // component updates do not resize it. For example, with three components at start and
            // five later, only the first three non-null parameters get slots.
            this.slotRange = new SlotRange((uint)count);
            this.slotRange.NumbersChanged += OnSlotNumbersChanged;
        }

        public override SlotRange SlotRange
        {
            get
            {
                return slotRange;
            }
        }

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Detaching both handlers stops further slot requests once the client has been dropped
            // from the server.
            slotRange.NumbersChanged -= OnSlotNumbersChanged;
            meteredComponentsProvider.MeteredComponentsUpdated -= OnMeteredComponentsUpdated;
        }

        private void UpdateMeterSlots(IEnumerable<int> slotNumbers)
        {
            // Components with a null parameter are skipped, so later parameters move up. If the
            // second component has none, the third gets the second slot number. Zip stops at
            // whichever sequence is shorter.
            var updatesToDo = this.meteredComponentsProvider.MeteredComponents.Select(component => component.MeterSlotParameter).WhereNotNull().Zip(
                slotNumbers, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber });
            foreach (var meter in updatesToDo)
            {
                // Every pair is requested again on each event, even when its slot number has not
                // changed.
                meter.signalLevelParameter.RequestSet(meter.slotNumber);
            }
        }

        private void OnSlotNumbersChanged(object sender, EventArgs e)
        {
            UpdateMeterSlots(this.slotRange.Numbers);
        }

        private void OnMeteredComponentsUpdated(object sender, EventArgs e)
        {
            UpdateMeterSlots(this.slotRange.Numbers);
        }
    }
}
