using System;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;

namespace PRIRORA.Tests.GenericDanteDevice
{
    [Collection("Console")]
    public class GenericDanteDeviceTests
    {
        // The global factory refuses a second registration of the classification, so the driver
        // is composed once for the tests here.
        internal static readonly Lazy<Type> driverType = new Lazy<Type>(() =>
        {
            PRIRORA.GenericDanteDevice.DriverComposer.ComposeDriver();
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Key.Name == "Generic" && pair.Value.Assembly == typeof(PRIRORA.GenericDanteDevice.DriverComposer).Assembly).Value;
        });

        private static DanteDeviceDriver CreateDriver(ushort index)
        {
            return (DanteDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(driverType.Value, DanteDevicesHost.Instance, index);
        }

        private static DeviceIOCollection IntegrateAudio(DanteDeviceDriver driver)
        {
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }
            return driver.GetDeviceIOCollection(SubHostId.Audio);
        }

        [Fact]
        public void TheComposedGenericDriverHasTheMaximumChannelsAndNoConMonDevice()
        {
            var driver = CreateDriver(61);

            Assert.Equal("Generic", driver.DanteDeviceClassification.Name);
            var audio = IntegrateAudio(driver);
            Assert.Equal(512, audio.Inputs.Count());
            Assert.Equal(512, audio.Outputs.Count());
            Assert.Null(driver.ConMonDeviceHost);
            driver.Dispose();
        }

        [Fact]
        public void CapabilitiesInTheSettingsGiveTheChannelCounts()
        {
            var driver = CreateDriver(62);
            var settings = new DanteDeviceSettings { Capabilities = new Capabilities(false, 6, 4) };
            // The program's offline device builder (230's OfflineDeviceDriversBuilder) hands a device its saved
            // settings this way before it is integrated.
            typeof(DanteDeviceDriver).GetMethod("ApplyPreIntegrationSettings", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver, new object[] { settings });

            var audio = IntegrateAudio(driver);
            Assert.Equal(6, audio.Inputs.Count());
            Assert.Equal(4, audio.Outputs.Count());
            driver.Dispose();
        }
    }
}
