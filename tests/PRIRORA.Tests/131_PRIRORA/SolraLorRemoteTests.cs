using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using Xunit;

namespace PRIRORA.Tests.SolraLorRemote
{
    [Collection("HostNetwork")]
    public class RemoteCachesTests
    {
        private static readonly HostID Rack = new HostID(42);
        private static readonly Address RackAddress = new Address(Rack);
        private static readonly Address StageAddress = new Address(Rack, 1);

        /// <summary>
        /// Tags red (1) and blue (2); host Rack with sub-host Stage, which carries a local tag and
        /// red and has label 7.
        /// </summary>
        private static Host Fill(QueryService service)
        {
            var red = new GlobalTag(1, "red", true);
            service.Add(red);
            service.Add(new GlobalTag(2, "blue", false));
            var host = new Host(Rack, "Rack");
            var stage = new SubHost(host, 1, "Stage");
            stage.SetOrAddTags(new Tag("local"), new GlobalTagReference(red));
            service.Add(host);
            service.Add(new LabelAssociation(StageAddress, 7));
            return host;
        }

        [Fact]
        public void TheCachesReadTagsLabelsAndDomainsFromTheQueryServiceOverTcp()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var tags = new GlobalTagsCache(connection.Accessor, connection.Callback);
                var domains = new DomainsCache(connection.Accessor, connection.Callback, tags);
                var labels = new LabellingCache(connection.Accessor, connection.Callback);

                Assert.Equal(new[] { "red", "blue" }, tags.Tags.Select(tag => tag.Name));
                Domain stage = domains.GetDomain(StageAddress);
                Assert.Equal("Stage", stage.Name);
                Assert.Equal(new[] { "local", "red" }, stage.Tags.Select(tag => tag.Name));
                // One call brought the host with everything under it.
                Assert.Equal("Rack", domains.GetDomain(RackAddress).Name);
                Assert.Equal(new[] { RackAddress }, connection.Service.Fetched);
                Assert.True(labels.TryGetLabelId(StageAddress, out ushort labelId));
                Assert.Equal(7, labelId);
            }
        }

        [Fact]
        public void SubscribingBringsTheCachesUpToDateAndUnsubscribingEmptiesThem()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var tags = new GlobalTagsCache(connection.Accessor, connection.Callback);
                var domains = new DomainsCache(connection.Accessor, connection.Callback, tags);
                var labels = new LabellingCache(connection.Accessor, connection.Callback);
                domains.GetDomain(StageAddress);
                connection.Service.Add(new GlobalTag(3, "green", false));
                connection.Service.Add(new LabelAssociation(RackAddress, 9));

                Assert.True(connection.Subscribe());
                Assert.Equal(new[] { "red", "blue", "green" }, tags.Tags.Select(tag => tag.Name));
                Assert.True(labels.TryGetLabelId(RackAddress, out _));

                using (var invalidated = new CountdownEvent(3))
                {
                    EventHandler onInvalidated = (sender, e) => invalidated.Signal();
                    tags.Invalidated += onInvalidated;
                    domains.Invalidated += onInvalidated;
                    labels.Invalidated += onInvalidated;
                    connection.Unsubscribe();
                    Assert.True(invalidated.Wait(QueryServiceConnection.Timeout));
                }

                Assert.Empty(tags.Tags);
                Assert.False(labels.TryGetLabelId(StageAddress, out _));
                Assert.NotNull(domains.GetDomain(StageAddress));
                Assert.Equal(new[] { RackAddress, RackAddress }, connection.Service.Fetched);
            }
        }

        [Fact]
        public void CallsBackFromTheServiceReachTheCaches()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var tags = new GlobalTagsCache(connection.Accessor, connection.Callback);
                var domains = new DomainsCache(connection.Accessor, connection.Callback, tags);
                var labels = new LabellingCache(connection.Accessor, connection.Callback);
                Domain stage = domains.GetDomain(StageAddress);
                var changed = new List<LabelAssociation>();
                labels.LabelAssociationChanged += (sender, e) => changed.Add(e.LabelAssociation);
                // A subscriber that fails does not fail the call back.
                connection.Callback.DomainNameChanged += (sender, e) => throw new InvalidOperationException();
                Assert.True(connection.Subscribe());

                var green = new GlobalTag(3, "green", false);
                connection.Calls.HandleGlobalTagCreated(green);
                connection.Calls.HandleDomainNameChanged(StageAddress, "Wings");
                connection.Calls.HandleDomainNetworkStatusChanged(StageAddress, NetworkStatus.Offline);
                connection.Calls.HandleDomainTagsChanged(StageAddress, new[] { new Tag("x") }, new[] { new GlobalTagReference(green) });
                connection.Calls.HandleLabelAssociationChanged(new LabelAssociation(StageAddress, 8));
                connection.Calls.HandleGlobalTagDestroyed(new GlobalTag(1, "red", true));

                Assert.Equal(new[] { "blue", "green" }, tags.Tags.Select(tag => tag.Name));
                Assert.Equal("Wings", stage.Name);
                Assert.Equal(NetworkStatus.Offline, stage.NetStatus);
                Assert.Equal(new[] { "x", "green" }, stage.Tags.Select(tag => tag.Name));
                Assert.Equal(new[] { new LabelAssociation(StageAddress, 8) }, changed);
            }
        }

        [Fact]
        public void AnAddressTheServiceDoesNotHoldHasNoDomain()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var domains = new DomainsCache(connection.Accessor, connection.Callback, new GlobalTagsCache(connection.Accessor, connection.Callback));
                var unknownHost = new Address(new HostID(7));

                Assert.Null(domains.GetDomain(unknownHost));
                Assert.Null(domains.GetDomain(new Address(Rack, 9)));
                Dictionary<Address, Domain> found = domains.GetDomains(new[] { StageAddress, StageAddress, unknownHost });
                Assert.Equal(2, found.Count);
                Assert.Equal("Stage", found[StageAddress].Name);
                Assert.Null(found[unknownHost]);
            }
        }

        [Fact]
        public void ARegisteredDomainUnderAKnownHostIsFetchedAtOnceAndANewHostIsNot()
        {
            Host rack = null;
            using (var connection = new QueryServiceConnection(service => rack = Fill(service)))
            {
                var domains = new DomainsCache(connection.Accessor, connection.Callback, new GlobalTagsCache(connection.Accessor, connection.Callback));
                domains.GetDomain(StageAddress);
                var slot = new Slot((SubHost)rack.Get(StageAddress), 3, "Slot 3");

                connection.Calls.HandleDomainRegistered(new Address(new HostID(43)));
                connection.Calls.HandleDomainRegistered(slot.Address);
                Assert.Equal(new[] { RackAddress, slot.Address }, connection.Service.Fetched);
                Assert.Equal("Slot 3", domains.GetDomain(slot.Address).Name);

                // A deregistered domain goes with what is under it, and is fetched again from itself.
                connection.Calls.HandleDomainToBeDeregistered(StageAddress);
                Assert.Equal("Slot 3", domains.GetDomain(slot.Address).Name);
                Assert.Equal(new[] { RackAddress, slot.Address, StageAddress }, connection.Service.Fetched);
            }
        }

        [Fact]
        public void NewDomainTagsPutLocalTagsFirstAndNameGlobalTagsAsTheTagsCacheKnowsThem()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var domains = new DomainsCache(connection.Accessor, connection.Callback, new GlobalTagsCache(connection.Accessor, connection.Callback));
                Domain stage = domains.GetDomain(StageAddress);
                // A tag made after the caches is known to the domains cache too.
                connection.Calls.HandleGlobalTagCreated(new GlobalTag(3, "green", false));

                connection.Calls.HandleDomainTagsChanged(StageAddress, new[] { new Tag("x") },
                    new[] { new GlobalTagReference(new GlobalTag(2, "stale", false)), new GlobalTagReference(new GlobalTag(3, "stale", false)) });

                Assert.Equal(new[] { "x", "blue", "green" }, stage.Tags.Select(tag => tag.Name));
            }
        }

        [Fact]
        public void TheLabelCacheTakesOnlyChangesThatTakeEffect()
        {
            using (var connection = new QueryServiceConnection(service => Fill(service)))
            {
                var labels = new LabellingCache(connection.Accessor, connection.Callback);
                var changed = new List<LabelAssociation>();
                var deregistered = new List<LabelAssociation>();
                labels.LabelAssociationChanged += (sender, e) => changed.Add(e.LabelAssociation);
                labels.LabelAssociationDeregistered += (sender, e) => deregistered.Add(e.LabelAssociation);

                // An address that has a label keeps it; the same label again, and a change or a
                // removal for an address without one, change nothing.
                connection.Calls.HandleLabelAssociationRegistered(new LabelAssociation(StageAddress, 5));
                connection.Calls.HandleLabelAssociationChanged(new LabelAssociation(StageAddress, 7));
                connection.Calls.HandleLabelAssociationChanged(new LabelAssociation(RackAddress, 3));
                connection.Calls.HandleLabelAssociationDeregistered(RackAddress);
                Assert.Empty(changed);
                Assert.Empty(deregistered);
                Assert.True(labels.TryGetLabelId(StageAddress, out ushort labelId));
                Assert.Equal(7, labelId);
                Assert.False(labels.TryGetLabelId(RackAddress, out _));

                connection.Calls.HandleLabelAssociationRegistered(new LabelAssociation(RackAddress, 3));
                connection.Calls.HandleLabelAssociationChanged(new LabelAssociation(RackAddress, 4));
                connection.Calls.HandleLabelAssociationDeregistered(StageAddress);
                Assert.Equal(new[] { new LabelAssociation(RackAddress, 3), new LabelAssociation(RackAddress, 4) }, changed);
                Assert.Equal(new[] { new LabelAssociation(StageAddress, 0) }, deregistered);
                Assert.False(labels.TryGetLabelId(StageAddress, out _));
            }
        }
    }
}
