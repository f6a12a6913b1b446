using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels.Live;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Effects;
using Xunit;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// The bay's effects page (issue 84): its racks' configuration follows the rack that hosts the selected effects
    /// slot (253's slot, from the slot number its function shows). The page's content holds the effects' real-valued
    /// controls, which need WPF at run time, so it is not made here.
    /// </summary>
    public class EffectsPageTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static EffectsPageTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ProbeFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public ProbeFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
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
        public void TheEffectsPageFollowsTheRackHostingTheSelectedSlot()
        {
            WithFreshAssigner(assigner =>
            {
                var slot = new FxSlotViewModel(AssignerRegularity.PerRack.Max() + 3);
                var racks = new EffectRacksConfigurationViewModel(slot);
                var changes = 0;
                racks.SelectedRackChanged += (sender, e) => changes++;
                slot.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerRackSlot });
                var slotNumber = new ProbeFunction("FXSlotNo.064");
                assigner.AssignById(slot.FxSlotNumber.ControlId, slotNumber.Id);

                slotNumber.SendToDisplays(new TextValueEventArgs("2"));

                Assert.Equal(3, racks.SelectedFxSlotHostRackHeader.Rack);
                Assert.Equal(1, changes);
            });
        }
    }
}
