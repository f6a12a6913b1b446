using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DspIO;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.Tests.BulkIO;
using PRIRORA.UtilsLib;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    /// <summary>
    /// The LDE configuration change handler, composed from the part's catalog (its init component) on
    /// 037's MADI driver and 238's streaming node builder: the dual-domain routes across the LDE are
    /// cached before a VTL count change and remade after it, when the change has dropped them.
    /// </summary>
    [Collection("Routing engine")]
    public class LdeRoutesRemakingTests
    {
        /// <summary>
        /// The routes reporter made once the LDE is already registered under its name reports across that
        /// LDE's host, without waiting for another domain or name event.
        /// </summary>
        [Fact]
        public void TheRoutesReporterFindsAnLdeRegisteredBeforeIt()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            var lde = new Host(new HostID(0x186B), LiveDanteExpansionDeviceNameProvider.DeviceName);
            NetManager.Instance.Domains.Register(lde);
            try
            {
                var container = new CompositionContainer(new TypeCatalog(typeof(LdeDeviceDualDomainRoutesReporter)));
                Assert.Equal(lde.Address.HostID, container.GetExportedValue<LdeDeviceDualDomainRoutesReporter>().DeviceHostId);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(lde.Address);
            }
        }

        [Fact]
        public void AVtlCountChangeRemakesTheDualDomainRoutesAcrossTheLde()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = LiveDanteExpansionDualDomainTests.MadiResources.Value;
            var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
            var part = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                d => d.ExportDefinitions.All(e => e.ContractName != initComponent) || ReflectionModelServices.GetPartType(d).Value.Name == "ToolboxLayoutDriveConverter");
            var container = new CompositionContainer(new AggregateCatalog(part, new TypeCatalog(
                typeof(DanteExpansionMadiDriver), typeof(StreamingNodeBuilder), typeof(StreamingNodeBuilder).Assembly.GetType("PRIRORA.TempestDante.IODevice.Routing.StaticAudioStreamsProvider", true),
                typeof(LiveDanteExpansionDualDomainTests.TieLineCount), typeof(LiveDanteExpansionDualDomainTests.LocalHostEnvironment))), BulkIOFixture.Container);
            container.ComposeExportedValue(Nodes);
            container.ComposeExportedValue(Router.RoutingServer);
            Assert.Single(container.GetExportedValues<ILiveDanteExpansionInitComponent>());
            var reporter = container.GetExportedValue<LdeDeviceDualDomainRoutesReporter>();
            var environment = new TestEnvironment();
            environment.Services.Register(NetManager.Instance);
            environment.Services.Register((DspIoRegistry)Activator.CreateInstance(typeof(DspIoRegistry), true));
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            container.GetExportedValue<DanteExpansionMadiDriver>().PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().Single()
                .IntegrateIntoEnvironment(environment, LocalSubHost(here, 0x7B, "LDE MADI"));

            // The LDE (registered under its name) passes the console's audio through to a box beyond it.
            var lde = new Host(new HostID(0x1869), LiveDanteExpansionDeviceNameProvider.DeviceName);
            var box = new Host(new HostID(0x186A), "LdeFarBox");
            var boxOut = new Component(new Io(new Slot(new SubHost(box, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(box);
            NetManager.Instance.Domains.Register(lde);
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(NetManager.Instance.LocalId, 11), new Terminal(lde.Address.HostID, 1), SignalFlows.Transmit)));
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(lde.Address.HostID, 2), new Terminal(box.Address.HostID, 1), SignalFlows.Transmit)));
            Router.RouteStreamer.RegisterStreamingNode(StaticNodes.BuildNode(lde, new ThroughStream(lde.Address.HostID, Signals.Audio,
                new TerminalSpecifier(new Terminal(lde.Address.HostID, 1), 1, Link, lde.Address), new TerminalSpecifier(new Terminal(lde.Address.HostID, 2), 1, Link, lde.Address))));
            Router.RouteStreamer.RegisterStreamingNode(Nodes.BuildNode(box));

            // The change drops the routes across the LDE, as the rebuild of its streaming node does.
            var provider = container.GetExports(typeof(LdeProtocols).Assembly.GetType("LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter", true), null, null).Single().Value;
            var dropped = 0;
            EventHandler drop = (sender, e) => dropped += Router.RoutingServer.DropRoutes(reporter.Routes.ToArray(), "test").Count;
            var changed = provider.GetType().GetEvent("ConfigurationChanged");
            try
            {
                Assert.Equal(lde.Address.HostID, reporter.DeviceHostId);
                Assert.Equal(new[] { PRIRORA.RoutingEngine.Result.Ok }, Make(HereIn1, boxOut));
                Assert.Contains(Find(HereIn1, boxOut), reporter.Routes);
                changed.AddEventHandler(provider, drop);

                LiveDanteExpansionDualDomainTests.TieLineCount.Set(16);

                Assert.Equal(1, dropped);
                Assert.Contains(Find(HereIn1, boxOut), reporter.Routes);
            }
            finally
            {
                changed.RemoveEventHandler(provider, drop);
                Router.RoutingServer.DropRoutes(reporter.Routes.ToArray(), "test");
                LiveDanteExpansionDualDomainTests.TieLineCount.Set(0);
                Router.RouteStreamer.DeregisterStreamingNode(lde.Address.HostID);
                Router.RouteStreamer.DeregisterStreamingNode(box.Address.HostID);
                NetManager.Instance.Domains.Deregister(lde.Address, box.Address);
            }
        }
    }
}
