using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The console model viewer that the program makes once at start-up (a second one would add its control to the
    /// assigner again), made once for every test that needs it, on a console model setting of L500.
    /// </summary>
    internal static class ConsoleModelViewer
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<SystemCapabilitiesViewer> s_viewer = new Lazy<SystemCapabilitiesViewer>(() =>
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            new TextAssignerFunction("ConsoleModel", AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<Model>.GetEnumValueEventArgs(Model.L500));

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
            Assert.Equal(Model.L500, ConsoleModelViewer.Made.CurrentModel.GetValue());
        }
    }
}
