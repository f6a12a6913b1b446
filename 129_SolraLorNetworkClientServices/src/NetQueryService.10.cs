/*
 * Exposes the network model in the shared NetManager to remote clients as one WCF service. Request
 * methods read domains, groups, hosts, global tags and logical devices from the registries reached
 * through NetManagerAccessor.Instance. The constructor wires eleven registry events to handlers
 * that push each change to callback clients through MakeAnnouncement. NetManagerAccessor must
 * already be constructed when this service is created, since the constructor and every query
 * dereference its static Instance. Dispose removes the same eleven subscriptions before the base
 * disposal runs.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.ServiceModel;

    using PRIRORA.NetworkUtils;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.SolraLor.Logicals;
    using PRIRORA.SolraLor.Remote;
    using PRIRORA.SolraLor.Remote.Services.Logicals;
    using PRIRORA.SolraLor.Tagging;

    using PRIRORA.Severity;

    /// <summary>
    /// One service object serves every session, and calls may run concurrently, so query methods
    /// and event handlers can execute on several threads at once. The class keeps no instance
    /// fields beyond what its base holds. AddressFilterMode.Any accepts messages whatever their To
    /// address.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        AddressFilterMode = AddressFilterMode.Any,
        MaxItemsInObjectGraph = Int32.MaxValue)]
    internal sealed class NetQueryService :
        PRIRORA.RemotingFramework.ServiceWithCallback<INetQueryServiceCallback>,
        INetQueryService
    {
        /// <summary>
        /// Subscription happens here, so registry events raised before this object exists are never
        /// announced. Each registry getter dereferences NetManagerAccessor.Instance, so it must be
        /// non-null or construction fails with a NullReferenceException.
        /// </summary>
        public NetQueryService()
            : base(ServiceName, trace)
        {
            DomainManager.DomainRegistered +=
                OnDomainRegistered;
            DomainManager.DomainToBeDeregistered +=
                OnDomainToBeDeregistered;
            DomainManager.DomainPropertyChanged +=
                OnDomainPropertyChanged;
            DomainManager.DomainGroupChanged +=
                OnDomainGroupChanged;
            DomainManager.DomainLayersChanged +=
                OnDomainLayersChanged;
            TagsRegistry.TagRegistered +=
                OnTagRegistered;
            TagsRegistry.TagDeregistered +=
                OnTagDeregistered;
            TagsRegistry.TagReordered +=
                OnTagReordered;
            TagsRegistry.TagsSorted +=
                OnTagsSorted;
            LogicalDevices.LogicalDeviceRegistered +=
                OnLogicalDeviceRegistered;
            LogicalDevices.LogicalDeviceDeregistered +=
                OnLogicalDeviceDeregistered;
        }

        #region field.

        /// <summary>
        /// Serves both as the service name handed to the base class and as the trace source name.
        /// </summary>
        private const string ServiceName =
            "SolraLor.NetworkClientServices.NetQueryService";

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(ServiceName);

        #endregion

        #region property.

        /// <summary>
        /// Resolved on every access rather than cached. Dispose relies on this getter and the two
        /// below returning the same registry objects as at construction, so that each -= removes
        /// the handler that was added.
        /// </summary>
        private static DomainsManager DomainManager
        {
            get
            {
                return NetManagerAccessor.Instance.
                    ResolveDeploymentAndDisconnectNetwork.Domains;
            }
        }

        private static GlobalTagsRegistry TagsRegistry
        {
            get
            {
                return NetManagerAccessor.Instance.
                    ResolveDeploymentAndDisconnectNetwork.GlobalTagsRegistry;
            }
        }

        private static LogicalDevicesRegistry LogicalDevices
        {
            get
            {
                return NetManagerAccessor.Instance.
                    ResolveDeploymentAndDisconnectNetwork.LogicalDevicesRegistry;
            }
        }

        #endregion

        #region constant.

        public const int currentWindow = 1,
                         valuesHeader = 1,
                         parentNames = 1,
                         firstCategory = 1;

        #endregion

        #region IQueriesDomains Members

        /// <summary>
        /// Exporting this descriptor as IDescribesService lets ServicesBootstrapper's ImportMany
        /// find it and build and open the service. It has no members of its own.
        /// </summary>
        [Export(typeof(PRIRORA.RemotingFramework.IDescribesService))]
        private class NetQueryServiceDescriptor : PRIRORA.RemotingFramework.ServiceDescriptor<NetQueryService, INetQueryService>
        {
        }

        int
        PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.QueriesDomainsVersion()
        {
            return 1;
        }

        /// <summary>
        /// Returns null rather than a fault when no domain has the address. A found domain is
        /// wrapped in DomainSerializationContainer for transfer.
        /// </summary>
        DomainSerializationContainer
        PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetDomainByAddress(
            Address address)
        {
            var domain = DomainManager.GetDomain(
                address);

            if (domain == null)
            {
                return null;
            }
            else
            {
                return new DomainSerializationContainer(domain);
            }
        }

        /// <summary>
        /// Looks the name up in AllGroups, whose entries map an Index to a Domain. Only members
        /// that are Host instances contribute: a group with two hosts and one other domain yields
        /// two HostIDs, and a group of non-hosts yields an empty array. An unknown name also gives
        /// an empty array rather than null.
        /// </summary>
        HostID[]
        PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetHostIdsInGroup(
            String groupName)
        {
            var group = default(Dictionary<Index, Domain>);

            if (DomainManager.AllGroups.TryGetValue(
                groupName, out group))
            {
                return
                    group.Values.
                    OfType<Host>().
                    Select(
                        host => host.Address.HostID).
                    ToArray();
            }
            else
            {
                return new HostID[0];
            }
        }

        /// <summary>
        /// Wraps the HostID in an Address to find the domain. A missing address and a domain that
        /// is not a Host both give GroupingID.None, so callers cannot tell the two apart.
        /// </summary>
        GroupingID
        PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetHostGroupingId(
            HostID hostId)
        {
            var host = DomainManager.GetDomain(
                new Address(hostId)) as Host;

            if (host == null)
            {
                return GroupingID.None;
            }
            else
            {
                return host.GroupingID;
            }
        }

        /// <summary>
        /// Declared public rather than as an explicit interface member. It reads the local ID
        /// straight from the NetManager.
        /// </summary>
        public HostID
        GetLocalHostId()
        {
            return NetManagerAccessor.Instance.ResolveDeploymentAndDisconnectNetwork.LocalID;
        }

        #endregion

        #region IQueriesTags Members

        int
        PRIRORA.SolraLor.Remote.Tagging.IQueriesTags.QueriesTagsVersion()
        {
            return 1;
        }

        /// <summary>
        /// Returns the registry's AllTags as it comes; no filtering happens here.
        /// </summary>
        GlobalTag[]
        PRIRORA.SolraLor.Remote.Tagging.IQueriesTags.GetGlobalTags()
        {
            return TagsRegistry.AllTags;
        }

        #endregion

        #region IQueriesLogicals Members

        int
        PRIRORA.SolraLor.Remote.Logicals.IQueriesLogicals.QueriesLogicalsVersion()
        {
            return 1;
        }

        /// <summary>
        /// Narrows all logical device domains by I/O style first, then passes tags and matchAllTags
        /// unchanged to FilterLogicalsByTags. Finally it projects each remaining slot to its
        /// Address.
        /// </summary>
        Address[]
        PRIRORA.SolraLor.Remote.Logicals.IQueriesLogicals.GetLogicals(
            String[] tags, Boolean matchAllTags, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            return LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle).FilterLogicalsByTags(tags, matchAllTags).Select(
                slot => slot.Address).ToArray();
        }

        #endregion

        #region INetQueryService Members

        int
        INetQueryService.NetQueryServiceVersion()
        {
            return 1;
        }

        #endregion

        #region event handler.

        /// <summary>
        /// Each handler hands MakeAnnouncement an action that calls one callback method with data
        /// from the event. The lambda captures e, so the values sent are those of this event.
        /// </summary>
        private void
        OnDomainRegistered(
            Object sender,
            RegistrationEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleDomainRegistered(
                        e.Item));
        }

        private void
        OnDomainToBeDeregistered(
            Object sender,
            RegistrationEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleDomainToBeDeregistered(
                        e.Item));
        }

        /// <summary>
        /// Dispatches on the runtime type of e, and the first matching type wins and returns. An
        /// EventArgs of any other type is dropped without an announcement.
        /// </summary>
        private void
        OnDomainPropertyChanged(
            Object sender,
            EventArgs e)
        {
            var nameChanged =
                e as NameChangedEventArgs<Address>;

            if (nameChanged != null)
            {
                AnnounceNameChanged(
                    nameChanged);

                return;
            }

            var statusChanged =
                e as NetworkStatusEventArgs<Address>;

            if (statusChanged != null)
            {
                AnnounceNetworkStatusChanged(
                    statusChanged);

                return;
            }

            var tagsChanged =
                e as TagsEventArgs<Address>;

            if (tagsChanged != null)
            {
                AnnounceTagsChanged(
                    tagsChanged);

                return;
            }

            var aliasingChanged =
                e as AliasingConfigurationEventArgs;

            if (aliasingChanged != null)
            {
                AnnounceAliasingConfigurationChanged(
                    aliasingChanged);

                return;
            }
        }

        /// <summary>
        /// Only the changed domain's Address is sent. Clients get the new grouping through the
        /// query methods, for example GetHostGroupingId for a host.
        /// </summary>
        private void
        OnDomainGroupChanged(
            Object sender,
            DomainGroupingEventArgs e)
        {
            AnnounceGroupChanged(
                e);
        }

        private void
        OnDomainLayersChanged(
            Object sender,
            LayersEventArgs<Address> e)
        {
            AnnounceLayersChanged(
                e);
        }

        private void
        OnTagRegistered(
            Object sender,
            RegistrationEventArgs<GlobalTag> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleGlobalTagCreated(
                        e.Item));
        }

        private void
        OnTagDeregistered(
            Object sender,
            RegistrationEventArgs<GlobalTag> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleGlobalTagDestroyed(
                        e.Item));
        }

        /// <summary>
        /// A single-tag reorder and a full sort both send HandleGlobalTagsReordered with no
        /// arguments. The moved tag in e is not passed on, so clients see the new order only
        /// through GetGlobalTags.
        /// </summary>
        private void
        OnTagReordered(
            Object sender,
            RegistrationEventArgs<GlobalTag> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleGlobalTagsReordered());
        }

        private void
        OnTagsSorted(
            Object sender,
            EventArgs e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleGlobalTagsReordered());
        }

        private void
        OnLogicalDeviceRegistered(
            Object sender,
            RegistrationEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleLogicalRegistered(
                        e.Item));
        }

        private void
        OnLogicalDeviceDeregistered(
            Object sender,
            RegistrationEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleLogicalDeregistered(
                        e.Item));
        }

        private void
        AnnounceNameChanged(
            NameChangedEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleDomainNameChanged(
                        e.Id,
                        e.NewName));
        }

        private void
        AnnounceNetworkStatusChanged(
            NetworkStatusEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb => cb.HandleDomainNetworkStatusChanged(
                        e.Id,
                        e.Status));
        }

        /// <summary>
        /// Splits the mixed tag collection into plain Tag and GlobalTagReference arrays for the
        /// callback. Elements of neither type are dropped, and a null Tags gives two empty arrays.
        /// For two Tag objects and one GlobalTagReference, the callback receives arrays of length
        /// two and one. The split runs inside the action, so it repeats each time the action is
        /// invoked.
        /// </summary>
        private void
        AnnounceTagsChanged(
            TagsEventArgs<Address> e)
        {
            this.
            MakeAnnouncement(
                cb =>
                {
                    var tags =
                        e.Tags;

                    var plainTags =
                        tags != null ?
                        tags.OfType<Tag>().ToArray() :
                        new Tag[0];

                    var globalTags =
                        tags != null ?
                        tags.OfType<GlobalTagReference>().ToArray() :
                        new GlobalTagReference[0];

                    cb.HandleDomainTagsChanged(
                        e.Id,
                        plainTags,
                        globalTags);
                });
        }

        private void
        AnnounceAliasingConfigurationChanged(
            AliasingConfigurationEventArgs e)
        {
            this.
            MakeAnnouncement(
                cb =>
                    cb.HandleDomainAliasingConfigurationChanged(
                        e.AliasingConfiguration));
        }

        private void
        AnnounceGroupChanged(
            DomainGroupingEventArgs e)
        {
            this.
                MakeAnnouncement(
                    cb =>
                        cb.HandleDomainGroupChanged(
                            e.Address));
        }

        private void
        AnnounceLayersChanged(
            LayersEventArgs<Address> e)
        {
            this.
                MakeAnnouncement(
                    cb =>
                        cb.HandleDomainLayersChanged(
                            e.Id,
                            e.Layers));
        }

        /// <summary>
        /// Unsubscribes only when disposing is true. The finally block makes base.Dispose run even
        /// if resolving a registry or removing a handler throws.
        /// </summary>
        protected override void
        Dispose(
            Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    DomainManager.DomainRegistered -=
                        OnDomainRegistered;
                    DomainManager.DomainToBeDeregistered -=
                        OnDomainToBeDeregistered;
                    DomainManager.DomainPropertyChanged -=
                        OnDomainPropertyChanged;
                    DomainManager.DomainGroupChanged -=
                        OnDomainGroupChanged;
                    DomainManager.DomainLayersChanged -=
                        OnDomainLayersChanged;
                    TagsRegistry.TagRegistered -=
                        OnTagRegistered;
                    TagsRegistry.TagDeregistered -=
                        OnTagDeregistered;
                    TagsRegistry.TagReordered -=
                        OnTagReordered;
                    TagsRegistry.TagsSorted -=
                        OnTagsSorted;
                    LogicalDevices.LogicalDeviceRegistered -=
                        OnLogicalDeviceRegistered;
                    LogicalDevices.LogicalDeviceDeregistered -=
                        OnLogicalDeviceDeregistered;
                }
            }
            finally
            {
                base.
                    Dispose(
                        disposing);
            }
        }

        #endregion
    }
}
