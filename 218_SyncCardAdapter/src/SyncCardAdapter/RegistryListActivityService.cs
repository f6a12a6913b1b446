/*
 * Owns one GPI input driver and one GPI output driver for a sync card adapter. It connects them to
 * the routing network for a SubHost. CloseStub builds the device IO from
 * ToolbarStackActivityService and registers the drivers against the first input and first output
 * NetIO. It also registers the network domains. QuoteOptions rebuilds the same collection to set a
 * network status on each domain. Dispose disposes both drivers.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    sealed class RegistryListActivityService : IDisposable
    {
        private readonly StubActivityService inputsDriver;
        private readonly AssemblyTableActivityService outputsDriver;

        public RegistryListActivityService(PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter)
        {
            PriroraAssert.Assert(syncCardAdapter != null);

            // The input driver does not depend on the adapter; only the output driver needs it to
            // reach the card.
            this.inputsDriver = new StubActivityService();
            this.outputsDriver = new AssemblyTableActivityService(syncCardAdapter);
        }

        public StubActivityService LoadActivity
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);
                return inputsDriver;
            }
        }

        public AssemblyTableActivityService IncreaseAction
        {
            get
            {
                PriroraAssert.Assert(outputsDriver != null);
                return outputsDriver;
            }
        }

        public void CloseStub(IEnvironment environment, SubHost subHost)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);

            // First() below throws if the built collection has no inputs or no outputs.
            var ioCollection = new DeviceIOCollection(subHost, new ToolbarStackActivityService());

            var gpiIORegistry = environment.Services.Get<GpiIORegistry>();

            // The input driver becomes the GPI source on the first input's NetIO.
            gpiIORegistry.Sources.Register(
                this.inputsDriver,
                ioCollection.Inputs.First().NetIO);

            // The output driver becomes the GPI destination on the first output's NetIO.
            gpiIORegistry.Dests.Register(
                this.outputsDriver,
                ioCollection.Outputs.First().NetIO);

            environment.Services.Get<NetManager>().Domains.Register(ioCollection.NetDomains.ToArray());
        }

        public void QuoteOptions(IEnvironment environment, SubHost subHost, NetworkStatus networkStatus)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            // NetworkStatus.None is not accepted as a status to apply.
            PriroraAssert.Assert(networkStatus != NetworkStatus.None);

            // The collection is built again from the SubHost, using the same builder type that
            // CloseStub used.
            var ioCollection = new DeviceIOCollection(subHost, new ToolbarStackActivityService());

            foreach (var domain in ioCollection.NetDomains)
            {
                domain.NetStatus = networkStatus;

            }
        }

        /// <summary>
        /// Prints each driver's details, indented two spaces deeper under its heading.
        /// </summary>
        public void DeployDockingPane(string indent)
        {
            Console.WriteLine(string.Format("{0}Inputs Driver:", indent));
            LoadActivity.Search(indent + "  ");
            Console.WriteLine(string.Format("{0}Outputs Driver:", indent));
            IncreaseAction.Search(indent + "  ");
        }

        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
    }
}
