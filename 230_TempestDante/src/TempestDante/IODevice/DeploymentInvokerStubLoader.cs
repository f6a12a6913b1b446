/*
 * Meters a host's Dante I/O by handing out meter slots. At construction it counts the host's I/O
 * items that implement IMeterable and sizes a SlotRange to that count. Whenever the range's
 * numbers change, each meterable's meter slot parameter is asked to take the matching number.
 * Dropping from the metering server unsubscribes from the range.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using DeviceId = SolteRen.DeviceId;

namespace PRIRORA.TempestDante.IODevice
{
    internal class DeploymentInvokerStubLoader : MeteringClient
    {
        private readonly IHostsDanteDeviceIO deviceIOHost;
        private readonly SlotRange slotRange;

        public DeploymentInvokerStubLoader(IHostsDanteDeviceIO host, DeviceId deviceId,
                                            DanteChannelRanges channelRanges)
                                : base(deviceId, channelRanges)
        {
            // Must be assigned before Meterables is read on the next line, because Meterables
            // enumerates this host.
            this.deviceIOHost = host;

            int slotCount = Meterables.Count();
            this.slotRange = new SlotRange((uint) slotCount);
            this.slotRange.NumbersChanged += HandleNumbersChanged;
        }

        /// <summary>
        /// Re-queried on every use, so it reflects the host's current I/O, while the slot count was
        /// fixed at construction.
        /// </summary>
        private IEnumerable<IMeterable> Meterables => deviceIOHost.DanteDeviceIO.OfType<IMeterable>();

        public override SlotRange SlotRange => slotRange;

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            slotRange.NumbersChanged -= HandleNumbersChanged;
        }

        private void RequestSlots(IEnumerable<int> slotNumbers)
        {
            var parameters = Meterables.Select(GetMeterSlotParameter)
                                        .TestStream();

            // Zip pairs parameters and numbers by position and stops at the shorter sequence, so
            // with three meterables and the numbers 10 and 11 only the first two parameters are
            // set.
            foreach (var item in parameters.Zip(slotNumbers,
                                                (parameter, slotNumber) => new { signalLevelParameter = parameter,
                                                                                 slotNumber }))
            {
                item.signalLevelParameter.RequestSet(item.slotNumber);
            }
        }

        private void HandleNumbersChanged(object sender, EventArgs e)
        {
            RequestSlots(this.slotRange.Numbers);
        }

        private static MeterSlotDeviceParameter GetMeterSlotParameter(IMeterable meterable)
        {
            return meterable.MeterSlotParameter;
        }
    }
}
