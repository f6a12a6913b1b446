using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// The recorder routing service (RecorderRoutingService, exported for the network client services): a selected
    /// recorder takes the channel blocks it is given and has its rehearse routes made and cleared; its routability
    /// monitor lists the routes to and from that recorder's I/O and slots, and its route names monitor names the far
    /// end of each route of the recorder's slots.
    /// </summary>
    [Collection("Routing engine")]
    public class RecorderRoutingServiceTests
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic;

        private sealed class RecorderIO : IProvidesRecorderIO
        {
            public SubHost AudioSubHost { get; set; }
            public IEnumerable<Domain> Inputs { get; set; }
            public IEnumerable<Domain> Outputs { get; set; }
            public Domain GetInput(ushort i) => Inputs.ElementAtOrDefault(i);
            public Domain GetOutput(ushort i) => Outputs.ElementAtOrDefault(i);
            public void Dispose() { }
        }

        /// <summary>
        /// The channel block manager registers itself with the project client when first made; it is made once, on a
        /// client of its own, and the project's client is put back.
        /// </summary>
        private static readonly Lazy<RecorderRoutingManager> Manager = new Lazy<RecorderRoutingManager>(() =>
        {
            var clientProperty = typeof(Project).GetProperty("Client");
            var before = clientProperty.GetValue(Singleton<Project>.Instance);
            try
            {
                var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { "Recorder Routing" });
                clientProperty.SetValue(Singleton<Project>.Instance, client);
                return Singleton<RecorderRoutingManager>.Instance;
            }
            finally
            {
                clientProperty.SetValue(Singleton<Project>.Instance, before);
            }
        });

        private static void WithSelectedRecorder(Action<IRecorderRoutingService, Component, Component, Component, Component> test)
        {
            RehearsalDomainsTests.Started.Value.ToString();
            Manager.Value.ToString();
            var subHost = new SubHost(RoutingFixture.Desk, 0x176, "Recording");
            var slot = new Slot(subHost, 1, "1");
            var sources = new Io(slot, 1, IoStyle.Source, "Sources", Signals.Audio, 1);
            var dests = new Io(slot, 2, IoStyle.Destination, "Dests", Signals.Audio, 1);
            var send = new Component(sources, 1, "Send", Signals.Audio, 1);
            var playback = new Component(sources, 2, "Playback", Signals.Audio, 1);
            var record = new Component(dests, 1, "Record", Signals.Audio, 1);
            var ret = new Component(dests, 2, "Return", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(subHost);

            var firstSlot = typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RehearsalSlot", true).GetProperty("All").GetValue(null) is IEnumerable<object> all ? all.First() : null;
            var setPair = firstSlot.GetType().GetMethod("SetPathSendReturnComponentPair");
            setPair.Invoke(firstSlot, new object[] { null, new global::RehearseMode.PairedIO { Output = send.Address, Input = ret.Address } });
            var recorder = new Recorder(new RecorderIO { AudioSubHost = subHost, Inputs = new Domain[] { playback }, Outputs = new Domain[] { record } },
                new RecorderHostId(AssignerRegularity.PerConsole, 0x175, 1));
            var service = (IRecorderRoutingService)Activator.CreateInstance(typeof(Recorder).Assembly.GetType("RehearseMode.OptionsTypeDriveConverter", true), true);
            try
            {
                service.SetSelectedRecorder(AssignerRegularity.PerConsole, 0x175, 1);
                test(service, send, record, playback, ret);
            }
            finally
            {
                service.ClearAll();
                service.SetChannelBlockId(new int[0]);
                recorder.Dispose();
                setPair.Invoke(firstSlot, new object[] { null, null });
                NetManager.Instance.Domains.Deregister(subHost.Address);
            }
        }

        private static object Monitor(IRecorderRoutingService service, string field) => service.GetType().GetField(field, Instance).GetValue(service);

        private static T Get<T>(object monitor, string property) => (T)monitor.GetType().GetProperty(property).GetValue(monitor);

        [Fact]
        public void The_selected_recorder_takes_its_channel_block_and_its_routes_are_made_and_cleared()
        {
            WithSelectedRecorder((service, send, record, playback, ret) =>
            {
                service.SetChannelBlockId(new[] { 1 });

                Assert.Equal(1, Recorder.Recorders.Single(r => r.RecorderHostId == new RecorderHostId(AssignerRegularity.PerConsole, 0x175, 1)).ChannelBlockId);
                Assert.Equal(new[] { 1 }, Manager.Value.GetChannelBlockIds(new RecorderHostId(AssignerRegularity.PerConsole, 0x175, 1)));

                service.MakeRecorderRoutes();

                Assert.NotNull(RoutingFixture.Find(send, record));
                Assert.NotNull(RoutingFixture.Find(playback, ret));

                service.ClearAll();

                Assert.Null(RoutingFixture.Find(send, record));
                Assert.Null(RoutingFixture.Find(playback, ret));
            });
        }

        [Fact]
        public void A_change_of_channel_block_ownership_leaves_the_project_item_with_unsaved_data()
        {
            IProjectItem item = Manager.Value;
            var host = new RecorderHostId(AssignerRegularity.PerConsole, 0x175, 2);
            item.ClearUnsavedDataFlag();
            try
            {
                Manager.Value.SetChannelBlocksOwnership(new[] { 2 }, host);
                Assert.True(item.UnsavedData());
            }
            finally
            {
                Manager.Value.SetChannelBlocksOwnership(new int[0], host);
            }
        }

        [Fact]
        public void The_routability_monitor_lists_the_selected_recorders_routes_only()
        {
            WithSelectedRecorder((service, send, record, playback, ret) =>
            {
                service.SetChannelBlockId(new[] { 1 });
                service.MakeRecorderRoutes();
                RoutingFixture.Make(RoutingFixture.Mic, RoutingFixture.Speaker);
                try
                {
                    var routes = Get<Route[]>(Monitor(service, "routabilityMonitor"), "QuoteActivity");

                    Assert.Contains(routes, route => route.Source.Address.Equals(send.Address) && route.Destination.Address.Equals(record.Address));
                    Assert.Contains(routes, route => route.Source.Address.Equals(playback.Address) && route.Destination.Address.Equals(ret.Address));
                    Assert.DoesNotContain(routes, route => route.Source.Address.Equals(RoutingFixture.Mic.Address));
                }
                finally
                {
                    Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(RoutingFixture.Speaker.Address, caller: "Test");
                }
            });
        }

        [Fact]
        public void The_route_names_monitor_names_the_far_end_of_the_slots_send_and_return_routes()
        {
            WithSelectedRecorder((service, send, record, playback, ret) =>
            {
                service.SetChannelBlockId(new[] { 1 });
                service.MakeRecorderRoutes();
                var monitor = Monitor(service, "routeNamesMonitor");
                using (new PathNumMapFixture(AssignerRegularity.PerChan))
                {
                    // Each name is the display number of the path whose slot holds the send and return, then the far end.
                    var path = PathNumMapViewer.TheViewer.GetDisplayNumber(AssignerRegularity.PerChan, send.Address.Slot) + ": ";

                    var sendName = Assert.Single(Get<string[]>(monitor, "ReplacePage"));
                    var returnName = Assert.Single(Get<string[]>(monitor, "UpdateStub"));

                    Assert.Equal(path + DomainDisplayNameGenerator.BuildPhysicalDomainName(record.Address, true).DisplayDomainName(), sendName);
                    Assert.Equal(path + DomainDisplayNameGenerator.BuildPhysicalDomainName(playback.Address, true).DisplayDomainName(), returnName);
                }
            });
        }
    }
}
