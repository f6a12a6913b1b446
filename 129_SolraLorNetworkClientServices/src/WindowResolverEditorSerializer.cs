/*
 * Answers remote queries about domains, host groups, global tags, label associations and logical
 * devices, reading them from the edit bitmap reached through
 * ComponentLoaderEditorSerializer.Instance, and pushes change notifications back to clients over a
 * callback contract. The constructor attaches handlers to events on the domains manager, global
 * tags registry, logical devices registry and labelling manager. Each handler wraps one callback
 * method in a delegate and hands it to the inherited MakeAnnouncement. Dispose detaches the same
 * handlers before base disposal. A nested descriptor exported through MEF is what the bootstrap
 * component, which imports every IDescribesService, uses to build and open the service at startup.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// InstanceContextMode.Single makes one object serve every client and own the event
    /// subscriptions, while ConcurrencyMode.Multiple lets calls run on several threads at once, so
    /// query methods may read the shared registries concurrently with no locking in this class.
    /// AddressFilterMode.Any accepts messages whatever their To address, and MaxItemsInObjectGraph
    /// at Int32.MaxValue keeps large returned arrays from hitting the serializer's item limit.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = Int32.MaxValue)]
    sealed class WindowResolverEditorSerializer : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, PRIRORA.SolraLor.Remote.Domains.IQueriesDomains, PRIRORA.SolraLor.Remote.Tagging.IQueriesTags, PRIRORA.SolraLor.Remote.Labelling.IQueriesLabelAssociations, PRIRORA.SolraLor.Remote.Logicals.IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
        {
            private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";
            private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(ServiceName);

            /// <summary>
            /// Every handler attached here has a matching removal in Dispose; an event added in one
            /// place must be added in the other, or the registry keeps referencing and calling this
            /// instance after it is disposed.
            /// </summary>
            public WindowResolverEditorSerializer()
              : base(ServiceName, traceSource)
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
            /// Each access re-reads EditBitmap from the loader singleton rather than caching the
            /// manager, so these three properties always return whatever the edit bitmap currently
            /// holds.
            /// </summary>
            private static PRIRORA.SolraLor.Domains.DomainsManager Domains
            {
                get
                {
                    return ComponentLoaderEditorSerializer.Instance.EditBitmap.Domains;
                }
            }

            private static PRIRORA.SolraLor.Tagging.GlobalTagsRegistry GlobalTags
            {
                get
                {
                    return ComponentLoaderEditorSerializer.Instance.EditBitmap.GlobalTagsRegistry;
                }
            }

            private static PRIRORA.SolraLor.Logicals.LogicalDevicesRegistry LogicalDevices
            {
                get
                {
                    return ComponentLoaderEditorSerializer.Instance.EditBitmap.LogicalDevicesRegistry;
                }
            }

            /// <summary>
            /// Returned by each of the five version queries, so every interface this class
            /// implements reports the same version, 1.
            /// </summary>
            public const int containerInstance = 1;

            int PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.QueriesDomainsVersion()
            {
                return containerInstance;
            }

            /// <summary>
            /// An unregistered address yields null rather than an exception; a found domain is
            /// wrapped in a serialization container before it is returned to the client.
            /// </summary>
            PRIRORA.SolraLor.Domains.DomainSerializationContainer PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetDomainByAddress(PRIRORA.SolraLor.Address address)
            {
                var domain = Domains.GetDomain(address);
                if (domain == null)
                {
                    return null;
                }
                else
                {
                    return new PRIRORA.SolraLor.Domains.DomainSerializationContainer(domain);
                }
            }

            /// <summary>
            /// An unknown group name yields an empty array rather than null. Only Host entries
            /// contribute, because OfType drops other domain kinds; a group holding two hosts and
            /// one non-host domain returns two host IDs.
            /// </summary>
            PRIRORA.SolraLor.HostID[] PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetHostIdsInGroup(string groupName)
            {
                var group = default(Dictionary<PRIRORA.SolraLor.Groups.Index, PRIRORA.SolraLor.Domains.Domain>);
                if (!Domains.AllGroups.TryGetValue(groupName, out group))
                {
                    return new PRIRORA.SolraLor.HostID[]
                    {
                    };
                }

                return group.Values.OfType<PRIRORA.SolraLor.Domains.Host>().Select(host => host.Address.HostID).ToArray();
            }

            PRIRORA.SolraLor.Groups.GroupingID PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetHostGroupingId(PRIRORA.SolraLor.HostID hostId)
            {
                // The as cast makes a missing address and an address that resolves to a non-host
                // domain behave alike: both give null and then GroupingID.None.
                var host = Domains.GetDomain(new PRIRORA.SolraLor.Address(hostId)) as PRIRORA.SolraLor.Domains.Host;
                if (host == null)
                {
                    return PRIRORA.SolraLor.Groups.GroupingID.None;
                }

                return host.GroupingID;
            }

            PRIRORA.SolraLor.HostID PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetLocalHostId()
            {
                // Read straight from the edit bitmap each call, not from the domains manager.
                return ComponentLoaderEditorSerializer.Instance.EditBitmap.LocalId;
            }

            PRIRORA.SolraLor.Domains.SubHostIdProvider PRIRORA.SolraLor.Remote.Domains.IQueriesDomains.GetSubHostIdProvider(string providerName)
            {
                // Passes the name to the static provider manager; whatever it returns for an
                // unknown name reaches the client unchanged.
                return PRIRORA.SolraLor.Domains.SubHostIdProviderManager.GetProvider(providerName);
            }

            int PRIRORA.SolraLor.Remote.Tagging.IQueriesTags.QueriesTagsVersion()
            {
                return containerInstance;
            }

            PRIRORA.SolraLor.Tagging.GlobalTag[] PRIRORA.SolraLor.Remote.Tagging.IQueriesTags.GetGlobalTags()
            {
                // The registry's array is passed through as returned; no filtering or copying
                // happens in this method.
                return GlobalTags.AllTags;
            }

            int PRIRORA.SolraLor.Remote.Labelling.IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
            {
                return containerInstance;
            }

            PRIRORA.SolraLor.Labelling.LabelAssociation[] PRIRORA.SolraLor.Remote.Labelling.IQueriesLabelAssociations.GetLabelAssociations()
            {
                var labellingSystem = default(LabellingSystem);
                // Only the NetworkStatus labelling system is consulted; if the database has no
                // such system the client gets an empty array, never null.
                if (!LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.NetworkStatus, out labellingSystem))
                {
                    return new LabelAssociation[]
                    {
                    };
                }

                return labellingSystem.AllLabelAssociations;
            }

            int PRIRORA.SolraLor.Remote.Logicals.IQueriesLogicals.QueriesLogicalsVersion()
            {
                return containerInstance;
            }

            PRIRORA.SolraLor.Address[] PRIRORA.SolraLor.Remote.Logicals.IQueriesLogicals.GetLogicals(string[] tags, bool matchAll, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
            {
                // Filtering runs in two stages, first by ioStyle and then by the tag list with
                // matchAll, over every logical device domain; only the addresses of the surviving
                // entries are returned.
                return LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle).FilterLogicalsByTags(tags, matchAll).Select(slot => slot.Address).ToArray();
            }

            int INetQueryService.NetQueryServiceVersion()
            {
                return containerInstance;
            }

            /// <summary>
            /// MakeAnnouncement receives a delegate that takes one callback. The lambda captures e,
            /// so the event arguments are read when the announcement actually invokes it, not when
            /// the event fires.
            /// </summary>
            private void OnDomainRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleDomainRegistered(e.Item);
                });
            }

            private void OnDomainToBeDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleDomainToBeDeregistered(e.Item);
                });
            }

            /// <summary>
            /// DomainPropertyChanged delivers plain EventArgs, so the concrete type selects the
            /// announcement. Checks run in a fixed order and the first match returns; argument
            /// types that match none of the four produce no notification at all.
            /// </summary>
            private void OnDomainPropertyChanged(object sender, EventArgs e)
            {
                var nameChanged = e as PRIRORA.SolraLor.NameChangedEventArgs<PRIRORA.SolraLor.Address>;
                if (nameChanged != null)
                {
                    AnnounceNameChanged(nameChanged);
                    return;
                }

                var networkStatusChanged = e as PRIRORA.SolraLor.NetworkStatusEventArgs<PRIRORA.SolraLor.Address>;
                if (networkStatusChanged != null)
                {
                    AnnounceNetworkStatusChanged(networkStatusChanged);
                    return;
                }

                var tagsChanged = e as PRIRORA.SolraLor.Tagging.TagsEventArgs<PRIRORA.SolraLor.Address>;
                if (tagsChanged != null)
                {
                    AnnounceTagsChanged(tagsChanged);
                    return;
                }

                var aliasingChanged = e as PRIRORA.SolraLor.Domains.AliasingConfigurationEventArgs;
                if (aliasingChanged != null)
                {
                    AnnounceAliasingConfigurationChanged(aliasingChanged);
                }
            }

            /// <summary>
            /// Group and layer changes arrive with typed arguments, so they forward directly
            /// without the type dispatch used for property changes.
            /// </summary>
            private void OnDomainGroupChanged(object sender, PRIRORA.SolraLor.Groups.DomainGroupingEventArgs e)
            {
                AnnounceGroupChanged(e);
            }

            private void OnDomainLayersChanged(object sender, PRIRORA.SolraLor.LayersEventArgs<PRIRORA.SolraLor.Address> e)
            {
                AnnounceLayersChanged(e);
            }

            private void OnTagRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Tagging.GlobalTag> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleGlobalTagCreated(e.Item);
                });
            }

            private void OnTagDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Tagging.GlobalTag> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleGlobalTagDestroyed(e.Item);
                });
            }

            private void OnTagReordered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Tagging.GlobalTag> e)
            {
                // The moved tag in e is not forwarded; clients only learn that the order changed.
                MakeAnnouncement(callback =>
                {
                    callback.HandleGlobalTagsReordered();
                });
            }

            private void OnTagsSorted(object sender, EventArgs e)
            {
                // Sorting sends the same parameterless notification as a single reorder, so
                // clients cannot tell the two apart.
                MakeAnnouncement(callback =>
                {
                    callback.HandleGlobalTagsReordered();
                });
            }

            private void OnLogicalDeviceRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleLogicalRegistered(e.Item);
                });
            }

            private void OnLogicalDeviceDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleLogicalDeregistered(e.Item);
                });
            }

            private void AnnounceNameChanged(PRIRORA.SolraLor.NameChangedEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleDomainNameChanged(e.Id, e.NewName);
                });
            }

            private void AnnounceNetworkStatusChanged(PRIRORA.SolraLor.NetworkStatusEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleDomainNetworkStatusChanged(e.Id, e.Status);
                });
            }

            /// <summary>
            /// The mixed tag collection is split by runtime type into plain tags and global tag
            /// references, and elements of any other type are dropped. A null collection yields two
            /// empty arrays. For example {Tag a, GlobalTagReference r, Tag b} gives tags [a, b] and
            /// references [r]. The split sits inside the lambda, so it is redone on every
            /// invocation of the delegate.
            /// </summary>
            private void AnnounceTagsChanged(PRIRORA.SolraLor.Tagging.TagsEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    var allTags = e.Tags;
                    var tags = allTags != null ? allTags.OfType<PRIRORA.SolraLor.Tag>().ToArray() : new PRIRORA.SolraLor.Tag[] { };
                    var globalTagReferences = allTags != null ? allTags.OfType<GlobalTagReference>().ToArray() : new GlobalTagReference[] { };
                    callback.HandleDomainTagsChanged(e.Id, tags, globalTagReferences);
                });
            }

            private void AnnounceAliasingConfigurationChanged(PRIRORA.SolraLor.Domains.AliasingConfigurationEventArgs e)
            {
                MakeAnnouncement(callback =>
                {
                    // Only the configuration object is forwarded; no address accompanies it.
                    callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration);
                });
            }

            private void AnnounceGroupChanged(PRIRORA.SolraLor.Groups.DomainGroupingEventArgs e)
            {
                MakeAnnouncement(callback =>
                {
                    // Clients receive just the address of the regrouped domain and must query for
                    // the new grouping, for example through GetHostGroupingId.
                    callback.HandleDomainGroupChanged(e.Address);
                });
            }

            private void AnnounceLayersChanged(PRIRORA.SolraLor.LayersEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleDomainLayersChanged(e.Id, e.Layers);
                });
            }

            private void OnLabelAssociationRegistered(object sender, PRIRORA.SolraLor.Labelling.LabelAssociationEventArgs e)
            {
                MakeAnnouncement(callback =>
                {
                    // Registration and change both forward the full LabelAssociation from the
                    // event arguments.
                    callback.HandleLabelAssociationRegistered(e.LabelAssociation);
                });
            }

            private void OnLabelAssociationChanged(object sender, PRIRORA.SolraLor.Labelling.LabelAssociationEventArgs e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleLabelAssociationChanged(e.LabelAssociation);
                });
            }

            /// <summary>
            /// Unlike registration and change, deregistration arguments carry an Address rather
            /// than a LabelAssociation, and that address is what clients receive.
            /// </summary>
            private void OnLabelAssociationDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
            {
                MakeAnnouncement(callback =>
                {
                    callback.HandleLabelAssociationDeregistered(e.Item);
                });
            }

            /// <summary>
            /// Exported as IDescribesService so the bootstrap component's ImportMany collects it;
            /// the generic arguments bind this implementation class to the INetQueryService
            /// contract, and the body is empty because the base supplies everything.
            /// </summary>
            [Export(typeof(IDescribesService))]
            class NetQueryServiceDescriptor : ServiceDescriptor<WindowResolverEditorSerializer, INetQueryService>
            {
            }

            public const int wrapperHandle = 1;
            public const int currentReason = 1;
            public const int firstVersion = 1;
            public const int nextFilter = 1;

            /// <summary>
            /// Handlers are detached only when disposing is true. The finally block makes base
            /// disposal run even if detaching throws, for example when reaching the loader
            /// singleton fails.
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
        }

        /// <summary>
        /// Exported as a bootstrap component; all of its work happens during MEF construction.
        /// </summary>
        [Export(typeof(IServerBootstrapComponent))]
        sealed class AssemblyTreeEditorSerializer : IDisposable, IServerBootstrapComponent
        {
            /// <summary>
            /// MEF calls this constructor with the loader and every exported IDescribesService.
            /// Tracing happens first, then each descriptor builds and opens its service in turn; an
            /// exception from one descriptor stops the remaining ones and propagates out of
            /// composition.
            /// </summary>
            [ImportingConstructor]
            AssemblyTreeEditorSerializer(ComponentLoaderEditorSerializer componentLoader, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors)
            {
                TraceConstruction();
                foreach (var serviceDescriptor in serviceDescriptors)
                {
                    serviceDescriptor.BuildAndOpenManagedService();
                }
            }

            public void TraceConstruction()
            {
                // Delegates to an extension method on this instance.
                this.TraceConstructionExtension();
            }

            /// <summary>
            /// Dispose(bool) has an empty body, so disposing this component releases nothing
            /// itself.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
            }
        }
    }
