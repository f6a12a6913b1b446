/*
 * Owns the GPIO input and output drivers for one sync card adapter and connects them to the
 * environment's services. Register builds a DeviceIOCollection for the sub-host from a
 * GpioDeviceIOBuilder. In the GpiIoRegistry it adds the input driver as a source and the output
 * driver as a destination, each against the NetIO of the first entry in its list, and then
 * registers the collection's net domains with NetManager. SetNetStatus builds the collection again
 * and sets the given status on each of its domains. Dispose disposes both drivers.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.GpiIO;

namespace SyncCardAdapter
{
    internal sealed class GpioDrivers : IDisposable
    {
        private readonly GpioInputsDriver inputsDriver;

        private readonly GpoOutputsDriver outputsDriver;

        public GpioDrivers(PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter)
        {
            // Only the output driver receives the adapter; the input driver is built with no
            // arguments.
            PriroraAssert.Assert(syncCardAdapter != null);
            inputsDriver = new GpioInputsDriver();
            outputsDriver = new GpoOutputsDriver(syncCardAdapter);
        }
        public GpioInputsDriver Inputs
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);
                return inputsDriver;
            }
        }

        public GpoOutputsDriver Outputs
        {
            get
            {
                PriroraAssert.Assert(outputsDriver != null);
                return outputsDriver;
            }
        }
        public void Register(IEnvironment environment, SubHost subHost)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            using (var builder = new GpioDeviceIOBuilder())
            {
                var deviceIOCollection = new DeviceIOCollection(subHost, builder);
                var gpiIoRegistry = environment.Services.Get<GpiIoRegistry>();
                // First() throws InvalidOperationException if the collection has no inputs; the
                // same holds for outputs on the next line.
                gpiIoRegistry.Sources.Register(inputsDriver, deviceIOCollection.Inputs.First().NetIO);
                gpiIoRegistry.Dests.Register(outputsDriver, deviceIOCollection.Outputs.First().NetIO);
                // The domains are registered with NetManager only after both drivers are in the
                // GpiIoRegistry.
                environment.Services.Get<NetManager>().Domains.Register(deviceIOCollection.NetDomains.ToArray());
            }
        }

        public void SetNetStatus(IEnvironment environment, SubHost subHost, NetworkStatus netStatus)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            // A status NetworkStatus does not define is rejected here; callers pass only live states.
            PriroraAssert.Assert(Enum.IsDefined(typeof(NetworkStatus), netStatus));
            using (var builder = new GpioDeviceIOBuilder())
            {
                // No collection is kept from Register, so the status goes to the domains this new
                // build returns for the same sub-host.
                var deviceIOCollection = new DeviceIOCollection(subHost, builder);
                foreach (var domain in deviceIOCollection.NetDomains)
                {
                    domain.NetStatus = netStatus;
                }
            }
        }

        public void Dump(string indent)
        {
            System.Console.WriteLine($"{indent}Inputs Driver:");
            Inputs.PrintStatus(indent + "  ");
            System.Console.WriteLine($"{indent}Outputs Driver:");
            Outputs.Dump(indent + "  ");
        }

        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
    }
}
