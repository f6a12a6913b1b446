using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ConsoleConfig;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The tablet's follower of the audio server's "Console Config In Progress" LED (its query pages refresh when an apply ends).</summary>
    public class ConsoleConfigInProgressAssignerControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ConfigInProgressLed : AssignerFunction
        {
            public ConfigInProgressLed()
                : base("Console Config In Progress (follower test)", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(LedValueEventArgs led) => SendToDisplays(led);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TheApplysStartAndEndReachTheListeners()
        {
            Assert.NotNull(s_assigner.Value);
            var function = new ConfigInProgressLed();
            var control = new ConsoleConfigInProgressAssignerControl("Test_");
            var states = new List<bool>();
            control.ConsoleConfigStatusChanged += (sender, e) => states.Add(e.InProgress);
            Assigner.TheAssigner.AssignByName(control, "Console Config In Progress (follower test)", AssignerRegularity.PerConsole, 0, 0);
            states.Clear();

            function.Show(LedValueEventArgs.On);
            function.Show(LedValueEventArgs.Off);

            Assert.Equal(new List<bool> { true, false }, states);
        }
    }
}
