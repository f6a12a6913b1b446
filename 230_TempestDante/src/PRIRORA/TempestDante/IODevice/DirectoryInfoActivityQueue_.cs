/*
 * Keeps a meter slot request in place for each metered component of a device. The constructor
 * subscribes to the provider's MeteredComponentsUpdated event and to the slot range's
 * NumbersChanged event, and sizes the slot range from the component count at that moment. Either
 * event re-requests every slot by pairing the components' non-null meter slot parameters with the
 * current slot numbers. Dropping from the server unsubscribes both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice 
{
    /// <summary>
    ///     Metering client that requests a meter slot for each metered component of a device.
    /// </summary>
    internal class DirectoryInfoActivityQueue : MeteringClient
    {
        private readonly IProvidesMeteredComponents meteredComponentsProvider;
        public DirectoryInfoActivityQueue(IProvidesMeteredComponents meteredProvider, DeviceId deviceId, DanteChannelRanges channelRanges)
            : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredProvider;
            meteredComponentsProvider.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;

            // The slot count is fixed here from the component count at construction, and slotRange
            // is never rebuilt. Later component changes re-request slots but do not resize the
            // range. Components whose MeterSlotParameter is null still count toward the size.
            int componentCount = meteredComponentsProvider.MeteredComponents.Count();
            slotRange = new SlotRange((uint)componentCount);
            slotRange.NumbersChanged += HandleSlotNumbersChanged;
        }
        readonly SlotRange slotRange;

        public override SlotRange SlotRange
        {
            get { return slotRange; }
        }

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Both handlers are removed after the base handling, so no further RequestSet calls
            // follow a drop.
            slotRange.NumbersChanged -= HandleSlotNumbersChanged;
            meteredComponentsProvider.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
        }

        private void RequestSlots(IEnumerable<int> slotNumbers)
        {
            // Null parameters are skipped before pairing, so slots are assigned by position among
            // the non-null parameters. A component's slot shifts when an earlier component has no
            // parameter.
            var signalLevelParameters = meteredComponentsProvider.MeteredComponents.Select(p => p.MeterSlotParameter).WhereNotNull();
            // Zip stops at the shorter sequence. For example, with 7 components, 6 non-null
            // parameters and 5 slot numbers, only 5 requests are sent.
            foreach (var controlData in signalLevelParameters.Zip(slotNumbers, (p, i) => new { signalLevelParameter = p, slotNumber = i }))
            {
                controlData.signalLevelParameter.RequestSet(controlData.slotNumber);
            }
        }

        private void HandleSlotNumbersChanged(object o, EventArgs eventArgs)
        {
            // slotNumbers has been regenerated, so need to re-request.
            RequestSlots(slotRange.Numbers);
        }

        private void HandleMeteredComponentsUpdated(object o, EventArgs eventArgs)
        {
            // Metered components have changed, so need to re-request.
            RequestSlots(slotRange.Numbers);
        }
    }
}
