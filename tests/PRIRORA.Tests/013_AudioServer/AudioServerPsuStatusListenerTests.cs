using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "Initialise EM PSU Listener" step: with DSP PSU status messages supported, the listener
    /// lights its output LED for a DSP PSU while that PSU's LED is lit red, and clears it otherwise.
    /// The option is off in this build, so the test turns it on for its run and restores it.
    /// </summary>
    [Collection("Console")]
    public class AudioServerPsuStatusListenerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheListenerFollowsARedPsuLed()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }

            FieldInfo option = typeof(global::Options.Options).GetField("<SupportsDspPsuStatusMessages>k__BackingField", BindingFlags.Static | BindingFlags.NonPublic);
            object saved = option.GetValue(null);
            try
            {
                option.SetValue(null, true);
                string name = DspPsuStatusMonitor.GetFunctionName(RedundancyRank.Main, RedundancyRank.Backup);
                var psuLed = new ReadonlyLedAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, LedValueEventArgs.Off);

                new PsuStatusListener().Init();
                var output = new CachedEventAssignerControl("AudioServerTests.PsuListenerOutput", AssignerRegularity.PerConsole, 0, 0);
                Assigner.TheAssigner.AssignByName(output, name + "Output", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                psuLed.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Red));
                Assert.Equal(LedStatus.On, ((LedValueEventArgs)output.LastDisplayEventArgs).LedStatus);
                psuLed.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Green));
                Assert.Equal(LedStatus.Off, ((LedValueEventArgs)output.LastDisplayEventArgs).LedStatus);
            }
            finally
            {
                option.SetValue(null, saved);
            }
        }
    }
}
