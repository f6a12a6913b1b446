using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform.Cryptography;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.Tests.DanteDotNet;
using Xunit;

namespace PRIRORA.Tests.TempestDante
{
    /// <summary>
    /// A Dante environment with browsing initialised hands each node the browser finds and loses
    /// to its derived class, and stops doing so once browsing is deinitialised.
    /// </summary>
    [Collection("Console")]
    public class TempestDanteEnvironmentTests
    {
        private sealed class RecordingEnvironment : TempestDanteEnvironment
        {
            public readonly ConcurrentQueue<string> Added = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<string> Removed = new ConcurrentQueue<string>();
            public int ConMonClientChanges;

            public override NodeFilterSpecification NodeFilters => new NodeFilterSpecification();

            protected override IHandlesNetworkActivity NetworkActivityHandler => null;

            protected override void ProcessNodeAdded(global::SolteRen.Browsing.NetworkNode node)
            {
                Added.Enqueue(node.Name);
            }

            protected override void ProcessNodeRemoved(global::SolteRen.Browsing.NetworkNode node)
            {
                Removed.Enqueue(node.Name);
            }

            protected override void HandleConMonClientChanged()
            {
                ConMonClientChanges++;
            }
        }

        private sealed class RecordingHandler : IHandlesNetworkActivity
        {
            public readonly ConcurrentQueue<string> Detected = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<string> Removed = new ConcurrentQueue<string>();

            public void ProcessNodeDetected(global::SolteRen.Browsing.NetworkNode node) { Detected.Enqueue(node.Name); }

            public void ProcessNodeModified(global::SolteRen.Browsing.NetworkNode node) { }

            public void ProcessNodeRemoved(global::SolteRen.Browsing.NetworkNode node) { Removed.Enqueue(node.Name); }

            public void ProcessDeviceNetworkStatusChanged(global::SolteRen.Browsing.Device device, PRIRORA.DanteDotNet.Browsing.DeviceNetworkStatus deviceNetworkStatus) { }
        }

        // An environment as 230's: node filters and a network activity handler, no node handlers of its own.
        private sealed class FilteringEnvironment : TempestDanteEnvironment
        {
            public readonly RecordingHandler Handler = new RecordingHandler();

            public override NodeFilterSpecification NodeFilters =>
                new NodeFilterSpecification(new NodeFilter(node => node.Name.StartsWith("Tdn-Hnd")));

            protected override IHandlesNetworkActivity NetworkActivityHandler => Handler;
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        // The environment's start-up steps are internal: the bootstrap component calls them.
        private static void Call(TempestDanteEnvironment environment, string step)
        {
            typeof(TempestDanteEnvironment).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(environment, null);
        }

        private static RecordingEnvironment bootstrappedEnvironment;

        /// <summary>
        /// The server's bootstrap composition makes the TempestDante bootstrap component with the
        /// exported environment, once a process (it starts the Dante domains' functions); browsing,
        /// which it starts, is stopped again for the other tests.
        /// </summary>
        private static RecordingEnvironment Bootstrap()
        {
            lock (typeof(TempestDanteEnvironmentTests))
            {
                if (bootstrappedEnvironment != null)
                    return bootstrappedEnvironment;
                DanteTestBed.Start();
                // The program sets its platform, cryptography, assigner and service management first.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                lock (typeof(Cryptography))
                {
                    try { _ = Cryptography.CryptographyProvider; }
                    catch (PriroraAssert.PriroraAssertionFailureException) { Cryptography.SetCryptographyProvider(new PcCryptography()); }
                }
                lock (typeof(Assigner))
                    if (Assigner.TheAssigner == null)
                        new TestAssigner();
                var environment = new RecordingEnvironment();
                IServiceManagement previous = ServiceManager.ServiceManagement;
                ServiceManager.SetServiceManagementProvider(new WindowsServiceManager(new TraceSource("Tdn-Bootstrap")));
                try
                {
                    var bootstrapType = typeof(TempestDanteEnvironment).Assembly.GetType("PRIRORA.TempestDante.TempestDanteBootstrap");
                    var container = new CompositionContainer(new TypeCatalog(bootstrapType));
                    container.ComposeExportedValue<TempestDanteEnvironment>(environment);
                    Assert.Single(container.GetExportedValues<IServerBootstrapComponent>());
                }
                finally
                {
                    ServiceManager.SetServiceManagementProvider(previous);
                    Call(environment, "StopBrowsing");
                }
                return bootstrappedEnvironment = environment;
            }
        }

        [Fact]
        public void TheBootstrapComponentStartsTheEnvironmentsConMonClientAndBrowsing()
        {
            var environment = Bootstrap();
            Assert.Equal(1, environment.ConMonClientChanges);
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Tdn-Boot-1");
                    DanteTestBed.WaitFor(() => environment.Added.Contains("Tdn-Boot-1"), "Tdn-Boot-1 added");
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Tdn-Boot-1");
                }
            }
        }

        [Fact]
        public void BrowsedNodesReachTheEnvironmentOnlyWhileBrowsingIsInitialised()
        {
            DanteTestBed.Start();
            var environment = new RecordingEnvironment();
            Call(environment, "InitialiseBrowsing");
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Tdn-Env-1");
                    DanteTestBed.WaitFor(() => environment.Added.Contains("Tdn-Env-1"), "Tdn-Env-1 added");
                    DanteNetwork.RemoveDevice("Tdn-Env-1");
                    DanteTestBed.WaitFor(() => environment.Removed.Contains("Tdn-Env-1"), "Tdn-Env-1 removed");

                    Call(environment, "DeinitialiseBrowsing");
                    DanteNetwork.AddDevice("Tdn-Env-2");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdn-Env-2") != null, "Tdn-Env-2 browsed");
                    Assert.DoesNotContain("Tdn-Env-2", environment.Added);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Tdn-Env-1");
                    DanteNetwork.RemoveDevice("Tdn-Env-2");
                }
            }
        }

        [Fact]
        public void BrowsedNodesMatchingTheNodeFiltersReachTheNetworkActivityHandler()
        {
            DanteTestBed.Start();
            var environment = new FilteringEnvironment();
            Call(environment, "InitialiseBrowsing");
            try
            {
                using (DanteTestBed.Browse())
                {
                    try
                    {
                        DanteNetwork.AddDevice("Tdn-Other-1");
                        DanteNetwork.AddDevice("Tdn-Hnd-1");
                        DanteTestBed.WaitFor(() => environment.Handler.Detected.Contains("Tdn-Hnd-1"), "Tdn-Hnd-1 detected");
                        DanteNetwork.RemoveDevice("Tdn-Hnd-1");
                        DanteTestBed.WaitFor(() => environment.Handler.Removed.Contains("Tdn-Hnd-1"), "Tdn-Hnd-1 removed");
                        Assert.NotNull(PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdn-Other-1"));
                        Assert.DoesNotContain("Tdn-Other-1", environment.Handler.Detected);
                    }
                    finally
                    {
                        DanteNetwork.RemoveDevice("Tdn-Hnd-1");
                        DanteNetwork.RemoveDevice("Tdn-Other-1");
                    }
                }
            }
            finally
            {
                Call(environment, "DeinitialiseBrowsing");
            }
        }

        [Fact]
        public void TheStartedDanteDomainsTakeTheDdmAddressFromTheConsole()
        {
            // The bootstrap component's start initialises the Dante domains (the environment's stub).
            Bootstrap();

            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("DanteDomains.SetDdmNameOrIpAddress ddm-228\nDanteDomains.PrintDdmNameOrIpAddress\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            Assert.Contains("DDM Name or IP Address: ddm-228", output.ToString());
        }
    }
}
