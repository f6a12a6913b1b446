/*
 * Builds one array of 64 ADC slot controls from the port's assigner arguments, then attaches the
 * ADCs of the IO cards on each hosted device's router card to slots. Each device gets the 32-slot
 * group starting at IndexOnHost times 32. Its ADCs are zipped onto that group, so any ADCs or
 * slots beyond the shorter side go unused. Every change to the device collection detaches all
 * slots and repeats the mapping. An exported MadiPortControl creates one instance for each
 * processed port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
    #region ImageServiceDatabaseEditor
    /// <summary>
    /// Input control for a BB card.
    /// </summary>
    internal sealed class ImageServiceDatabaseEditor
    {
        #region Construction
        /// <summary>
        /// Create the control that maps the ADCs of the cards hosted on a router card to their ADC slot parameters.
        /// </summary>
        public ImageServiceDatabaseEditor(MadiPortDriver port, DeviceCollection devices)
        {
            AssignerRegularity functionCategory;
            int assignerSlot;
            int uniqueId;
            // All 64 slots are built from these same three values, so they differ only by slot
            // number.
            port.GetAssignerFunctionArguments(out functionCategory, out assignerSlot, out uniqueId);
            adcDrivers = CreateSlots(functionCategory, assignerSlot, uniqueId);
            this.devices = devices;
            // Remap the ADC slots whenever the hosted devices change.
            this.devices.CollectionChanged += OnCollectionChanged;
            // The first mapping runs here so devices already in the collection are attached
            // without waiting for a change event.
            RefreshSlots();
        }

        #region Emulation
        private static AdcParametersControlSlot[] CreateSlots(AssignerRegularity regularity, int index, int number)
        {
            // Slot numbers run from 1 to 64 while array positions run from 0 to 63, so position 0
            // holds slot 1.
            return Enumerable.Range(1, AdcsPerDrawer).Select(slot => new AdcParametersControlSlot(regularity, index, number, slot)).ToArray();
        }

        private void OnCollectionChanged(object sender, EventArgs e) { this.RefreshSlots(); }
        #endregion

        /// <summary>
        /// (re)create the ADC slot parameter watcher objects.
        /// </summary>
        private void RefreshSlots()
        {
            // Clear out the old mappings
            DetachAll();
            // Pair the ADCs of the cards hosted on each device with that device's group of ADC slots.
            foreach (var action in devices
                .Select(PairWithSlots)
                .SelectMany(entry => CloneQueue(entry.device as IHostsRouterCard)
                    .Zip(entry.functions, (adc, slot) => new ImageLoaderDatabaseEditor<CardInput, AdcParametersControlSlot>(adc, slot))))
                action.slot.AttachAdc(action.adc);
        }

        /// <summary>
        /// Detaching every slot first means a slot whose device has gone, or now has fewer ADCs,
        /// holds no leftover ADC after remapping.
        /// </summary>
        private void DetachAll()
        {
            foreach (var action in adcDrivers)
                action.DetachAdc();
        }

        private IEnumerable<AdcParametersControlSlot> SlotsForIndex(int indexOnHost)
        {
            // For example, index 1 yields positions 32 to 63, while index 2 or above yields no
            // slots, so that device's ADCs are never attached.
            return indexOnHost >= CardsPerDrawer
                ? Enumerable.Empty<AdcParametersControlSlot>()
                : Enumerable.Range(indexOnHost*AdcsPerCard, AdcsPerCard).Select(GetSlot);
        }

        public static IEnumerable<CardInput> CloneQueue(IHostsRouterCard host)
        {
            if (host == null)
                return Enumerable.Empty<CardInput>();

            var routerCard = host.RouterCard;
            if (routerCard == null)
                return Enumerable.Empty<CardInput>();

            var cards = routerCard.HostedIOCards;
            if (cards == null)
                return Enumerable.Empty<CardInput>();

            // Cards whose Adcs is null are skipped. The order of cards, then ADCs, decides which
            // slot each ADC lands on in the zip.
            return cards.Select(card => card.Adcs).WhereNotNull().SelectMany(adcs => adcs);
        }

        private DatabaseFactoryDatabaseEditor<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>> PairWithSlots(DeviceDriverBase device)
        {
            return new DatabaseFactoryDatabaseEditor<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>>(device, this.SlotsForIndex(device.IndexOnHost));
        }

        public const int CardsPerDrawer = 2;
        public const int AdcsPerCard = 32;
        public const int AdcsPerDrawer = CardsPerDrawer*AdcsPerCard; // 64
        #endregion

        #region Configuration
        private AdcParametersControlSlot GetSlot(int index) { return this.adcDrivers[index]; }

        private readonly AdcParametersControlSlot[] adcDrivers;
        private readonly DeviceCollection devices;

        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortControl : IControlsMadiPorts
        {
            #region IControlsMadiPorts interface
            /// <summary>
            /// The new instance is not stored here; the CollectionChanged handler it adds to the
            /// devices collection keeps a reference to it.
            /// </summary>
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            { new ImageServiceDatabaseEditor(port, ((DevicesHost)port.DevicesHost).HostedDevices); }
            #endregion
        }
        #endregion
    }
    #endregion
}
