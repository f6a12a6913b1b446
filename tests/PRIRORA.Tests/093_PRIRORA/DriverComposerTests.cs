using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using A16_D16DeviceDriver = PRIRORA.A16_D16.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.A16_D16Driver
{
    public class DriverComposerTests
    {
        [Fact]
        public void ComposeDriverRegistersTheFactoryOfAStageBoxDriverWithItsSpecification()
        {
            PRIRORA.A16_D16.Driver.DriverComposer.ComposeDriver();

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(A16_D16DeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);
            Assert.Equal("A16.D16", classification.Name);
            Assert.Equal("PRIRORA-NetIO-SBa16d16", classification.DefaultName);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(A16_D16DeviceDriver), DanteDevicesHost.Instance, 21);
            Assert.IsType<A16_D16DeviceDriver>(driver);
            // The attribute gives the model's I/O: its mic inputs, GPIOs and Rensavia I/O.
            Assert.Equal(new ushort[] { 9, 10, 11, 12 }, StageBoxSpecification.GetValue(driver, spec => spec.AudioInputsWithMic));
            Assert.Equal((ushort)4, StageBoxSpecification.GetValue(driver, spec => spec.GpiOutputCount));
            Assert.Equal((ushort)16, StageBoxSpecification.GetValue(driver, spec => spec.RensaviaInputCount));
        }
    }
}
