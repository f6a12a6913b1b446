using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using A32DeviceDriver = PRIRORA.A32.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.A32Driver
{
    public class DriverComposerTests
    {
        [Fact]
        public void ComposeDriverRegistersTheFactoryOfAStageBoxDriverWithItsSpecification()
        {
            PRIRORA.A32.Driver.DriverComposer.ComposeDriver();

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(A32DeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);
            Assert.Equal("A32", classification.Name);
            Assert.Equal("PRIRORA-NetIO-SBa32", classification.DefaultName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 171, 23, 154 }, classification.ModelIds.Single().Bytes);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(A32DeviceDriver), DanteDevicesHost.Instance, 21);
            Assert.IsType<A32DeviceDriver>(driver);
            // The attribute gives the model's I/O: its 32 analogue inputs and outputs and two PSUs.
            Assert.Equal((ushort)32, StageBoxSpecification.GetValue(driver, spec => spec.AudioInputCount));
            Assert.Equal((ushort)32, StageBoxSpecification.GetValue(driver, spec => spec.AudioOutputCount));
            Assert.Equal((ushort)2, StageBoxSpecification.GetValue(driver, spec => spec.PsuCount));
        }
    }
}
