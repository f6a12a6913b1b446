using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class SystemCapabilitiesViewerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheSharedViewerReadsTheConsoleModelSetting()
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            new TextAssignerFunction("ConsoleModel", AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<Model>.GetEnumValueEventArgs(Model.L500));

            new SystemCapabilitiesViewer();

            Assert.Equal(Model.L500, SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());
        }
    }
}
