using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
    /// <summary>Attaches the ADCs of router cards hosted by the devices on a MADI port to parameter control
    /// slots.</summary>
    internal sealed class PortAdcParameterControlSlots
    {
        /// <summary>
        /// The number of parameter control slots used for each device.
        /// </summary>
        public const int SlotsPerDevice = 32;
        /// <summary>
        /// The maximum number of devices that can be controlled per port.
        /// </summary>
        public const int MaxDevicesPerPort = 2;
        /// <summary>
        /// The maximum number of ADCs that can be controlled per port.
        /// </summary>
        public const int MaxAdcsPerPort = 64;

        private readonly DeviceCollection devices;
        private readonly AdcParametersControlSlot[] slots;

        /// <summary>
        /// Initializes a new instance of the PortAdcParameterControlSlots class.
        /// </summary>
        /// <param name="madiPort">The MADI port for which to control the ADCs.</param>
        /// <param name="devices">The devices on the port.</param>
        public PortAdcParameterControlSlots(MadiPortDriver madiPort, DeviceCollection devices)
        {
            AssignerRegularity hostRegularity;
            int hostPortIndex;
            int hostDeviceIndex;
            madiPort.GetAssignerFunctionArguments(out hostRegularity, out hostPortIndex, out hostDeviceIndex);

            slots = CreateControlSlots(hostRegularity, hostPortIndex, hostDeviceIndex);

            this.devices = devices;
            // The handler is never removed; the collection keeps this instance alive.
            this.devices.CollectionChanged += OnDevicesChanged;

            AttachAdcs();
        }

        private static AdcParametersControlSlot[] CreateControlSlots(
            AssignerRegularity hostRegularity, int hostPortIndex, int hostDeviceIndex)
        {
            // Slot numbers are one-based from 1 to 64, while the array is zero-based, so slot
            // number n sits at index n - 1.
            return Enumerable.Range(1, MaxAdcsPerPort)
                .Select(slotNumber => new AdcParametersControlSlot(
                    hostRegularity, hostPortIndex, hostDeviceIndex, slotNumber))
                .ToArray();
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            AttachAdcs();
        }
        private void AttachAdcs()
        {
            // Everything is detached first, so a slot whose device is gone or has fewer ADCs ends
            // up empty rather than keeping a stale ADC.
            DetachAdcs();

            // Zip stops at the shorter sequence, so ADCs beyond a device's 32 slots are not
            // attached, and spare slots stay detached.
            foreach (AdcSlotPair<CardInput, AdcParametersControlSlot> pair in this.devices
                .Select(CreateDeviceSlots)
                .SelectMany(entry => Enumerable.Zip(
                    GetAdcs(entry.device as IHostsRouterCard),
                    entry.functions,
                    (adc, slot) => new AdcSlotPair<CardInput, AdcParametersControlSlot>(adc, slot))))
            {
                pair.slot.AttachAdc(pair.adc);
            }
        }
        private void DetachAdcs()
        {
            foreach (AdcParametersControlSlot item in slots)
            {
                item.DetachAdc();
            }
        }

        private IEnumerable<AdcParametersControlSlot> GetDeviceSlots(int deviceIndex)
        {
            // Devices with an index of 2 or more get no slots, since only 2 x 32 = 64 slots exist
            // per port.
            if (deviceIndex >= MaxDevicesPerPort)
            {
                 return Enumerable.Empty<AdcParametersControlSlot>();
            }

            // Device 0 uses slot indexes 0 to 31 and device 1 uses 32 to 63.
            return Enumerable.Range(deviceIndex * SlotsPerDevice, SlotsPerDevice)
                .Select(GetSlot);
        }

        /// <summary>
        /// Gets the ADCs of the I/O cards hosted by the router card of a device.
        /// </summary>
        public static IEnumerable<CardInput> GetAdcs(IHostsRouterCard host)
        {
            // A device without a router card, without hosted I/O cards or not hosting at all gives
            // no ADCs rather than failing.
            if (host == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            Card041 routerCard = host.RouterCard;
            if (routerCard == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            CardDriver[] iOCards = routerCard.HostedIOCards;
            if (iOCards == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            // Cards without ADCs return null and are dropped; the order of cards and ADCs sets
            // which slot each ADC gets.
            return iOCards
                .Select(card => card.Adcs)
                .WhereNotNull()
                .SelectMany(adcs => adcs);
        }

        private DeviceFunctions<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>> CreateDeviceSlots(DeviceDriverBase device)
        {
            // Slots are chosen by the device's index on its host, not by its position in the
            // collection.
            return new DeviceFunctions<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>>(
                device, GetDeviceSlots(device.IndexOnHost));
        }

        private AdcParametersControlSlot GetSlot(int slotIndex)
        {
            return this.slots[slotIndex];
        }

        /// <summary>Creates the ADC control slots for each MADI port.</summary>
        [Export(typeof(IControlsMadiPorts))]
        private class Factory : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver madiPort)
            {
                // The instance is not stored; the event subscription keeps it alive.
                new PortAdcParameterControlSlots(madiPort, ((DevicesHost)madiPort.DevicesHost).HostedDevices);
            }
        }
    }
}
