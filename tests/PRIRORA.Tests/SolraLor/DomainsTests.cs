using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    /// <summary>
    /// A host "Stage" (id 10) with a MADI slot holding an input of each style, both named "Input".
    /// </summary>
    internal sealed class StageTree
    {
        public readonly Host Host = new Host(new HostID(10), "Stage");
        public readonly SubHost Madi;
        public readonly Slot Slot;
        public readonly Io Source;
        public readonly Io Destination;
        public readonly Component SourceChannel;

        public StageTree()
        {
            Madi = new SubHost(Host, 1, "Madi");
            Slot = new Slot(Madi, 1, "1");
            Source = new Io(Slot, 1, IoStyle.Source, "Input", Signals.Audio, 1);
            Destination = new Io(Slot, 1, IoStyle.Destination, "Input", Signals.Midi, 1);
            SourceChannel = new Component(Source, 1, "1", Signals.Audio, 1);
        }
    }

    public class DomainsTests
    {
        [Fact]
        public void NamesAndAddressesResolveBothWays()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            Assert.Empty(domains.Register(tree.Host));

            Assert.Equal("Stage.Madi.1.Input.1", domains.Lookup(tree.SourceChannel.Address).ToString());
            Assert.Equal(tree.Destination.Address, domains.Resolve(new DomainName("stage.MADI.1.input"), IoStyle.Destination));
            Assert.Equal(tree.Source.Address, domains.Resolve("0000000A.Madi.1.Input", IoStyle.Source));
            Assert.True(domains.Resolve(new DomainName("Stage.Madi.2")).IsFullyMasked);
            Assert.Equal(DomainName.Blank, domains.Lookup(new Address(new HostID(99))));
        }

        [Fact]
        public void LocalHostNameResolvesToTheNodesHost()
        {
            NetManager net = NetManager.Instance;
            Assert.Equal(new Address(net.LocalId), net.Domains.Resolve(new DomainName(DomainName.LocalHostName)));
            Assert.Equal(net.LocalName, net.Domains.Lookup(new Address(net.LocalID)).ToString());
        }

        [Fact]
        public void RegisterRefusesOrphansAndTakenAddresses()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            Assert.Same(tree.Madi, domains.Register(tree.Madi).Single());
            domains.Register(tree.Host);
            Assert.Single(domains.Register(new Host(new HostID(10), "Again")));
            Assert.Same(tree.SourceChannel, domains.GetDomain(tree.SourceChannel.Address));
        }

        [Fact]
        public void DeregisterTakesTheSubtreeInnermostFirst()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            domains.Register(tree.Host);
            var going = new List<Address>();
            var gone = new List<Address>();
            domains.DomainToBeDeregistered += (s, e) => going.Add(e.Item);
            domains.DomainUnregistered += (s, e) => gone.Add(e.Item);

            domains.Deregister(tree.Slot.Address);

            Assert.True(going.IndexOf(tree.SourceChannel.Address) < going.IndexOf(tree.Source.Address));
            Assert.Equal(tree.Slot.Address, going.Last());
            Assert.Equal(going, gone);
            Assert.Null(domains.GetDomain(tree.Source.Address));
            Assert.Empty(domains.GetSubDomains(tree.Madi.Address));
        }

        [Fact]
        public void ChangesOfRegisteredDomainsAreToldOf()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            domains.Register(tree.Host);
            var changes = new List<EventArgs>();
            domains.DomainPropertyChanged += (s, e) => changes.Add(e);
            NameChangedEventArgs<Address> renamed = null;
            domains.DomainNameChanged += (s, e) => renamed = e;

            tree.Slot.Name = "Card";
            tree.Host.NetStatus = NetworkStatus.Offline;

            Assert.Equal("Card", renamed.NewName);
            Assert.Equal("1", renamed.OldName);
            Assert.Equal(NetworkStatus.Offline, changes.OfType<NetworkStatusEventArgs<Address>>().Single().Status);
        }

        [Fact]
        public void LookupsFilterByStyleAndSignal()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            domains.Register(tree.Host);

            Assert.Equal(new Domain[] { tree.Source, tree.Destination }, domains.GetSubDomains(tree.Slot.Address));
            Assert.Equal(new Domain[] { tree.Destination }, domains.GetSubDomains(tree.Slot.Address, IoStyle.Destination));
            Assert.Equal(new Domain[] { tree.Slot, tree.Source, tree.SourceChannel }, domains.GetNestedDomains(tree.Madi.Address, IoStyle.Any, Signals.Audio));
        }

        [Fact]
        public void GroupsGiveHostsTheFirstFreePlace()
        {
            var domains = new DomainsManager();
            var first = new Host(new HostID(1), "A");
            var second = new Host(new HostID(2), "B");
            domains.Register(first, second);

            Assert.True(domains.AssignToGroup(first.Address, new GroupingID("Stage boxes")));
            Assert.True(domains.AssignToGroup(second.Address, new GroupingID("stage BOXES")));
            Assert.False(domains.AssignToGroup(second.Address, new GroupingID("Stage boxes", new Index(1))));

            Assert.Equal(new Index(2), second.GroupingID.Index);
            Assert.Same(first, domains.AllGroups["Stage boxes"][new Index(1)]);
        }

        [Fact]
        public void FetchedTreesFillTheClientDatabaseFromTheTop()
        {
            var tree = new StageTree();
            var serializer = new DataContractSerializer(typeof(DomainSerializationContainer));
            Domain copy;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new DomainSerializationContainer(tree.Host));
                stream.Position = 0;
                copy = ((DomainSerializationContainer)serializer.ReadObject(stream)).Domain;
            }

            var database = new DomainDatabase();
            Assert.Equal(tree.Host.Address, database.GetClosestUnknownAncestor(tree.SourceChannel.Address));
            Assert.False(database.Add(tree.Slot));
            Assert.True(database.Add(copy));
            Assert.True(database.GetClosestUnknownAncestor(tree.SourceChannel.Address).IsFullyMasked);
            Assert.Equal("1", database.Get(tree.SourceChannel.Address).Name);
            Assert.True(database.Remove(tree.Madi.Address));
            Assert.Equal(tree.Madi.Address, database.GetClosestUnknownAncestor(tree.Source.Address));
        }
    }
}
