using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;

namespace PRIRORA.Tests.LiveRecorder
{
    /// <summary>
    /// The live recorder device as the program joins it: DriverComposer, composed at server start-up with
    /// the rehearse-mode engine's recorder factory, registers the driver factory; a live recorder forced
    /// on a MADI port (BulkIO's fixture: port 2.4) builds a recorder on the device's audio I/O, under the
    /// device's name, takes recorder settings and drops the recorder when it is cleared.
    /// </summary>
    [Collection("BulkIO")]
    public class LiveRecorderDeviceTests
    {
        static LiveRecorderDeviceTests()
        {
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(PRIRORA.LiveRecorder.DeviceDriver).Assembly),
                new TypeCatalog(typeof(Recorder.Factory))));
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
        }

        [Fact]
        public void The_registered_factory_builds_only_live_recorders()
        {
            var factory = DeviceFactoryRegistry.Instance.Factories.Single(f => f.SupportedClassifications.Values.Contains(typeof(PRIRORA.LiveRecorder.DeviceDriver)));
            Assert.Equal(LiveRecorderSettings.LiveRecorderClassificationName, factory.SupportedClassifications.Single().Key.Name);
            Assert.Throws<System.NotSupportedException>(() => factory.CreateDeviceDriver(typeof(PRIRORA.Madi.GenericMadiAudioDeviceDriver), null, 0));
        }

        [Fact]
        public void A_forced_live_recorder_builds_a_recorder_on_its_audio_IO_takes_its_settings_and_drops_it_when_cleared()
        {
            var port = Port(2, 4);
            var before = Recorder.Recorders;
            try
            {
                Assert.True(Devices.ForceDevice(typeof(PRIRORA.LiveRecorder.DeviceDriver), port.GlobalIndex));
                var device = Assert.IsType<PRIRORA.LiveRecorder.DeviceDriver>(port.DevicesHost.HostedDevices.Single());
                var recorder = Recorder.Recorders.Except(before).Single();

                Assert.Equal(device.Name, recorder.Name);
                Assert.Equal(64, recorder.Inputs.Count());
                Assert.Equal(64, recorder.Outputs.Count());
                Assert.Equal(device.BulkIOSubHost.Address.HostID, recorder.GetInput(0).Address.HostID);

                Assert.True(device.ApplySettings(0, new LiveRecorderSettings { RecorderNumber = 7, RehearseModeEngaged = true }));
                Assert.Equal(7, recorder.RecorderNumber);
                Assert.True(recorder.RehearseModeEngaged);
                var settings = Assert.IsType<LiveRecorderSettings>(device.Settings);
                Assert.Equal(7, settings.RecorderNumber);
                Assert.Equal("Live Recorder", settings.Classification.Name);

                device.Name = "Truck";
                Assert.Equal("Truck", recorder.Name);

                Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
                Assert.DoesNotContain(recorder, Recorder.Recorders);
            }
            finally
            {
                Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }
        }
    }
}
