using System;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// Shaped object which is a spine for Card driver output
    /// </summary>
    internal sealed class GpoOutputsDriver : OutputDriverBase
    {
        /// <summary>
        /// Constant value used for priority and max line count.
        /// </summary>
        public const int LineCount = 12;
        /// <summary>
        /// Stays null until the first hardware update, which PrintState shows as "Nothing sent".
        /// </summary>
        private GpioCollection lastSentStates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        /// <summary>
        /// Initialises a new instance of the GpoOutputsDriver type.
        /// </summary>
        /// <param name="card">Reference to sync card.</param>
        public GpoOutputsDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter card) : base(LineCount)
        {
            PriroraAssert.Assert(card != null);
            this.adapter = card;
        }
        static private readonly SeverityTraceSource trace
           = new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", System.Diagnostics.SourceLevels.Information);
        /// <summary>
        /// Returns the index of this device output driver
        /// </summary>
        public override int Index
        {
            get
            {
                // This is the only device output
                return 1;
            }
        }

        /// <summary>
        /// Command to update GPO.
        /// </summary>
        protected override void UpdateHardware()
        {
            trace.TraceInformation(
                $"Updating Sync card GPO states with {States}");
            // Recorded even when no card is attached, so PrintState shows the last state asked
            // for, not one the card confirmed.
            lastSentStates = States;
            // With no card the update is skipped without any error.
            adapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        public void PrintState(string prefix)
        {
            Console.WriteLine("{0}Index: {1}", prefix, Index);
            Console.WriteLine(prefix + "Route name: " + RouteName);
            Console.WriteLine("{0}Routing point: {1}", prefix, RoutingPoint);
            Console.WriteLine(prefix + "Last sent states: " + (lastSentStates?.ToString() ?? "Nothing sent"));
            Console.WriteLine("{0}States: {1}", prefix, this);
        }
    }
}
