/*
 * Wraps a sync card adapter's twelve GPI inputs and twelve GPO outputs behind one owner that
 * creates, registers, prints and disposes both drivers. Input data arrives through
 * OnGpiInputDataArrived, which caches the event and applies its states through the base class.
 * Output states reach the card when the base class calls UpdateHardware, which records them and
 * forwards them through the adapter's sync card. RegisterIO binds the inputs driver to the NetIO
 * of the first input, and the outputs driver to the NetIO of the first output, of a device I/O
 * collection built for the sub-host, then registers that collection's network domains.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    internal sealed class GpioDriver : IDisposable
    {
        private readonly InputsDriver inputsDriver;
        private readonly OutputsDriver outputsDriver;

        public GpioDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            // The adapter is only checked here and then handed to the outputs driver, which uses
            // it to reach the card.
            PriroraAssert.Assert(adapter != null);
            inputsDriver = new InputsDriver();
            outputsDriver = new OutputsDriver(adapter);
        }

        public InputsDriver InputsDriver
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);
                return inputsDriver;
            }
        }

        public OutputsDriver OutputsDriver
        {
            get
            {
                PriroraAssert.Assert(outputsDriver != null);
                return outputsDriver;
            }
        }

        public void RegisterIO(IEnvironment environment, SubHost subHost)
        {
            // Only the first input and first output of the collection are bound, and First throws
            // if either sequence is empty.
            var deviceIoCollection = new DeviceIOCollection(subHost, new OutputsBuilder());
            GpiIORegistry registry = environment.Services.Get<GpiIORegistry>();
            registry.Sources.Register(inputsDriver, deviceIoCollection.Inputs.First().NetIO);
            registry.Dests.Register(outputsDriver, deviceIoCollection.Outputs.First().NetIO);
            // The domains are registered after both drivers have been added to the GPI registry.
            environment.Services.Get<NetManager>().Domains.Register(deviceIoCollection.NetDomains.ToArray());
        }

        public void ShowConnection(string indent)
        {
            Console.WriteLine("{0}Inputs Driver:", indent);
            InputsDriver.ShowConnection(indent + "  ");

            Console.WriteLine("{0}Outputs Driver:", indent);
            OutputsDriver.ShowConnection(indent + "  ");
        }

        /// <summary>
        /// The drivers are disposed in order, so if the inputs driver throws, the outputs driver is
        /// not disposed.
        /// </summary>
        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
    }

    internal sealed class InputsDriver : InputDriverBase
    {
        /// <summary>
        /// Passed to the base constructor as the number of input states.
        /// </summary>
        public const int GpiCount = 12;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver");

        private PRIRORA.SyncCardInterface.GpiInputDataEventArgs lastInputData;

        public InputsDriver() 
            : base(GpiCount)
        {
        }

        /// <summary>
        /// Both the inputs driver and the outputs driver report index 1.
        /// </summary>
        public override int Index
        {
            get { return 1; }
        }

        public void OnGpiInputDataArrived(object sender, PRIRORA.SyncCardInterface.GpiInputDataEventArgs e)
        {
            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "OnGpiInputDataArrived: Got new GPI Input data {0}", e);
            }

            // The event is kept only so ShowConnection can print it, and the states come from its
            // GpiInputData.
            lastInputData = e;
            ApplyStates(e.GpiInputData);
        }

        public void ShowConnection(string indent)
        {
            Console.WriteLine("{0}Index: {1}", indent, Index);
            Console.WriteLine("{0}Route name: {1}", indent, RouteName);
            Console.WriteLine("{0}Routing point: {1}", indent, RoutingPoint);
            // Before any data arrives, lastInputData is null and the fallback text is printed.
            Console.WriteLine("{0}Last GPI Input data received: {1}", indent,
                lastInputData?.ToString() ?? "Nothing received");
            Console.WriteLine("{0}States: {1}", indent, this);
        }
    }

    internal sealed class OutputsDriver : OutputDriverBase
    {
        public const int GpoCount = 12;
        private GpioCollection lastSentStates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        public OutputsDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter) 
            : base(GpoCount)
        {
            PriroraAssert.Assert(adapter != null);
            this.adapter = adapter;
        }

        public override int Index
        {
            get { return 1; }
        }

        protected override void UpdateHardware()
        {
            // The states are recorded before sending, so ShowConnection shows the last attempt
            // even when the adapter has no sync card and nothing is sent.
            lastSentStates = States;
            adapter.SyncCard?.SendGpiOutputStates(lastSentStates);
        }

        public void ShowConnection(string indent)
        {
            Console.WriteLine("{0}Index: {1}", indent, Index);
            Console.WriteLine("{0}Route name: {1}", indent, RouteName);
            Console.WriteLine("{0}Routing point: {1}", indent, RoutingPoint);
            // Stays at the fallback text until UpdateHardware has run at least once.
            Console.WriteLine("{0}Last sent states: {1}", indent, lastSentStates?.ToString() ?? "Nothing sent");
            Console.WriteLine("{0}States: {1}", indent, this);
        }
    }
}
