using System.Linq;
using PRIRORA.TempestDante.IODevice;
using Xunit;
using Gpio32DeviceDriver = PRIRORA.GPIO32.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.MixedFormatStageBoxDriver
{
    // The stage box driver is abstract; the GPIO32 driver (115) is the concrete driver the program builds from it.
    public class DeviceDriverTests
    {
        [Fact]
        public void SpecificationValuesComeFromTheDriversAttributeAndDefaultWithoutOne()
        {
            var driver = new Gpio32DeviceDriver(DanteDevicesHost.Instance, 11);

            Assert.Equal((ushort)32, StageBoxSpecification.GetValue(driver, spec => spec.GpiInputCount));
            Assert.Equal((ushort)32, StageBoxSpecification.GetValue(driver, spec => spec.GpiOutputCount));
            Assert.Equal((ushort)0, StageBoxSpecification.GetValue(driver, spec => spec.AudioInputCount));
            Assert.True(StageBoxSpecification.GetValue(driver, spec => spec.GposHaveOwnership));

            // Without the attribute every value reads as its type's default, not the attribute's defaults.
            Assert.False(StageBoxSpecification.GetValue(new object(), spec => spec.GposHaveOwnership));
            Assert.Null(StageBoxSpecification.GetValue(new object(), spec => spec.AudioInputsWithMic));
        }

        [Fact]
        public void ADriverWhoseIOIsNotBuiltOffersNoChannelDrivers()
        {
            var driver = new Gpio32DeviceDriver(DanteDevicesHost.Instance, 12);

            Assert.Empty(driver.GetInputAudioChannelDrivers().AllChannels);
            Assert.Empty(driver.GetOutputAudioChannelDrivers().RoutingMappedChannels);
            Assert.Empty(driver.MeteredComponents);
        }
    }
}
