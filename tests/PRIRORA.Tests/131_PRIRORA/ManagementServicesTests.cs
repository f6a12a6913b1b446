using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using Xunit;

namespace PRIRORA.Tests.SolraLorRemote
{
    /// <summary>
    /// One service behind the five management contracts; it tells each call as it arrived.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class ManagementService : KeepAliveService, IDomainsManagementService, ILabellingService, ILogicalsFactoryService, ITagFactoryService, ITaggingService
    {
        public readonly List<string> Calls = new List<string>();

        private bool Took(string call)
        {
            lock (Calls) { Calls.Add(call); }
            return true;
        }

        public int DomainsManagementServiceVersion() => 1;
        public bool DeleteOfflineHost(HostID hostId) => Took($"DeleteOfflineHost {hostId}");
        public Address[] PurgeOfflineHosts() => new[] { new Address(new HostID(42)) };
        public bool SetDomainName(Address address, string newName) => Took($"SetDomainName {address} {newName}");

        public int LabellingServiceVersion() => 1;
        public bool RegisterLabelAssociation(Address associatedAddress, ushort labelId) => Took($"RegisterLabelAssociation {associatedAddress} {labelId}");
        public bool UpdateLabelAssociation(Address associatedAddress, ushort newLabelId) => Took($"UpdateLabelAssociation {associatedAddress} {newLabelId}");
        public bool DeregisterLabelAssociation(Address associatedAddress) => Took($"DeregisterLabelAssociation {associatedAddress}");

        public int LogicalsFactoryServiceVersion() => 1;
        public Address CreateLogical(LogicalDevice logicalDevice) => Took($"CreateLogical {logicalDevice.Name} {logicalDevice.Owner}") ? new Address(logicalDevice.Owner, 9) : Address.FullyMasked;
        public bool ReplaceLogicalComponentAlias(Address logicalComponentAddress, Address newAliasedComponent) => Took($"ReplaceLogicalComponentAlias {logicalComponentAddress} {newAliasedComponent}");
        public bool DestroyLogical(Address logicalAddress) => Took($"DestroyLogical {logicalAddress}");

        public int TagFactoryServiceVersion() => 1;
        public bool CreateGlobalTag(string name, bool isTopLevel) => Took($"CreateGlobalTag {name} {isTopLevel}");
        public bool DeleteGlobalTag(string tagName) => Took($"DeleteGlobalTag {tagName}");
        public bool MoveGlobalTag(string tagName, int newIndex) => Took($"MoveGlobalTag {tagName} {newIndex}");
        public bool SortGlobalTags(bool orderTopLevelTags, bool orderGeneralLevelTags) => Took($"SortGlobalTags {orderTopLevelTags} {orderGeneralLevelTags}");

        public int TaggingServiceVersion() => 1;
        public bool AddGlobalTagToDomain(string tagName, Address address) => Took($"AddGlobalTagToDomain {tagName} {address}");
        public bool RemoveGlobalTagFromDomain(string tagName, Address address) => Took($"RemoveGlobalTagFromDomain {tagName} {address}");
    }

    [Collection("HostNetwork")]
    public class ManagementServicesTests
    {
        [Fact]
        public void TheManagementServicesAreCalledOverTcp()
        {
            var service = new ManagementService();
            // Mono's net.tcp gives each endpoint a port of its own.
            var endpoints = new Dictionary<Type, Uri>();
            var host = new ServiceHost(service);
            Type[] contracts = { typeof(IDomainsManagementService), typeof(ILabellingService), typeof(ILogicalsFactoryService), typeof(ITagFactoryService), typeof(ITaggingService) };
            foreach (Type contract in contracts)
            {
                endpoints[contract] = new Uri($"net.tcp://127.0.0.1:{QueryServiceConnection.FreePort()}/{contract}");
                host.AddServiceEndpoint(contract, ServiceBindingsBuilder.BuildClientTcpBinding(), endpoints[contract]);
            }

            host.Open();
            try
            {
                var stage = new Address(new HostID(42), 1);
                Assert.True(Call<IDomainsManagementService, bool>(endpoints, s => s.SetDomainName(stage, "Wings")));
                Assert.Equal(new[] { new Address(new HostID(42)) }, Call<IDomainsManagementService, Address[]>(endpoints, s => s.PurgeOfflineHosts()));
                Assert.True(Call<ILabellingService, bool>(endpoints, s => s.RegisterLabelAssociation(stage, 7)));
                Assert.Equal(new Address(new HostID(42), 9), Call<ILogicalsFactoryService, Address>(endpoints, s => s.CreateLogical(new LogicalDevice("Vocals", new OrderedAddressSet[0], new HostID(42)))));
                Assert.True(Call<ITagFactoryService, bool>(endpoints, s => s.MoveGlobalTag("green", 3)));
                Assert.True(Call<ITaggingService, bool>(endpoints, s => s.AddGlobalTagToDomain("green", stage)));

                Assert.Equal(new[]
                {
                    $"SetDomainName {stage} Wings", $"RegisterLabelAssociation {stage} 7", $"CreateLogical Vocals {new HostID(42)}",
                    "MoveGlobalTag green 3", $"AddGlobalTagToDomain green {stage}",
                }, service.Calls);
            }
            finally
            {
                host.Abort();
            }
        }

        private static TResult Call<TService, TResult>(Dictionary<Type, Uri> endpoints, Func<TService, TResult> call) where TService : class, IKeepAlive
        {
            var client = new SimplexManagedClient<TService>(endpoints[typeof(TService)], false, ServiceBindingsBuilder.BuildClientTcpBinding());
            try
            {
                Assert.True(client.ConnectedOk);
                lock (client.ClientLock)
                {
                    return call(client.Client);
                }
            }
            finally
            {
                client.Close();
            }
        }
    }
}
