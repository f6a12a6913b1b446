using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.SwitchFollowing;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's switch following setup and rehearse mode selector, on functions of the local assigner.
    /// </summary>
    public class FollowingAndRehearseTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its controls send and displays what the test gives it.</summary>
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
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public FollowingAndRehearseTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + "253s" + System.Threading.Interlocked.Increment(ref s_next);

        private static AssignerScope Scope(string prefix) =>
            new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole };

        [Fact]
        public void AFollowingStateSendsToItsPairsFunctionOfEveryRegularityAndAFunctionNeverFollowsItself()
        {
            string press = Unique("Mute"), follow = Unique("Solo");
            var setup = new FollowingSetupViewModel(new[] { press, follow }, new PathsSpecifier(AssignerRegularity.PerChan, AssignerRegularity.PerAux) { Name = "Channels" });
            var chan = new EchoFunction(follow + "Follows" + press + "PerChan");
            var aux = new EchoFunction(follow + "Follows" + press + "PerAux");

            setup.ConnectToAssignerFunctions(Scope(""), AssignerFunctionLocation.Here);
            var states = setup.PathTypesSettings.Single().FollowingStates;
            var state = states.Single(s => s.PressFunctionName == press && s.FollowFunctionName == follow);
            state.Value.Value = true;

            Assert.Equal(4, states.Count);
            Assert.Equal("N/A", states.Single(s => s.PressFunctionName == press && s.FollowFunctionName == press).ToString());
            Assert.Equal(SwitchValueEventArgs.On, chan.Inputs.Single());
            Assert.Equal(SwitchValueEventArgs.On, aux.Inputs.Single());
        }

        [Fact]
        public void TheRehearseModeSelectorLoadsTheGlobalTriggerAndARecorderSwitchPerSlot()
        {
            string prefix = Unique("Rehearse") + ".";
            var rehearse = new GlobalRehearseModeViewModel();

            rehearse.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "GlobalRehearseModeEngaged", rehearse.GlobalRehearseModeTrigger.ControlId.Name);
            Assert.Equal(Enumerable.Range(1, 8), rehearse.RecorderRehearseModeStates.Select(s => s.ControlId.Index));
            Assert.All(rehearse.RecorderRehearseModeStates, s => Assert.Equal(prefix + "RecorderRehearseModeEngaged", s.ControlId.Name));
        }
    }
}
