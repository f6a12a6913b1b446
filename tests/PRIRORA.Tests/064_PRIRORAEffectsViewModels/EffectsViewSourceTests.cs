using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.EffectsViewModels
{
    /// <summary>
    /// The effect source view (issue 84): it lists the selected effect's slaves with their labels, as the
    /// effects container joins it to the selected effect, and sends the chosen slave to the slot's
    /// "EffectSlave" function.
    /// </summary>
    public class EffectsViewSourceTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class SlotFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public SlotFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TheSourceViewListsTheSelectedEffectsSlavesAndSendsTheChosenOne()
        {
            var assigner = s_assigner.Value;
            var selectedEffect = new SelectedEffectViewModel();
            var sourceView = new EffectsViewSourceViewModel();
            selectedEffect.InstanceData.RackSlavesAndLabelsChanged += sourceView.RackSlavesAndLabelsChanged;
            var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "EffectsViewSourceTests." };
            selectedEffect.InstanceData.BuildAssignerControl(scope, "FxDsp.SelectedFX");
            sourceView.LoadInScope(scope);
            var content = new SlotFunction("EffectsViewSourceTests.FXRackSlotContent");
            var slave = new SlotFunction("EffectsViewSourceTests.EffectSlave");
            assigner.AssignById(selectedEffect.InstanceData.ControlId, content.Id);
            assigner.AssignById(scope.GetControlId("EffectSlave"), slave.Id);

            selectedEffect.InstanceData.EventAssignerControl.Display(new EffectsRackSlotContentValueEventArgs(EffectsRackType.ReverbDegen, 1, 0,
                AssignerRegularity.PerRackSlot, 1, AssignerRegularity.PerRackObject, new List<int> { 7, 8 }, 4.0, "Stereo", new[] { "L", "R" }));

            Assert.Equal(new[] { "7 L", "8 R" }, sourceView.SourceSlavesAndLabels.Select(s => s.SlaveNum + " " + s.Label));
            sourceView.SetSlaveRegular(sourceView.SourceSlavesAndLabels[1].SlaveNum);
            Assert.Equal(8, Assert.IsType<IntValueEventArgs>(slave.Inputs.Last()).IntValue);
        }
    }
}
