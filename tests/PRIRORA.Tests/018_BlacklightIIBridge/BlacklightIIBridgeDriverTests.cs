using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.WelveZo;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;
using BridgeDiagnosticEvent = PRIRORA.BlacklightIIBridge.Driver.DiagnosticEvent;

namespace PRIRORA.Tests.BlacklightIIBridgeDriver
{
    [Collection("Console")]
    public class BlacklightIIBridgeDriverTests
    {
        // The global factory and the parameter factory repository refuse a second registration,
        // so the driver is composed once for the tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DriverComposer.ComposeDriver();
            return true;
        });

        private sealed class OtherDiagnosticEventLookup : ParameterFactoryLookup<PRIRORA.BlacklightIIBridge.DiagnosticEventParameterId>
        {
            protected override Dictionary<PRIRORA.BlacklightIIBridge.DiagnosticEventParameterId, Type> ParameterFactories { get; } =
                new Dictionary<PRIRORA.BlacklightIIBridge.DiagnosticEventParameterId, Type>();
        }

        private static BridgeDeviceDriver CreateDriver(ushort index)
        {
            Assert.True(composed.Value);
            return (BridgeDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(BridgeDeviceDriver), DanteDevicesHost.Instance, index);
        }

        [Fact]
        public void ComposeDriverRegistersTheDriverForItsClassificationAndTheEventCountLookup()
        {
            Assert.True(composed.Value);

            var classification = Assert.IsType<DeviceClassification>(GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(BridgeDeviceDriver)).Key);
            Assert.Same(DeviceClassification.Instance, classification);
            Assert.Equal("BLII Bridge", classification.Name);
            Assert.Equal("Blacklight II Bridge", classification.UserFriendlyName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 6, 45, 147, 1 }, classification.ModelIds.Single().Bytes);

            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherDiagnosticEventLookup()));
        }

        [Fact]
        public void AnIntegratedDriverHasItsPsusAndOneDiagnosticEventPerEventId()
        {
            var driver = CreateDriver(31);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }

            var events = driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents).Inputs.ToArray();
            Assert.Equal(Enum.GetValues(typeof(EventId)).Length, events.Length);
            Assert.All(events, e => Assert.IsType<BridgeDiagnosticEvent>(e));
            Assert.Equal(2, driver.GetDeviceIOCollection(SubHostId.Psu).Inputs.Count());
            Assert.Equal("BlacklightIIBridge.Device.", ((IHostsDeviceParameters)driver).ParameterNamePrefix);
            Assert.Equal(Families.IODevice, ((IHostsDeviceParameters)driver).Family);
            driver.Dispose();
        }

        [Fact]
        public void TheCheckerAcceptsOnlyDriversOfTheBridgeClassification()
        {
            var driver = CreateDriver(32);
            var other = new PRIRORA.Tests.TempestDanteIODevice.TestUnitDriver(DanteDevicesHost.Instance, 33);

            Assert.True(BlacklightBridgeDeviceChecker.Instance.CheckDevice(driver));
            Assert.False(BlacklightBridgeDeviceChecker.Instance.CheckDevice(other));
        }

        [Export(typeof(IBlacklightBridgeInitComponent))]
        private sealed class RecordingInitComponent : IBlacklightBridgeInitComponent
        {
            public static int Created;

            public RecordingInitComponent()
            {
                Created++;
            }
        }

        [Fact]
        public void ComposingThePartCreatesEveryExportedInitComponent()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(IBlacklightBridgeInitComponent).Assembly),
                new TypeCatalog(typeof(RecordingInitComponent)));
            var importer = new InitComponentImporter<IServerBootstrapComponent>();
            new CompositionContainer(catalog).ComposeParts(importer);

            var bootstrap = Assert.Single(importer.Components);
            var components = Assert.IsAssignableFrom<InitComponentImporter<IBlacklightBridgeInitComponent>>(bootstrap).Components;
            Assert.IsType<RecordingInitComponent>(Assert.Single(components));
            Assert.Equal(1, RecordingInitComponent.Created);
        }

        [Fact]
        public void ThePartExportsOneSnapshottableTypesProviderOfNoTypes()
        {
            var catalog = new AssemblyCatalog(typeof(IBlacklightBridgeInitComponent).Assembly);
            using (var container = new CompositionContainer(catalog))
            {
                var provider = Assert.Single(container.GetExportedValues<SnapshottableTypesProvider>());
                Assert.Empty(provider.Types);
            }
        }
    }
}
