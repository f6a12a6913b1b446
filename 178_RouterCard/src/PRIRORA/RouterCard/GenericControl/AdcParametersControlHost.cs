/*
 * Links the ADC inputs of router cards on a MADI port's devices to a fixed set of 64 gain control
 * slots. Devices at host index 0 and 1 each own a block of 32 slots, and their cards' ADC inputs
 * are paired with those slots in order. Every change to the device collection detaches all slots
 * and rebuilds the pairing from scratch. A MEF-exported class creates one host per port, and the
 * host stays reachable through its CollectionChanged subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard.GenericControl
{
    internal class AdcParametersControlHost
    {
        /// <summary>
        /// With 2 device positions of 32 inputs each, the 64 slots are fully covered.
        /// </summary>
        public const int InputsPerAdc = 32;
        public const int AdcBitPitch = 2;
        public const int MaxSlotCount = 64;
        private readonly DeviceCollection devices;
        private readonly AdcParametersControlSlot[] slots;

        public AdcParametersControlHost(MadiPortDriver port, DeviceCollection onLine)
        {
            AssignerRegularity regularity;
            int dimensivity;
            int dimension;
            Extensions.GetAssignerFunctionArguments(port, out regularity, out dimensivity, out dimension);
            slots = CreateSlots(regularity, dimensivity, dimension);
            devices = onLine;
            devices.CollectionChanged += OnCollectionChanged;
            AttachAdcs();
        }

        private static AdcParametersControlSlot[] CreateSlots(AssignerRegularity regularity, int dimensivity, int dimension)
        {
            // Slots receive numbers 1 to 64 while their array index runs 0 to 63.
            return Enumerable.Range(1, MaxSlotCount).Select(n => new AdcParametersControlSlot(regularity, dimensivity, dimension, n)).ToArray();
        }


        private void OnCollectionChanged(object sender, EventArgs e)
        {
            AttachAdcs();
        }
         
        private void AttachAdcs()
        {
            // Clearing every slot first means slots of removed or shrunken devices end up with no
            // ADC.
            DetachAdcs();

            var assignments = devices
                .Select(device => new { device, functions = GetDeviceSlots(device.IndexOnHost) })
                .SelectMany(n => GetAdcInputs(n.device as IHostsRouterCard).Zip(n.functions, (adc, slot) => new { adc, slot }));

            foreach (var item in assignments)
            {
                item.slot.AttachAdc(item.adc);
            }
        }

        private void DetachAdcs()
        {
            foreach (AdcParametersControlSlot slot in slots)
            {
                slot.DetachAdc();
            }
        }

        private IEnumerable<AdcParametersControlSlot> GetDeviceSlots(int indexOnHost)
        {
            // Devices at index 2 or higher get no slots; index 1 maps to slots 32 to 63.
            if(indexOnHost >= AdcBitPitch)
            {
                yield break;
            }

            var deviceSlots = from id in Enumerable.Range(indexOnHost * InputsPerAdc, InputsPerAdc)
                              select GetSlot(id);

            foreach (var node in deviceSlots)
            {
                yield return node;
            }
        }

        public static IEnumerable<CardInput> GetAdcInputs(IHostsRouterCard cardHost)
        {
            if (cardHost == null)
            {
                yield break;
            }

            Card041 card = cardHost.RouterCard;

            if (card == null)
            {
                yield break;
            }

            CardDriver[] hostedCards = card.HostedIOCards;
            if (hostedCards == null)
            {
                yield break;
            }

            IEnumerable<CardInput> query =
                hostedCards.Select(n => n.Adcs).WhereNotNull().SelectMany(n => n);

            foreach (var item in query)
            {
                yield return item;
            }
        }

        [Export(typeof (IControlsMadiPorts))]
        private class MadiPortExporter : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver host)
            {
                new AdcParametersControlHost(host, ((DevicesHost)host.DevicesHost).HostedDevices);
            }
        }

        private AdcParametersControlSlot GetSlot(int index)
        {
            return slots[index];
        }
    }
}
