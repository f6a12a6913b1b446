using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    /// <summary>
    /// The LDE's MADI connections auto-builder, composed from the part's catalog (its one init
    /// component) with 144's local host MADI connection factory and the DSP's audio streamer: the
    /// configured LDE, once its configuration is published, is connected both ways to this host's
    /// MADI port the audio engine patched it to, until it is removed.
    /// </summary>
    [Collection("BulkIO")]
    public class LdeMadiConnectionsTests
    {
        private static Connection[] ConnectionsOf(HostID device) =>
            NetManager.Instance.Connections.AllConnections.Where(c => c.TerminalA.HostID == device || c.TerminalB.HostID == device).ToArray();

        [Fact]
        public void TheConfiguredLdeIsConnectedBothWaysToItsMadiPortUntilItIsRemoved()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = LiveDanteExpansionDualDomainTests.MadiResources.Value;
            PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.ToString();
            var streamer = new CompositionContainer(new TypeCatalog(typeof(DspAudioSignalStreamer))).GetExportedValue<DspAudioSignalStreamer>();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(streamer);
            var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
            var part = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                d => d.ExportDefinitions.All(e => e.ContractName != initComponent) || ReflectionModelServices.GetPartType(d).Value.Name == "LdeMadiConnectionsAutoBuilder");
            var container = new CompositionContainer(new AggregateCatalog(part, new TypeCatalog(
                typeof(LocalHostMadiConnectionFactory), typeof(LiveDanteExpansionDualDomainTests.TieLineCount), typeof(LiveDanteExpansionDualDomainTests.LocalHostEnvironment))));
            container.ComposeExportedValue(SignalTypeStreamerRegistry.Instance);
            container.ComposeExportedValue(streamer);
            Assert.Single(container.GetExportedValues<ILiveDanteExpansionInitComponent>());

            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                171, GlobalDanteDeviceDriversFactory.Instance, PRIRORA.Tests.LiveDanteExpansionDriver.LiveDanteExpansionDriverTests.driverType.Value, DeviceOrigin.Forced);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            var lde = driver.NetHost.Address.HostID;
            var ldeTerminal = lde.BuildMadiTerminalAtLiveDanteExpansionDevice();
            driver.Name = "TALBEREN LDE";
            Assert.Empty(ConnectionsOf(lde));

            // The LDE's configuration, published as its configuration change handler publishes it.
            var configurations = (IProvidesDualDomainDevices)container.GetExports(
                typeof(LdeProtocols).Assembly.GetType("LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter", true), null, null).Single().Value;
            container.GetExportedValue<ConfiguredLiveDanteExpansionDetector>().HandleDualDomainConfigChanged(configurations.GetConfigurationOfDevice(driver.Name));

            var connections = ConnectionsOf(lde);
            Assert.Equal(2, connections.Length);
            Assert.Contains(connections, c => c.ToTerminal == ldeTerminal && c.FromTerminal.HostID == NetManager.Instance.LocalId);
            Assert.Contains(connections, c => c.FromTerminal == ldeTerminal && c.ToTerminal.HostID == NetManager.Instance.LocalId);
            Assert.Contains(streamer, SignalTypeStreamerRegistry.Instance.SignalStreamersByTerminal[ldeTerminal]);

            Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
            Assert.Empty(ConnectionsOf(lde));
            driver.Dispose();
        }
    }
}
