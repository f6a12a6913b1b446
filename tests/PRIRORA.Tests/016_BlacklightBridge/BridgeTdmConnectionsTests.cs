using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Tests.Blacklight;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.BlacklightBridge
{
    /// <summary>
    /// The bridges' TDM connections auto-builder, composed as the bridge's init components are, on the
    /// Blacklight port of <see cref="BlacklightFixture"/> (port 1): a bridge named for the port is
    /// connected to the port's local TDM terminal while the port is in bridge mode.
    /// </summary>
    /// <summary>
    /// The bridge part as the program composes it, once per process (its configuration manager puts
    /// its controls on the one assigner): the configuration manager, the configured bridge detector
    /// and the TDM connections auto-builder, on the Blacklight part of <see cref="BlacklightFixture"/>
    /// and the routing engine's streamer registry with the DSP's audio streamer.
    /// </summary>
    internal static class BridgeParts
    {
        public static readonly Lazy<CompositionContainer> Container = new Lazy<CompositionContainer>(() =>
        {
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.ToString();
            var streamer = new CompositionContainer(new TypeCatalog(typeof(DspAudioSignalStreamer))).GetExportedValue<DspAudioSignalStreamer>();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(streamer);
            var container = new CompositionContainer(new TypeCatalog(
                typeof(BlacklightBridgeConfigurationManager).Assembly.GetType("Blacklight.Bridge.BridgeBlacklightConnectionsAutoBuilder", true),
                typeof(ConfiguredBridgeDeviceDetector), typeof(BlacklightBridgeConfigurationManager),
                typeof(BlacklightBridgeConfigurationTests.TieLineCounts)), BlacklightFixture.Container);
            container.ComposeExportedValue(SignalTypeStreamerRegistry.Instance);
            container.ComposeExportedValue(streamer);
            return container;
        });
    }

    [Collection("Blacklight")]
    public class BridgeTdmConnectionsTests
    {
        private static Connection[] ConnectionsOf(HostID bridge) =>
            NetManager.Instance.Connections.AllConnections.Where(c => c.TerminalA.HostID == bridge || c.TerminalB.HostID == bridge).ToArray();

        [Fact]
        public void A_bridge_on_a_port_put_in_bridge_mode_is_connected_both_ways_until_the_port_leaves_it()
        {
            var container = BridgeParts.Container.Value;
            var registry = container.GetExportedValue<SignalTypeStreamerRegistry>();
            var streamer = container.GetExportedValue<DspAudioSignalStreamer>();
            Assert.Single(container.GetExportedValues<IBlacklightBridgeInitComponent>());

            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            var driver = (BridgeDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                161, GlobalDanteDeviceDriversFactory.Instance, typeof(BridgeDeviceDriver), DeviceOrigin.Forced);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            driver.Name = container.GetExportedValue<BlacklightBridgeConfigurationManager>().GetConfigurationAtTdmPortNumber(1).DeviceName;
            var bridge = driver.NetHost.Address.HostID;
            var bridgeTerminal = new Terminal(bridge, 1);
            var portTerminal = new Terminal(NetManager.Instance.LocalId, 1);
            try
            {
                Assert.Empty(ConnectionsOf(bridge));

                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.BlacklightBridge;

                var connections = ConnectionsOf(bridge);
                Assert.Equal(2, connections.Length);
                Assert.Contains(connections, c => c.FromTerminal == portTerminal && c.ToTerminal == bridgeTerminal);
                Assert.Contains(connections, c => c.FromTerminal == bridgeTerminal && c.ToTerminal == portTerminal);
                Assert.Contains(streamer, registry.SignalStreamersByTerminal[bridgeTerminal]);
                Assert.Contains(streamer, registry.SignalStreamersByTerminal[portTerminal]);

                // The port's configuration republished for a device already connected builds nothing again.
                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.XLightBridge;
                Assert.Equal(2, ConnectionsOf(bridge).Length);
            }
            finally
            {
                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.None;
            }

            Assert.Empty(ConnectionsOf(bridge));
            Assert.False(registry.SignalStreamersByTerminal.ContainsKey(bridgeTerminal));
            Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
            driver.Dispose();
        }
    }
}
