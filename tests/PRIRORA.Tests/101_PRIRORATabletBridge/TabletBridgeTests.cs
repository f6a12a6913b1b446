using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.TabletBridge;
using Xunit;

namespace PRIRORA.Tests.TabletBridge
{
    /// <summary>
    /// The bridge's hidden function, to which the assigner hands the tablets' connection events.
    /// </summary>
    public class TabletConnectionAssignerFunctionTests
    {
        private sealed class TabletTestAssigner : LocalAssigner
        {
            public TabletTestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TabletTestAssigner(); });

        [Fact]
        public void TabletConnectionEventsReachTheOwnersCallback()
        {
            TabletDataValueEventArgs received = null;
            Assert.NotNull(s_assigner.Value);
            var function = new TabletConnectionAssignerFunction("TabletConnection.101", AssignerRegularity.PerConsole, 0, 0, args => received = args);
            var control = new EventAssignerControl("TabletConnectionControl.101", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, function.Id);

            control.Send(new TabletDataValueEventArgs(new TabletConnectionData { TabletName = "Tablet 7", InstanceId = 7 }));

            Assert.Equal("Tablet 7", Assert.Single(received.Connections).TabletName);
        }
    }

    /// <summary>
    /// A bridge's server socket and the broadcaster's lists, on the loopback or main address.
    /// </summary>
    [Collection("HostNetwork")]
    public class TabletBridgeServerTests
    {
        private sealed class TestBridge : AsyncServerSocket
        {
            public readonly ManualResetEventSlim CleanedUp = new ManualResetEventSlim(false);

            public TestBridge() : base("TestBridge") { }

            public override void GetApplicationVersionNumber(out ushort appVersionMajor, out ushort appVersionMinor)
            {
                appVersionMajor = 1;
                appVersionMinor = 0;
            }

            public override string GetBridgeName() => "TestBridge";
            protected override void ProcessClientCredentials(ProtobufDataTypes dataType, MemoryStream stream) { }
            protected override void ProcessClientCapabilitiesMsg(ProtobufDataTypes dataType, MemoryStream stream) { }
            protected override void OnAuthorised() { }
            public override void InstantiateVMs() { }
            protected override void CleanUp() => CleanedUp.Set();
        }

        private sealed class TestBroadcaster : UdpDiscoveryBroadcaster
        {
            protected override AsyncServerSocket CreateNewAsyncServerInstance() => new TestBridge();
            public override bool AllowingConnections() => true;
        }

        /// <summary>The broadcaster's lists are static: a new broadcaster starts them empty.</summary>
        internal static void NewBroadcaster()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            new TestBroadcaster();
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void ABridgeDropsATabletThatClosesItsConnection()
        {
            NewBroadcaster();
            var bridge = new TestBridge();
            bridge.StartAsyncServerThread();
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!bridge.IsReady() && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }

            using (var tablet = new TcpClient())
            {
                tablet.Connect(bridge.GetTcpAddress(), bridge.GetPort());
            }

            Assert.True(bridge.CleanedUp.Wait(TimeSpan.FromSeconds(10)));
        }
    }

    [Collection("Console")]
    public class TabletBridgeDiagnosticsTests
    {
        [Fact]
        public void TheDiagnosticsPrintWhileNoBridgeIsListening()
        {
            TabletBridgeServerTests.NewBroadcaster();
            var oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                UdpDiscoveryBroadcaster.PrintBridgeDiagnostics();
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            Assert.Contains("There are currently 0 Live Tablet Bridges", output.ToString());
        }
    }
}
