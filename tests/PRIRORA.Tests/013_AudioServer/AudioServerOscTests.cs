using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The console's OSC IP address function, read by a control assigned to it by name. A refused
    /// address fails an assertion, which writes to the console, so this runs with the console tests.
    /// </summary>
    [Collection("Console")]
    public class AudioServerOscTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, shared with the other parts' tests.</summary>
        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        [Fact]
        public void TheOscAddressReachesItsDisplaysOnlyWhenItIsAnAddressOrHostName()
        {
            var assigner = TheAssigner();
            string name = "AudioServerTests.ConsoleOscIp." + Guid.NewGuid();
            var function = new ConsoleOscIpAddressAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, "0.0.0.0");
            var display = new CachedEventAssignerControl("AudioServerTests.OscIpDisplay", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignByName(display, name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            function.TrySendValue("192.168.10.20");
            Assert.Equal("192.168.10.20", ((TextValueEventArgs)display.LastDisplayEventArgs).TxtValue);
            function.TrySendValue("console-a");
            Assert.Equal("console-a", ((TextValueEventArgs)display.LastDisplayEventArgs).TxtValue);

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => function.TrySendValue("not an address!"));
            Assert.Equal("console-a", ((TextValueEventArgs)display.LastDisplayEventArgs).TxtValue);
        }
    }
}
