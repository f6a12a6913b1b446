/*
 * Keeps a device's metered components pointed at the metering slot numbers allocated to this
 * client. The constructor sizes a SlotRange to the current component count and subscribes both to
 * the range's number changes and to the device's component updates. Either event reassigns numbers
 * by pairing each non-null meter slot parameter, in order, with the next slot number. Dropping
 * from the server removes both subscriptions, so no further reassignment happens after that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using FormEventArgs = System.EventArgs;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Metering client that assigns the slot numbers of its range to the
    /// meter slot parameters of a device's metered components.
    /// </summary>
    internal class MeteredComponentsClient : MeteringClient
    {
        private readonly IProvidesMeteredComponents _device;
        private readonly SlotRange _slotRange;

        public MeteredComponentsClient(
            IProvidesMeteredComponents device,
            DeviceId deviceId,
            DanteChannelRanges numbers)
            : base(deviceId, numbers)
        {
            _device = device;
            _device.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;

            // The range size is taken once from the count at construction and includes components
            // whose meter slot parameter is null; this client does not resize it later.
            var count = _device.MeteredComponents.Count();
            _slotRange = new SlotRange((uint) count);
            _slotRange.NumbersChanged += HandleNumbersChanged;
        }

        public override SlotRange SlotRange
        {
            get { return _slotRange; }
        }

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Unsubscribing from both sources here stops the device and the range from calling
            // back into a client the server has dropped.
            _slotRange.NumbersChanged -= HandleNumbersChanged;
            _device.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
        }

        private void AssignSlotNumbers(IEnumerable<int> slotNumbers)
        {
            IEnumerable<int> numbersToAdd = slotNumbers;

            // Zip stops at the shorter sequence: with 4 non-null parameters and 3 slot numbers
            // only the first 3 parameters get a number, and any surplus numbers go unused.
            var values = _device
                .MeteredComponents
                .Select(param => param.MeterSlotParameter)
                .WhereNotNull()
                .Zip(numbersToAdd, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber });
            using var enumerator = values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var parameterAndValue = enumerator.Current;
                // A set is requested for every pair, whether or not the parameter already holds
                // that number.
                parameterAndValue.signalLevelParameter.RequestSet(parameterAndValue.slotNumber);
            }
        }

        private void HandleNumbersChanged(object sender, FormEventArgs e)
        {
            AssignSlotNumbers(_slotRange.Numbers);
        }

        /// <summary>
        /// An update may change which components carry meter slot parameters, so the current range
        /// numbers are paired again from the start.
        /// </summary>
        private void HandleMeteredComponentsUpdated(object sender, FormEventArgs e)
        {
            AssignSlotNumbers(_slotRange.Numbers);
        }
    }
}
