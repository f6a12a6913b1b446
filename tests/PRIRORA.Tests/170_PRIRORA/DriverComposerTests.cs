using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using PatchRDeviceDriver = PRIRORA.PatchR.Driver.DeviceDriver;
using StageBoxSpecification = PRIRORA.MixedFormatStageBox.Driver.DeviceSpecificationAttribute;

namespace PRIRORA.Tests.PatchRDriver
{
    public class DriverComposerTests
    {
        [Fact]
        public void ComposeDriverRegistersTheFactoryOfAStageBoxDriverWithItsSpecification()
        {
            PRIRORA.PatchR.Driver.DriverComposer.ComposeDriver();

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(PatchRDeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);
            Assert.Equal("PatchR", classification.Name);
            Assert.Equal("PRIRORA-NetIO-PatchR", classification.DefaultName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 171, 23, 158 }, classification.ModelIds.Single().Bytes);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(PatchRDeviceDriver), DanteDevicesHost.Instance, 21);
            Assert.IsType<PatchRDeviceDriver>(driver);
            // The attribute gives the model's I/O: its 32 analogue inputs, 4 GPIOs without ownership.
            Assert.Equal((ushort)32, StageBoxSpecification.GetValue(driver, spec => spec.AudioInputCount));
            Assert.Equal((ushort)4, StageBoxSpecification.GetValue(driver, spec => spec.GpiInputCount));
            Assert.False(StageBoxSpecification.GetValue(driver, spec => spec.GposHaveOwnership));
        }
    }
}
