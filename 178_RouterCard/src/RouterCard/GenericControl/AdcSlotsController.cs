/*
 * Creates a fixed bank of 64 ADC control slots for one port and keeps them bound to the ADC card
 * inputs of the devices on that port. The constructor builds the slots from the port's assigner
 * arguments, subscribes to the device collection and runs an initial attach. Each attach first
 * clears every slot, then gives the device at host index 0 slots 0–31 and index 1 slots 32–63.
 * These are filled in order with the ADC inputs found on the IO cards of that device's router
 * card. An exported processor creates one controller per port it is handed.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace RouterCard.GenericControl
{
    internal sealed class AdcSlotsController
    {
        public const int SlotsPerDevice = 32;
        public const int DevicesPerPort = 2;
        /// <summary>
        /// 32 slots for each of 2 devices gives 64 slots in all.
        /// </summary>
        public const int SlotCount = SlotsPerDevice * DevicesPerPort;
        private readonly DeviceCollection devices;
        private readonly AdcParametersControlSlot[] slots;
        #region  构建参数 

        /// <summary>
        ///     Initializes a new instance of the <see cref="AdcSlotsController" /> class.
        /// </summary>
        public AdcSlotsController(MadiPortDriver port, DeviceCollection devices)
        {
            AssignerRegularity madiPortId;
            int addressOnPort, numberOnPort;
            // The same port id, address and number are passed to every slot, so slots on one port
            // differ only by their slot number.
            port.GetAssignerFunctionArguments(out madiPortId, out addressOnPort, out numberOnPort);
            slots = CreateSlots(madiPortId, addressOnPort, numberOnPort);
            this.devices = devices;
            // The devices field must be set before Attach runs, because Attach enumerates it.
            this.devices.CollectionChanged += OnCollectionChanged;
            Attach();
        }
        #endregion

        #region  私有方法 

        private static AdcParametersControlSlot[] CreateSlots(AssignerRegularity madiPortId, int addressOnPort, int numberOnPort)
        {
            // Slot numbers run from 1 to 64, while the array index runs from 0 to 63; slot number
            // 1 is stored at index 0.
            return Enumerable
                .Range(1, SlotCount)
                .Select(x => new AdcParametersControlSlot(madiPortId, addressOnPort, numberOnPort, x))
                .ToArray();
        }

        /// <summary>
        ///     Reattaches the slots when the hosted devices change.
        /// </summary>
        private void OnCollectionChanged(object sender, EventArgs e)
        {
            Attach();
        }

        private void Attach()
        {
            // Clearing every slot first ensures that a slot whose device has gone, or now has
            // fewer ADCs, does not keep its old input.
            Detach();
            #region  foreach控制段 
            // Zip stops at the shorter sequence, so ADCs beyond a device's 32 slots get no slot,
            // and unused slots stay detached. A device that does not host a router card yields no
            // ADCs.
            foreach (var c in devices
            .Select(device => new { device, functions = GetSlotsForDevice(device.IndexOnHost) })
            .SelectMany(x => GetAdcs(x.device as IHostsRouterCard).Zip(x.functions, (adc, slot) => new { adc, slot })
            ))
            {
                c.slot.AttachAdc(c.adc);
            }
            #endregion
        }

        private void Detach()
        {
            #region  foreach控制段 
            foreach (var x in slots)
            {
                x.DetachAdc();
            }
            #endregion
        }

        private IEnumerable<AdcParametersControlSlot> GetSlotsForDevice(int indexOnHost)
        {
            // Index 1 maps to slots 32 through 63; index 2 or higher gets no slots.
            return indexOnHost >= DevicesPerPort
            ? Enumerable.Empty<AdcParametersControlSlot>()
            : Enumerable
                    .Range(indexOnHost * SlotsPerDevice, SlotsPerDevice)
                    .Select(GetSlot);
        }

        /// <summary>
        ///     Gets the ADC inputs of the IO cards hosted by the router card.
        /// </summary>
        /// <param name="host">
        ///     The device hosting the router card.
        /// </param>
        /// <returns>
        ///     The ADC inputs.
        /// </returns>
        public static IEnumerable<CardInput> GetAdcs(IHostsRouterCard host)
        {
            if (host == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            Card041 routerCard = host.RouterCard;
            if (routerCard == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            CardDriver[] hostedIoCards = routerCard.HostedIOCards;
            if (hostedIoCards == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            // Cards whose Adcs is null are skipped. Inputs come in card order, then in the order
            // of each card's inputs.
            return hostedIoCards
                    .Select(x => (IEnumerable<CardInput>)x.Adcs)
                    .WhereNotNull()
                    .SelectMany(x => x);
        }

        #endregion

        /// <summary>
        ///     Creates the slots controller for each MADI port.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortProcessor : IControlsMadiPorts
        {
            #region IControlsMadiPorts Members

            /// <summary>
            ///     The process port.
            /// </summary>
            /// <param name="port">
            ///     The port.
            /// </param>
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                new AdcSlotsController((MadiPortDriver)port, port.DevicesHost.HostedDevices);
            }

            #endregion
        }

        /// <summary>
        ///     Gets the slot at the index.
        /// </summary>
        private AdcParametersControlSlot GetSlot(int index)
        {
            return slots[index];
        }
    }
}
