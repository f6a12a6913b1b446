/*
 * Serves WCF queries and pushes change notifications about domains, hosts, global tags, logical
 * devices and label associations held by the shared NetManager. Query methods read the registries
 * on each call through static properties that go through NetManagerComponent.Instance. The
 * constructor subscribes to the registry events, and Dispose detaches the same handlers. Each
 * handler passes MakeAnnouncement a lambda that calls one INetQueryServiceCallback method with
 * values taken from the event arguments. A nested descriptor exports the service as
 * IDescribesService so bootstrap code can find and open it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// One service object handles every client, and calls may run on several threads at once, so
    /// query methods and event handlers can overlap. MaxItemsInObjectGraph is raised to
    /// Int32.MaxValue so large replies are not cut off.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        AddressFilterMode = AddressFilterMode.Any,
        MaxItemsInObjectGraph = System.Int32.MaxValue)]
    sealed class NetQueryService :
        ServiceWithCallback<INetQueryServiceCallback>,
        INetQueryService
    {
        /// <summary>
        /// Each version constant is returned by its matching Queries...Version method, so clients
        /// can check each query area on its own.
        /// </summary>
        public const int ServiceVersion = 1;
        public const int DomainsVersion = 1;
        public const int TagsVersion = 1;
        public const int LabelAssociationsVersion = 1;
        public const int LogicalsVersion = 1;

        static private readonly SeverityTraceSource trace = new SeverityTraceSource("SolraLor.NetworkClientServices.NetQueryService");

        const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

        /// <summary>
        /// NetManagerComponent.Instance must already be set: the static properties dereference it,
        /// and a null Instance throws a NullReferenceException here. Any event subscribed here must
        /// also be removed in Dispose, or the registries keep this object alive.
        /// </summary>
        public NetQueryService() : base(ServiceName, trace)
        {
            Domains.DomainRegistered += OnDomainRegistered;
            Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
            Domains.DomainPropertyChanged += OnDomainPropertyChanged;
            Domains.DomainGroupChanged += OnDomainGroupChanged;
            Domains.DomainLayersChanged += OnDomainLayersChanged;

            GlobalTags.TagRegistered += OnTagRegistered;
            GlobalTags.TagDeregistered += OnTagDeregistered;
            GlobalTags.TagReordered += OnTagReordered;
            GlobalTags.TagsSorted += OnTagsSorted;

            LogicalDevices.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
            LogicalDevices.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;
            LabellingManager.Instance.LabelAssociationRegistered += OnLabelAssociationRegistered;
            LabellingManager.Instance.LabelAssociationChanged += OnLabelAssociationChanged;
            LabellingManager.Instance.LabelAssociationDeregistered += OnLabelAssociationDeregistered;
        }

        /// <summary>
        /// Re-read on each access, so each call goes through whatever NetManager currently holds.
        /// </summary>
        static DomainsManager Domains
        {
            get { return NetManagerComponent.Instance.NetManager.Domains; }
        }

        static GlobalTagsRegistry GlobalTags
        {
            get { return NetManagerComponent.Instance.NetManager.GlobalTagsRegistry; }
        }

        static LogicalDevicesRegistry LogicalDevices
        {
            get { return NetManagerComponent.Instance.NetManager.LogicalDevicesRegistry; }
        }

        int IQueriesDomains.QueriesDomainsVersion()
        {
            return DomainsVersion;
        }

        /// <summary>
        /// Returns null, not an empty container, when no domain exists at the address.
        /// </summary>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
        {
            Domain domain = Domains.GetDomain(address);

            if (domain == null)
            {
                return null;
            }

            return new DomainSerializationContainer(domain);
        }

        /// <summary>
        /// An unknown group name gives an empty array. Only Host entries count: a group holding two
        /// hosts and one other domain type returns two HostIDs.
        /// </summary>
        HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
        {
            Dictionary<Index, Domain> group;
            if (!Domains.AllGroups.TryGetValue(groupName, out group))
            {
                return new HostID[] { };
            }

            return
                group.Values.OfType<Host>()
                        .Select(host => host.Address.HostID)
                        .ToArray();
        }

        /// <summary>
        /// Both a missing domain and a domain that is not a Host give GroupingID.None, so callers
        /// cannot tell these two cases apart.
        /// </summary>
        GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
        {
            Host host = Domains.GetDomain(new Address(hostId)) as Host;

            if (host == null)
            {
                return GroupingID.None;
            }

            return host.GroupingID;
        }

        HostID IQueriesDomains.GetLocalHostId()
        {
            return NetManagerComponent.Instance.NetManager.LocalId;
        }

        SubHostIdProvider IQueriesDomains.GetSubHostIdProvider(string providerName)
        {
            return SubHostIdProviderManager.GetProvider(providerName);
        }

        int IQueriesTags.QueriesTagsVersion()
        {
            return TagsVersion;
        }

        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            return GlobalTags.AllTags;
        }

        int IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
        {
            return LabelAssociationsVersion;
        }

        /// <summary>
        /// Only the Admin labelling system is queried. When it is absent, an empty array is
        /// returned instead of null.
        /// </summary>
        LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
        {
            LabellingSystem system;
            if (!LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Admin, out system))
            {
                return new LabelAssociation[] { };
            }

            return system.AllLabelAssociations;
        }

        int IQueriesLogicals.QueriesLogicalsVersion()
        {
            return LogicalsVersion;
        }

        /// <summary>
        /// The IoStyle filter runs first, then the tag filter. The matching slots are reduced to
        /// their addresses.
        /// </summary>
        Address[] IQueriesLogicals.GetLogicals(string[] tags, bool requireAll, IoStyle ioStyle)
        {
            return LogicalDevices.AllLogicalDeviceDomains
                                    .FilterLogicalsByIoStyle(ioStyle)
                                    .FilterLogicalsByTags(tags, requireAll)
                                    .Select(slot => slot.Address)
                                    .ToArray();
        }

        int INetQueryService.NetQueryServiceVersion()
        {
            return ServiceVersion;
        }

        /// <summary>
        /// Forwards only the registered address, so a client that wants the details must ask for
        /// them with GetDomainByAddress.
        /// </summary>
        void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainRegistered(e.Item));
        }

        /// <summary>
        /// Raised before the domain is removed, so clients are told while it can still be looked
        /// up.
        /// </summary>
        void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainToBeDeregistered(e.Item));
        }

        /// <summary>
        /// Picks the announcement by the runtime type of the arguments. The first match wins and
        /// returns, and any other type is dropped without a notification.
        /// </summary>
        void OnDomainPropertyChanged(object sender, EventArgs e)
        {
            var nameChanged = e as NameChangedEventArgs<Address>;
            if (nameChanged != null)
            {
                AnnounceNameChanged(nameChanged);
                return;
            }

            var networkStatus = e as NetworkStatusEventArgs<Address>;
            if (networkStatus != null)
            {
                AnnounceNetworkStatusChanged(networkStatus);
                return;
            }

            var tagsChanged = e as TagsEventArgs<Address>;
            if (tagsChanged != null)
            {
                AnnounceTagsChanged(tagsChanged);
                return;
            }

            var aliasing = e as AliasingConfigurationEventArgs;
            if (aliasing != null)
            {
                AnnounceAliasingConfigurationChanged(aliasing);
                return;
            }
        }

        /// <summary>
        /// Clients receive only the address, not the new grouping.
        /// </summary>
        void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            AnnounceGroupChanged(e);
        }

        void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            AnnounceLayersChanged(e);
        }

        void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagCreated(e.Item));
        }

        void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagDestroyed(e.Item));
        }

        /// <summary>
        /// Reordering and sorting both send the same callback with no arguments, so clients must
        /// fetch the full list again with GetGlobalTags.
        /// </summary>
        void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagsReordered());
        }

        void OnTagsSorted(object sender, EventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagsReordered());
        }

        void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLogicalRegistered(e.Item));
        }

        void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLogicalDeregistered(e.Item));
        }

        void AnnounceNameChanged(NameChangedEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainNameChanged(e.Id, e.NewName));
        }

        void AnnounceNetworkStatusChanged(NetworkStatusEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainNetworkStatusChanged(e.Id, e.Status));
        }

        /// <summary>
        /// The mixed ITag array is split inside the lambda, each time it runs. Null tags give two
        /// empty arrays, and a tag that is neither a Tag nor a GlobalTagReference appears in
        /// neither array.
        /// </summary>
        void AnnounceTagsChanged(TagsEventArgs<Address> e)
        {
            MakeAnnouncement(callback =>
            {
                ITag[] tags = e.Tags;
                Tag[] localTags = (tags != null) ? tags.OfType<Tag>().ToArray() : new Tag[] { };
                GlobalTagReference[] globalTags = (tags != null) ? tags.OfType<GlobalTagReference>().ToArray() : new GlobalTagReference[] { };
                callback.HandleDomainTagsChanged(e.Id, localTags, globalTags);
            });
        }

        /// <summary>
        /// The callback receives the new configuration only and no domain address.
        /// </summary>
        void AnnounceAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration));
        }

        void AnnounceGroupChanged(DomainGroupingEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleDomainGroupChanged(e.Address));
        }

        void AnnounceLayersChanged(LayersEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainLayersChanged(e.Id, e.Layers));
        }

        void OnLabelAssociationRegistered(object sender, LabelAssociationEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleLabelAssociationRegistered(e.LabelAssociation));
        }

        void OnLabelAssociationChanged(object sender, LabelAssociationEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleLabelAssociationChanged(e.LabelAssociation));
        }

        /// <summary>
        /// Deregistration uses RegistrationEventArgs with an Address and passes only that address,
        /// whereas registration and change pass the whole LabelAssociation.
        /// </summary>
        void OnLabelAssociationDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLabelAssociationDeregistered(e.Item));
        }

        /// <summary>
        /// Removes exactly the handlers added in the constructor. The finally block makes sure
        /// base.Dispose still runs if an unsubscription throws, for example when
        /// NetManagerComponent.Instance is null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Domains.DomainRegistered -= OnDomainRegistered;
                    Domains.DomainToBeDeregistered -= OnDomainToBeDeregistered;
                    Domains.DomainPropertyChanged -= OnDomainPropertyChanged;
                    Domains.DomainGroupChanged -= OnDomainGroupChanged;
                    Domains.DomainLayersChanged -= OnDomainLayersChanged;

                    GlobalTags.TagRegistered -= OnTagRegistered;
                    GlobalTags.TagDeregistered -= OnTagDeregistered;
                    GlobalTags.TagReordered -= OnTagReordered;
                    GlobalTags.TagsSorted -= OnTagsSorted;

                    LogicalDevices.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
                    LogicalDevices.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;
                    LabellingManager.Instance.LabelAssociationRegistered -= OnLabelAssociationRegistered;
                    LabellingManager.Instance.LabelAssociationChanged -= OnLabelAssociationChanged;
                    LabellingManager.Instance.LabelAssociationDeregistered -= OnLabelAssociationDeregistered;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Exported as IDescribesService, so NetworkClientServicesMefService receives it among its
        /// imported descriptors and opens the service.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IDescribesService))]
        sealed class ServiceDescription : ServiceDescriptor<NetQueryService, INetQueryService>
        {
            public ServiceDescription()
            {
            }
        }
    }
}
