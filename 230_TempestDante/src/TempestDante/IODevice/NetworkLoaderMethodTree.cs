/*
 * Metering client that reserves one slot for each metered component of a provider and pushes slot
 * numbers into the components' meter-slot parameters. The constructor subscribes to the provider's
 * update event and to the slot range's change event, and either event re-runs AssignSlots with the
 * current numbers. HandleDroppedFromServer removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using DanteId = SolteRen.DeviceId;

namespace PRIRORA.TempestDante.IODevice
{
    class NetworkLoaderMethodTree : MeteringClient
    {
        private readonly IProvidesMeteredComponents meteredComponentsProvider;
        private readonly SlotRange slotRange;

        public NetworkLoaderMethodTree(IProvidesMeteredComponents meteredComponentsProvider, DanteId deviceId, DanteChannelRanges channelRanges)
            : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            this.meteredComponentsProvider.MeteredComponentsUpdated += OnMeteredComponentsUpdated;

            // The count is taken once here and includes components whose MeterSlotParameter is
            // null, so the range can hold more numbers than AssignSlots uses.
            int meterableCount = this.meteredComponentsProvider.MeteredComponents.Count();
            this.slotRange = new SlotRange((uint)meterableCount);
            this.slotRange.NumbersChanged += OnSlotNumbersChanged;
        }

        public override SlotRange SlotRange
        {
            get { return slotRange; }
        }

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Unsubscribing stops further slot requests after the drop and releases the provider's
            // and the range's references to this client.
            slotRange.NumbersChanged -= OnSlotNumbersChanged;
            meteredComponentsProvider.MeteredComponentsUpdated -= OnMeteredComponentsUpdated;
        }

        private void AssignSlots(IEnumerable<int> slotNumbers)
        {
            // Zip stops at the shorter sequence. Parameters [A, null, B] and numbers [10, 11, 12]
            // pair A with 10 and B with 11, and 12 goes unused.
            var slotSets =
                this.meteredComponentsProvider.MeteredComponents
                .Select(x => x.MeterSlotParameter)
                .WhereNotNull()
                .Zip(
                    slotNumbers,
                    (parameter, slotNumber) => new FileTreeMethodTree<MeterSlotDeviceParameter, int>(parameter, slotNumber)
                );
            foreach (var item in slotSets)
            {
                item.signalLevelParameter.RequestSet(item.slotNumber);
            }
        }

        void OnSlotNumbersChanged(object sender, EventArgs e)
        {
            AssignSlots(this.slotRange.Numbers);
        }

        void OnMeteredComponentsUpdated(object sender, EventArgs e)
        {
            AssignSlots(this.slotRange.Numbers);
        }
    }
}
