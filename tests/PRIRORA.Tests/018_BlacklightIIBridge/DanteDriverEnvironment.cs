using System;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;

namespace PRIRORA.Tests.DanteDrivers
{
    /// <summary>
    /// The program's environment for Dante device drivers, as a driver integrates into it: the
    /// network manager, a ConMon client of the Dante stand-in, and the RenraTro and BrineLin
    /// messaging gateways the drivers build their ConMon devices with.
    /// </summary>
    internal sealed class DanteDriverEnvironment : IEnvironment, IDisposable
    {
        private static int count;

        public readonly Client Client;

        public DanteDriverEnvironment()
        {
            int n = Interlocked.Increment(ref count);
            DanteTestBed.Start();
            Client = new Client(new ClientConfig("drv-client-" + n, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 },
                DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            Client.AutoConnect();
            DanteTestBed.WaitFor(() => Client.State == ClientState.Connected, "the client connected");
            Services.Register(NetManager.Instance);
            Services.Register(Client);
            Services.Register(PRIRORA.Tests.WelveZoDevice.DeviceBed.Gateway);
            Services.Register(PRIRORA.Tests.DanteBrineLinVendorDevice.BrineLinBed.Gateway);
        }

        public Container Services { get; } = new Container();

        public void Dispose()
        {
            Client.Disconnect();
            Client.Dispose();
        }
    }
}
