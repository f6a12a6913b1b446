using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// Holds the GPI inputs and GPO outputs drivers of the Sync card.
    /// </summary>
    internal sealed class SyncCardGpioDomain : IDisposable
    {
        /// <summary>
        /// Initialises a new instance of the SyncCardGpioDomain type.
        /// </summary>
        /// <param name="adapter">Sync card adapter the drivers belong to.</param>
        public SyncCardGpioDomain(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            // The drivers hold the adapter, so a null adapter has to fail here and not when GPO
            // states are first sent.
            PriroraAssert.Assert(adapter != null);

            inputsDriver = new GpiInputsDriver();
            outputsDriver = new GpoOutputsDriver(adapter);
        }
        public GpiInputsDriver InputsDriver
        {
            get
            {
                PriroraAssert.Assert(inputsDriver != null);
                return inputsDriver;
            }
        }

        public GpoOutputsDriver OutputsDriver
        {
            get
            {
                PriroraAssert.Assert(outputsDriver != null);
                return outputsDriver;
            }
        }
        private readonly GpiInputsDriver inputsDriver;
        private readonly GpoOutputsDriver outputsDriver;

        /// <summary>
        /// Creates and registers domains for the specified environment and sub host.
        /// </summary>
        /// <param name="env">Instance of the IEnvironment class</param>
        /// <param name="subHost">SubHost defining the I/O.</param>
        public void CreateDomains(IEnvironment env, SubHost subHost)
        {
            // Check input parameters are not null

            PriroraAssert.Assert(env != null);

            PriroraAssert.Assert(subHost != null);

            // Create DeviceIOs from the IO destination configuration.
            var deviceIos = new DeviceIOCollection(subHost, new GpioIOBuilder());

            // Gets the service registry from the environment; the drivers are registered in it
            // next.
            var gpiIoRegistry = env.Services.Get<GpiIoRegistry>();

            // Register Gpi Input and Output instances

            gpiIoRegistry.Sources.Register(
                inputsDriver,
                deviceIos.Inputs.First().NetIO);

            // Uses the first output, which GpioIOBuilder always produces as the only one; an empty
            // collection would make First throw.
            gpiIoRegistry.Dests.Register(
                outputsDriver,
                deviceIos.Outputs.First().NetIO);

            // Register new NetIO and RouteIO domains.
            env.Services.Get<NetManager>().Domains.Register(deviceIos.NetDomains.ToArray());
        }

        /// <summary>
        /// Sets up the domains based on the NetStatus value supplied.
        /// </summary>
        /// <param name="env">Instance of the IEnvironment class</param>
        /// <param name="subHost">SubHost defining the I/O.</param>
        /// <param name="status">Network status to apply to the domains.</param>
        public void SetNetStatus(IEnvironment env, SubHost subHost,
            NetworkStatus status)
        {
            // Check input parameters are not null

            PriroraAssert.Assert(env != null);

            // Builds the device IOs again from the same subHost, so the status goes to domains
            // equal to those CreateDomains registered.
            PriroraAssert.Assert(subHost != null);

            // Check status is not OnLine

            PriroraAssert.Assert((uint)status > 0);

            // Create DeviceIOs from the IO destination configuration.
            var deviceIos = new DeviceIOCollection(subHost, new GpioIOBuilder());

            // Sets the status on every net domain of the collection.
            foreach (Domain deviceIo in deviceIos.NetDomains)
            {
                deviceIo.NetStatus = status;
            }
        }
        public void PrintState(string prefix)
        {
            Console.WriteLine(prefix + "Inputs Driver:");
            InputsDriver.PrintState(prefix + "  ");
            Console.WriteLine(prefix + "Outputs Driver:");
            OutputsDriver.PrintState(prefix + "  ");
        }
        #region IDisposable interface
        /// <summary>
        /// Disposes both drivers; neither is nulled, so the getters still return them after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            inputsDriver.Dispose();
            outputsDriver.Dispose();
        }
        #endregion
    }
}
