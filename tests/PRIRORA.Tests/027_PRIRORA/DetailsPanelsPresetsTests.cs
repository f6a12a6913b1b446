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
    /// A details window panel on the details window's presets (ChannelDetailsPresetsViewModel): the MG/VCA panel,
    /// selected, gives the path presets the whole path (its highlights cleared). The fader, EQ, all-pass/delay and pan
    /// panels hold real-valued controls, which need WPF at run time.
    /// </summary>
    public class DetailsPanelsPresetsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static DetailsPanelsPresetsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class LedFunction : AssignerFunction
        {
            public LedFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void TheSelectedMgVcaPanelGivesThePathPresetsTheWholePath()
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
                var presets = new ChannelDetailsPresetsViewModel();
                var mgsVcas = new MgsVcasViewModel(presets.PathPresets);
                mgsVcas.LoadSelectionComponents(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, NamePrefix = "BayButtonSelectors." });
                var function = new LedFunction("MGVCASelected.027");
                assigner.AssignById(mgsVcas.Selected.ControlId, function.Id);

                function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());

                Assert.Equal(PresetUISection.WholePath, presets.PathPresets.AvailableSection);
                Assert.Equal(string.Empty, presets.PathPresets.AvailableSectionName);
                Assert.Equal("BayButtonSelectors.MGVCASelected", mgsVcas.Selected.ControlId.Name);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
