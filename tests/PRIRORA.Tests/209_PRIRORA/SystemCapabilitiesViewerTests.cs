using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The console model viewer that the program makes once at start-up (a second one would add its control to the
    /// assigner again), made once for every test that needs it, on the console model setting that the audio server's
    /// system model keeps (its one "ConsoleModel" function, shared with the 013 tests).
    /// </summary>
    internal static class ConsoleModelViewer
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<SystemCapabilitiesViewer> s_viewer = new Lazy<SystemCapabilitiesViewer>(() =>
        {
            // The model is kept in the console settings file, under the platform's config folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            _ = Singleton<SystemCapabilitiesManager>.Instance;
            _ = Singleton<SystemModel>.Instance;

            new SystemCapabilitiesViewer();
            return SystemCapabilitiesViewer.TheCapabilitiesViewer;
        });

        public static SystemCapabilitiesViewer Made => s_viewer.Value;
    }

    public class SystemCapabilitiesViewerTests
    {
        [Fact]
        public void TheSharedViewerReadsTheConsoleModelSetting()
        {
            var viewer = ConsoleModelViewer.Made;
            Assert.Equal(Singleton<SystemModel>.Instance.CurrentModel, viewer.CurrentModel.GetValue());
        }
    }
}
