/*
 * Drives GPI outputs for the sync card. The base class calls UpdateHardware to push the current
 * States, which are recorded and sent to the card. Search prints the driver's routing details and
 * the last states sent, for diagnostics.
 */
using System;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    sealed class AssemblyTableActivityService : OutputDriverBase
    {
        /// <summary>
        /// Passed to the base constructor, and used the same way as the count given to the input
        /// driver.
        /// </summary>
        public const int lineHandleAndcontainerInstance = 12;
        private GpioCollection lastSentStates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter;

        public AssemblyTableActivityService(PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter)
            : base(lineHandleAndcontainerInstance)
        {
            PriroraAssert.Assert(syncCardAdapter != null);

            this.syncCardAdapter = syncCardAdapter;
        }

        public override int Index
        {
            get { return 1; }
        }

        protected override void UpdateHardware()
        {
            // The states are recorded even if no card is present, so Search shows what was last
            // attempted, not what the card confirmed.
            lastSentStates = States;
            // With no SyncCard the send is skipped without error.
            syncCardAdapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        public void Search(string indent)
        {
            Console.WriteLine(string.Format("{0}Index: {1}", indent, Index));
            Console.WriteLine(string.Format("{0}Route name: {1}", indent, RouteName));
            Console.WriteLine(string.Format("{0}Routing point: {1}", indent, RoutingPoint));
            // Shows "Nothing sent" until UpdateHardware has run at least once.
            Console.WriteLine(string.Format("{0}Last sent states: {1}", indent, lastSentStates?.ToString() ?? "Nothing sent"));
            Console.WriteLine(string.Format("{0}States: {1}", indent, this));
        }
    }
}
