/*
 * Gives meter slot numbers to the metered components of a device. The constructor sizes a
 * SlotRange to the number of components present at that time and subscribes to both the provider's
 * update event and the range's number changes. Either event reassigns every slot from the current
 * numbers. HandleDroppedFromServer detaches both handlers, so a dropped client stops assigning
 * slots.
 */
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{

    /// <summary>
    /// MeteringClient that assigns meter slots to the metered components of a device.
    /// </summary>
    internal class XmlFileLoaderBuilderType : MeteringClient
    {
        private readonly IProvidesMeteredComponents componentsProvider;
        private readonly SlotRange slotRange;

        public XmlFileLoaderBuilderType(IProvidesMeteredComponents provider, DeviceId deviceId, DanteChannelRanges channelRanges)
            : base(deviceId, channelRanges)
        {
            componentsProvider = provider;
            componentsProvider.MeteredComponentsUpdated += Provider_MeteredComponentsUpdated;

            var componentCount = componentsProvider.MeteredComponents.Count();
            // The slot count is fixed from the components present at construction; later updates
            // reassign numbers but don't resize the range here.
            slotRange = new SlotRange((uint)componentCount);
            slotRange.NumbersChanged += SlotRange_NumbersChanged;
        }

        public override SlotRange SlotRange => slotRange;

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Both handlers are detached after the base handling, so events after the drop no
            // longer assign slots.
            slotRange.NumbersChanged -= SlotRange_NumbersChanged;
            componentsProvider.MeteredComponentsUpdated -= Provider_MeteredComponentsUpdated;
        }

        private void AssignSlots(IEnumerable<int> numbers)
        {
            var meterSlotParameters = from meterable in componentsProvider.MeteredComponents
                select meterable.MeterSlotParameter;
            var slotNumbers = numbers;
            // Components with no slot parameter are dropped before pairing, and Zip stops at the
            // shorter sequence. For example, with three components whose second has no parameter
            // and numbers 10, 11 and 12, the first gets 10, the third gets 11 and 12 is unused.
            foreach (var meterSlotAndNumber in meterSlotParameters.WhereNotNull().Zip(slotNumbers, (signalLevelParameter, slotNumber) => new {signalLevelParameter, slotNumber}))
            {
                meterSlotAndNumber.signalLevelParameter.RequestSet(meterSlotAndNumber.slotNumber);
            }
        }

        private void SlotRange_NumbersChanged(object sender, EventArgs e) => AssignSlots(slotRange.Numbers);

        private void Provider_MeteredComponentsUpdated(object sender, EventArgs e) => AssignSlots(slotRange.Numbers);
    }

}
