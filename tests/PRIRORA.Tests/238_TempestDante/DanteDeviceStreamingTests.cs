using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceRouting
{
    /// <summary>
    /// The Dante device signal streaming as the program composes it: the provider of the Dante
    /// audio streamer, and the device builders that tie the streamer to a device's host and to its
    /// Dante terminal once the device is integrated.
    /// </summary>
    [Collection("Console")]
    public class DanteDeviceStreamingTests
    {
        private static Type PartType(string name) =>
            typeof(DanteDeviceAudioSource).Assembly.GetType("PRIRORA.TempestDante.IODevice.Routing." + name, true);

        /// <summary>
        /// The part's streaming parts on the routing engine's streamer registry (the one the router
        /// uses) and the Dante audio streamer, composed once: the builders stay subscribed to the
        /// devices host.
        /// </summary>
        private static readonly Lazy<CompositionContainer> container = new Lazy<CompositionContainer>(() =>
        {
            PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.ToString();
            var streamer = DanteAudioSignalStreamer.Instance
                ?? new CompositionContainer(new TypeCatalog(typeof(DanteAudioSignalStreamer))).GetExportedValue<DanteAudioSignalStreamer>();
            if (!SignalTypeStreamerRegistry.Instance.SignalStreamers.Contains(streamer))
                SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(streamer);
            var composed = new CompositionContainer(new TypeCatalog(
                PartType("DanteSignalStreamerProvider"), PartType("SignalStreamerProviderImporter"),
                PartType("DanteHostStreamerBuilder"), PartType("DantePortBuilder")));
            composed.ComposeExportedValue(SignalTypeStreamerRegistry.Instance);
            composed.ComposeExportedValue(streamer);
            return composed;
        });

        [Fact]
        public void TheComposedProviderOffersTheDanteAudioStreamer()
        {
            var provider = Assert.Single(container.Value.GetExportedValues<IProvidesDanteDeviceSignalStreamer>());
            Assert.Same(container.Value.GetExportedValue<DanteAudioSignalStreamer>(), provider.SignalStreamer);
        }

        [Fact]
        public void AnIntegratedDeviceHasTheAudioStreamerOnItsHostAndOnItsRegisteredDanteTerminal()
        {
            {
                Assert.Equal(2, container.Value.GetExportedValues<DeviceComponentBuilder>().Count());
                var registry = SignalTypeStreamerRegistry.Instance;
                var streamer = container.Value.GetExportedValue<DanteAudioSignalStreamer>();

                var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                    238, GlobalDanteDeviceDriversFactory.Instance,
                    PRIRORA.Tests.GenericDanteDevice.GenericDanteDeviceTests.driverType.Value, DeviceOrigin.Forced);
                try
                {
                    using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                        Assert.True(driver.IntegrateIntoEnvironment(environment));

                    var host = driver.NetHost.Address.HostID;
                    Terminal terminal = DanteConnectionFactory.BuildDanteTerminal(driver);
                    Assert.Contains(streamer, registry.InternalSignalStreamersByHostId[host]);
                    Assert.Contains(streamer, registry.SignalStreamersByTerminal[terminal]);
                    registry.ClearAssociationsWithTerminal(terminal);
                    registry.ClearAssociationsWithHost(host);
                }
                finally
                {
                    Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
                    driver.Dispose();
                }
            }
        }
    }
}
