using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.ViewModel.SoftKeys;
using Xunit;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's soft-key menu tree (its nodes and their path-select updates) and the connectivity
    /// screen's controllers list and hidden connection input, through the local assigner.
    /// </summary>
    public class SoftKeysAndConnectivityTests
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

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public SoftKeysAndConnectivityTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253sk." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static InputFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Connectivity") }, controlName);
            var function = new InputFunction(Unique("ConnectivityFunction"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static SoftKeyFunctionMenuNode Node(string name, AssignerRegularity regularity, int regular)
        {
            return new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(name, name, regularity, regular, 0, AssignerFunctionLocation.FrontPanel, false));
        }

        [Fact]
        public void APathSelectUpdatePrefixesThePathNameOnEveryNodeOfThatPathAndTellsTheMenuItHasChildren()
        {
            var root = Node("Paths", AssignerRegularity.PerChan, 0);
            var path3 = Node("EQ", AssignerRegularity.PerChan, 3);
            var path3Gain = Node("Gain", AssignerRegularity.PerChan, 3);
            var path4 = Node("EQ", AssignerRegularity.PerChan, 4);
            var changed = new List<string>();
            root.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            root.AddChild(path3);
            path3.AddChild(path3Gain);
            root.AddChild(path4);

            root.UpdatePathSelectContextDisplay(3, "Vox");

            Assert.True(root.HasSubMenu);
            Assert.False(path4.HasSubMenu);
            Assert.Contains("HasSubMenu", changed);
            Assert.Equal("Vox: EQ", path3.Item.ContextDisplay);
            Assert.Equal("Vox: Gain", path3Gain.Item.ContextDisplay);
            Assert.Equal(string.Empty, path4.Item.ContextDisplay);
            Assert.Equal(string.Empty, root.Item.ContextDisplay);
        }

        [Fact]
        public void AnInputSelectUpdateRenamesOnlyTheMenuThatDirectlyHoldsTheMatchingInput()
        {
            var root = Node("Inputs", AssignerRegularity.PerConsole, 0);
            var perPath = Node("Path 2", AssignerRegularity.PerConsole, 0);
            var input = Node("Mic", AssignerRegularity.PerChan, 2);
            var other = Node("Line", AssignerRegularity.PerAux, 2);
            root.AddChild(perPath);
            perPath.AddChild(input);
            perPath.AddChild(other);

            var rootMatched = root.UpdateInputSelectDisplayName(AssignerRegularity.PerChan, 2, "Kick");

            Assert.False(rootMatched);
            Assert.Equal("Kick", perPath.Item.DisplayName);
            Assert.Equal("Inputs", root.Item.DisplayName);
            Assert.Equal("Mic", input.Item.DisplayName);
        }

        [Fact]
        public void TheControllersListShowsOnlyClientConnectionsWithTheirStatusDescription()
        {
            var list = new ControllersListViewDisplayViewModel();
            Build(list, "ControllersList");
            var changed = new List<string>();
            list.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            var client = new ClientConnectionData { EndpointMachineName = "Surface1", EndPointIpAddress = "host-a", ClientStatus = ClientConnectionStatus.AwaitingAuthorisation };
            var server = new EndpointConnectionData { EndpointMachineName = "Engine" };

            list.EventAssignerControl.Display(new ConnectionDataValueEventArgs(new EndpointConnectionData[] { server, client }));

            var row = list.ControllersDisplayList.Single();
            Assert.Equal("Surface1", row.Name);
            Assert.Equal("host-a", row.Endpoint);
            Assert.Equal("Awaiting authorisation", row.Mode);
            Assert.Equal(string.Empty, row.Port);
            Assert.Same(client, row.ConnInfo);
            Assert.Equal(new[] { "ControllersDisplayList" }, changed.ToArray());
        }

        [Fact]
        public void TheHiddenConnectionInputSendsOnlyOnceItsControlIsBuilt()
        {
            var input = new InvisibleConnectivityInputViewModel();
            var first = new ConnectionDataValueEventArgs(new ClientConnectionData { EndpointMachineName = "Before" });
            input.InputCommand.Execute(first);
            var function = Build(input, "ConnectionInput");
            var second = new ConnectionDataValueEventArgs(new ClientConnectionData { EndpointMachineName = "Tablet" });

            input.InputCommand.Execute(second);

            var sent = (ConnectionDataValueEventArgs)function.Inputs.Single();
            Assert.Equal("Tablet", sent.Connections.Single().EndpointMachineName);
            Assert.Same(second, input.InputValue);
        }

        [Fact]
        public void AnInputClearedToNullSendsNothing()
        {
            var input = new PRIRORA.ViewModel.InputViewModel();
            var function = Build(input, "Input");

            input.OutputValue = null;
            input.OutputValue = 3;

            Assert.Equal(3, ((IntValueEventArgs)function.Inputs.Single()).IntValue);
        }
    }
}
