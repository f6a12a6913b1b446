/*
 * Answers remote queries about domains, host groups, global tags, label associations and logical
 * devices by reading the registries reached through MainGui.Instance.DeployView and
 * LabellingManager.Instance, and forwards registry change events to connected clients through the
 * INetQueryServiceCallback contract. The constructor attaches one handler per registry event, and
 * Dispose detaches the same set before base disposal runs. Each handler wraps one callback call in
 * a delegate and hands it to MakeAnnouncement. Each query method names the thread, catches and
 * logs any exception, clears the name in a finally block, and returns null or an empty fallback,
 * so a failure reaches the caller as that value rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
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
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Single instance network service
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any,
        ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, 
                                            INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals
    {
        # region Service Interface Version

        /// <summary>
        /// The version methods below return the literal 1, not these constants, so changing a
        /// version means editing both the constant and the matching method.
        /// </summary>
        public const int NetQueryServiceInterfaceVersion = 1;
        public const int QueriesDomainsInterfaceVersion = 1;
        public const int QueriesTagsInterfaceVersion = 1;
        public const int QueriesLabelAssociationsInterfaceVersion = 1;
        public const int QueriesLogicalsInterfaceVersion = 1;

                /// <summary>
                /// Exported through MEF as IDescribesService. The body is empty, so everything the
                /// descriptor provides comes from the generic base bound to this service class and
                /// its INetQueryService contract.
                /// </summary>
                [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<NetQueryService, INetQueryService>
        {

        }

        #endregion

        # region Constructors

        /// <summary>
        /// Passes ServiceName and Log to the base. Because the Domains, GlobalTags and
        /// LogicalDevices properties read MainGui.Instance.DeployView, constructing the service
        /// requires DeployView and LabellingManager.Instance to exist already.
        /// </summary>
        public NetQueryService()
            : base(ServiceName, Log)
        {
            // InstanceContextMode.Single with ConcurrencyMode.Multiple means this one instance
            // receives every event and every client call, possibly on several threads at once.
            // Anything added here must therefore tolerate concurrent use.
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

        # endregion

        # region Registrations

        /// <summary>
        /// Log can be initialised from ServiceName even though ServiceName is declared after it,
        /// because a const is substituted at compile time and does not depend on field order.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(ServiceName);
        private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

        /// <summary>
        /// These properties re-read DeployView on every access rather than caching it. Dispose
        /// therefore detaches from whatever registry instances they return at that moment.
        /// </summary>
        private static DomainsManager Domains { get { return MainGui.Instance.DeployView.Domains; } }
        private static GlobalTagsRegistry GlobalTags { get { return MainGui.Instance.DeployView.GlobalTagsRegistry; } }
        private static LogicalDevicesRegistry LogicalDevices { get { return MainGui.Instance.DeployView.LogicalDevicesRegistry; } }


        # endregion

        # region QUERY METHODS

        # region IQueriesDomains

        int IQueriesDomains.QueriesDomainsVersion()
        {
            return 1;
        }

        /// <summary>
        /// Returns null both when no domain has the address and when the lookup throws, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address queryParameter)
        {
            try
            {
                // Names the service thread for diagnostics. The finally block clears the name on
                // every exit, including the early returns, because the same pool thread may serve
                // later calls.
                ThreadManager.AddAndSetDebugName("NetQueryService.GetDomainByAddress");
                var domain = Domains.GetDomain(queryParameter);
                return domain != null ? new DomainSerializationContainer(domain) : null;
            }
            catch (Exception x)
            {
                // After logging, control falls through to the final return null.
                Log.TraceEvent(TraceEventType.Error, 0, "GetDomainByAddress: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }

        /// <summary>
        /// Looks up the group by name in AllGroups, whose values map an Index to a Domain. An
        /// unknown group name yields an empty array.
        /// </summary>
        HostID[] IQueriesDomains.GetHostIdsInGroup(string queryParameter)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostIdsInGroup");
                Dictionary<Index, Domain> hosts;
                if (!Domains.AllGroups.TryGetValue(queryParameter, out hosts))
                {
                    return Array.Empty<HostID>();
                }

                // Only members that are Host instances contribute. For example, a group holding
                // two hosts and one other domain type returns two HostIDs.
                return hosts.Values.OfType<Host>().Select(h => h.Address.HostID).ToArray();
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetHostIdsInGroup: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<HostID>();
        }

        GroupingID IQueriesDomains.GetHostGroupingId(HostID queryParameter)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostGroupingId");
                // The HostID is wrapped in an Address for the lookup. A domain that exists but is
                // not a Host gives null from the cast, so it returns GroupingID.None, the same
                // value as a missing host or an exception.
                var host = Domains.GetDomain(new Address(queryParameter)) as Host;
                return host != null ? host.GroupingID : GroupingID.None;
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetHostGroupingId: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return GroupingID.None;
        }

        HostID IQueriesDomains.GetLocalHostId()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLocalHostId");
                // Returns the local HostID straight from DeployView. HostID.Default is returned
                // only if reading it throws.
                return MainGui.Instance.DeployView.LocalId;
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetLocalHostId: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return HostID.Default;
        }

        SubHostIdProvider IQueriesDomains.GetSubHostIdProvider(string queryParameter)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetSubHostIdProvider");
                // The string is passed unchanged to SubHostIdProviderManager. Whatever that
                // returns, including null, goes back to the client, and an exception also yields
                // null.
                return SubHostIdProviderManager.GetProvider(queryParameter);
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetSubHostIdProvider: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;

        }

        # endregion

        # region IQueriesTags

        int IQueriesTags.QueriesTagsVersion()
        {
            return 1;
        }

        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetGlobalTags");
                // The registry's AllTags array is returned as is. An empty array is substituted
                // only when reading it throws.
                return GlobalTags.AllTags;
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetGlobalTags: Encountered exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<GlobalTag>();
        }

        # endregion

        # region IQueriesLabelAssociations

        int IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
        {
            return 1;
        }
    
        LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLabelAssociations");

                LabellingSystem labellingSystem;
                // Only the Associations labelling system is consulted. If the database has none,
                // the client gets an empty array rather than null.
                if (!LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Associations, out labellingSystem))
                {
                    return Array.Empty<LabelAssociation>();
                }

                return labellingSystem.AllLabelAssociations;
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetLabelAssociations: Encountered Exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<LabelAssociation>();
        }

        # endregion 

        # region IQueriesLogicals

        int IQueriesLogicals.QueriesLogicalsVersion()
        {
            return 1;
        }

        Address[] IQueriesLogicals.GetLogicals(string[] queryParameter, bool matchAll, RoutingAssignerArgs.IoStyle ioStyle)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLogicals");

                // Filters by I/O style first, then by the tag names. matchAll is passed through to
                // the tag filter, and only each surviving logical device's Address is returned.
                return LogicalDevices.AllLogicalDeviceDomains
                    .FilterLogicalsByIoStyle(ioStyle)
                    .FilterLogicalsByTags(queryParameter, matchAll)
                    .Select(x => x.Address).ToArray();
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetLogicals: Encountered exception {0}", x);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<Address>();
        }

        # endregion

        int INetQueryService.NetQueryServiceVersion()
        {
            return 1;
        }

        # endregion

        # region CALLBACK METHODS

        # region DOMAIN EVENTS

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // The delegate captures e and is invoked with one callback at a time. The client
            // receives just the registered domain's Address.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainRegistered(e.Item); });
        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainToBeDeregistered(e.Item); });
        }

        /// <summary>
        /// Dispatches on the runtime type of the event args, checked in a fixed order: name,
        /// network status, tags, then aliasing. The first match wins and returns, so if one args
        /// type derives from another, the earlier check takes it. Args of any other type are
        /// ignored and produce no notification.
        /// </summary>
        private void OnDomainPropertyChanged(object sender, EventArgs e)
        {
            var nameChanged = e as NameChangedEventArgs<Address>;
            if (nameChanged != null) { AnnounceDomainNameChanged(nameChanged); return; }

            var statusChanged = e as NetworkStatusEventArgs<Address>;
            if (statusChanged != null) { AnnounceDomainNetworkStatusChanged(statusChanged); return; }

            var tagsChanged = e as TagsEventArgs<Address>;
            if (tagsChanged != null) { AnnounceDomainTagsChanged(tagsChanged); return; }

            var aliasingChanged = e as AliasingConfigurationEventArgs;
            if (aliasingChanged != null) { AnnounceDomainAliasingConfigurationChanged(aliasingChanged); return;}
        }

        /// <summary>
        /// Group and layer changes arrive on their own typed events, so they skip the type tests
        /// above and go straight to their announcers.
        /// </summary>
        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            AnnounceDomainGroupChanged(e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            AnnounceDomainLayersChanged(e);
        }
        # endregion

        # region GLOBAL TAG

        private void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleGlobalTagCreated(e.Item); });
        }

        private void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleGlobalTagDestroyed(e.Item); });
        }

        /// <summary>
        /// The moved tag in e.Item is not sent. Both a single reorder and a full sort produce the
        /// same parameterless notification, so clients learn only that the order changed and must
        /// call GetGlobalTags to get the new order.
        /// </summary>
        private void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(c => c.HandleGlobalTagsReordered());
        }

        private void OnTagsSorted(object sender, EventArgs e)
        {
            MakeAnnouncement(c => c.HandleGlobalTagsReordered());
        }

        # endregion

        # region LOGICAL DEVICE REGISTRATION

        private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Logical device registration and deregistration each send only the device's Address.
            // Clients wanting the filtered view call GetLogicals again.
            MakeAnnouncement(delegate (INetQueryServiceCallback c) { c.HandleLogicalRegistered(e.Item); });
        }

        private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleLogicalDeregistered(e.Item); });
        }

        # endregion

        # region EVENT BROADCASTING

        private void AnnounceDomainNameChanged(NameChangedEventArgs<Address> e)
        {
            // Sends the domain's Id with its new name only, so a client keeping the old name must
            // track it itself.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainNameChanged(e.Id, e.NewName); });
        }

        private void AnnounceDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainNetworkStatusChanged(e.Id, e.Status); });
        }

        private void AnnounceDomainTagsChanged(TagsEventArgs<Address> e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c)
            {
                // The split is computed inside the delegate, so it is repeated for every callback
                // invoked. Null Tags yields two empty arrays, and entries that are neither Tag nor
                // GlobalTagReference are dropped. For example, two Tag entries and one
                // GlobalTagReference give arrays of length 2 and 1.
                var tags = e.Tags;
                var localTags = tags != null ? tags.OfType<Tag>().ToArray() : Array.Empty<Tag>();
                var globalTags = tags != null ? tags.OfType<GlobalTagReference>().ToArray() : Array.Empty<GlobalTagReference>();
                c.HandleDomainTagsChanged(e.Id, localTags, globalTags);
            });
        }

        private void AnnounceDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
        {
            // Unlike the other domain announcements, no domain Id is sent, only the aliasing
            // configuration carried by the args.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration); });
        }

        private void AnnounceDomainGroupChanged(DomainGroupingEventArgs e)
        {
            // Only the domain's Address is sent, not its old or new group. Clients can query
            // GetHostGroupingId or GetHostIdsInGroup for the current state.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainGroupChanged(e.Address); });
        }

        private void AnnounceDomainLayersChanged(LayersEventArgs<Address> e)
        {
            // Sends the domain Id together with the layers carried by the event args.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleDomainLayersChanged(e.Id, e.Layers); });
        }

        private void OnLabelAssociationRegistered(object sender, LabelAssociationEventArgs e)
        {
            // Registration and change both send the full LabelAssociation from the args.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleLabelAssociationRegistered(e.LabelAssociation); });
        }

        private void OnLabelAssociationChanged(object sender, LabelAssociationEventArgs e)
        {
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleLabelAssociationChanged(e.LabelAssociation); });
        }

        private void OnLabelAssociationDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Deregistration args carry an Address rather than a LabelAssociation, so clients must
            // match the removed association by that address.
            MakeAnnouncement(delegate(INetQueryServiceCallback c) { c.HandleLabelAssociationDeregistered(e.Item); });
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                // Detaching only when disposing is true keeps the managed event sources untouched
                // during finalisation. Once detached, the registries no longer hold a reference to
                // this instance or call MakeAnnouncement after disposal.
                if (disposing)
                {
                    // Each subscription made in the constructor has its matching removal here.
                    // Adding a handler in one place without the other leaves the instance attached
                    // to the registry.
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
                // In the finally block, so base disposal runs even if reading DeployView or
                // LabellingManager.Instance throws while detaching.
                base.Dispose(disposing);
            }
        }

        # endregion

        # endregion
    }
}
