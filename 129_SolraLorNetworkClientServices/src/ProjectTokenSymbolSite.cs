/*
 * A WCF singleton service that answers remote queries about domains, hosts, global tags, label
 * associations and logical devices, and pushes change notifications to subscribed callback
 * clients. The constructor attaches handlers to events on the domains manager, the global tags
 * registry, the logical devices registry and the labelling manager, all reached through static
 * shortcuts into the shared activator context, and Dispose detaches the same handlers. Each query
 * method other than the version methods names the current thread, reads from those shared
 * registries, traces and swallows any exception, clears the thread name in a finally block, and
 * returns null, an empty array or a default ID on failure. Each event handler builds a lambda that
 * calls the matching INetQueryServiceCallback method and hands it to MakeAnnouncement, inherited
 * from the base class. A nested descriptor exported through MEF ties the implementation to its
 * contract.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Worker class implementing <see cref="INetQueryService"/>. 
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        AddressFilterMode = AddressFilterMode.Any,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
    {
        /// <summary>
        /// The version of the latest message of <see cref="INetQueryServiceCallback"/>. 
        /// </summary>
        public const int CallbackMessageVersion = 1;
        /// <summary>
        /// Message versions for each query contract; all currently equal 1, the same value the
        /// corresponding version methods below return as a literal.
        /// </summary>
        public const int DomainsMessageVersion = 1;
        public const int TagsMessageVersion = 1;
        public const int LabelAssociationsMessageVersion = 1;
        public const int LogicalsMessageVersion = 1;

        /// <summary>
        /// Represents the options for this service, to differentiate it from other
        /// services implementing the <see cref="INetQueryService"/> contract.
        /// </summary>
        private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

        /// <summary>
        /// The shared instance for this class's trace source.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(NetQueryService.ServiceName);

        /// <summary>
        /// Convenience shortcut for the domains manager.
        /// </summary>
        private static DomainsManager Domains { get { return ActivatorContextSymbolSite.Instance.PrintImage.Domains; } }

        /// <summary>
        /// Convenience shortcut for the tag domains registry.
        /// </summary>
        private static GlobalTagsRegistry TagsRegistry { get { return ActivatorContextSymbolSite.Instance.PrintImage.GlobalTagsRegistry; } }

        /// <summary>
        /// Convenience shortcut for the logical device domains registry.
        /// </summary>
        private static LogicalDevicesRegistry LogicalsRegistry { get { return ActivatorContextSymbolSite.Instance.PrintImage.LogicalDevicesRegistry; } }

        #region Constructors

        /// <summary>
        /// Inititializes a new instance of the <see cref="NetQueryService"/> class.
        /// </summary>
        public NetQueryService() :
            base(NetQueryService.ServiceName, Tracer)
        {
            // initialize domains manager
            Domains.DomainRegistered += this.OnDomainRegistered;
            // Because the ServiceBehavior sets InstanceContextMode.Single, WCF uses one instance
            // of this class for the host, so these handlers are attached once. Until Dispose
            // removes them, the registries hold references to this instance through the delegates.
            Domains.DomainToBeDeregistered += this.OnDomainToBeDeregistered;
            Domains.DomainPropertyChanged += this.OnDomainPropertyChanged;
            Domains.DomainGroupChanged += this.OnDomainGroupChanged;
            Domains.DomainLayersChanged += this.OnDomainLayersChanged;

            // initialize global tags registry
            TagsRegistry.TagRegistered += this.OnTagRegistered;
            // Both TagReordered and TagsSorted are wired up, and later both map to the same
            // callback.
            TagsRegistry.TagDeregistered += this.OnTagDeregistered;
            TagsRegistry.TagReordered += this.OnTagReordered;
            TagsRegistry.TagsSorted += this.OnTagsSorted;

            // initialize logical devices registry
            LogicalsRegistry.LogicalDeviceRegistered += this.OnLogicalDeviceRegistered;
            // Logical device events carry only an Address, which is forwarded to clients
            // unchanged.
            LogicalsRegistry.LogicalDeviceDeregistered += this.OnLogicalDeviceDeregistered;

            // initialize labelAssociations.
            LabellingManager.Instance.LabelAssociationRegistered += this.OnLabelAssociationRegistered;
            // Registered and changed events carry a LabelAssociationEventArgs, but deregistration
            // carries RegistrationEventArgs<Address>, so clients receive only the address of the
            // removed association.
            LabellingManager.Instance.LabelAssociationChanged += this.OnLabelAssociationChanged;
            LabellingManager.Instance.LabelAssociationDeregistered += this.OnLabelAssociationDeregistered;
        }
        #endregion // Constructors

        #region Disposer
        /// <summary>
        /// Disposes of unmanaged resources managed by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even if detaching one of the handlers throws.
            try
            {
                // Handlers are detached only on explicit disposal, not on the finalizer path.
                if (disposing)
                {
                    // Each removal mirrors an addition in the constructor. A handler added there
                    // but not removed here keeps this instance reachable from the registries and
                    // keeps it announcing events after disposal.
                    Domains.DomainRegistered -= this.OnDomainRegistered;
                    Domains.DomainToBeDeregistered -= this.OnDomainToBeDeregistered;
                    Domains.DomainPropertyChanged -= this.OnDomainPropertyChanged;
                    Domains.DomainGroupChanged -= this.OnDomainGroupChanged;
                    Domains.DomainLayersChanged -= this.OnDomainLayersChanged;

                    TagsRegistry.TagRegistered -= this.OnTagRegistered;
                    TagsRegistry.TagDeregistered -= this.OnTagDeregistered;
                    TagsRegistry.TagReordered -= this.OnTagReordered;
                    TagsRegistry.TagsSorted -= this.OnTagsSorted;

                    LogicalsRegistry.LogicalDeviceRegistered -= this.OnLogicalDeviceRegistered;
                    LogicalsRegistry.LogicalDeviceDeregistered -= this.OnLogicalDeviceDeregistered;

                    LabellingManager.Instance.LabelAssociationRegistered -= this.OnLabelAssociationRegistered;
                    LabellingManager.Instance.LabelAssociationChanged -= this.OnLabelAssociationChanged;
                    LabellingManager.Instance.LabelAssociationDeregistered -= this.OnLabelAssociationDeregistered;
                }
            }
            finally
            {
                // Base disposal runs last, after every handler has been detached, so no
                // announcement is attempted through a disposed base.
                base.Dispose(disposing);
            }
        }
        #endregion // Disposer

        #region INetQueryService

        /// <summary>
        /// Version of the INetQueryService contract itself, separate from the per-contract query
        /// versions.
        /// </summary>
        int INetQueryService.NetQueryServiceVersion() { return 1; }

        #endregion // INetQueryService 

        #region IQueriesDomains

        /// <summary>
        /// Returns the version number representing messages that can be sent to
        /// the server through this service. This is used for interoperation
        /// when the message version on the client does not match the message
        /// version of the server.
        /// </summary>
        /// <returns>The latest message version.</returns>
        int IQueriesDomains.QueriesDomainsVersion() { return 1; }

        /// <summary>
        /// Looks up the domain for the address and wraps it in a serializable container. An unknown
        /// address and a thrown exception both yield null, so callers cannot tell the two apart.
        /// </summary>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
        {
            try
            {
                // ConcurrencyMode.Multiple lets calls run at once on different threads. The name
                // is set first and cleared in finally so it never outlives this call.
                ThreadManager.AddAndSetDebugName("NetQueryService.GetDomainByAddress");
                var domain = Domains.GetDomain(address);
                if (domain != null)
                {
                    return new DomainSerializationContainer(domain);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the client receives null instead of
                // a fault.
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetDomainByAddress: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached when the lookup found nothing or the try block threw.
            return null;
        }

        /// <summary>
        /// Resolves a group name to the host IDs of its members. For example, a group holding two
        /// hosts and one non-host domain returns two IDs, and an unknown name returns an empty
        /// array.
        /// </summary>
        HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostIdsInGroup");

                if (Domains.AllGroups.TryGetValue(groupName, out var domainsInGroup))
                {
                    // OfType<Host> drops group members that are not hosts before their host IDs
                    // are projected.
                    return domainsInGroup.Values.OfType<Host>().Select(t => t.Address.HostID).ToArray();
                }
                // An unknown group returns an empty array rather than null, matching the failure
                // result below.
                return Array.Empty<HostID>();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetHostIdsInGroup: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Only reached after an exception, since both branches of the try block return.
            return Array.Empty<HostID>();
        }

        /// <summary>
        /// Builds an address from the host ID and casts the domain with as, so a missing domain and
        /// a domain that is not a Host both give GroupingID.None.
        /// </summary>
        GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostGroupingId");
                var host = Domains.GetDomain(new Address(hostId)) as Host;
                return host != null ? host.GroupingID : GroupingID.None;
            }
            catch (Exception ex)
            {
                // After logging, control falls through to GroupingID.None, the same value returned
                // for an unknown host.
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetHostGroupingId: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return GroupingID.None;
        }

        /// <summary>
        /// Returns the local ID held by the shared activator context, or HostID.Default if reading
        /// it throws.
        /// </summary>
        HostID IQueriesDomains.GetLocalHostId()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLocalHostId");
                return ActivatorContextSymbolSite.Instance.PrintImage.LocalId;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetLocalHostId: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return HostID.Default;
        }

        /// <summary>
        /// Delegates to SubHostIdProviderManager by provider name and returns null if that call
        /// throws.
        /// </summary>
        SubHostIdProvider IQueriesDomains.GetSubHostIdProvider(string providerName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetSubHostIdProvider");
                return SubHostIdProviderManager.GetProvider(providerName);
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetSubHostIdProvider: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return null;
        }
        #endregion // IQueriesDomains

        #region IQueriesTags

        /// <summary>
        /// Returns the version number representing messages that can be sent to
        /// the server through this service. This is used for interoperation
        /// when the message version on the client does not match the message
        /// version of the server.
        /// </summary>
        /// <returns>The latest message version.</returns>
        int IQueriesTags.QueriesTagsVersion() { return 1; }

        /// <summary>
        /// Returns the registry's AllTags value as is; on an exception an empty array is returned
        /// instead.
        /// </summary>
        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetGlobalTags");
                return TagsRegistry.AllTags;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetGlobalTags: Encountered exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<GlobalTag>();
        }
        #endregion // IQueriesTags

        #region IQueriesLabelAssociations

        /// <summary>
        /// Returns the version number representing messages that can be sent to
        /// the server through this service. This is used for interoperation
        /// when the message version on the client does not match the message
        /// version of the server.
        /// </summary>
        /// <returns>The latest message version.</returns>
        int IQueriesLabelAssociations.QueriesLabelAssociationsVersion() { return 1; }

        /// <summary>
        /// Only the labelling system registered under LabellingSystemId.Tags is queried; any other
        /// system is ignored.
        /// </summary>
        LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLabelAssociations");
                // If no Tags labelling system exists, control leaves the try block and the empty
                // array below is returned.
                if (LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Tags, out var mergedLabellingSystem))
                {
                    return mergedLabellingSystem.AllLabelAssociations;
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetLabelAssociations: Encountered Exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<LabelAssociation>();
        }
        #endregion // IQueriesLabelAssociations


        #region IQueriesLogicals

        int IQueriesLogicals.QueriesLogicalsVersion() { return 1; }

        /// <summary>
        /// Filters all registered logical devices first by I/O style, then by tags, where
        /// matchAllTags is passed through to choose between matching all tags or any of them, and
        /// returns only the addresses of the survivors.
        /// </summary>
        Address[] IQueriesLogicals.GetLogicals(string[] tags, bool matchAllTags, RoutingAssignerArgs.IoStyle ioStyle)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLogicals");
                // The filters chain lazily, and ToArray materializes the result inside the try
                // block, so a failure in either filter is caught here and gives an empty array.
                return LogicalsRegistry.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle)
                .FilterLogicalsByTags(tags, matchAllTags).Select(t => t.Address).ToArray();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, $"GetLogicals: Encountered exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<Address>();
        }
        #endregion // IQueriesLogicals


        #region SessionHandler

        /// <summary>
        /// Each handler captures its event arguments in a lambda, so the values sent to clients are
        /// those from the event, not a later re-read of the registry.
        /// </summary>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleDomainRegistered(e.Item)); }
        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleDomainToBeDeregistered(e.Item)); }
        /// <summary>
        /// The domain property event carries a plain EventArgs, so the concrete type decides which
        /// callback is used.
        /// </summary>
        private void OnDomainPropertyChanged(object sender, EventArgs e)
        {
            // Argument types not listed below fall through the switch and produce no announcement.
            switch (e)
            {
                case NameChangedEventArgs<Address> nameChanged:
                    AnnounceDomainNameChanged(nameChanged);
                    break;

                case NetworkStatusEventArgs<Address> networkStatus:
                    AnnounceDomainNetworkStatusChanged(networkStatus);
                    break;

                case TagsEventArgs<Address> tagsChanged:
                    AnnounceDomainTagsChanged(tagsChanged);
                    break;

                case AliasingConfigurationEventArgs aliasingChanged:
                    AnnounceDomainAliasingConfigurationChanged(aliasingChanged);
                    break;
            }
        }
        /// <summary>
        /// Only the address of the regrouped domain is sent; clients must query again, for example
        /// through GetHostGroupingId, to learn the new grouping.
        /// </summary>
        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e) { this.AnnounceDomainGroupChanged(e); }
        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e) { AnnounceDomainLayersChanged(e); }

        private void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e) { this.MakeAnnouncement(c => c.HandleGlobalTagCreated(e.Item)); }
        private void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e) { this.MakeAnnouncement(c => c.HandleGlobalTagDestroyed(e.Item)); }
        /// <summary>
        /// Both reorder and sort announce HandleGlobalTagsReordered with no payload, so the
        /// reordered tag in e is not forwarded and clients learn only that the order changed.
        /// </summary>
        private void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e) { this.MakeAnnouncement(c => c.HandleGlobalTagsReordered()); }
        private void OnTagsSorted(object sender, EventArgs e) { this.MakeAnnouncement(c => c.HandleGlobalTagsReordered()); }

        private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleLogicalRegistered(e.Item)); }
        private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleLogicalDeregistered(e.Item)); }

        private void AnnounceDomainNameChanged(NameChangedEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleDomainNameChanged(e.Id, e.NewName)); }
        private void AnnounceDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleDomainNetworkStatusChanged(e.Id, e.Status)); }
        /// <summary>
        /// Splits the domain's mixed tag collection into user tags and global tag references. For
        /// example, two Tag items and one GlobalTagReference give arrays of two and one; items of
        /// any other type are dropped, and null tags give two empty arrays.
        /// </summary>
        private void AnnounceDomainTagsChanged(TagsEventArgs<Address> e)
        {
            var tags = e.Tags;
            var userTags = tags != null ? tags.OfType<Tag>().ToArray() : Array.Empty<Tag>();
            var globalTags = tags != null ? tags.OfType<GlobalTagReference>().ToArray() : Array.Empty<GlobalTagReference>();
            // Both arrays are built before the announcement, so the lambda captures fixed arrays
            // instead of enumerating e.Tags again for each call.
            this.MakeAnnouncement(c => c.HandleDomainTagsChanged(e.Id, userTags, globalTags));
        }
        /// <summary>
        /// Only the aliasing configuration is passed; no domain address is sent with it.
        /// </summary>
        private void AnnounceDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs e) { this.MakeAnnouncement(c => c.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration)); }
        private void AnnounceDomainGroupChanged(DomainGroupingEventArgs e) { this.MakeAnnouncement(c => c.HandleDomainGroupChanged(e.Address)); }
        private void AnnounceDomainLayersChanged(LayersEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleDomainLayersChanged(e.Id, e.Layers)); }

        private void OnLabelAssociationRegistered(object sender, LabelAssociationEventArgs e) { this.MakeAnnouncement(c => c.HandleLabelAssociationRegistered(e.LabelAssociation)); }
        private void OnLabelAssociationChanged(object sender, LabelAssociationEventArgs e) { this.MakeAnnouncement(c => c.HandleLabelAssociationChanged(e.LabelAssociation)); }
        /// <summary>
        /// The deregistration callback receives only the address, because this event's arguments
        /// carry no LabelAssociation.
        /// </summary>
        private void OnLabelAssociationDeregistered(object sender, RegistrationEventArgs<Address> e) { this.MakeAnnouncement(c => c.HandleLabelAssociationDeregistered(e.Item)); }

        #endregion // SessionHandler

        #region ServiceRegistration

        /// <summary>
        /// Exporting the descriptor as IDescribesService lets a MEF composition container discover
        /// it; its generic arguments pair NetQueryService with the INetQueryService contract.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class NetQueryServiceDescriptor : ServiceDescriptor<NetQueryService, INetQueryService>
        {

        }
        #endregion // ServiceRegistration

    }
}
