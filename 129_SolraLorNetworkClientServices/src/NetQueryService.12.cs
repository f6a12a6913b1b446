/*
 * A single shared, concurrently called WCF service that answers queries about domains, host
 * groups, global tags and logical devices, and pushes registry changes out to client callbacks.
 * The constructor subscribes eight handlers across the domain, global-tag and logical-device
 * registries, and DeleteAssembly(true) detaches the same eight before base cleanup runs. Every
 * handler wraps its change in a delegate taking an INetQueryServiceCallback and hands it to
 * DisconnectDeployment. Domain property changes arrive as plain EventArgs and are dispatched by
 * runtime type to one of four narrower handlers. Each query interface reports its own version
 * number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// One instance serves all sessions and ConcurrencyMode.Multiple lets calls and registry events
    /// run on several threads at once, so members must not rely on per-call state.
    /// AddressFilterMode.Any accepts messages whatever their To address, and MaxItemsInObjectGraph
    /// removes the serializer's item limit for large replies.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        AddressFilterMode = AddressFilterMode.Any,
        MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class NetQueryService
        :
            ViewSettingsRegistryTree<INetQueryServiceCallback>,
            INetQueryService
    {
        #region Fields

        /// <summary>
        /// Each interface's version method returns its own constant, so one contract can be
        /// versioned without changing the others.
        /// </summary>
        public const int NetQueryServiceVersionNumber = 1;
        public const int QueriesDomainsVersionNumber = 1;
        public const int QueriesTagsVersionNumber = 1;
        public const int QueriesLogicalsVersionNumber = 1;
        private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";
        /// <summary>
        /// Static, so every use of this service writes to one trace source, which is passed to the
        /// base class together with ServiceName.
        /// </summary>
        private static readonly SeverityTraceSource ServiceTrace =
            new SeverityTraceSource(ServiceName, true);

        #endregion

        #region Constructors

        /// <summary>
        /// The registries are reached through properties that resolve the singleton on each access.
        /// Unsubscribing in DeleteAssembly therefore detaches these handlers only if those
        /// properties return the same registry objects then as they do here.
        /// </summary>
        public NetQueryService()
            : base(ServiceName, ServiceTrace)
        {
            DomainRegistry.DomainRegistered += OnDomainRegistered;
            DomainRegistry.DomainToBeDeregistered += OnDomainToBeDeregistered;
            DomainRegistry.DomainPropertyChanged += OnDomainPropertyChanged;
            DomainRegistry.DomainGroupChanged += OnDomainGroupChanged;
            GlobalTagRegistry.TagRegistered += OnGlobalTagRegistered;
            GlobalTagRegistry.TagDeregistered += OnGlobalTagDeregistered;
            LogicalDeviceRegistry.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
            LogicalDeviceRegistry.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;
        }

        #endregion

        private static DomainsManager DomainRegistry
        {
            get { return IconScopeRegistryTree.Instance.GenerateBookmarkAndTestStream.Domains; }
        }

        private static GlobalTagsRegistry GlobalTagRegistry
        {
            get { return IconScopeRegistryTree.Instance.GenerateBookmarkAndTestStream.GlobalTagsRegistry; }
        }

        private static LogicalDevicesRegistry LogicalDeviceRegistry
        {
            get { return IconScopeRegistryTree.Instance.GenerateBookmarkAndTestStream.LogicalDevicesRegistry; }
        }

        #region INetQueryService Members

        int INetQueryService.NetQueryServiceVersion()
        {
            return NetQueryServiceVersionNumber;
        }

        #endregion

        #region IQueriesDomains Members

        int IQueriesDomains.QueriesDomainsVersion()
        {
            return QueriesDomainsVersionNumber;
        }

        /// <summary>
        /// An unknown address yields null rather than an exception. A found domain is wrapped in a
        /// DomainSerializationContainer before it is returned.
        /// </summary>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
        {
            var domain = DomainRegistry.GetDomain(address);
            if (domain == null)
            {
                return null;
            }
            return new DomainSerializationContainer(domain);
        }

        /// <summary>
        /// An unknown group name gives an empty array. Members that are not Host are dropped by
        /// OfType, so a group holding two hosts and one other domain returns two IDs.
        /// </summary>
        HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
        {
            Dictionary<Index, Domain> hosts;
            if (!DomainRegistry.AllGroups.TryGetValue(groupName, out hosts))
            {
                return new HostID[0];
            }

            return hosts.Values.OfType<Host>().Select(host => host.Address.HostID).ToArray();
        }

        /// <summary>
        /// Both an unknown address and a domain that is not a Host return GroupingID.None, so
        /// callers cannot tell these cases apart from a host whose grouping is None.
        /// </summary>
        GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
        {
            var host = DomainRegistry.GetDomain(new Address(hostId)) as Host;
            if (host == null)
            {
                return GroupingID.None;
            }
            return host.GroupingID;
        }

        #endregion

        #region IQueriesTags Members

        int IQueriesTags.QueriesTagsVersion()
        {
            return QueriesTagsVersionNumber;
        }

        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            // The registry's array is returned as AllTags gives it, with no copy made here.
            return GlobalTagRegistry.AllTags;
        }

        #endregion

        #region IQueriesLogicals Members

        int IQueriesLogicals.QueriesLogicalsVersion()
        {
            return QueriesLogicalsVersionNumber;
        }

        /// <summary>
        /// The query is built from every logical device domain, shaped by ioStyle, then narrowed by
        /// the filters and flag. Only the addresses of the resulting slots reach the client.
        /// </summary>
        Address[] IQueriesLogicals.GetLogicals(string[] filters, bool flag, RoutingAssignerArgs.IoStyle ioStyle)
        {
            var query = MenuSiteRegistryTree.ConnectWindow(LogicalDeviceRegistry.AllLogicalDeviceDomains, ioStyle);
            var slots = MenuSiteRegistryTree.TestStream(query, filters, flag);
            return slots.Select(slot => slot.Address).ToArray();
        }

        #endregion

        #region Event handlers

        private void OnDomainRegistered(
            object sender,
            RegistrationEventArgs<Address> e)
        {
            // The delegate captures e, so each callback receives the address carried by this
            // event.
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainRegistered(e.Item); });
        }

        private void OnDomainToBeDeregistered(
            object sender,
            RegistrationEventArgs<Address> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainToBeDeregistered(e.Item); });
        }

        /// <summary>
        /// The checks run in a fixed order and the first type that matches wins and returns. An
        /// argument of any other type is ignored, and no callback is raised for it.
        /// </summary>
        private void OnDomainPropertyChanged(
            object sender,
            EventArgs e)
        {
            var nameChangedEventArgs = e as NameChangedEventArgs<Address>;
            if (nameChangedEventArgs != null)
            {
                var localArgs = nameChangedEventArgs;
                OnDomainNameChanged(localArgs);
                return;
            }

            var statusChangedEventArgs = e as NetworkStatusEventArgs<Address>;
            if (statusChangedEventArgs != null)
            {
                var localArgs = statusChangedEventArgs;
                OnDomainNetworkStatusChanged(localArgs);
                return;
            }

            var tagsEventArgs = e as TagsEventArgs<Address>;
            if (tagsEventArgs != null)
            {
                var localArgs = tagsEventArgs;
                OnDomainTagsChanged(localArgs);
                return;
            }

            var aliasingConfigurationEventArgs = e as AliasingConfigurationEventArgs;
            if (aliasingConfigurationEventArgs != null)
            {
                var localArgs = aliasingConfigurationEventArgs;
                OnDomainAliasingConfigurationChanged(localArgs);
            }
        }

        /// <summary>
        /// Only e.Address is forwarded to clients, through NotifyDomainGroupChanged.
        /// </summary>
        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            NotifyDomainGroupChanged(e);
        }

        private void OnGlobalTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagCreated(e.Item); });
        }

        private void OnGlobalTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagDestroyed(e.Item); });
        }

        private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleLogicalRegistered(e.Item); });
        }

        private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleLogicalDeregistered(e.Item); });
        }

        private void OnDomainNameChanged(NameChangedEventArgs<Address> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainNameChanged(e.Id, e.NewName); });
        }

        private void OnDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainNetworkStatusChanged(e.Id, e.Status); });
        }

        /// <summary>
        /// The tag split runs inside the delegate, so it is recomputed on each invocation of that
        /// delegate. Null Tags gives two empty arrays, and entries of any other type are dropped.
        /// For example, two Tag items and one GlobalTagReference produce arrays of length 2 and 1.
        /// </summary>
        private void OnDomainTagsChanged(TagsEventArgs<Address> e)
        {
            DisconnectDeployment(
                delegate(INetQueryServiceCallback callback)
                    {
                        var tags = e.Tags;
                        var localTags = tags != null ? tags.OfType<Tag>().ToArray() : new Tag[0];
                        var globalTags = tags != null ? tags.OfType<GlobalTagReference>().ToArray() : new GlobalTagReference[0];

                        callback.HandleDomainTagsChanged(e.Id, localTags, globalTags);
                    });
        }

        private void OnDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration); });
        }

        private void NotifyDomainGroupChanged(DomainGroupingEventArgs e)
        {
            DisconnectDeployment(delegate(INetQueryServiceCallback callback) { callback.HandleDomainGroupChanged(e.Address); });
        }

        #endregion

        /// <summary>
        /// Handlers are detached only when disposing is true. The finally block makes
        /// base.DeleteAssembly run even if removing a handler throws.
        /// </summary>
        protected override void DeleteAssembly(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DomainRegistry.DomainRegistered -= OnDomainRegistered;
                    DomainRegistry.DomainToBeDeregistered -= OnDomainToBeDeregistered;
                    DomainRegistry.DomainPropertyChanged -= OnDomainPropertyChanged;
                    DomainRegistry.DomainGroupChanged -= OnDomainGroupChanged;

                    GlobalTagRegistry.TagRegistered -= OnGlobalTagRegistered;
                    GlobalTagRegistry.TagDeregistered -= OnGlobalTagDeregistered;

                    LogicalDeviceRegistry.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
                    LogicalDeviceRegistry.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;
                }
            }
            finally
            {
                base.DeleteAssembly(disposing);
            }
        }

        #region Nested Type: ServiceRegistration

        /// <summary>
        /// The MEF export publishes this service and its contract as a ControlStreamRegistryTree.
        /// </summary>
        [Export(typeof(ControlStreamRegistryTree))]
        private class ServiceRegistration
            :
                StreamCollectionRegistryTree<NetQueryService, INetQueryService>
        {
        }

        #endregion
    }
}
