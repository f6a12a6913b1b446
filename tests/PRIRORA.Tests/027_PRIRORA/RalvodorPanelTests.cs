using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.ChannelView.ViewModels.Live.Presets;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// The details window's Ralvodor panel: selected, it gives the path presets the path; its channel
    /// config names its copy-send-pans switch after the path name. The dynamics panel holds real-valued controls,
    /// which need WPF at run time.
    /// </summary>
    public class RalvodorPanelTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static RalvodorPanelTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class DisplayFunction : AssignerFunction
        {
            public DisplayFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static void WithFreshAssigner(System.Action<TestAssigner> test)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                TestAssigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                test(assigner);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void TheSelectedRalvodorPanelGivesThePathPresetsThePath()
        {
            WithFreshAssigner(assigner =>
            {
                var presets = new ChannelDetailsPresetsViewModel();
                var ralvodor = new ChannelDetailsRalvodorViewModel(presets.PathPresets);
                ralvodor.LoadSelectionComponents(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, NamePrefix = "BayButtonSelectors." });
                var function = new DisplayFunction("RalvodorSelected.027");
                assigner.AssignById(ralvodor.Selected.ControlId, function.Id);

                function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());

                Assert.Equal(PresetUISection.Path, presets.PathPresets.AvailableSection);
                Assert.Equal("Path", presets.PathPresets.AvailableSectionName);
            });
        }

        [Fact]
        public void TheCopySendPansLegendFollowsThePathName()
        {
            WithFreshAssigner(assigner =>
            {
                var config = new ChannelConfigViewModel();
                config.Load();
                var function = new DisplayFunction("PathName.027");
                Assert.Equal("RalvodorControl.PathName", config.Ralvodor.Name.PathName.ControlId.Name);
                assigner.AssignById(config.Ralvodor.Name.PathName.ControlId, function.Id);

                function.SendToDisplays(new TextValueEventArgs("Vox"));

                Assert.Equal("Copy Vox Send Pans\nfrom Main Path Pans", config.CopySendPansFromPathMainPansSwitchLegend);
            });
        }
    }
}
