using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The front panel's connectivity switches (Connectivity Main/Remote): a switch's presses reach its action once it
    /// takes input; other values are dropped.
    /// </summary>
    public class ConnectivitySwitchTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void APressReachesTheSwitchActionAndOtherValuesDoNot()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var received = new List<SwitchEventType>();
            var function = new ConnectivitySwitchAssignerFunction("ConnectivitySwitchTest", AssignerRegularity.PerConsole, 0, 0, e => received.Add(e.SwitchValue));
            var control = new EventAssignerControl("ConnectivitySwitchTestControl", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(control, function.Id);
            function.SetInputValidity(InputValidity.InputValid, true);

            control.Send(SwitchValueEventArgs.Press);
            control.Send(new TextValueEventArgs("Connected"));

            Assert.Equal(SwitchEventType.Press, Assert.Single(received));
        }
    }
}
