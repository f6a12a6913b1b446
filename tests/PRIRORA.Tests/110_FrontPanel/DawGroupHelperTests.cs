using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The strip panel's DAW page swap: one swapper a DAW MIDI port, its LED control on the port's
    /// "SendMuteMode" function, over the DAW paths on that port.
    /// </summary>
    public class DawGroupHelperTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void Each_DAW_port_s_mute_mode_drives_a_page_swapper()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                int port = AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort) + 1;
                var muteMode = new ToggleSwitchFunction("SendMuteMode", AssignerRegularity.PerDawControlMidiPort, port, 0);
                var dawPaths = AssignerRegularity.PerDawChan.AllRegulars()
                    .Select(regular => new FunctionGroupSpecifier(AssignerRegularity.PerDawChan, regular, 0)).ToArray();

                DawGroupHelper.BuildDawPathStripFunctionPanelGroupSwapper(dawPaths);

                Assert.Equal(1, muteMode.NumControls);
            }
            finally
            {
                lock (typeof(Assigner)) s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
