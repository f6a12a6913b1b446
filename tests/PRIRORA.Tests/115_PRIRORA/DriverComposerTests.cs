using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using Gpio32DeviceDriver = PRIRORA.GPIO32.Driver.DeviceDriver;

namespace PRIRORA.Tests.GPIO32Driver
{
    public class DriverComposerTests
    {
        // A second composition would register a second factory for the same classification,
        // which the global factory's classification map refuses; so it runs once for the tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            global::PRIRORA.GPIO32.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        [Fact]
        public void ComposeDriverMapsTheGpio32ClassificationToItsDriver()
        {
            Assert.True(composed.Value);

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(Gpio32DeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);

            Assert.Equal("GPIO32", classification.Name);
            Assert.Equal("PRIRORA-NetIO-SBgpio32", classification.DefaultName);
            Assert.Equal("PRIRORA", classification.ManufacturerId);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 171, 23, 156 }, classification.ModelIds.Single().Bytes);
        }

        [Fact]
        public void TheComposedFactoryBuildsAGpio32DriverCarryingItsClassification()
        {
            Assert.True(composed.Value);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(Gpio32DeviceDriver), DanteDevicesHost.Instance, 7);

            var gpio32 = Assert.IsType<Gpio32DeviceDriver>(driver);
            Assert.Equal("GPIO32", gpio32.DanteDeviceClassification.Name);
            Assert.Equal((ushort)7, gpio32.IndexOnHost);
        }
    }
}
