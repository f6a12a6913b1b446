/*
 * Connects the sync card's general-purpose inputs and outputs to the routing network. SyncCardGpio
 * owns one inputs driver and one outputs driver, and only the outputs driver is given the adapter.
 * RegisterIO builds the GPIO device IO for a sub-host, registers the inputs driver as a GPI source
 * and the outputs driver as a destination, and then registers the resulting network domains. Input
 * data arrives through OnGpiInputDataArrived and is applied to the input states. Output states go
 * to the card when UpdateHardware runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Core.Routing;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.CollectionsLib;
using PRIRORA.NetworkTypes.CoreEnums;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// Owns both drivers from construction until Dispose, which disposes the inputs driver first
    /// and then the outputs driver.
    /// </summary>
    sealed class SyncCardGpio : IDisposable
    {
        readonly GpioInputsDriver inputsDriver;
        readonly GpioOutputsDriver outputsDriver;

        public SyncCardGpio(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            PriroraAssert.Assert(adapter != null);

            inputsDriver = new GpioInputsDriver();
            // Only the outputs driver needs the adapter, because inputs are pushed in from outside
            // through OnGpiInputDataArrived.
            outputsDriver = new GpioOutputsDriver(adapter);
        }

        public GpioInputsDriver InputsDriver
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);

                return inputsDriver;
            }
        }

        public GpioOutputsDriver OutputsDriver
        {
            get
            {
                PriroraAssert.Assert(outputsDriver != null);

                return outputsDriver;
            }
        }

        public void RegisterIO(IEnvironment environment, SubHost subHost)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);

            // The collection is built from the sub-host using the GPIO builder, so it holds one Io
            // of twelve GPI components.
            var ioCollection = new DeviceIOCollection(subHost, new GpioDeviceIOBuilder());

            var gpiIoRegistry = environment.Services.Get<GpiIORegistry>();

            // First() throws InvalidOperationException if the collection has no inputs, and the
            // same holds for outputs below, so registration stops at that point.
            gpiIoRegistry.Sources.Register(inputsDriver,
                ioCollection.Inputs.First().NetIO);

            gpiIoRegistry.Dests.Register(outputsDriver,
                ioCollection.Outputs.First().NetIO);

            // The domains must also be registered with the NetManager, or the network does not
            // know about the IO registered above.
            environment.Services.Get<PRIRORA.SolraLor.NetManager>().Domains.Register(ioCollection.NetDomains.ToArray());
        }

        public void SetNetworkStatus(IEnvironment environment, SubHost subHost, NetworkStatus status)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            // Unknown is refused, so callers must pass a concrete status.
            PriroraAssert.Assert(status != NetworkStatus.Unknown);

            // The collection is rebuilt from the sub-host with the same builder, and the status is
            // set on every domain it yields.
            var ioCollection = new DeviceIOCollection(subHost, new GpioDeviceIOBuilder());

            foreach (var domain in ioCollection.NetDomains)
            {
                domain.NetStatus = status;
            }
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine("{0}Inputs Driver:", indent);
            InputsDriver.PrintStatus(indent + "  ");

            Console.WriteLine("{0}Outputs Driver:", indent);
            OutputsDriver.PrintStatus(indent + "  ");
        }

        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
    }

    sealed class GpioInputsDriver : InputDriverBase
    {
        /// <summary>
        /// Twelve inputs, passed to the base class as its state count.
        /// </summary>
        public const int NumberOfInputs = 12;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver");

        /// <summary>
        /// Kept only so that PrintStatus can show the most recent event.
        /// </summary>
        GpiInputDataEventArgs lastInputData;

        public GpioInputsDriver() :
            base(NumberOfInputs)
        { }

        public override int Index
        {
            // All inputs are on the same hardware device on each IO, 
            // and clients must set the port (in the API sent over the network) to 1...
            get { return 1; }
        }

        public void OnGpiInputDataArrived(object sender, GpiInputDataEventArgs e)
        {
            // Checking the switch first skips the trace formatting when verbose tracing is off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "OnGpiInputDataArrived: Got new GPI Input data {0}", e);
            }
            lastInputData = e;

            // The event is stored before its states are applied, so PrintStatus shows the data
            // even if applying fails.
            ApplyStates(e.GpiInputData);
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine("{0}Index: {1}", indent, Index);
            Console.WriteLine("{0}Route name: {1}", indent, RouteName);
            Console.WriteLine("{0}Routing point: {1}", indent, RoutingPoint);
            Console.WriteLine("{0}Last GPI Input data received: {1}", indent,
                lastInputData != null ? lastInputData.ToString() : "Nothing received");
            Console.WriteLine("{0}States: {1}", indent, this);
        }

    }

    sealed class GpioOutputsDriver : OutputDriverBase
    {
        public const int NumberOfOutputs = 12;

        /// <summary>
        /// Holds the States reference taken at the last UpdateHardware call, for PrintStatus only.
        /// </summary>
        GpioCollection lastSentStates;

        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        public GpioOutputsDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter) :
            base(NumberOfOutputs)
        {
            PriroraAssert.Assert(adapter != null);

            this.adapter = adapter;
        }

        public override int Index
        {
            // All outputs are on the same hardware device on each IO, 
            // and clients must set the port (in the API sent over the network) to 1...
            get { return 1; }
        }

        protected override void UpdateHardware()
        {
            lastSentStates = States;

            // When SyncCard is null the send is skipped, but lastSentStates has already been
            // recorded.
            adapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine("{0}Index: {1}", indent, Index);
            Console.WriteLine("{0}Route name: {1}", indent, RouteName);
            Console.WriteLine("{0}Routing point: {1}", indent, RoutingPoint);
            Console.WriteLine("{0}Last sent states: {1}", indent,
                lastSentStates != null ? lastSentStates.ToString() : "Nothing sent");
            Console.WriteLine("{0}States: {1}", indent, this);
        }
    }
}
