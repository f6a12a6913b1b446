using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerGroupsDebugger
{
    /// <summary>
    /// The group debugger is one per process and builds each tree once, at its first root request,
    /// from the groups there are then: the groups these tests look at are made before the debugger
    /// starts, as the program starts it.
    /// </summary>
    [Collection("Console")]
    public class GroupDebuggerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Desk
        {
            public readonly string Strips = "Dbg.Strips";
            public readonly string Inner = "Dbg.Inner";
            public readonly string Page = "Dbg.Page";
            public readonly string Sub = "Dbg.Sub";
            public readonly string Pages = "Dbg.Pages";
            public readonly EventAssignerControl Fader;
            public readonly BlockingCollection<GroupTreeNodeData> Data = new BlockingCollection<GroupTreeNodeData>();
            public readonly BlockingCollection<string> Status = new BlockingCollection<string>();

            public Desk()
            {
                lock (typeof(Assigner))
                {
                    if (Assigner.TheAssigner == null)
                    {
                        new TestAssigner();
                    }
                }

                Fader = new EventAssignerControl("Dbg.Fader", AssignerRegularity.PerStrip, 1, 0);
                var shown = new ManualResetEventSlim();
                Fader.DisplayChanged += (s, e) => shown.Set();
                var inner = new ControlGroup(Inner, AssignerRegularity.PerStrip, 1, 0);
                var strip1 = new ControlGroup(Strips, AssignerRegularity.PerStrip, 1, 0).AddControlGroup(inner).AddControl(Fader.Id);
                new ControlGroup(Strips, AssignerRegularity.PerStrip, 2, 0);
                var text = new ReadonlyStringAssignerFunction("Dbg.Text", AssignerRegularity.PerConsole, 0, 0, "text").Id;
                var page = new FunctionGroup(Page, AssignerRegularity.PerConsole, 0, 0)
                    .AddFunctionGroup(new FunctionGroup(Sub, AssignerRegularity.PerConsole, 0, 0), "slot")
                    .AddFunction(text);
                new FunctionGroup(Pages, AssignerRegularity.PerStrip, 1, 0);
                new FunctionGroup(Pages, AssignerRegularity.PerStrip, 2, 0);
                Singleton<GroupManager>.Instance.Assign(strip1, page);
                shown.Wait(TimeSpan.FromSeconds(10));

                Singleton<GroupDebugger>.Instance.Initialise();
                Singleton<GroupDebugger>.Instance.NodeDataUpdated += (s, e) => Data.Add(e);
                Singleton<GroupDebugger>.Instance.StatusUpdated += (s, e) => Status.Add(e);
            }

            public T Next<T>() where T : GroupTreeNodeData
            {
                Assert.True(Data.TryTake(out var data, TimeSpan.FromSeconds(20)), "no node data came");
                return Assert.IsType<T>(data);
            }

            public GtRootNodeData Root(RootNodeType type)
            {
                Singleton<GroupDebugger>.Instance.RequestRootNode(type);
                return Next<GtRootNodeData>();
            }

            public List<GroupTreeNodeData> ChildrenOf(RootNodeType type, int guid)
            {
                Singleton<GroupDebugger>.Instance.RequestChildrenOf(type, guid);
                return Next<GtNodeChildData>().Children;
            }

            public GroupTreeNodeData DetailOf(RootNodeType type, int guid)
            {
                Singleton<GroupDebugger>.Instance.RequestDetailedData(type, guid);
                var detail = Next<GtNodeDetailedData>();
                Assert.Equal(type, detail.RootNodeType);
                return detail.DetailedData;
            }
        }

        private static readonly Lazy<Desk> s_desk = new Lazy<Desk>(() => new Desk());

        [Fact]
        public void TheControlTreeSplitsGroupsOfOneNameAndListsEachGroupsContents()
        {
            var desk = s_desk.Value;
            var root = desk.Root(RootNodeType.Control);

            var top = desk.ChildrenOf(RootNodeType.Control, root.Guid);
            Assert.DoesNotContain(top.OfType<GtContGroupSimpleNodeData>(), node => node.ControlGroupId.Name == desk.Inner);
            var strips = top.OfType<GtContGroupsSimpleNodeData>().Single(node => node.Name == desk.Strips);
            Assert.Equal(new[] { 1, 2 }, strips.Regulars.OrderBy(r => r));

            var byRegular = desk.ChildrenOf(RootNodeType.Control, strips.Guid).Cast<GtContGroupSimpleNodeData>().ToList();
            Assert.Equal(new[] { 1, 2 }, byRegular.Select(node => node.ControlGroupId.Regular));

            var contents = desk.ChildrenOf(RootNodeType.Control, byRegular[0].Guid);
            Assert.Equal(desk.Inner, Assert.IsType<GtContGroupSimpleNodeData>(contents[0]).ControlGroupId.Name);
            Assert.Equal(desk.Fader.Id.Name, Assert.IsType<GtContSimpleNodeData>(contents[1]).Name);
        }

        [Fact]
        public void TheFunctionTreeShowsAGroupsSwapPointsAndAFunctionsAssignment()
        {
            var desk = s_desk.Value;
            var root = desk.Root(RootNodeType.Function);
            var page = desk.ChildrenOf(RootNodeType.Function, root.Guid).OfType<GtFuncGroupSimpleNodeData>()
                .Single(node => node.FunctionGroupId.Name == desk.Page);

            var pageDetail = Assert.IsType<GtFuncGroupDetailedNodeData>(desk.DetailOf(RootNodeType.Function, page.Guid));
            Assert.Equal(0, pageDetail.SwapPoints["slot"]);
            Assert.Equal(new[] { desk.Strips }, pageDetail.ControlGroups.Select(id => id.Name));

            var contents = desk.ChildrenOf(RootNodeType.Function, page.Guid);
            var sub = Assert.IsType<GtFuncGroupSimpleNodeData>(contents[0]);
            Assert.Equal(desk.Sub, sub.FunctionGroupId.Name);
            Assert.Equal("slot", Assert.IsType<GtFuncGroupDetailedNodeData>(desk.DetailOf(RootNodeType.Function, sub.Guid)).SwapPointKey);
            var text = Assert.IsType<GtFuncSimpleNodeData>(contents[1]);
            var textDetail = Assert.IsType<GtFuncDetailedNodeData>(desk.DetailOf(RootNodeType.Function, text.Guid));
            Assert.Contains(desk.Fader.Id.Name, textDetail.AssignedControls);
            Assert.Equal("text", textDetail.LastDisplayedValue);
        }

        [Fact]
        public void AFunctionGroupsNodeKeepsTheChildrenItHasSent()
        {
            var desk = s_desk.Value;
            var root = desk.Root(RootNodeType.Function);
            var pages = desk.ChildrenOf(RootNodeType.Function, root.Guid).OfType<GtFuncGroupsSimpleNodeData>()
                .Single(node => node.Name == desk.Pages);

            var first = desk.ChildrenOf(RootNodeType.Function, pages.Guid);
            var again = desk.ChildrenOf(RootNodeType.Function, pages.Guid);

            Assert.Equal(first.Select(node => node.Guid), again.Select(node => node.Guid));
            var detail = Assert.IsType<GtFuncGroupDetailedNodeData>(desk.DetailOf(RootNodeType.Function, first[0].Guid));
            Assert.Equal(new FunctionGroupId(desk.Pages, AssignerRegularity.PerStrip, 1, 0), detail.FunctionGroupId);
        }

        [Fact]
        public void AnUnknownNodeSendsNothingAndTheDebuggerGoesBackToIdle()
        {
            var desk = s_desk.Value;
            desk.Root(RootNodeType.Control);
            while (desk.Status.TryTake(out _)) { }

            Singleton<GroupDebugger>.Instance.RequestChildrenOf(RootNodeType.Control, -1);
            Singleton<GroupDebugger>.Instance.RequestDetailedData(RootNodeType.Function, -1);
            var root = desk.Root(RootNodeType.Function);

            Assert.Equal(new[] { "Finding children...", "Idle", "Finding detailed data...", "Idle" }, desk.Status.Take(4));
            Assert.Equal(RootNodeType.Function, root.RootNodeType);
        }

        [Fact]
        public void TheDebuggingCommandsPrintTheRootNodeOnlyWhileOutputIsEnabled()
        {
            var desk = s_desk.Value;
            lock (InterpTests.ConsoleLock)
            {
                var oldIn = Console.In;
                var oldOut = Console.Out;
                var output = new StringWriter();
                try
                {
                    Console.SetOut(output);
                    Console.SetIn(new StringReader("ASSigner.GROUP.Debugging.GetRootCGNode\n"));
                    Singleton<Interp>.Instance.CmdInterpLoop();
                    desk.Next<GtRootNodeData>();
                    Console.SetIn(new StringReader("ASSigner.GROUP.Debugging.EnableTerminalOutput true\nASSigner.GROUP.Debugging.GetRootFGNode\n"));
                    Singleton<Interp>.Instance.CmdInterpLoop();
                    desk.Next<GtRootNodeData>();
                    Console.SetIn(new StringReader("ASSigner.GROUP.Debugging.EnableTerminalOutput false\n"));
                    Singleton<Interp>.Instance.CmdInterpLoop();
                }
                finally
                {
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }

                Assert.Contains("RootNodeType=Function", output.ToString());
                Assert.DoesNotContain("RootNodeType=Control", output.ToString());
            }
        }

        [CallbackBehavior(UseSynchronizationContext = false)]
        public sealed class Client : IGroupDebugCallbackService
        {
            public int GetVersion() => 1;

            public void HandleNodeData(GroupTreeNodeData nodeData)
            {
            }

            public void HandleStatusData(string statusData)
            {
            }
        }

        [Fact]
        public void TheDebugServiceIsOpenedAndPassesAClientsRequestsToTheDebugger()
        {
            var desk = s_desk.Value;
            var opened = NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Single(service => service.ServiceTypeName == typeof(IGroupDebugService).ToString());
            Assert.True(opened.ServiceAvailable);
            Assert.StartsWith("net.pipe://localhost/", opened.BaseAddresses.Single());
            // Mono's WCF has no duplex channels over named pipes, and its two-way callbacks (the
            // service asks each subscriber its version) time out: the same session service is
            // hosted on TCP, and its client asks without subscribing.
            var tcp = new PerSessionManagedService(typeof(GroupDebugger).Assembly.GetType("PRIRORA.AssignerGroups.GroupDebugService"),
                typeof(IGroupDebugService), new[] { Uri.UriSchemeNetTcp });
            tcp.OpenService();
            var factory = new DuplexChannelFactory<IGroupDebugService>(new InstanceContext(new Client()), DefaultBindings.MakeLargeMessageTcpBinding(),
                new EndpointAddress(tcp.BaseAddresses.Single()));
            try
            {
                var service = factory.CreateChannel();

                Assert.Equal(1, service.GetVersion());
                service.RequestRootNode(RootNodeType.Function);
                Assert.Equal(RootNodeType.Function, desk.Next<GtRootNodeData>().RootNodeType);
            }
            finally
            {
                factory.Abort();
                tcp.CloseService();
            }
        }
    }
}
