using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using Xunit;
using Gpio32DeviceDriver = PRIRORA.GPIO32.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.MixedFormatStageBoxDriver
{
    // The stage box driver is abstract; the GPIO32 driver (115) is the concrete driver the program builds from it.
    public class DeviceDriverTests
    {
        [Fact]
        public void ADriverBuiltThroughTheComposedFactoryHasItsDeviceParametersAndOwnershipContext()
        {
            // The device parameter factories come from 230's bootstrap component, created once per process.
            Assert.NotNull(global::PRIRORA.Tests.TempestDanteIODevice.ParameterFactoryBuilderTests.bootstrap.Value);
            Assert.True(DriverComposerTests.composed.Value);
            Assert.True(global::PRIRORA.Tests.GPIO32Driver.DriverComposerTests.composed.Value);

            var driver = new DeviceBuilder(DanteDevicesHost.Instance)
                .GetOrBuildDevice<Gpio32DeviceDriver>(GlobalDanteDeviceDriversFactory.Instance, 13, DeviceOrigin.Forced);
            try
            {
                Assert.NotNull(((IOwnable)driver).OwnershipContext.LocalOwnershipStateParameter);
                Assert.NotNull(driver.TakeSnapshotOfDeviceParameters());
            }
            finally
            {
                // The forced driver is hosted but never integrated (it has no network host); other
                // tests read the host's drivers' network hosts.
                DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force);
            }
        }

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
