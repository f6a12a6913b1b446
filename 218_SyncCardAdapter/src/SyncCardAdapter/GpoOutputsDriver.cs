/*
 * Sends the sync card's 12 GPO output states, held by the base OutputDriverBase, to the hardware.
 * UpdateHardware logs the current States, stores them as the last sent states and passes them to
 * the adapter's SyncCard. When SyncCard is null, nothing is sent but the states are still
 * recorded. Dump prints the index, route name, routing point, last sent states and current states.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    internal sealed class GpoOutputsDriver : OutputDriverBase
    {
        public const int GpoCount = 12;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);

        /// <summary>
        /// This stays null until UpdateHardware first runs, and Dump shows "Nothing sent" in that
        /// case.
        /// </summary>
        private GpioCollection lastSentStates;

        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter;
        public GpoOutputsDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter)
            : base(12)
        {
            PriroraAssert.Assert(syncCardAdapter != null);
            this.syncCardAdapter = syncCardAdapter;
        }

        public override int Index => 1;

        protected override void UpdateHardware()
        {
            Log.TraceInformation($"Updating Sync card GPO states with {States}");
            // This is stored before the null check on SyncCard, so Dump can list states that no
            // card ever received.
            lastSentStates = States;
            syncCardAdapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        public void Dump(string indent)
        {
            System.Console.WriteLine($"{indent}Index: {Index}");
            System.Console.WriteLine(indent+"Route name: " + ((IRoutable)this).RouteName);
            System.Console.WriteLine($"{indent}Routing point: {((IRoutable)this).RoutingPoint}");
            System.Console.WriteLine(indent + "Last sent states: " + (lastSentStates?.ToString() ?? "Nothing sent"));
            System.Console.WriteLine($"{indent}States: {this}");
        }
    }
}
