using System;
using System.IO;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerLib;
using Xunit;

namespace PRIRORA.Tests.AssignerLatencyManagerLib
{
    /// <summary>
    /// The manager's settings are read through its console report, so these tests run one at a
    /// time with the other console tests.
    /// </summary>
    [Collection("Console")]
    public class AssignerLatencyManagerTests
    {
        private static string Show(IAssignerLatencyManager manager)
        {
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetOut(output);
                manager.Show("");
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void OnlyTheSwitchableModesTakeLowLatencyRequests()
        {
            IAssignerLatencyManager manager = new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager();
            manager.LowLatency("ignored");

            Assert.Equal(AssignerLatencyMode.Normal, manager.GetAssignerLatencyMode());
            Assert.Contains("Latency Mode Not Switchable", Show(manager));

            manager.SetAssignerLatencyMode(AssignerLatencyMode.SustainedLowWhenThingsChange);
            manager.LowLatency("fader 3");

            string report = Show(manager);
            Assert.Contains("Default Latency Mode: [SustainedLowWhenThingsChange]", report);
            Assert.Contains("from \"fader 3\"", report);
            Assert.DoesNotContain("ignored", report);
        }
    }
}
