using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using D64DeviceDriver = PRIRORA.D64.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.D64Driver
{
    public class DriverComposerTests
    {
        [Fact]
        public void ComposeDriverRegistersTheFactoryOfAStageBoxDriverWithItsSpecification()
        {
            PRIRORA.D64.Driver.DriverComposer.ComposeDriver();

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(D64DeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);
            Assert.Equal("D64", classification.Name);
            Assert.Equal("PRIRORA-NetIO-SBd64", classification.DefaultName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 171, 23, 155 }, classification.ModelIds.Single().Bytes);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(D64DeviceDriver), DanteDevicesHost.Instance, 21);
            Assert.IsType<D64DeviceDriver>(driver);
            // The attribute gives the model's I/O: its 64 Rensavia inputs and outputs and no analogue I/O.
            Assert.Equal((ushort)64, StageBoxSpecification.GetValue(driver, spec => spec.RensaviaInputCount));
            Assert.Equal((ushort)64, StageBoxSpecification.GetValue(driver, spec => spec.RensaviaOutputCount));
            Assert.Equal((ushort)0, StageBoxSpecification.GetValue(driver, spec => spec.AudioInputCount));
        }
    }
}
