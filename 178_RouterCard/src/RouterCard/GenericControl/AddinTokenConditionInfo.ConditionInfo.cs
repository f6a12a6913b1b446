/*
 * Binds the ADC inputs of router cards hosted on a MADI port's devices to a fixed bank of 64 ADC
 * parameter control slots. The slots are built once per port. The whole mapping is rebuilt
 * whenever the device collection changes: every slot is detached, then each device at host index 0
 * or 1 has its cards' ADCs paired in order with its own block of 32 slots. A composition-exported
 * processor creates one instance per processed port.
 */
namespace RouterCard.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.GenericControl;
    using static PRIRORA.UtilsLib.EnumerableExtensions;

    internal sealed class MadiPortAdcSlots
    {
        public const int AdcsPerDevice = 32;
        public const int DevicesPerPort = 2;
        /// <summary>
        /// Equals AdcsPerDevice times DevicesPerPort, so the two per-device blocks of 32 fill the
        /// array exactly.
        /// </summary>
        public const int SlotCount = 64;
        private readonly DeviceCollection devices;
        private readonly AdcParametersControlSlot[] slots;

        public MadiPortAdcSlots(MadiPortDriver port, DeviceCollection devices)
        {
            PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(port, out AssignerRegularity regularity, out int primaryIndex, out int secondaryIndex);
            // The slots must exist before the subscription and the first LoadSlots, since both
            // index into them.
            slots = CreateSlots(regularity, primaryIndex, secondaryIndex);
            this.devices = devices;
            this.devices.CollectionChanged += OnDevicesChanged;
            LoadSlots();
        }

        private static AdcParametersControlSlot[] CreateSlots(AssignerRegularity regularity, int primaryIndex, int secondaryIndex)
        {
            // Slot numbers run 1 to 64 while array indices run 0 to 63, so slots[i] carries number
            // i + 1.
            return Enumerable.Range(1, SlotCount).Select(i => new AdcParametersControlSlot(regularity, primaryIndex, secondaryIndex, i)).ToArray();
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            LoadSlots();
        }

        /// <summary>
        /// Attaches the ADCs of the hosted devices to the slots.
        /// </summary>
        private void LoadSlots()
        {
            // Detaching first keeps the ADCs of a removed device, or of a device that now has
            // fewer ADCs, from staying on a slot.
            UnloadSlots();
            var pairs = from device in devices
                        let functions = GetDeviceSlots(device.IndexOnHost)
                        from pair in GetAdcs(device as IHostsRouterCard).Zip(functions, (adc, slot) => new { adc, slot })
                        select pair;
            foreach (var pair in pairs)
            {
                pair.slot.AttachAdc(pair.adc);
            }
        }

        /// <summary>
        /// Unloads slots.
        /// </summary>
        private void UnloadSlots()
        {
            foreach (var slot in slots)
            {
                slot.DetachAdc();
            }
        }

        private IEnumerable<AdcParametersControlSlot> GetDeviceSlots(int deviceIndexOnPort)
        {
            if (deviceIndexOnPort >= DevicesPerPort)
            {
                return Enumerable.Empty<AdcParametersControlSlot>();
            }
            // For example, index 1 gives array indices 32 to 63, which are the slots numbered 33
            // to 64.
            return Enumerable.Range(deviceIndexOnPort * AdcsPerDevice, AdcsPerDevice).Select(i => slots[i]);
        }

        public static IEnumerable<CardInput> GetAdcs(IHostsRouterCard router)
        {
            // Any null along the chain gives an empty sequence. Cards whose Adcs is null are
            // skipped, and the rest are concatenated in card order.
            return router?.RouterCard?.HostedIOCards?.Select(card => card.Adcs).WhereNotNull().SelectMany(adcs => adcs) ?? Enumerable.Empty<CardInput>();
        }

        /// <summary>
        /// Creates the ADC slots for each MADI port.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortProcessor : IControlsMadiPorts
        {
            /// <summary>
            /// Processes the port.
            /// </summary>
            /// <param name="port">The port.</param>
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                // The instance is not stored; it stays reachable through its CollectionChanged
                // subscription. The cast throws if the port's DevicesHost is not a DevicesHost.
                new MadiPortAdcSlots(port, ((DevicesHost)port.DevicesHost).HostedDevices);
            }
        }
    }
}
