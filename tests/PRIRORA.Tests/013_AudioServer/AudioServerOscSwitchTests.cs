using System;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The OSC switch function (013's OscSwitchGenericAssignerFunction): a toggle switch parameter
    /// turns presses into on and releases into off.
    /// </summary>
    public class AudioServerOscSwitchTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static int s_next;

        private sealed class OscSwitch : BoolGenericFunction
        {
            public readonly OscSwitchGenericAssignerFunction Function;

            public OscSwitch(string name) : base(BoolValueEventArgs.False)
            {
                SetFunctions(Function = new OscSwitchGenericAssignerFunction(new FunctionId(name, AssignerRegularity.PerConsole, 0, 0), new[] { "Osc" }, this),
                             new NoGenericStorage(this),
                             new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() { }
        }

        [Fact]
        public void AToggleSwitchParameterTurnsPressesOnAndReleasesOff()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            var function = new OscSwitch("AudioServerTests.OscSwitch." + Interlocked.Increment(ref s_next)).Function;
            function.ParameterType = ParameterType.ToggleSwitch;

            Assert.Same(BoolValueEventArgs.True, function.AssignerAction(BoolValueEventArgs.False, BoolValueEventArgs.False, SwitchValueEventArgs.Press, out bool ignored));
            Assert.False(ignored);
            Assert.Same(BoolValueEventArgs.False, function.AssignerAction(BoolValueEventArgs.True, BoolValueEventArgs.True, SwitchValueEventArgs.Release, out ignored));
            Assert.False(ignored);

            // Input that is no switch event is not acted on.
            function.AssignerAction(BoolValueEventArgs.False, BoolValueEventArgs.False, BoolValueEventArgs.True, out ignored);
            Assert.True(ignored);
        }
    }
}
