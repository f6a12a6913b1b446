using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;
using TypeData = PRIRORA.NetworkTypes.AvailableEffectsRackBlocksValueEventArgs.TypeData;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's FX list: the effects the rack's available blocks allow per channel mode, from the
    /// "FXRackAvailableProcessing" display its control receives.
    /// </summary>
    public class FxListDisplayTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class AvailableFunction : AssignerFunction
        {
            public AvailableFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void EachChannelModeListsTheEffectsItsLegsFitWithTheirBlocksAndWhetherTheRackHasThem()
        {
            var assigner = s_assigner.Value;
            var fxList = new FxListDisplayViewModel();
            new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "FxListDisplayTests." }.BuildAssignerControl(fxList, "FXList");
            assigner.AssignById(fxList.ControlId, new AvailableFunction("FxListDisplayTests.FXRackAvailableProcessing").Id);
            var changes = 0;
            fxList.FxListDisplayListChanged += (sender, e) => changes++;

            fxList.EventAssignerControl.Display(new AvailableEffectsRackBlocksValueEventArgs(2, 2, 8, 8, 50.0, new List<TypeData>
            {
                // One leg a block, up to three blocks a slot, four blocks left.
                new TypeData(EffectsRackType.ReverbDegen, 4, 4, 0, 1, 1, 1, 1, 3, 2.0, EffectTypeFormatConstraint.Unconstrained, null),
                // Two legs a block, one block a slot, none left.
                new TypeData(EffectsRackType.ChorusVocal, 0, 0, 0, 2, 2, 1, 1, 1, 5.0, EffectTypeFormatConstraint.Unconstrained, null),
                // Four legs, unformatted slots only.
                new TypeData(EffectsRackType.AutoGain4, 1, 1, 0, 4, 4, 1, 1, 1, 3.0, EffectTypeFormatConstraint.Unformatted, null)
            }));

            Assert.Equal(1, changes);
            var list = fxList.FxListDisplayList.ToDictionary(entry => entry.ChannelMode, entry => entry.Effects?.ToList());
            Assert.Null(list[ChannelModes.None]);
            Assert.Equal(new[] { System.Tuple.Create(EffectsRackType.ReverbDegen, EffectStatus.Available, 1) }, list[ChannelModes.Mono]);
            Assert.Equal(new[]
            {
                System.Tuple.Create(EffectsRackType.ReverbDegen, EffectStatus.Available, 2),
                System.Tuple.Create(EffectsRackType.ChorusVocal, EffectStatus.NotAvailable, 1)
            }, list[ChannelModes.Stereo]);
            Assert.Empty(list[ChannelModes.FourNought]);
            Assert.Equal(new[] { System.Tuple.Create(EffectsRackType.AutoGain4, EffectStatus.Available, 1) }, list[ChannelModes.FourWide]);
        }
    }
}
