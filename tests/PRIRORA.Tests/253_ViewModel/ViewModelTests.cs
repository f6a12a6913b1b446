using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.ViewModel.Delay;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's view models that run without WPF: the channel and bus feed copy requests, sent
    /// through the local assigner, and the delay mode switch.
    /// </summary>
    public class ViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Keeps what its controls send.</summary>
        private sealed class CopyFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public CopyFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public ViewModelTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static CopyFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Copy") }, controlName);
            var function = new CopyFunction(Unique("CopyFunction"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void AChannelCopySendsTheChosenSectionsToItsFunctionAndNothingBeforeItIsBuilt()
        {
            var copy = new ChannelCopyParamsViewModel();
            copy.PerformChannelCopy(new List<AutoSection> { AutoSection.Input });
            var function = Build(copy, "ChannelCopyParams");

            copy.PerformChannelCopy(new List<AutoSection> { AutoSection.Input, AutoSection.Labels });

            var sent = (ChannelCopyParamsValueEventArgs)function.Inputs.Single();
            Assert.Equal(new[] { AutoSection.Input, AutoSection.Labels }, sent.AutoSections.ToArray());
        }

        [Fact]
        public void ABusFeedCopySendsTheChosenRegularitiesToItsFunction()
        {
            var copy = new BusFeedCopyBatchParamsViewModel();
            var function = Build(copy, "BusFeedCopyParams");

            copy.PerformBusFeedCopy(new List<AssignerRegularity> { AssignerRegularity.PerAux, AssignerRegularity.PerMatrix });

            var sent = (BusFeedCopyBatchParamsValueEventArgs)function.Inputs.Single();
            Assert.Equal(new[] { AssignerRegularity.PerAux, AssignerRegularity.PerMatrix }, sent.AssignerRegularities.ToArray());
        }

        [Fact]
        public void TheDelayModeSwitchStepsThroughItsModesWrapsAndShowsASelectionOnlyWhileValid()
        {
            var modes = new DelayModeValueSwitchViewModel("Delay", null, DelayMode.DelayInMilliseconds, DelayMode.DelayInDistance, DelayMode.DelayInFrames);

            var fromUnknown = modes.GetNextDelayMode();
            modes.UpdateFromControlValue(DelayMode.DelayInDistance);
            var fromDistance = modes.GetNextDelayMode();
            var selectedWhileInvalid = modes.ValidEnumSelected;
            modes.CommandValid = true;
            modes.UpdateFromControlValue(DelayMode.DelayInFrames);
            var fromFrames = modes.GetNextDelayMode();

            Assert.Equal(DelayMode.DelayInMilliseconds, fromUnknown);
            Assert.Equal(DelayMode.DelayInFrames, fromDistance);
            Assert.False(selectedWhileInvalid);
            Assert.True(modes.ValidEnumSelected);
            Assert.Equal(DelayMode.DelayInMilliseconds, fromFrames);
            Assert.Equal(new[] { false, false, true }, modes.Buttons.Select(b => b.State).ToArray());
        }
    }
}
