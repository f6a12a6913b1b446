using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using Xunit;

namespace PRIRORA.Tests.SolraLorNetworkClientServices
{
    /// <summary>
    /// A host of the node's network with a slot holding an input and an output of one channel
    /// each; it leaves the network when disposed.
    /// </summary>
    internal sealed class RackOnTheNetwork : IDisposable
    {
        public readonly Host Host;
        public readonly Io Inputs;
        public readonly Component Input;
        public readonly Component Output;

        public RackOnTheNetwork(uint hostId, NetworkStatus status = NetworkStatus.Online)
        {
            Host = new Host(new HostID(hostId), "Rack" + hostId) { NetStatus = status };
            var slot = new Slot(new SubHost(Host, 1, "Madi"), 1, "1");
            Inputs = new Io(slot, 1, IoStyle.Source, "In", Signals.Audio, 1);
            Input = new Component(Inputs, 1, "1", Signals.Audio, 1);
            Output = new Component(new Io(slot, 1, IoStyle.Destination, "Out", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            Assert.Empty(NetManager.Instance.Domains.Register(Host));
        }

        public Address Address => Host.Address;

        public LogicalDevice DeviceOf(string name, params Domain[] domains)
        {
            var set = new OrderedAddressSet(domains.Select((domain, index) => new { domain, index }).ToDictionary(pair => (ushort)pair.index, pair => pair.domain));
            return new LogicalDevice(name, new[] { set }, Host.Address.HostID);
        }

        public void Dispose()
        {
            NetManager.Instance.Domains.Deregister(Host.Address).ToArray();
        }
    }

    [Collection("HostNetwork")]
    public class NetworkClientServicesTests : IClassFixture<ClientServicesFixture>
    {
        private readonly ClientServicesFixture m_services;

        public NetworkClientServicesTests(ClientServicesFixture services)
        {
            m_services = services;
        }

        private static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void TheBootstrapOpensEveryServiceOverTcp()
        {
            Assert.Equal(1, m_services.Query(service => service.NetQueryServiceVersion()));
            Assert.Equal(1, m_services.Call<IDomainsManagementService, int>(service => service.DomainsManagementServiceVersion()));
            Assert.Equal(1, m_services.Call<ITagFactoryService, int>(service => service.TagFactoryServiceVersion()));
            Assert.Equal(1, m_services.Call<ITaggingService, int>(service => service.TaggingServiceVersion()));
            Assert.Equal(1, m_services.Call<ILabellingService, int>(service => service.LabellingServiceVersion()));
            Assert.Equal(1, m_services.Call<ILogicalsFactoryService, int>(service => service.LogicalsFactoryServiceVersion()));
        }

        [Fact]
        public void TheQueryServiceAnswersFromTheNodesNetwork()
        {
            using (var rack = new RackOnTheNetwork(0x12901))
            {
                string tagName = Unique("Query");
                GlobalTag tag = NetManager.Instance.GlobalTagsRegistry.RegisterTag(tagName, true);
                var label = new LabelAssociation(rack.Input.Address, 11);
                Assert.True(LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.Domain, label));
                try
                {
                    Assert.Equal(NetManager.Instance.LocalId, m_services.Query(service => service.GetLocalHostId()));
                    Assert.Equal(rack.Host.Name, m_services.Query(service => service.GetDomainByAddress(rack.Address)).Domain.Name);
                    Assert.Null(m_services.Query(service => service.GetDomainByAddress(new Address(new HostID(0x12999)))));
                    Assert.Contains(tagName, m_services.Query(service => service.GetGlobalTags()).Select(global => global.Name));
                    Assert.Contains(label, m_services.Query(service => service.GetLabelAssociations()));
                    Assert.Empty(m_services.Query(service => service.GetHostIdsInGroup(Unique("NoGroup"))));
                }
                finally
                {
                    LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Domain, label.Address);
                    NetManager.Instance.GlobalTagsRegistry.DeregisterTag(tag.Name);
                }
            }
        }

        [Fact]
        public void TheQueryServiceTellsItsSubscribersOfTagsPutOnADomain()
        {
            using (var rack = new RackOnTheNetwork(0x1290A))
            using (var callback = new NetQueryServiceCallback())
            using (var told = new ManualResetEventSlim())
            {
                GlobalTag band = NetManager.Instance.GlobalTagsRegistry.RegisterTag(Unique("Band"), false);
                ITag[] tags = null;
                callback.DomainTagsChanged += (sender, e) =>
                {
                    if (e.Id == rack.Input.Address)
                    {
                        tags = e.Tags;
                        told.Set();
                    }
                };
                try
                {
                    // The call back reaches the client; under Mono its reply does not get back
                    // to the service, so one announcement is all a subscriber gets.
                    Assert.True(m_services.Query(callback, service =>
                    {
                        callback.SubscribeToService(service);
                        rack.Input.SetOrAddTags(new Tag("Spare"), new GlobalTagReference(band));
                        return told.Wait(TimeSpan.FromSeconds(30));
                    }));

                    Assert.Equal(new[] { "Spare" }, tags.OfType<Tag>().Select(tag => tag.Name));
                    Assert.Equal(new[] { band.Uid }, tags.OfType<GlobalTagReference>().Select(reference => reference.Uid));
                }
                finally
                {
                    NetManager.Instance.GlobalTagsRegistry.DeregisterTag(band.Name);
                }
            }
        }

        [Fact]
        public void TheDomainsManagementServiceRenamesAndDeletesOnlyOfflineHosts()
        {
            using (var online = new RackOnTheNetwork(0x12902))
            using (var offline = new RackOnTheNetwork(0x12903, NetworkStatus.Offline))
            {
                Assert.True(m_services.Call<IDomainsManagementService, bool>(service => service.SetDomainName(online.Input.Address, "Vocal")));
                Assert.Equal("Vocal", online.Input.Name);
                Assert.False(m_services.Call<IDomainsManagementService, bool>(service => service.SetDomainName(new Address(new HostID(0x12999)), "Nobody")));

                Assert.False(m_services.Call<IDomainsManagementService, bool>(service => service.DeleteOfflineHost(online.Address.HostID)));
                Assert.NotNull(NetManager.Instance.Domains.GetDomain(online.Address));
                Assert.True(m_services.Call<IDomainsManagementService, bool>(service => service.DeleteOfflineHost(offline.Address.HostID)));
                Assert.Null(NetManager.Instance.Domains.GetDomain(offline.Address));
                Assert.False(m_services.Call<IDomainsManagementService, bool>(service => service.DeleteOfflineHost(offline.Address.HostID)));
            }
        }

        [Fact]
        public void TheTagFactoryServiceKeepsTheGlobalTags()
        {
            string first = Unique("Drums");
            string second = Unique("Bass");
            GlobalTagsRegistry registry = NetManager.Instance.GlobalTagsRegistry;
            try
            {
                Assert.True(m_services.Call<ITagFactoryService, bool>(service => service.CreateGlobalTag(first, false)));
                Assert.False(m_services.Call<ITagFactoryService, bool>(service => service.CreateGlobalTag(first, true)));
                Assert.True(m_services.Call<ITagFactoryService, bool>(service => service.CreateGlobalTag(second, false)));
                Assert.NotNull(registry.GetTag(second));

                Assert.True(m_services.Call<ITagFactoryService, bool>(service => service.MoveGlobalTag(second, 0)));
                Assert.Equal(second, registry.AllTags[0].Name);
                Assert.False(m_services.Call<ITagFactoryService, bool>(service => service.MoveGlobalTag(second, registry.AllTags.Length)));
                Assert.True(m_services.Call<ITagFactoryService, bool>(service => service.SortGlobalTags(false, true)));

                Assert.True(m_services.Call<ITagFactoryService, bool>(service => service.DeleteGlobalTag(first)));
                Assert.Null(registry.GetTag(first));
                Assert.False(m_services.Call<ITagFactoryService, bool>(service => service.DeleteGlobalTag(first)));
            }
            finally
            {
                registry.DeregisterTag(first);
                registry.DeregisterTag(second);
            }
        }

        [Fact]
        public void TheTaggingServicePutsGlobalTagsOnDomains()
        {
            using (var rack = new RackOnTheNetwork(0x12904))
            {
                GlobalTag tag = NetManager.Instance.GlobalTagsRegistry.RegisterTag(Unique("Band"), false);
                try
                {
                    Assert.True(m_services.Call<ITaggingService, bool>(service => service.AddGlobalTagToDomain(tag.Name, rack.Input.Address)));
                    Assert.Contains(rack.Input.Tags.OfType<GlobalTagReference>(), reference => reference.Uid == tag.Uid);

                    Assert.True(m_services.Call<ITaggingService, bool>(service => service.RemoveGlobalTagFromDomain(tag.Name, rack.Input.Address)));
                    Assert.Empty(rack.Input.Tags);
                }
                finally
                {
                    NetManager.Instance.GlobalTagsRegistry.DeregisterTag(tag.Name);
                }
            }
        }

        [Fact]
        public void TheTaggingServiceRefusesAnUnknownTagOrDomain()
        {
            using (var rack = new RackOnTheNetwork(0x12905))
            {
                GlobalTag tag = NetManager.Instance.GlobalTagsRegistry.RegisterTag(Unique("Keys"), false);
                try
                {
                    Assert.False(m_services.Call<ITaggingService, bool>(service => service.AddGlobalTagToDomain(Unique("NoTag"), rack.Input.Address)));
                    Assert.False(m_services.Call<ITaggingService, bool>(service => service.AddGlobalTagToDomain(tag.Name, new Address(new HostID(0x12999), 1))));
                    Assert.Empty(rack.Input.Tags);
                }
                finally
                {
                    NetManager.Instance.GlobalTagsRegistry.DeregisterTag(tag.Name);
                }
            }
        }

        [Fact]
        public void TheLabellingServiceKeepsOneLabelAnAddress()
        {
            var address = new Address(new HostID(0x12906), 1, 1);
            LabellingSystem system;
            try
            {
                Assert.True(m_services.Call<ILabellingService, bool>(service => service.RegisterLabelAssociation(address, 7)));
                Assert.False(m_services.Call<ILabellingService, bool>(service => service.RegisterLabelAssociation(address, 8)));
                Assert.True(m_services.Call<ILabellingService, bool>(service => service.UpdateLabelAssociation(address, 9)));
                Assert.True(LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Domain, out system));
                Assert.Contains(new LabelAssociation(address, 9), system.AllLabelAssociations);

                Assert.True(m_services.Call<ILabellingService, bool>(service => service.DeregisterLabelAssociation(address)));
                Assert.False(m_services.Call<ILabellingService, bool>(service => service.DeregisterLabelAssociation(address)));
                Assert.False(m_services.Call<ILabellingService, bool>(service => service.UpdateLabelAssociation(address, 9)));
            }
            finally
            {
                LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Domain, address);
            }
        }

        [Fact]
        public void TheLogicalsFactoryServiceMakesAndDestroysLogicalDevices()
        {
            using (var rack = new RackOnTheNetwork(0x12907))
            {
                LogicalDevice device = rack.DeviceOf("Lead", rack.Input);
                Address logical = m_services.Call<ILogicalsFactoryService, Address>(service => service.CreateLogical(device));
                Assert.Equal(rack.Input.Address, NetManager.Instance.Domains.GetDomain(logical).SubDomains.Single().SubDomains.Single().Aliasing);
                Assert.Contains(logical, m_services.Query(service => service.GetLogicals(null, false, IoStyle.Source)));
                Assert.True(LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.Domain, new LabelAssociation(logical, 3)));

                Assert.True(m_services.Call<ILogicalsFactoryService, bool>(service => service.DestroyLogical(logical)));
                Assert.Null(NetManager.Instance.Domains.GetDomain(logical));
                // The label went with it.
                Assert.False(LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Domain, logical));
                Assert.False(m_services.Call<ILogicalsFactoryService, bool>(service => service.DestroyLogical(logical)));
            }
        }

        [Fact]
        public void ALogicalDeviceWithoutInputsOrOutputsIsNotMade()
        {
            using (var rack = new RackOnTheNetwork(0x12908))
            {
                var device = new LogicalDevice("Empty", new OrderedAddressSet[0], rack.Address.HostID);

                Assert.True(m_services.Call<ILogicalsFactoryService, Address>(service => service.CreateLogical(device)).IsFullyMasked);
            }
        }

        [Fact]
        public void TheAliasOfALogicalComponentIsReplacedOnlyByADomainOfItsStyle()
        {
            using (var rack = new RackOnTheNetwork(0x12909))
            {
                Address logical = m_services.Call<ILogicalsFactoryService, Address>(service => service.CreateLogical(rack.DeviceOf("Spare", rack.Input)));
                Domain component = NetManager.Instance.Domains.GetDomain(logical).SubDomains.Single().SubDomains.Single();
                var second = new Component(rack.Inputs, 2, "2", Signals.Audio, 1);
                Assert.Empty(NetManager.Instance.Domains.Register(second));

                Assert.False(m_services.Call<ILogicalsFactoryService, bool>(service => service.ReplaceLogicalComponentAlias(component.Address, rack.Output.Address)));
                Assert.False(m_services.Call<ILogicalsFactoryService, bool>(service => service.ReplaceLogicalComponentAlias(rack.Input.Address, second.Address)));
                Assert.True(m_services.Call<ILogicalsFactoryService, bool>(service => service.ReplaceLogicalComponentAlias(component.Address, second.Address)));
                Assert.Equal(second.Address, component.Aliasing);
                NetManager.Instance.LogicalDevicesRegistry.DeregisterLogicalDevice(logical);
            }
        }
    }
}
