using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.WelveZo;
using PRIRORA.XLightBridge.Driver;
using Xunit;
using XLightBridgeDiagnosticEvent = PRIRORA.XLightBridge.Driver.DiagnosticEvent;
using XLightBridgeDeviceDriver = PRIRORA.XLightBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.XLightBridgeDriver
{
    [Collection("Console")]
    public class XLightBridgeDriverTests
    {
        // The global factory and the parameter factory repository refuse a second registration,
        // so the driver is composed once for the tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DriverComposer.ComposeDriver();
            return true;
        });

        private sealed class OtherDiagnosticEventLookup : ParameterFactoryLookup<PRIRORA.XLightBridge.DiagnosticEventParameterId>
        {
            protected override Dictionary<PRIRORA.XLightBridge.DiagnosticEventParameterId, Type> ParameterFactories { get; } =
                new Dictionary<PRIRORA.XLightBridge.DiagnosticEventParameterId, Type>();
        }

        [Fact]
        public void ComposeDriverRegistersTheDriverForItsClassificationAndTheEventCountLookup()
        {
            Assert.True(composed.Value);

            var classification = Assert.IsType<DeviceClassification>(GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(XLightBridgeDeviceDriver)).Key);
            Assert.Same(DeviceClassification.Instance, classification);
            Assert.Equal("XL Bridge", classification.Name);
            Assert.Equal("PRIRORA-NetIO-XLightBridge", classification.DefaultName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 6, 45, 147, 65 }, classification.ModelIds.Single().Bytes);

            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherDiagnosticEventLookup()));
        }

        [Fact]
        public void AnIntegratedDriverHasItsPsusAndOneDiagnosticEventPerEventId()
        {
            Assert.True(composed.Value);
            var driver = (XLightBridgeDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(XLightBridgeDeviceDriver), DanteDevicesHost.Instance, 41);

            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }

            var events = driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents).Inputs.ToArray();
            Assert.Equal(Enum.GetValues(typeof(EventId)).Length, events.Length);
            Assert.All(events, e => Assert.IsType<XLightBridgeDiagnosticEvent>(e));
            Assert.Equal(2, driver.GetDeviceIOCollection(SubHostId.Psu).Inputs.Count());
            Assert.Equal("XLightBridge.Device.", ((IHostsDeviceParameters)driver).ParameterNamePrefix);
            driver.Dispose();
        }

        [Fact]
        public void TheCheckerAcceptsOnlyDriversOfTheXLightBridgeClassification()
        {
            Assert.True(composed.Value);
            var driver = (DanteDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(XLightBridgeDeviceDriver), DanteDevicesHost.Instance, 42);
            var other = new PRIRORA.Tests.TempestDanteIODevice.TestUnitDriver(DanteDevicesHost.Instance, 43);

            Assert.True(XLightBridgeDeviceChecker.Instance.CheckDevice(driver));
            Assert.False(XLightBridgeDeviceChecker.Instance.CheckDevice(other));
        }

        [Export(typeof(IXLightBridgeInitComponent))]
        private sealed class RecordingInitComponent : IXLightBridgeInitComponent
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
                new AssemblyCatalog(typeof(IXLightBridgeInitComponent).Assembly),
                new TypeCatalog(typeof(RecordingInitComponent)));
            var importer = new InitComponentImporter<IServerBootstrapComponent>();
            new CompositionContainer(catalog).ComposeParts(importer);

            var bootstrap = Assert.Single(importer.Components);
            var components = Assert.IsAssignableFrom<InitComponentImporter<IXLightBridgeInitComponent>>(bootstrap).Components;
            Assert.IsType<RecordingInitComponent>(Assert.Single(components));
            Assert.Equal(1, RecordingInitComponent.Created);
        }
    }
}
