/*
 * Builds 64 ADC control slots for a MADI port and keeps them attached to the ADCs of the router
 * cards hosted on that port. All slots share the port's assigner regularity and arguments. Each
 * hosted device's index selects a block of 32 slots (index 0 takes slots 0 to 31, index 1 takes 32
 * to 63), and indexes of 2 or more get none. Whenever the device collection changes, every slot is
 * detached and the attachment is rebuilt from scratch. An exported processor creates one builder
 * for each port it is given.
 */
namespace RouterCard.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.GenericControl;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Builds a command (or matrix) of adc level allowed <see cref="AdcParametersControlSlot" />s.
    /// </summary>
    internal sealed class AdcSlotsBuilder
    {
        #region Constants

        /// <summary>
        ///     Number of adc processors per DSP core.
        /// </summary>
        public const int AdcsPerCore = 32;

        /// <summary>
        ///     Number of DSP cores on the port.
        /// </summary>
        public const int CoreCount = 2;

        /// <summary>
        ///     The total number of adc slots on the port.
        /// </summary>
        public const int SlotCount = 64;

        #endregion

        #region Fields

        /// <summary>
        /// Its CollectionChanged event triggers a full reattach.
        /// </summary>
        private readonly DeviceCollection devices;

        /// <summary>
        /// Created once in the constructor and reused across every reattach; array index is the
        /// slot number minus one.
        /// </summary>
        private readonly AdcParametersControlSlot[] slots;

        #endregion

        #region Constructors and Destructors

        public AdcSlotsBuilder(MadiPortDriver port, DeviceCollection devices)
        {
            AssignerRegularity regularity;
            int firstArgument;
            int secondArgument;
            // The same regularity and arguments are passed to every slot.
            port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);
            this.slots = CreateSlots(regularity, firstArgument, secondArgument);
            this.devices = devices;
            // Subscribing before the first attach means later collection changes are never missed.
            this.devices.CollectionChanged += this.OnCollectionChanged;
            this.AttachAdcs();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Registered as a <see cref="IControlsMadiPorts" />.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortProcessor : IControlsMadiPorts
        {
            #region Public Methods and Operators

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                // The builder is not stored, but the collection's event handler references it, so
                // it stays reachable for as long as the collection does.
                new AdcSlotsBuilder(port, port.DevicesHost.HostedDevices);
            }

            #endregion
        }

        #endregion

        #region Methods

        private static AdcParametersControlSlot[] CreateSlots(AssignerRegularity regularity, int firstArgument, int secondArgument)
        {
            // Build parameter controllers.
            return Enumerable.Range(1, SlotCount).Select(p => new AdcParametersControlSlot(regularity, firstArgument, secondArgument, p)).ToArray();
        }

        /// <summary>
        ///     Called when something changes in the host's hosted devices.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void OnCollectionChanged(object sender, System.EventArgs e)
        {
            this.AttachAdcs();
        }

        /// <summary>
        ///     Attach param controllers to adcs.
        /// </summary>
        private void AttachAdcs()
        {
            // First detach then connect.
            this.DetachAdcs();

            // Zip pairs a device's ADCs with its slots in order and stops at the shorter sequence.
            // ADCs beyond 32 per device stay unattached, and leftover slots stay detached. Devices
            // that are not IHostsRouterCard give null here and contribute nothing.
            var attachments = from deviceSlots in this.devices.Select(d => new { device = d, functions = this.GetSlotsForCore(d.IndexOnHost) })
                              from adcAndSlot in GetAdcs(deviceSlots.device as IHostsRouterCard).Zip(deviceSlots.functions, (adc, slot) => new { adc, slot })
                              select adcAndSlot;

            foreach (var attachment in attachments)
            {
                attachment.slot.AttachAdc(attachment.adc);
            }
        }

        /// <summary>
        ///     Detach adcs.
        /// </summary>
        private void DetachAdcs()
        {
            // Detaching every slot first ensures a slot whose device or ADC was removed does not
            // keep its old ADC.
            foreach (var slot in this.slots)
            {
                slot.DetachAdc();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reliability is more important here.")]
        private System.Collections.Generic.IEnumerable<AdcParametersControlSlot> GetSlotsForCore(int coreIndex)
        {
            // Only device indexes 0 and 1 own slot blocks.
            if (coreIndex >= CoreCount)
            {
                return Enumerable.Empty<AdcParametersControlSlot>();
            }

            // Example: index 1 gives firstSlot 32, so it gets slots 32 to 63.
            int firstSlot = coreIndex * AdcsPerCore;
            return Enumerable.Range(firstSlot, AdcsPerCore).Select(i => this.slots[i]);
        }

        public static System.Collections.Generic.IEnumerable<CardInput> GetAdcs(IHostsRouterCard routerCardHost)
        {
            if (routerCardHost == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            var host = routerCardHost.RouterCard;
            if (host == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            var cards = host.HostedIOCards;
            if (cards == null)
            {
                return Enumerable.Empty<CardInput>();
            }

            // Cards whose Adcs is null are skipped, and the remaining ADCs are flattened in card
            // order.
            return cards.Select(p => p.Adcs).WhereNotNull().SelectMany(p => p);
        }

        #endregion
    }
}
