using System;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.RenveliaWirelessStagebox;
using PRIRORA.RenveliaWirelessStagebox.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;

namespace PRIRORA.Tests.RenveliaWirelessStageboxDriver
{
    [Collection("Console")]
    public class RenveliaWirelessStageboxDriverTests
    {
        // The program composes the drivers once at start-up.
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DriverComposer.ComposeDriver();
            return true;
        });

        private static DanteDeviceClassification Classification(Type driverType)
        {
            Assert.True(composed.Value);
            return (DanteDeviceClassification)GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == driverType).Key;
        }

        private static DanteDeviceDriver IntegratedDriver(Type driverType, ushort index)
        {
            Classification(driverType);
            // The program builds the drivers of the devices it finds through the device builder.
            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance)
                .GetOrBuildDevice(index, GlobalDanteDeviceDriversFactory.Instance, driverType, DeviceOrigin.Forced);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }
            return driver;
        }

        // What the serial connection hands the driver when data arrives from the receiver.
        private static void Receive(DanteDeviceDriver driver, string data)
        {
            typeof(SerialDanteDeviceDriver).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver, new object[] { data });
        }

        private static DeviceParameter RfBars(DanteDeviceDriver driver, int input)
        {
            return driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.ElementAt(input).DeviceParameters
                .Single(p => p.Name == "RenveliaWirelessStagebox.AudioInput.RFPowerBars");
        }

        [Fact]
        public void TheComposerRegistersTheFourReceiversEachWithItsChannels()
        {
            var models = new[]
            {
                (Type: typeof(AD4D_DeviceDriver), Name: "AD4D", Inputs: Constants.AD4D_AudioChannelInputCount, Outputs: Constants.AD4D_AudioChannelOutputCount),
                (Type: typeof(AD4Q_DeviceDriver), Name: "AD4Q", Inputs: Constants.AD4Q_AudioChannelInputCount, Outputs: Constants.AD4Q_AudioChannelOutputCount),
                (Type: typeof(ULXD4D_DeviceDriver), Name: "ULXD4D", Inputs: Constants.ULXD4D_AudioChannelInputCount, Outputs: Constants.ULXD4D_AudioChannelOutputCount),
                (Type: typeof(ULXD4Q_DeviceDriver), Name: "ULXD4Q", Inputs: Constants.ULXD4Q_AudioChannelInputCount, Outputs: Constants.ULXD4Q_AudioChannelOutputCount),
            };
            ushort index = 101;
            foreach (var model in models)
            {
                var classification = Classification(model.Type);
                Assert.Equal(model.Name, classification.Name);
                Assert.Equal("Renvelia-" + model.Name, classification.DefaultName);
                Assert.Equal("Renvelia", classification.ManufacturerId);

                var driver = IntegratedDriver(model.Type, index++);
                var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
                Assert.Equal(model.Inputs, audio.Inputs.Count());
                Assert.Equal(model.Outputs, audio.Outputs.Count());
                Assert.All(audio.Inputs, input => Assert.Contains("RenveliaWirelessStagebox.AudioInput.MicGain", input.DeviceParameters.Select(p => p.Name)));
                // The wireless control licence is not registered, so no receiver may be connected.
                Assert.False(((SerialDanteDeviceDriver)driver).IsConnectionAllowed);
            }
        }

        [Fact]
        public void AnAxientSampleShowsTheStrongestAntennasRfBarsOnItsChannel()
        {
            var driver = IntegratedDriver(typeof(AD4Q_DeviceDriver), 105);
            Assert.False(RfBars(driver, 1).IsEnabled);

            Receive(driver, "< SAMPLE 2 ALL 5 100 030 020 AB 020 X 003 Y >");

            Assert.Equal(5, RfBars(driver, 1).Value);
            Assert.True(RfBars(driver, 1).IsEnabled);
            Assert.False(RfBars(driver, 0).IsEnabled);

            // A transmitter power level of 255 is shown as unknown; a sample missing a field changes nothing.
            Receive(driver, "< REP 2 TX_POWER_LEVEL 255 >< SAMPLE 2 ALL 5 100 030 020 A 001 X >< SAMPLE 1 ALL 5 100 >");
            Assert.Equal(RfPower.Unknown, RfBars(driver, 1).Value);
            Assert.False(RfBars(driver, 0).IsEnabled);
        }

        [Fact]
        public void AUlxdSampleScalesTheRfLevelToBarsUnlessThePowerIsUnknown()
        {
            var driver = IntegratedDriver(typeof(ULXD4D_DeviceDriver), 106);

            Receive(driver, "< REP 1 TX_RF_PWR HIGH >< SAMPLE 1 ALL XB 040 050 >< SAMPLE 2 ALL XB 115 050 >");
            Assert.Equal(3, RfBars(driver, 0).Value);
            // Without a known RF power state the bars read unknown.
            Assert.Equal(RfPower.Unknown, RfBars(driver, 1).Value);

            Receive(driver, "< REP 1 TX_RF_PWR UNKN >< SAMPLE 1 ALL XB 040 050 >");
            Assert.Equal(RfPower.Unknown, RfBars(driver, 0).Value);
        }
    }
}
