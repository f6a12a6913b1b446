using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.NetworkTypes;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// The channel strips' bay section selector (027): following the combined channel selects the
    /// combined bay buttons and presses channel view into the bay; not following selects the
    /// individual bay buttons.
    /// </summary>
    public class BaySectionSelectorTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }

            public int Presses => Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void FollowingTheChannelSelectsTheCombinedBayButtonsAndPressesChannelViewIntoTheBay()
        {
            Assert.NotNull(s_assigner.Value);
            var combined = new EchoFunction("SelectCVBayButtons");
            var individual = new EchoFunction("SelectIndBayButtons");
            var follow = new EchoFunction("CombinedFollowChannel");
            var channelView = new EchoFunction("Test027.SelectChannelViewSectionIntoBay");
            new EchoFunction("Bay.SelectConfig");
            s_assigner.Value.AssignById(BaySectionSelectorViewModel.SelectChannelViewSectionIntoBayCtrlId, channelView.Id);

            new BaySectionSelectorViewModel().MakeInitialAssignments();
            follow.SendToDisplays(LedStatus.On.ToLedValueEventArgs());

            Assert.Equal(1, combined.Presses);
            Assert.Equal(1, channelView.Presses);
            Assert.Equal(0, individual.Presses);

            follow.SendToDisplays(LedStatus.Off.ToLedValueEventArgs());

            Assert.Equal(1, individual.Presses);
            Assert.Equal(1, combined.Presses);
        }
    }
}
