using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.ViewModel.StatusMessage;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's strip and status view models: the routes list's
    /// point selections built under the names the front panel's groups list, the strip's select in
    /// quick link mode, the connectivity status folding the connections and the combined status,
    /// and a status message's display type. (The strip's routes list and the stem details hold real
    /// values, which need WPF at run time, and are not run.)
    /// </summary>
    public class StripAndStatusTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Keeps what its controls send.</summary>
        private sealed class InputFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public InputFunction(string name)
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

        public StripAndStatusTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253s." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void AStripsRoutePointSelectionsAreBuiltUnderTheNamesTheFrontPanelsRoutesGroupLists()
        {
            var selections = new InputOutputRoutePointSelectionsViewModel();
            var prefix = Unique("Strip");

            selections.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 3, NamePrefix = prefix });

            Assert.Equal(prefix + "InputASelected", selections.InputASelected.ControlId.Name);
            Assert.Equal(prefix + "InputBSelected", selections.InputBSelected.ControlId.Name);
            Assert.Equal(prefix + "OutputSelected", selections.OutputSelected.ControlId.Name);
            Assert.Equal(3, selections.OutputSelected.ControlId.Regular);
        }

        [Fact]
        public void AStripsSelectOnlyTurnsOnInQuickLinkModeAndTogglesOtherwise()
        {
            var combiner = new StripSwitchCombinerViewModel();
            combiner.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Combiner") });
            var select = new InputFunction(Unique("Select"));
            s_assigner.Value.AssignById(combiner.SelectSwitch.ControlId, select.Id);

            combiner.PerformSelect();
            combiner.LinkMode.EventAssignerControl.Display(EnumValueEventArgs<PathLinkMode>.GetEnumValueEventArgs(PathLinkMode.QuickLink));
            combiner.PerformSelect();

            Assert.Equal(2, select.Inputs.Count);
            Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.On }, select.Inputs.Cast<SwitchValueEventArgs>().Select(e => e.SwitchValue).ToArray());
        }

        [Fact]
        public void TheConnectivityStatusIsConnectedWhileAnyConnectionIsAndResetsOnPrepare()
        {
            var status = new ConnectivityStatusViewModel();
            status.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Connectivity") }, "ConnectivityStatus");
            var combined = new CombinedConnectionStatusViewModel(status.CurrentConnectionStatus, new ClientConnectionStatusViewModel());

            status.EventAssignerControl.Display(new ConnectionDataValueEventArgs(new EndpointConnectionData[]
            {
                new ConnectivityClientConnectionData { ClientStatus = ClientConnectionStatus.AwaitingAuthorisation },
                null
            }));
            var awaiting = (status.CurrentConnectionStatus.Value, combined.CurrentConnectionStatus.Value);

            status.EventAssignerControl.Display(new ConnectionDataValueEventArgs(new EndpointConnectionData[]
            {
                new ConnectivityClientConnectionData { ClientStatus = ClientConnectionStatus.AwaitingAuthorisation },
                new ConnectivityClientConnectionData { ClientStatus = ClientConnectionStatus.ConnectedOk }
            }));
            var connected = (status.CurrentConnectionStatus.Value, combined.CurrentConnectionStatus.Value);

            status.EventAssignerControl.Prepare(new PrepareEventArgs { OutputValid = OutputValidity.OutputValid });

            Assert.Equal((ClientConnectionStatus.AwaitingAuthorisation, ClientConnectionStatus.AwaitingAuthorisation), awaiting);
            Assert.Equal((ClientConnectionStatus.ConnectedOk, ClientConnectionStatus.ConnectedOk), connected);
            Assert.Equal(ClientConnectionStatus.Disconnected, status.CurrentConnectionStatus.Value);
            Assert.Equal(ClientConnectionStatus.Disconnected, combined.CurrentConnectionStatus.Value);
        }

        [Fact]
        public void TheConnectionsListShowsClientsAndServersAndSendsTheChosenRowToDisconnect()
        {
            var list = new ConnectivityListViewDisplayViewModel();
            list.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Connections") }, "ConnectionsList");
            var function = new InputFunction(Unique("ConnectionsFunction"));
            s_assigner.Value.AssignById(list.ControlId, function.Id);

            list.EventAssignerControl.Display(new ConnectionDataValueEventArgs(new EndpointConnectionData[]
            {
                new ClientConnectionData { EndpointUserName = "Tablet" },
                new EndpointConnectionData { EndpointUserName = "Other" },
                new ServerConnectionData { EndpointUserName = "Engine", ServerModel = Model.Unknown }
            }));
            list.SelectionChangedThing.Execute(1);

            Assert.Equal(new[] { "Tablet", Model.Unknown + " Engine" }, list.ListViewDisplayList.Select(row => row.Name).ToArray());
            Assert.Equal(1, ((IntValueEventArgs)function.Inputs.Single()).IntValue);
        }

        [Fact]
        public void AStatusMessageShowsAsPersistentBeforeItsKindAndOtherKindsAsDefault()
        {
            var persistentError = new StatusMessageItemViewModel(DateTime.Now, "lost", typeof(ErrorMsgEventArgs), PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent, Guid.NewGuid());
            var error = new StatusMessageItemViewModel(DateTime.Now, "bad", typeof(ErrorMsgEventArgs), PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short, Guid.NewGuid());
            var info = new StatusMessageItemViewModel(DateTime.Now, "fyi", typeof(MsgEventArgs), PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short, Guid.NewGuid());

            Assert.Equal(MsgDisplayType.Persistent, persistentError.GetMessageDisplayType());
            Assert.Equal(MsgDisplayType.Error, error.GetMessageDisplayType());
            Assert.Equal(MsgDisplayType.Default, info.GetMessageDisplayType());
        }
    }
}
