using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The audio server's remote client list and connect commands (the connectivity the server's
    /// assigner makes), read and driven through controls assigned to its functions by name.
    /// </summary>
    [Collection("Console")]
    public class ServerToClientConnectivityTests
    {
        static ServerToClientConnectivityTests()
        {
            // The auto-accept option is kept in the console settings, whose folder follows the platform.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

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
        public void AnAcceptedClientIsListedInItsSlotAndAConnectCommandTakesOnlyAFreeSlot()
        {
            var assigner = TheAssigner();
            var database = AuthenticationDatabase.Instance;
            // Clients other tests left in the shared database give up their slots.
            foreach (var other in database.GetAuthenticatingClients())
                database.ReleaseConnectionIndex(other.IpAddress, other.NetworkComponentType);

            var connectivity = new ServerToClientConnectivity();
            var list = new CachedEventAssignerControl("ConnectivityTests.ClientList", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignByName(list, ServerToClientConnectivity.ServerChangedFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            var command = new CachedEventAssignerControl("ConnectivityTests.Command", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignByName(command, ServerToClientConnectivity.ServerSetFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            database.AllowConnection("10.77.0.1", NetworkComponentType.LiveFrontPanel, 2);
            connectivity.UpdateClientList();

            var client = ((RemoteMachineListValueEventArgs)list.LastDisplayEventArgs).MachineDataList.Single(c => c.IpAddress == "10.77.0.1");
            Assert.Equal("Connected (slot 2)", client.StatusInfo);
            var disconnect = (RemoteClientCommandData)client.Commands.Single();
            Assert.Equal(ClientConnectionCommand.Disconnect, disconnect.ConnectionCommand);
            Assert.Equal(2, disconnect.SlotAssignmentIndex);

            // Slot 2 is held by the first client, so the second is refused it and let into slot 1.
            command.Send(new RemoteMachineCommandValueEventArgs(new RemoteClientCommandData("10.77.0.2", "LiveFrontPanel", ClientConnectionCommand.Accept, "Connect to slot 2") { SlotAssignmentIndex = 2 }));
            Assert.Null(database.GetConnectionIndex("10.77.0.2", NetworkComponentType.LiveFrontPanel));
            command.Send(new RemoteMachineCommandValueEventArgs(new RemoteClientCommandData("10.77.0.2", "LiveFrontPanel", ClientConnectionCommand.Accept, "Connect to slot 1") { SlotAssignmentIndex = 1 }));
            Assert.Equal(1, database.GetConnectionIndex("10.77.0.2", NetworkComponentType.LiveFrontPanel));
        }
    }
}
