using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The routable I/O family: registries of routables by domain, the summer that feeds a trigger
    /// destination from its sources' legs, and the monitors that broadcast a routable's routes.
    /// Each test registers its own domains on the routing fixture's Desk.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutableIOTests
    {
        private sealed class Numbers : IInputActionData
        {
            public Numbers(params int[] numbers)
            {
                All = numbers;
            }

            public int[] All { get; }

            IEnumerable<int> IInputActionData.Numbers => All;

            public int CompareTo(object obj) => 0;
        }

        private sealed class Activity : EventArgs, ISpecifiesInputActionData
        {
            public Activity(params int[] numbers)
            {
                Data = new Numbers(numbers);
            }

            public IInputActionData Data { get; }
        }

        private sealed class Trigger : ITriggerSelriFen<Activity>, ITriggerSignalDest
        {
            public Trigger(int index)
            {
                Index = index;
            }

            public int Index { get; }
            public RoutingPoint RoutingPoint => RoutingPoint.Source;
            public string RouteName => "Trigger " + Index;
            public event EventHandler<Activity> GeneratedActivity;
            public int Subscribers => GeneratedActivity?.GetInvocationList().Length ?? 0;
            public void Generate(params int[] numbers) => GeneratedActivity?.Invoke(this, new Activity(numbers));
        }

        private sealed class Summer : SourceSummer<Trigger, Activity>
        {
        }

        private sealed class Registries : RoutableIORegistry<Trigger, Trigger>
        {
            public Registries() : base(Signals.Audio)
            {
                Sources = new Registry<Trigger>(NetManager.Instance.Domains);
                Dests = new Registry<Trigger>(NetManager.Instance.Domains);
            }

            public override Registry<Trigger> Sources { get; }
            public override Registry<Trigger> Dests { get; }
        }

        private static Io AddIo(ushort subHostIndex, IoStyle style, Signals signals = Signals.Audio)
        {
            var subHost = new SubHost(RoutingFixture.Desk, subHostIndex, "IO " + subHostIndex);
            var slot = new Slot(subHost, 1, "1");
            var io = new Io(slot, 1, style, "IO", signals, 1);
            new Component(io, 1, "1", signals, 1);
            new Component(io, 2, "2", signals, 1);
            NetManager.Instance.Domains.Register(subHost);
            return io;
        }

        [Fact]
        public void A_registry_finds_a_routable_by_its_domain_and_its_legs_by_their_components_until_the_domain_goes()
        {
            var io = AddIo(0x1801, IoStyle.Source);
            var registry = new Registry<Trigger>(NetManager.Instance.Domains);
            var trigger = new Trigger(1);
            var events = new List<string>();
            registry.ItemsRegistered += (s, e) => events.Add("registered " + e.Item.All.Length);
            registry.DeregisteringItem += (s, e) => events.Add("deregistering, still registered: " + registry.IsRegistered(e.Item.Routable));
            registry.ItemDeregistered += (s, e) => events.Add("deregistered at " + e.Item.Address);

            registry.RegisterRange(new Dictionary<Trigger, Io> { { trigger, io } });

            Assert.Same(trigger, registry.GetByAddress(io.Address, out int leg));
            Assert.Equal(0, leg);
            Assert.Same(trigger, registry.GetByAddress(io.Address.CreateNested(2), out leg));
            Assert.Equal(1, leg);
            Assert.Equal(io.Address, registry.GetAddress(trigger));
            Assert.Null(registry.GetByAddress(io.Address.CreateNester()));

            NetManager.Instance.Domains.Deregister(io.Address.CreateNester().CreateNester());

            Assert.Null(registry.GetByAddress(io.Address));
            Assert.False(registry.IsRegistered(trigger));
            Assert.Equal(new[] { "registered 1", "deregistering, still registered: True", "deregistered at " + io.Address }, events);
            Assert.False(registry.Deregister(trigger));
        }

        [Fact]
        public void A_summer_raises_the_activity_of_the_source_legs_it_names_on_each_destination_leg_they_feed()
        {
            var source = new Trigger(1);
            var summer = new Summer();
            var detected = new List<string>();
            summer.DetectedActivity += (s, e) => detected.Add(e.SourceLeg + ">" + e.DestLeg);

            Assert.True(summer.AddSource(new RoutableLeg<Trigger>(source, 0), 0));
            Assert.True(summer.AddSource(new RoutableLeg<Trigger>(source, 0), 1));
            Assert.True(summer.AddSource(new RoutableLeg<Trigger>(source, 2), 1));
            Assert.True(summer.AddSource(new RoutableLeg<Trigger>(source, 1), 2));
            Assert.False(summer.AddSource(new RoutableLeg<Trigger>(source, 2), 1));
            Assert.Equal(1, source.Subscribers);

            // Numbers count legs from one.
            source.Generate(1, 3);
            Assert.Equal(new[] { "0>0", "0>1", "2>1" }, detected.OrderBy(d => d));

            Assert.False(summer.RemoveSource(new RoutableLeg<Trigger>(source, 1), 0));
            Assert.True(summer.RemoveSource(new RoutableLeg<Trigger>(source, 0), 0));
            Assert.True(summer.RemoveSource(new RoutableLeg<Trigger>(source, 0), 1));
            Assert.True(summer.RemoveSource(new RoutableLeg<Trigger>(source, 2), 1));
            Assert.Equal(1, source.Subscribers);
            Assert.True(summer.RemoveSource(new RoutableLeg<Trigger>(source, 1), 2));
            Assert.Equal(0, source.Subscribers);

            summer.AddSource(new RoutableLeg<Trigger>(source, 0), 0);
            summer.Dispose();
            Assert.Equal(0, source.Subscribers);
        }

        [Fact]
        public void A_route_monitor_broadcasts_the_routes_of_a_registered_routable_when_one_is_made()
        {
            var inputs = AddIo(0x1802, IoStyle.Source);
            var outputs = AddIo(0x1803, IoStyle.Destination);
            var registries = new Registries();
            var monitor = new SignalRouteMonitor<Trigger, Trigger>(registries, new SeverityTraceSource("RoutableIOTests"));
            var source = new Trigger(1);
            var dest = new Trigger(2);
            registries.Sources.Register(source, inputs);
            registries.Dests.Register(dest, outputs);
            var broadcasts = new List<RoutesEventArgs<Trigger>>();
            monitor.GetInputRouteMonitor(dest).RoutesChanged += (s, e) => broadcasts.Add(e);
            Assert.Null(monitor.GetOutputRouteMonitor(dest));

            var sourceComponent = (Component)NetManager.Instance.Domains.GetDomain(inputs.Address.CreateNested(1));
            var destComponent = (Component)NetManager.Instance.Domains.GetDomain(outputs.Address.CreateNested(2));
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(sourceComponent, destComponent));

            var broadcast = Assert.Single(broadcasts);
            Assert.Same(dest, broadcast.Routable);
            Assert.Equal(destComponent.Address, Assert.Single(broadcast.Routes).Destination.Address);

            registries.Dests.Deregister(dest);
            Assert.Null(monitor.GetInputRouteMonitor(dest));
        }

        [Fact]
        public void A_second_routable_at_a_taken_domain_is_refused_and_the_first_keeps_it()
        {
            var io = AddIo(0x1804, IoStyle.Source);
            var registry = new Registry<Trigger>(NetManager.Instance.Domains);
            var first = new Trigger(1);
            var second = new Trigger(2);
            registry.Register(first, io);

            Assert.Throws<ArgumentException>(() => registry.Register(second, io));

            Assert.False(registry.IsRegistered(second));
            Assert.False(registry.Deregister(second));
            Assert.Same(first, registry.GetByAddress(io.Address));
        }
    }
}
