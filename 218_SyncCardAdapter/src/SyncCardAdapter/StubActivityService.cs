/*
 * Receives GPI input from the sync card. OrderRegistry takes the card's input-data events,
 * remembers the latest arguments and applies the reported states through the base class
 * ApplyStates. Search prints the routing details and the last data received, for diagnostics.
 */
using System;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;

namespace SyncCardAdapter
{
    sealed class StubActivityService : InputDriverBase
    {
        /// <summary>
        /// Passed to the base constructor, with the same value the output driver uses.
        /// </summary>
        public const int firstContainerAndcontainerInstance = 12;
        private GpiInputDataEventArgs lastInputData;

        public StubActivityService()
            : base(firstContainerAndcontainerInstance)
        {
        }

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver");

        public override int Index
        {
            get { return 1; }
        }

        public void OrderRegistry(object sender, GpiInputDataEventArgs e)
        {
            // The guard skips building the trace message when verbose tracing is off, which
            // matters on a frequent event.
            if (Log.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "OnGpiInputDataArrived: Got new GPI Input data {0}", e);
            }

            // Kept only so Search can show it; the data is applied on every call, even if it
            // repeats.
            lastInputData = e;

            ApplyStates(e.GpiInputData);
        }

        public void Search(string indent)
        {
            Console.WriteLine(string.Format("{0}Index: {1}", indent, Index));
            Console.WriteLine(string.Format("{0}Route name: {1}", indent, RouteName));
            Console.WriteLine(string.Format("{0}Routing point: {1}", indent, RoutingPoint));
            Console.WriteLine(string.Format("{0}Last GPI Input data received: {1}", indent, lastInputData?.ToString() ?? "Nothing received"));
            Console.WriteLine(string.Format("{0}States: {1}", indent, this));
        }
    }
}
