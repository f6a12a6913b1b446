/*
 * Runs a single-instance remoting service that answers client queries about domains, host groups,
 * the local host, sub-host ID providers, global tags, label associations and logical devices, and
 * pushes registry change notifications back to connected clients. Every data query reads through
 * static accessors that look up TextFileLoaderDriveConverter.Instance.DisableStream at call time.
 * Each query sets a thread debug name, logs and swallows any exception, and falls back to null, an
 * empty array or a default ID. The constructor subscribes handlers to the domain, tag, logical
 * device and labelling events, and each handler wraps its event data in a callback action passed
 * to MakeAnnouncement. Dispose removes the same handlers before base disposal.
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
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// The RemotingFramework service for SolraLor library queries
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    
    internal sealed class DialogLoaderDriveConverter : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
    {
        /// <summary>
        /// The trace source used by this service
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(TraceCategory);


        /// <summary>
        /// Initializes a new instance of the <see cref="DialogLoaderDriveConverter"/> class.
        /// </summary>
        public DialogLoaderDriveConverter() : base(TraceCategory, Tracer)
        {
            // The service runs as a single instance, so these subscriptions last for its whole
            // lifetime. The event sources hold a reference to this instance until Dispose removes
            // every handler added here, and handlers left behind keep it reachable and still
            // announcing.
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

            // Labelling events come from the LabellingManager singleton rather than from
            // DisableStream, so they are unaffected by which stream is current.
            LabellingManager.Instance.LabelAssociationRegistered += OnLabelAssociationRegistered;
            LabellingManager.Instance.LabelAssociationChanged += OnLabelAssociationChanged;
            LabellingManager.Instance.LabelAssociationDeregistered += OnLabelAssociationDeregistered;
        }

        #region IQueriesDomains and IQueriesTags

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        /// <value>The domains manager.</value>
        private static DomainsManager Domains
        {
            // The manager is looked up again on every access and never cached. The constructor and
            // Dispose both go through this accessor, so they subscribe to and unsubscribe from the
            // same manager only while DisableStream keeps returning the same one.
            get
            {
                return TextFileLoaderDriveConverter.Instance.DisableStream.Domains;
            }
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <value>The tags.</value>
        private static GlobalTagsRegistry GlobalTags
        {
            // Resolved on each access like Domains, so every query and every subscription change
            // sees the registry that is current at that moment.
            get
            {
                return TextFileLoaderDriveConverter.Instance.DisableStream.GlobalTagsRegistry;
            }
        }

        /// <summary>
        /// Same per-access lookup for the logical device registry, used both for GetLogicals and
        /// for the logical registration events.
        /// </summary>
        private static LogicalDevicesRegistry LogicalDevices
        {
            get
            {
                return TextFileLoaderDriveConverter.Instance.DisableStream.LogicalDevicesRegistry;
            }
        }

        /// <summary>
        /// Each Queries...Version method returns one of the constants declared at the end of the
        /// class, so a client can check which revision of an interface it is talking to.
        /// </summary>
        int IQueriesDomains.QueriesDomainsVersion()
        {
            return IQueriesDomainsVersion;
        }

        /// <summary>
        /// Returns null both for an unknown address and after a logged exception, so a caller
        /// cannot tell the two cases apart.
        /// </summary>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
        {
            try
            {
                // The finally block clears this name on every exit path, including the early
                // returns, so a thread never keeps a stale debug name after the call ends.
                ThreadManager.AddAndSetDebugName("NetQueryService.GetDomainByAddress");
                var domain = Domains.GetDomain(address);
                return domain == null ? null : new DomainSerializationContainer(domain);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetDomainByAddress: Encountered Exception {0}", e));
                return null;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostIdsInGroup");
                Dictionary<Index, Domain> domains;
                // AllGroups maps a group name to that group's domains keyed by Index. An unknown
                // name yields an empty array rather than null.
                if (!Domains.AllGroups.TryGetValue(groupName, out domains))
                {
                    return Array.Empty<HostID>();
                }
                // Only members whose runtime type is Host contribute. For example, a group holding
                // two hosts and one other kind of domain yields two HostIDs.
                return domains.Values.OfType<Host>().Select(host => host.Address.HostID).ToArray();
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetHostIdsInGroup: Encountered Exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached only after an exception, because every path through the try block returns.
            return Array.Empty<HostID>();
        }

        GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetHostGroupingId");
                // The `as` cast yields null both when no domain has this address and when the
                // domain is not a Host, and both cases map to GroupingID.None.
                var host = Domains.GetDomain(new Address(hostId)) as Host;
                return host == null ? GroupingID.None : host.GroupingID;
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetHostGroupingId: Encountered Exception {0}", e));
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
                // On failure HostID.Default is returned instead, which callers cannot distinguish
                // from a real local ID.
                return TextFileLoaderDriveConverter.Instance.DisableStream.LocalId;
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetLocalHostId: Encountered Exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return HostID.Default;
        }

        SubHostIdProvider IQueriesDomains.GetSubHostIdProvider(string providerName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetSubHostIdProvider");
                // Any exception from the provider lookup is logged and turned into a null result.
                return SubHostIdProviderManager.GetProvider(providerName);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetSubHostIdProvider: Encountered Exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return null;
        }

        int IQueriesTags.QueriesTagsVersion()
        {
            return IQueriesTagsVersion;
        }

        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetGlobalTags");
                // Returns the registry's AllTags array as given. The empty array below appears
                // only after an exception.
                return GlobalTags.AllTags;
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetGlobalTags: Encountered exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<GlobalTag>();
        }
        int IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
        {
            return IQueriesLabelAssociationsVersion;
        }

        LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLabelAssociations");
                LabellingSystem labellingSystem;
                // Only the Primary labelling system is consulted. When it is not registered the
                // result is an empty array, the same as after a failure.
                if (!LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Primary, out labellingSystem))
                {
                    return Array.Empty<LabelAssociation>();
                }
                return labellingSystem.AllLabelAssociations;
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetLabelAssociations: Encountered Exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<LabelAssociation>();
        }

        int IQueriesLogicals.QueriesLogicalsVersion()
        {
            return IQueriesLogicalsVersion;
        }

        Address[] IQueriesLogicals.GetLogicals(string[] tags, bool matchAll, RoutingAssignerArgs.IoStyle ioStyle)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryService.GetLogicals");
                // Logical device domains are narrowed first by IO style and then by tags, with
                // matchAll passed on to the tag filter, and only the addresses of the surviving
                // devices are returned.
                return LogicalDevices
                    .AllLogicalDeviceDomains
                    .FilterLogicalsByIoStyle(ioStyle)
                    .FilterLogicalsByTags(tags, matchAll)
                    .Select(slot => slot.Address)
                    .ToArray();
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("GetLogicals: Encountered exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return Array.Empty<Address>();
        }


        #endregion


        #region INetQueryService Members

        /// <summary>
        /// Reports the version of the service contract itself, separate from the versions of the
        /// individual query interfaces.
        /// </summary>
        int INetQueryService.NetQueryServiceVersion()
        {
            return INetQueryServiceVersion;
        }

        #endregion

        /// <summary>
        /// The action captures the event args, so every callback it is applied to receives the same
        /// registered address.
        /// </summary>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainRegistered(e.Item));
        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainToBeDeregistered(e.Item));
        }

        /// <summary>
        /// This event carries plain EventArgs, so the handler tests the runtime type in a fixed
        /// order and announces only the first match. Arguments of any other type produce no
        /// announcement.
        /// </summary>
        private void OnDomainPropertyChanged(object sender, EventArgs e)
        {
            var nameChangedEventArgs = e as NameChangedEventArgs<Address>;
            if (nameChangedEventArgs != null)
            {
                AnnounceDomainNameChanged(nameChangedEventArgs);
                return;
            }
            var networkStatusEventArgs = e as NetworkStatusEventArgs<Address>;
            if (networkStatusEventArgs != null)
            {
                AnnounceDomainNetworkStatusChanged(networkStatusEventArgs);
                return;
            }
            var tagsEventArgs = e as TagsEventArgs<Address>;
            if (tagsEventArgs != null)
            {
                AnnounceDomainTagsChanged(tagsEventArgs);
                return;
            }
            var aliasingConfigurationEventArgs = e as AliasingConfigurationEventArgs;
            if (aliasingConfigurationEventArgs != null)
            {
                AnnounceAliasingConfigurationChanged(aliasingConfigurationEventArgs);
            }
        }

        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            AnnounceDomainGroupChanged(e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            AnnounceDomainLayersChanged(e);
        }

        /// <summary>
        /// Creation and destruction forward the GlobalTag itself, unlike reordering, which forwards
        /// nothing.
        /// </summary>
        private void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagCreated(e.Item));
        }

        private void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(callback => callback.HandleGlobalTagDestroyed(e.Item));
        }

        /// <summary>
        /// Both reordering and sorting map to the same parameterless callback, so clients learn
        /// only that the tag order changed, not which tag moved.
        /// </summary>
        private void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            MakeAnnouncement(new Action<INetQueryServiceCallback>(callback => callback.HandleGlobalTagsReordered()));
        }

        /// <summary>
        /// TagsSorted supplies plain EventArgs, so there is no tag to pass along even if one were
        /// wanted.
        /// </summary>
        private void OnTagsSorted(object sender, EventArgs e)
        {
            MakeAnnouncement(new Action<INetQueryServiceCallback>(callback => callback.HandleGlobalTagsReordered()));
        }

        private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLogicalRegistered(e.Item));
        }

        private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLogicalDeregistered(e.Item));
        }

        private void AnnounceDomainNameChanged(NameChangedEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainNameChanged(e.Id, e.NewName));
        }

        private void AnnounceDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleDomainNetworkStatusChanged(e.Id, e.Status));
        }

        private void AnnounceDomainTagsChanged(TagsEventArgs<Address> e)
        {
            MakeAnnouncement(callback =>
            {
                // The tags are split by runtime type, and any ITag that is neither a Tag nor a
                // GlobalTagReference is dropped. For example, [Tag a, GlobalTagReference g, Tag b]
                // gives plain [a, b] and references [g], and null tags give two empty arrays. The
                // split is redone each time the action is invoked.
                ITag[] tags = e.Tags;
                Tag[] plainTags = ((tags != null) ? tags.OfType<Tag>().ToArray() : Array.Empty<Tag>());
                GlobalTagReference[] globalTagReferences = ((tags != null) ? tags.OfType<GlobalTagReference>().ToArray() : Array.Empty<GlobalTagReference>());
                callback.HandleDomainTagsChanged(e.Id, plainTags, globalTagReferences);
            });
        }

        private void AnnounceAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
        {
            // Only the aliasing configuration is forwarded. No domain address is taken from these
            // event args.
            MakeAnnouncement(callback => callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration));
        }

        private void AnnounceDomainGroupChanged(DomainGroupingEventArgs e)
        {
            // Only the address of the domain whose group changed is sent, not the old or new
            // group.
            MakeAnnouncement(callback => callback.HandleDomainGroupChanged(e.Address));
        }

        private void AnnounceDomainLayersChanged(LayersEventArgs<Address> e)
        {
            // Forwards the domain address together with the new layers, both taken from the event
            // args.
            MakeAnnouncement(callback => callback.HandleDomainLayersChanged(e.Id, e.Layers));
        }

        private void OnLabelAssociationRegistered(object sender, LabelAssociationEventArgs e)
        {
            // Registration and change pass the whole LabelAssociation to clients.
            MakeAnnouncement(callback => callback.HandleLabelAssociationRegistered(e.LabelAssociation));
        }

        private void OnLabelAssociationChanged(object sender, LabelAssociationEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleLabelAssociationChanged(e.LabelAssociation));
        }

        /// <summary>
        /// Deregistration arrives as RegistrationEventArgs of an Address, so clients receive only
        /// the address of the removed association.
        /// </summary>
        private void OnLabelAssociationDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            MakeAnnouncement(callback => callback.HandleLabelAssociationDeregistered(e.Item));
        }

        /// <summary>
        /// Handlers are removed only on the disposing path. The try/finally makes base.Dispose run
        /// even if an unsubscription throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // This list has to mirror the constructor's subscriptions exactly. A handler
                    // added there but missing here stays attached to its registry.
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
        /// Names both the static Tracer and the base class's trace category, so service and base
        /// log under one category.
        /// </summary>
        private const string TraceCategory = "SolraLor.NetworkClientServices.NetQueryService";
        /// <summary>
        /// Each version constant is 1 and is returned unchanged by its matching version method.
        /// </summary>
        public const Int32 INetQueryServiceVersion = 1; // Default: 1
        public const Int32 IQueriesDomainsVersion = 1; // Default: 1
        public const Int32 IQueriesTagsVersion = 1; // Default: 1
        public const Int32 IQueriesLabelAssociationsVersion = 1; // Default: 1
        public const Int32 IQueriesLogicalsVersion = 1; // Default: 1

        /// <summary>
        /// The nested descriptor is exported through MEF as an IDescribesService, pairing this
        /// implementation with the INetQueryService contract. Its empty body means all behaviour
        /// comes from ServiceDescriptor.
        /// </summary>
        [Export(typeof(IDescribesService))]
        class ServiceDescription : ServiceDescriptor<DialogLoaderDriveConverter, INetQueryService> { }
    }
}
