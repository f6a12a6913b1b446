using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.LiveRecorder
{
    /// <summary>
    /// The live recorder's controller as its device driver joins it: the rehearse-mode engine's exported
    /// recorder factory builds a recorder on the device's recorder I/O, the settings the device was given
    /// reach the recorder, and changes made on the recorder come back to the device as settings deltas; a
    /// recorder host of the network version holds one recorder under its host id.
    /// </summary>
    public class RecorderControllerTests
    {
        /// <summary>The recorder I/O of a device with no channels (the device's own I/O collection needs a live host).</summary>
        private sealed class NoChannelsIO : IProvidesRecorderIO
        {
            public SubHost AudioSubHost => null;
            public IEnumerable<Domain> Inputs => Enumerable.Empty<Domain>();
            public IEnumerable<Domain> Outputs => Enumerable.Empty<Domain>();
            public Domain GetInput(ushort zeroBasedIndex) => null;
            public Domain GetOutput(ushort zeroBasedIndex) => null;
            public void Dispose() { }
        }

        private static readonly Assembly LiveRecorderAssembly = Assembly.Load("LiveRecorder");

        private readonly List<LiveRecorderSettings> reported = new List<LiveRecorderSettings>();

        private void Report(LiveRecorderSettings settings) => reported.Add(settings);

        private object NewController()
        {
            Type handlerType = LiveRecorderAssembly.GetType("PRIRORA.LiveRecorder.LiveRecorderSettingsChangedHandler");
            Type controllerType = LiveRecorderAssembly.GetType("PRIRORA.LiveRecorder.RecorderController");
            var handler = Delegate.CreateDelegate(handlerType, this, nameof(Report));
            return Activator.CreateInstance(controllerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handler }, null);
        }

        private static object Call(object controller, string method, params object[] args)
            => controller.GetType().GetMethod(method).Invoke(controller, args);

        private static Recorder.Factory ExportedFactory()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(Recorder.Factory))))
                return container.GetExportedValue<Recorder.Factory>();
        }

        [Fact]
        public void An_attached_recorder_takes_the_pending_settings_and_reports_its_changes()
        {
            var controller = NewController();
            Assert.False((bool)Call(controller, "ApplySettings", new LiveRecorderSettings { RecorderNumber = 3, RehearseModeEngaged = true }));
            Call(controller, "SetRecorderName", "Stage left");

            var before = Recorder.Recorders;
            Call(controller, "AttachRecorder", ExportedFactory(), new NoChannelsIO());
            var recorder = Recorder.Recorders.Except(before).Single();

            Assert.Equal("Stage left", recorder.Name);
            Assert.Equal(3, recorder.RecorderNumber);
            Assert.True(recorder.RehearseModeEngaged);
            var full = Assert.Single(reported);
            Assert.Equal(3, full.RecorderNumber);
            Assert.True(full.RehearseModeEngaged);

            recorder.RehearseModeEngaged = false;
            var delta = reported.Last();
            Assert.Equal(false, delta.RehearseModeEngaged);
            Assert.Null(delta.RecorderNumber);

            Assert.True((bool)Call(controller, "ApplySettings", new LiveRecorderSettings { RecorderNumber = 5 }));
            Assert.Equal(5, recorder.RecorderNumber);
            Assert.Equal(5, reported.Last().RecorderNumber);

            ((IDisposable)controller).Dispose();
            Assert.DoesNotContain(recorder, Recorder.Recorders);
            Assert.Null(Call(controller, "GetCurrentSettings"));
        }

        [Fact]
        public void A_recorder_host_builds_one_recorder_under_its_host_id_and_drops_it_when_disabled()
        {
            var hostId = new RecorderHostId(PRIRORA.NetworkTypes.AssignerRegularity.NotSet, 2, 1);
            Type managerType = LiveRecorderAssembly.GetType("LiveRecorder.RecorderManager");
            var manager = Activator.CreateInstance(managerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { hostId }, null);
            Call(manager, "SetName", "Playback");
            Call(manager, "SetIO", new NoChannelsIO());
            var recorder = (Recorder)managerType.GetProperty("Recorder").GetValue(manager);

            Assert.Same(hostId, recorder.RecorderHostId);
            Assert.Equal("Playback", recorder.Name);
            Assert.Contains(recorder, Recorder.Recorders);
            Call(manager, "SetIO", new NoChannelsIO());
            Assert.Same(recorder, managerType.GetProperty("Recorder").GetValue(manager));

            Call(manager, "Disable");
            Assert.Null(managerType.GetProperty("Recorder").GetValue(manager));
            Assert.DoesNotContain(recorder, Recorder.Recorders);
        }
    }
}
