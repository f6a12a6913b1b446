/*
 * A metering client that sizes its slot range to the number of metered components at construction.
 * Whenever the slot numbers change or the components update, it writes the slot numbers, in order,
 * to each component's meter slot parameter. Both subscriptions are removed when the server drops
 * the client.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Linq;
    using SolteRen;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using PRIRORA.UtilsLib;

    internal class ResourceSiteActivityService :
        MeteringClient
    {
        private readonly IProvidesMeteredComponents metersProvider;
        private readonly SlotRange slotRange;

        public ResourceSiteActivityService(
            IProvidesMeteredComponents metersProvider,
            DeviceId deviceId,
            DanteChannelRanges logCount)
            : base(deviceId, logCount)
        {
            this.metersProvider = metersProvider;
            this.metersProvider.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;
            // The count includes components whose meter parameter is null and is taken only once,
            // so later component updates do not resize the range.
            var componentCount = metersProvider.MeteredComponents.Count();
            slotRange = new SlotRange((uint)componentCount);
            slotRange.NumbersChanged += HandleSlotNumbersChanged;
        }

        public override SlotRange SlotRange => slotRange;

        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            // Unsubscribing both handlers stops a dropped client from writing slot numbers.
            slotRange.NumbersChanged -= HandleSlotNumbersChanged;
            this.metersProvider.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
        }

        private void AssignSlotNumbers(
            System.Collections.Generic.IEnumerable<int> slotNumbers)
        {
            // Zip pairs the nth non-null parameter with the nth slot number and stops at the
            // shorter sequence, so three parameters and two numbers set only the first two.
            var parameters = this.metersProvider.MeteredComponents
                .Select(c => c.MeterSlotParameter)
                .WhereNotNull()
                .Zip(slotNumbers, (parameter, slotNumber) => new { signalLevelParameter = parameter, slotNumber });

            foreach (var parameterSlotPair in parameters)
            {
                parameterSlotPair.signalLevelParameter.RequestSet(parameterSlotPair.slotNumber);
            }
        }

        private void HandleSlotNumbersChanged(object sender, EventArgs e)
        {
            // A change in the range reapplies the full set of numbers, not just the changed ones.
            AssignSlotNumbers(slotRange.Numbers);
        }

        private void HandleMeteredComponentsUpdated(object sender, EventArgs e)
        {
            // After an update, the current numbers are written to the new component list.
            AssignSlotNumbers(slotRange.Numbers);
        }
    }
}
