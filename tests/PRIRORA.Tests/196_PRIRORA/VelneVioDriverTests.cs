using System;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.VelneVio.Driver;
using Xunit;

namespace PRIRORA.Tests.VelneVioDriver
{
    [Collection("Console")]
    public class VelneVioDriverTests
    {
        // DriverComposer also registers an "ANI22" classification, whose title 003's composer
        // registers in this test process too, so the factories of the other two models are
        // registered as the composer registers them.
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(
                Factory(typeof(ANI4IN_DeviceDriver), new ANI4IN_DeviceClassification()),
                Factory(typeof(ANI4OUT_DeviceDriver), new ANI4OUT_DeviceClassification()));
            return true;
        });

        private static DeviceDriverFactory Factory(Type driverType, DanteDeviceClassification classification)
        {
            return (DeviceDriverFactory)Activator.CreateInstance(driverType.GetNestedType("Factory", BindingFlags.NonPublic),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { classification }, null);
        }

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

        // What the serial connection hands the driver when data arrives from the device.
        private static void Receive(DanteDeviceDriver driver, string data)
        {
            typeof(SerialDanteDeviceDriver).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver, new object[] { data });
        }

        private static DeviceParameter Parameter(DeviceIO io, string name)
        {
            return io.DeviceParameters.Single(p => p.Name == name);
        }

        [Fact]
        public void EachModelIsClassifiedAndBuildsItsChannels()
        {
            var models = new[]
            {
                (Type: typeof(ANI4IN_DeviceDriver), Name: "ANI4IN", Id: (byte)23, Inputs: 4, Outputs: 0),
                (Type: typeof(ANI4OUT_DeviceDriver), Name: "ANI4OUT", Id: (byte)16, Inputs: 0, Outputs: 4),
            };
            ushort index = 91;
            foreach (var model in models)
            {
                var classification = Classification(model.Type);
                Assert.Equal(model.Name, classification.Name);
                Assert.Equal("Renvelia-" + model.Name, classification.DefaultName);
                Assert.Equal("Renvelia", classification.ManufacturerId);
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, model.Id }, classification.ModelIds.Single().Bytes);

                var driver = IntegratedDriver(model.Type, index++);
                var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
                Assert.Equal(model.Inputs, audio.Inputs.Count());
                Assert.Equal(model.Outputs, audio.Outputs.Count());
                Assert.All(audio.Inputs, input => Assert.Equal(
                    new[] { "VelneVio.AudioInput.DefaultName", "VelneVio.AudioInput.Name", "VelneVio.AudioInput.MicGain", "VelneVio.AudioInput.PhantomPower" },
                    input.DeviceParameters.Select(p => p.Name).Take(4).ToArray()));
                Assert.All(audio.Outputs, output => Assert.Equal(
                    new[] { "VelneVio.AudioOutput.DefaultName", "VelneVio.AudioOutput.Name" },
                    output.DeviceParameters.Select(p => p.Name).Take(2).ToArray()));
            }
        }

        [Fact]
        public void RepliesOfTheUnitSetTheGainAndPhantomPowerOfTheChannelTheyName()
        {
            var driver = IntegratedDriver(typeof(ANI4IN_DeviceDriver), 95);
            var inputs = driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.ToArray();

            Receive(driver, "< REP 3 AUDIO_GAIN 30 >< REP 2 PHANTOM_PWR_ENABLE on >");

            Assert.Equal(30f, Parameter(inputs[2], "VelneVio.AudioInput.MicGain").Value);
            Assert.Equal(true, Parameter(inputs[1], "VelneVio.AudioInput.PhantomPower").Value);
            Assert.Equal(false, Parameter(inputs[2], "VelneVio.AudioInput.PhantomPower").Value);
        }

        [Fact]
        public void TheConnectionAddressIsLoadedAndSavedThroughASerialMemento()
        {
            var driver = IntegratedDriver(typeof(ANI4OUT_DeviceDriver), 96);
            Assert.False(driver.HasConfigData);

            driver.LoadConfigData(new SerialDanteDeviceConfigurationMemento { ConnectionAddress = "127.0.0.1" });
            Assert.True(driver.HasConfigData);
            var saved = Assert.IsType<SerialDanteDeviceConfigurationMemento>(driver.BuildConfigData());
            Assert.Equal("127.0.0.1", saved.ConnectionAddress);
            Assert.Equal(1, saved.DataVersion);
        }
    }
}
