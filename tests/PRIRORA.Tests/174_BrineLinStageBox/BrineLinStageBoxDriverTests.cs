using System;
using System.Linq;
using System.Reflection;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using Xunit;

namespace PRIRORA.Tests.BrineLinStageBoxDriver
{
    [Collection("Console")]
    public class BrineLinStageBoxDriverTests
    {
        // The global factory refuses a second registration of the classification, so the driver
        // is composed once for the tests here.
        internal static readonly Lazy<DanteDeviceClassification> classification = new Lazy<DanteDeviceClassification>(() =>
        {
            PRIRORA.BrineLinStageBox.Driver.DriverComposer.ComposeDriver();
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.Keys
                .OfType<DanteDeviceClassification>().Single(c => c.Name == "MP8R");
        });

        private static DanteDeviceDriver IntegratedDriver(ushort index)
        {
            var mp8r = classification.Value;
            var driverType = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications[mp8r];
            var driver = (DanteDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(driverType, DanteDevicesHost.Instance, index);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }
            return driver;
        }

        private static DeviceParameter Parameter(DanteDeviceDriver driver, int input, string name)
        {
            return driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.ElementAt(input).DeviceParameters
                .Single(p => p.Name == "MP8R." + name);
        }

        [Fact]
        public void TheComposedMp8rDriverGivesEachMicInputItsParametersOnABrineLinConMonDevice()
        {
            Assert.Equal("Focusrit", classification.Value.ManufacturerId);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 18 }, classification.Value.ModelIds.Single().Bytes);

            var driver = IntegratedDriver(71);

            var inputs = driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.ToArray();
            Assert.Equal(8, inputs.Length);
            Assert.All(inputs, input => Assert.Equal(
                new[] { "MP8R.DefaultName", "MP8R.Name", "MP8R.MicGain", "MP8R.Pad", "MP8R.PhantomPower" },
                input.DeviceParameters.Select(p => p.Name).ToArray()));
            Assert.IsType<BrineLinConMonDevice>(driver.ConMonDeviceHost.ConMonDevice);
            driver.Dispose();
        }

        [Fact]
        public void WithoutTheLicensedFeatureEveryInputParameterIsReadOnly()
        {
            var driver = IntegratedDriver(72);

            Assert.All(driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.SelectMany(input => input.DeviceParameters),
                parameter => Assert.True(parameter.IsReadOnly));
            driver.Dispose();
        }

        private static UnitChannelBlock Block(short gain, byte phantom, byte micPad)
        {
            return (UnitChannelBlock)Activator.CreateInstance(typeof(UnitChannelBlock), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { gain, (ushort)0, (byte)0, phantom, (byte)0, micPad, (byte)0, (sbyte)0, (byte)0 }, null);
        }

        [Fact]
        public void AUnitChangeFromTheUnitSetsEachInputsGainPadAndPhantomPower()
        {
            var driver = IntegratedDriver(73);
            var blocks = Enumerable.Range(0, 8).Select(i => Block((short)(20 + i), (byte)(i % 2), (byte)(i == 3 ? 1 : 0))).ToArray();
            var message = (UnitChangeMessage)Activator.CreateInstance(typeof(UnitChangeMessage), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { (ushort)8, blocks, 0u, new ushort[0], (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 }, null);

            ((IMessageProcessor)driver).ProcessUnitChangeMessage(message);

            // The unit counts gain from the bottom of the 10 to 65 dB range.
            Assert.Equal(33f, Parameter(driver, 3, "MicGain").Value);
            Assert.Equal(true, Parameter(driver, 3, "Pad").Value);
            Assert.Equal(true, Parameter(driver, 3, "PhantomPower").Value);
            Assert.Equal(false, Parameter(driver, 2, "Pad").Value);
            Assert.Equal(false, Parameter(driver, 2, "PhantomPower").Value);
            driver.Dispose();
        }

        private static UnitChangeMessage Message(byte micPad)
        {
            var blocks = Enumerable.Range(0, 8).Select(i => Block(20, 0, micPad)).ToArray();
            return (UnitChangeMessage)Activator.CreateInstance(typeof(UnitChangeMessage), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { (ushort)8, blocks, 0u, new ushort[0], (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 }, null);
        }

        [Fact]
        public void ARequestForTheValueTheUnitAlreadyHoldsLeavesLaterUnitChangesApplied()
        {
            var driver = IntegratedDriver(74);
            ((IMessageProcessor)driver).ProcessUnitChangeMessage(Message(1));
            var pad = ((ISupportsConMonValueManager)Parameter(driver, 0, "Pad")).ConMonValueManager;

            // Nothing needs sending, so nothing is left waiting to go out.
            Assert.True(pad.RequestSetState(true, false, false));

            Assert.True(pad.ShouldApplyReceivedState(false));
            driver.Dispose();
        }

        [Fact]
        public void AUnitChangeThatArrivesAfterTheDriverIsDisposedIsIgnored()
        {
            var driver = IntegratedDriver(75);
            driver.Dispose();

            ((IMessageProcessor)driver).ProcessUnitChangeMessage(Message(1));
        }
    }
}
