using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The programs' console config manager client (one per process) and the audio server's "Console Config In Progress".</summary>
    public class ConsoleConfigManagerClientTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ConfigInProgress : AssignerFunction
        {
            public readonly List<SwitchEventType> Inputs = new List<SwitchEventType>();

            public ConfigInProgress()
                : base("Console Config In Progress", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(((SwitchValueEventArgs)e).SwitchValue);
            }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void AnApplyIsSignalledToTheConsoleConfigInProgressFunction()
        {
            Assert.NotNull(s_assigner.Value);
            var function = new ConfigInProgress();
            var client = Singleton<ConsoleConfigManagerClient>.Instance;
            client.Initialise();
            client.Initialise();

            client.SignalStart();
            client.SignalEnd();

            Assert.Equal(new List<SwitchEventType> { SwitchEventType.Press, SwitchEventType.Release }, function.Inputs);
        }
    }
}
