using System;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's strip: its polarity/delay context builds its button under the
    /// strip's prefix and loads the box beside it. (The strip itself holds real values, which need
    /// WPF at run time, and is not run.) The rehearse mode group names that the strips' input details
    /// show follow the audio server's name functions.
    /// </summary>
    public class StripLoadTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays the text the test gives it.</summary>
        private sealed class NameFunction : AssignerFunction
        {
            public NameFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void SendText(string text) => SendToDisplays(new TextValueEventArgs(text));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        public StripLoadTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        [Fact]
        public void AStripsPolarityDelayContextBuildsItsButtonUnderTheStripsPrefix()
        {
            var context = new AllPassContextViewModel { Prefix = "Strip" };

            context.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerStrip, Regular = 97, NamePrefix = "StripLoad253." });

            Assert.Equal("StripLoad253.StripPolarityDelayButton.PolarityDelayButton", context.AllPassButton.ControlId.Name);
            Assert.Equal(97, context.AllPassButton.ControlId.Regular);
        }

        [Fact]
        public void ARehearseModeGroupNameFollowsItsFunctionAndIsCompactedOnlyWhenAsked()
        {
            // The monitor assigns its controls once, to the assigner of its first use, which another test may have
            // replaced since: once the runtime has run its initialiser, it is run again on a fresh assigner of this
            // test's own (put back after), once the name function it is assigned to is there.
            var monitor = typeof(PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(monitor.TypeHandle);
            var theAssigner = typeof(TheAssigner).GetField("_theAssigner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object assignerBefore = theAssigner.GetValue(null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var function = new NameFunction("Group3RehearseModeName");
                monitor.TypeInitializer.Invoke(null, null);
                Assert.Equal(string.Empty, PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(3));

                function.SendText("Drums and Bass");

                // The name reaches the monitor's control on the assigner's own time: wait for it.
                System.Threading.SpinWait.SpinUntil(() => PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(3).Length > 0, TimeSpan.FromSeconds(10));
                Assert.Equal("Drums and Bass", PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(3));
                Assert.True(PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(3, 10).Length < "Drums and Bass".Length);
            }
            finally
            {
                lock (typeof(TheAssigner))
                    theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
