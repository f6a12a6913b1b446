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
    /// The details window's insert panel: the rack slot its slot control shows is the one the effects
    /// presets act on. (The OSC panel and its soundscape page hold real-valued controls, which need WPF at run time.)
    /// </summary>
    public class InsertPanelTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static InsertPanelTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ProbeFunction : AssignerFunction
        {
            public ProbeFunction(string name)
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
        public void AnInsertPanelPointsTheEffectsPresetsAtTheRackSlotItShows()
        {
            WithFreshAssigner(assigner =>
            {
                var presets = new ChannelDetailsPresetsViewModel();
                var insert = new ChannelDetailsInsertViewModel(ChannelDetailsInsertViewModel.InsertSlot.InsertSlotB, presets);
                insert.Load();
                Assert.Equal("InsertBSlot", insert.FxRackSlotId.ControlId.Name);
                var slot = new ProbeFunction("InsertBSlot.027");
                assigner.AssignById(insert.FxRackSlotId.ControlId, slot.Id);

                slot.SendToDisplays(new EffectsRackSlotIdValueEventArgs(7));

                Assert.Equal(7, presets.EffectsPresets.EffectSlotRegular);
            });
        }
    }
}
