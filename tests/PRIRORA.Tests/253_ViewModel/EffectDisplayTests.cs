using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's effect display (the effect an insert point or rack slot holds), through its assigned
    /// function on the local assigner.
    /// </summary>
    public class EffectDisplayTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class SlotFunction : AssignerFunction
        {
            public SlotFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public EffectDisplayTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253fx." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EffectsRackSlotContentValueEventArgs Content(EffectsRackType type)
        {
            return new EffectsRackSlotContentValueEventArgs(type, 1, 0, AssignerRegularity.PerRackSlot, 1, AssignerRegularity.PerRackObject,
                new List<int> { 3 }, 12.5, "Stereo", new[] { "L/R" });
        }

        [Fact]
        public void AnInsertedEffectShowsItsEffectsDisplayNameAndNothingForAnEmptySlot()
        {
            var inserted = new InsertedEffectViewModel();
            inserted.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Insert") });
            var function = new SlotFunction(Unique("SlotContent"));
            s_assigner.Value.AssignById(inserted.EffectSettings.ControlId, function.Id);
            var display = inserted.EffectSettings;

            display.EventAssignerControl.Display(Content(EffectsRackType.ReverbHallRecordingRoom));
            Assert.Equal("Reverb Hall Recording Room", display.FxDisplayText);
            Assert.Equal(EffectsRackType.ReverbHallRecordingRoom, display.RackEffectType.RackType);
            Assert.Equal(12.5, display.FxDspUsage);

            display.EventAssignerControl.Display(Content(EffectsRackType.Multi4TapDelay));
            Assert.Equal("Multi 4 Tap Delay", display.FxDisplayText);

            display.EventAssignerControl.Display(Content(EffectsRackType.NoType));
            Assert.Equal(string.Empty, display.FxDisplayText);
        }

        [Fact]
        public void ADspProfileWithNoBatchesYetShowsNoLatestBatchLine()
        {
            var profile = new PRIRORA.ViewModel.Effects.DspAllocationProfile(
                new EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData(60D, 0D, 0, 3, 0, 0, 0, 0, 4));

            Assert.Equal(PRIRORA.ViewModel.Effects.Batching.Unknown, profile.Style);
            Assert.Equal(0D, profile.PercentageStartOfLatestBatch);
        }
    }
}
