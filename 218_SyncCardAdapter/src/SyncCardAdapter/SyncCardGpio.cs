/*
 * Groups a sync card's GPIO side: a GpioInputsDriver for the card's inputs, and an
 * ActionAttributeActivityQueue built on the adapter for its outputs. RegisterIO builds the GPIO
 * device IO for a sub-host, registers the inputs driver as a GPI source and the outputs queue as a
 * GPI destination, then registers the net domains with the NetManager. SetNetworkStatus rebuilds
 * the same IO to set a status on its domains, and Dispose disposes both drivers.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    sealed class SyncCardGpio : IDisposable
    {
        private readonly GpioInputsDriver inputsDriver;
        private readonly ActionAttributeActivityQueue outputsDriver;

        public SyncCardGpio(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            PriroraAssert.Assert(adapter != null);
            this.inputsDriver = new GpioInputsDriver();
            outputsDriver = new ActionAttributeActivityQueue(adapter);
        }

        public GpioInputsDriver InputsDriver
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);
                return inputsDriver;
            }
        }

        public ActionAttributeActivityQueue OutputsDriver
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

            // The builder is disposed at the end of the block, after the collection built from it
            // has been registered.
            using (var ioBuilder = new GpioDeviceIOBuilder()) 
            {
                var ioCollection = new DeviceIOCollection(subHost, ioBuilder);
                var gpiRegistry = environment.Services.Get<GpiIoRegistry>();
                // First() throws if the collection has no inputs, or at the next line no outputs,
                // so registration needs at least one of each and binds only the first.
                gpiRegistry.Sources.Register(this.inputsDriver, ioCollection.Inputs.First().NetIO);
                gpiRegistry.Dests.Register(this.outputsDriver, ioCollection.Outputs.First().NetIO);

                var netManager = environment.Services.Get<NetManager>();
                netManager.Domains.Register(ioCollection.NetDomains.ToArray());
            }
        }

        public void SetNetworkStatus(IEnvironment environment, SubHost subHost, NetworkStatus status)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            // Asserted precondition: this method is only for statuses other than Offline.
            PriroraAssert.Assert(status != NetworkStatus.Offline);

            using (var ioBuilder = new GpioDeviceIOBuilder())
            {
                var ioBlocks = new DeviceIOCollection(subHost, ioBuilder);
                // Each call builds a new collection from the sub-host and builder, and the status
                // is set on every domain it yields.
                foreach (var domain in ioBlocks.NetDomains)
                    domain.NetStatus = status;
            }
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine(indent + "Inputs Driver:");
            InputsDriver.PrintStatus(indent + "  ");
            Console.WriteLine(indent + "Outputs Driver:");
            OutputsDriver.ViewLine(indent + "  ");
        }

        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
    }
}
