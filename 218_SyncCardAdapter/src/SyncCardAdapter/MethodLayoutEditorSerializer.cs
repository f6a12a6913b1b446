using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace SyncCardAdapter
{
    /// <summary>
    /// Buffers output changes and updates the Sync card when <see cref="OutputDriverBase.UpdateHardware"/> is called.
    /// </summary>
    internal sealed class MethodLayoutEditorSerializer : OutputDriverBase
    {
        /// <summary>
        /// Passed to the base constructor as its size argument, so the driver is created with this
        /// many outputs.
        /// </summary>
        public const int propStoreAndcancelAvailable = 12;
        GpioCollection lastSentStates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodLayoutEditorSerializer"/> class.
        /// </summary>
        /// <param name="adapter">The adapter whose Sync card receives the output states.</param>
        public MethodLayoutEditorSerializer(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
            : base(propStoreAndcancelAvailable)
        {
            // A null adapter is rejected here because every hardware update reads its Sync card.
            PriroraAssert.Assert(adapter != null);
            this.adapter = adapter;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);
        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public override int Index
        {
            get { return 1; }
        }

        /// <summary>
        /// Sends the current output states to the Sync card
        /// and remembers them as the last sent states.
        /// </summary>
        protected override void UpdateHardware()
        {
            Log.TraceInformation($"Updating Sync card GPO states with {States}");

            // Stored before sending, so the dump shows these states even when no Sync card is
            // attached and nothing reaches hardware.
            lastSentStates = States;
            // The null-conditional call skips the send when the adapter has no Sync card; no error
            // is raised.
            adapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        /// <summary>
        /// Dumps debugging information to STDOUT.
        /// </summary>
        /// <param name="indent">A string to prefix each line with.</param>
        public void CloseAssembly(string indent)
        {
            Console.WriteLine($"{indent}Index: {Index}");
            Console.WriteLine($"{indent}Route name: {RouteName}");
            Console.WriteLine($"{indent}Routing point: {RoutingPoint}");
            // Stays null until the first hardware update, so the dump prints "Nothing sent" until
            // then.
            Console.WriteLine($"{indent}Last sent states: {lastSentStates?.ToString() ?? "Nothing sent"}");
            Console.WriteLine($"{indent}States: {this}");
        }
    }
}
