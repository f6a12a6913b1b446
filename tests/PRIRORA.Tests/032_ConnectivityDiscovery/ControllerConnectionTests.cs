using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The controller connection function hands the connection data a control sends to its action, once it takes input;
    /// other values are dropped.
    /// </summary>
    public class ControllerConnectionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ConnectionDataReachesTheActionAndOtherValuesDoNot()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var received = new List<ConnectionDataValueEventArgs>();
            var function = new ControllerConnectionAssignerFunction("ControllerConnectionTest", AssignerRegularity.PerConsole, 0, 0, received.Add);
            var control = new EventAssignerControl("ControllerConnectionTestControl", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(control, function.Id);
            function.SetInputValidity(InputValidity.InputValid, true);

            var connection = new ServerConnectionData { EndPointIpAddress = "10.78.0.1" };
            control.Send(new ConnectionDataValueEventArgs(connection));
            control.Send(new TextValueEventArgs("10.78.0.2"));

            Assert.Equal("10.78.0.1", Assert.Single(Assert.Single(received).Connections).EndPointIpAddress);
        }
    }
}
