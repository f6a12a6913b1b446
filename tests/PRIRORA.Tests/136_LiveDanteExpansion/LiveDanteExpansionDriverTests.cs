using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.LiveDanteExpansionDriver
{
    [Collection("Console")]
    public class LiveDanteExpansionDriverTests
    {
        // The global factory refuses a second registration of the classification, so the driver
        // is composed once for the tests here.
        internal static readonly Lazy<Type> driverType = new Lazy<Type>(() =>
        {
            DriverComposer.ComposeDriver();
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications[LiveDanteExpansionDeviceClassification.Instance];
        });

        private static DanteDeviceDriver CreateDriver(ushort index)
        {
            return (DanteDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(driverType.Value, DanteDevicesHost.Instance, index);
        }

        [Fact]
        public void ComposeDriverRegistersTheDriverForAllThreeModelIds()
        {
            var classification = LiveDanteExpansionDeviceClassification.Instance;
            var driver = CreateDriver(51);

            Assert.Same(classification, driver.DanteDeviceClassification);
            Assert.Equal("Live Dante Expansion", classification.Name);
            Assert.Equal("PRIRORA-Live-Dante", classification.DefaultName);
            Assert.Equal(
                new[] { new byte[] { 0, 0, 0, 0, 6, 45, 2, 3 }, new byte[] { 0, 0, 0, 0, 6, 45, 2, 1 }, new byte[] { 0, 0, 0, 0, 6, 45, 3, 65 } },
                classification.ModelIds.Select(id => id.Bytes).ToArray());
        }

        [Fact]
        public void AnIntegratedDriverHasItsSixtyFourChannelsAndARenraTroConMonHost()
        {
            var driver = CreateDriver(52);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }

            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
            Assert.Equal(64, audio.Inputs.Count());
            Assert.Equal(64, audio.Outputs.Count());
            Assert.IsType<RenraTroDeviceHost>(driver.ConMonDeviceHost);
            driver.Dispose();
        }

        [Fact]
        public void TheCheckerAcceptsOnlyDriversOfTheExpansionClassification()
        {
            var driver = CreateDriver(53);
            var other = new PRIRORA.Tests.TempestDanteIODevice.TestUnitDriver(DanteDevicesHost.Instance, 54);

            Assert.True(LiveDanteExpansionDeviceChecker.Instance.CheckDevice(driver));
            Assert.False(LiveDanteExpansionDeviceChecker.Instance.CheckDevice(other));
        }

        [Export(typeof(ILiveDanteExpansionInitComponent))]
        private sealed class RecordingInitComponent : ILiveDanteExpansionInitComponent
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
                new AssemblyCatalog(typeof(ILiveDanteExpansionInitComponent).Assembly),
                new TypeCatalog(typeof(RecordingInitComponent)));
            var importer = new InitComponentImporter<IServerBootstrapComponent>();
            new CompositionContainer(catalog).ComposeParts(importer);

            var bootstrap = Assert.Single(importer.Components);
            var components = Assert.IsAssignableFrom<InitComponentImporter<ILiveDanteExpansionInitComponent>>(bootstrap).Components;
            Assert.IsType<RecordingInitComponent>(Assert.Single(components));
            Assert.Equal(1, RecordingInitComponent.Created);
        }
    }
}
