namespace PRIRORA.SolraLor.NetworkClientServices
{

    using System;
    using System.Collections.Generic;    // IEnumerable<T>
    using System.ComponentModel.Composition;
    using System.Diagnostics;            // SourceLevels
    using System.Linq;
    using System.ServiceModel;           // ServiceBehaviorAttribute

    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;                  // SeverityTraceSource
    using PRIRORA.SolraLor;                     // Tag
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.SolraLor.Logicals;
    using PRIRORA.SolraLor.Tagging;
    using PRIRORA.SolraLor.Remote;              // INetQueryService, INetQueryServiceCallback
    using PRIRORA.SolraLor.Remote.Domains;
    using PRIRORA.SolraLor.Remote.Logicals;
    using PRIRORA.SolraLor.Remote.Services.Logicals;
    using PRIRORA.SolraLor.Remote.Tagging;
    using PRIRORA.NetworkUtils;
    using PRIRORA.UtilsLib;                  // DisposableObject
    using PRIRORA.UtilsLib.Composition;      // IServerBootstrapComponent, ServerBootstrapComponent


    /// <summary>
    /// Instances of this class implement the query service via WCF.
    /// </summary>
    /// <seealso cref="TagFactoryService"/>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single,
                      ConcurrencyMode     = ConcurrencyMode.Multiple,
                      AddressFilterMode   = AddressFilterMode.Any,
                      MaxItemsInObjectGraph = Int32.MaxValue
                    )]
    sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>
                                 , INetQueryService
                                 , IQueriesDomains
                                 , IQueriesTags
                                 , IQueriesLogicals
    {

        #region class definitions

        /// <summary>
        /// Private default service descriptor.
        /// </summary>
        /// <remarks>
        /// Despite being an importable service, this service descriptor
        /// cannot be accessed from outside this component.
        /// </remarks>
        [Export( typeof(IDescribesService) )]
        class DefaultServiceDescriptor : ServiceDescriptor<NetQueryService, INetQueryService> { }

        #endregion

        /// <summary>
        /// The network query service version.
        /// </summary>
        public const Int32 ServiceVersion     = 1;

        /// <summary>
        /// The API version.
        /// </summary>
        public const Int32 QueriesDomainsApiVersion      = 1;

        /// <summary>
        /// The API version.
        /// </summary>
        public const Int32 QueriesTagsApiVersion      = 1;

        /// <summary>
        /// The API version.
        /// </summary>
        public const Int32 QueriesLogicalsApiVersion      = 1;

        /// <summary>
        /// The service name.
        /// </summary>
        const String ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

        /// <summary>
        /// Trace token.
        /// </summary>
        static readonly SeverityTraceSource TraceToken = 
                        new SeverityTraceSource( "SolraLor.NetworkClientServices.NetQueryService");

        /// <summary>
        /// Initializes a new instance of the <see cref="NetQueryService"/> class.
        /// </summary>
        public NetQueryService() : base( ServiceName, TraceToken)
        {
            // add event handler
            DomainsServer.DomainRegistered               += OnDomainRegistered;
            // Subscriptions are made once per service object; with InstanceContextMode.Single that
            // means once per hosting, and every event is forwarded to all connected callback
            // clients through MakeAnnouncement. Each handler subscribed here has a matching
            // removal in Dispose, so adding an event means adding both lines.
            DomainsServer.DomainToBeDeregistered         += OnDomainToBeDeregistered;
            DomainsServer.DomainPropertyChanged          += OnDomainPropertyChanged;
            DomainsServer.DomainGroupChanged             += OnDomainGroupChanged;
            DomainsServer.DomainLayersChanged            += OnDomainLayersChanged;
            TagsServer.TagRegistered                     += OnTagRegistered;
            TagsServer.TagDeregistered                   += OnTagDeregistered;
            TagsServer.TagReordered                      += OnTagReordered;
            TagsServer.TagsSorted                        += OnTagsSorted;
            LogicalsServer.LogicalDeviceRegistered       += OnLogicalDeviceRegistered;
            LogicalsServer.LogicalDeviceDeregistered     += OnLogicalDeviceDeregistered;
        }

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        /// <value>
        /// The domains manager.
        /// </value>
        static DomainsManager DomainsServer { get { return MainComponent.Instance.Manager.Domains; } }

        /// <summary>
        /// Gets the tags server.
        /// </summary>
        /// <value>
        /// The tags server.
        /// </value>
        static GlobalTagsRegistry TagsServer { get { return MainComponent.Instance.Manager.GlobalTagsRegistry; } }

        /// <summary>
        /// Gets the logical devices server.
        /// </summary>
        /// <value>
        /// The logical devices server.
        /// </value>
        static LogicalDevicesRegistry LogicalsServer { get { return MainComponent.Instance.Manager.LogicalDevicesRegistry; } }

        /// <summary>
        /// Gets the query service version.
        /// </summary>
        /// <returns>
        /// The version of the service exposed by the returned channel.
        /// </returns>
        /// <seealso cref="IQueriesDomains"/>
        Int32 IQueriesDomains.QueriesDomainsVersion()
        {
            // The version methods let a client check each interface separately; raise the matching
            // constant when the contract of that interface changes.
            return QueriesDomainsApiVersion;
        }

        /// <summary>
        /// Gets the specific domain configuration for the specified address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>
        ///   The domain requested.
        /// </returns>
        DomainSerializationContainer IQueriesDomains.GetDomainByAddress( Address address)
        {
            // An unknown address gives null to the client rather than a fault, so callers must
            // test the result.
            Domain domain = DomainsServer.GetDomain( address);
            if (domain == null)
                return null;
            else
                return new DomainSerializationContainer( domain);
        }

        /// <summary>
        /// Gets the host IDs in the specified group.
        /// </summary>
        /// <param name="groupKey">The group key.</param>
        /// <returns>
        ///   An array of host IDs.
        /// </returns>
        HostID[] IQueriesDomains.GetHostIdsInGroup( String groupKey)
        {
            // An unknown group key gives an empty array, never null. Only domains that are Host
            // instances are counted; other domain kinds in the group are skipped.
            Dictionary<Index, Domain> domainsInGroup;
            if (DomainsServer.AllGroups.TryGetValue( groupKey, out domainsInGroup) == false)
                return new HostID[0];

            return domainsInGroup.Values
                                 .OfType<Host>()
                                 .Select( host => host.Address.HostID)
                                 .ToArray();
        }

        /// <summary>
        /// Gets the grouping ID for the specified host.
        /// </summary>
        /// <param name="hostId">The host identifier.</param>
        /// <returns>
        ///   The grouping ID.
        /// </returns>
        GroupingID IQueriesDomains.GetHostGroupingId( HostID hostId)
        {
            // The cast yields null both for an unknown address and for a domain that is not a
            // Host; either case reports GroupingID.None.
            var host = DomainsServer.GetDomain( new Address( hostId)) as Host;
            if (host == null)
                return GroupingID.None;
            else
                return host.GroupingID;
        }

        /// <summary>
        /// Gets the local host's unique identification.
        /// </summary>
        /// <returns>The local host's unique identification.</returns>
        public HostID GetLocalHostId()
        {
            return MainComponent.Instance.Manager.LocalId;
        }

        /// <summary>
        /// Gets the query service version.
        /// </summary>
        /// <returns>
        /// The version of the service exposed by the returned channel.
        /// </returns>
        /// <seealso cref="IQueriesTags"/>
        Int32 IQueriesTags.QueriesTagsVersion()
        {
            return QueriesTagsApiVersion;
        }

        /// <summary>
        /// Gets all global tags.
        /// </summary>
        /// <returns>
        /// Array containing all global tags.
        /// </returns>
        GlobalTag[] IQueriesTags.GetGlobalTags()
        {
            // The array from the registry is handed out as it stands, so whether a caller sees a
            // snapshot depends on AllTags.
            return TagsServer.AllTags;
        }

        /// <summary>
        /// Gets the query service version.
        /// </summary>
        /// <returns>
        /// The version of the service exposed by the returned channel.
        /// </returns>
        /// <seealso cref="IQueriesLogicals"/>
        Int32 IQueriesLogicals.QueriesLogicalsVersion()
        {
            return QueriesLogicalsApiVersion;
        }

        /// <summary>
        /// Gets the logicals whose tags match the specified keywords.
        /// </summary>
        /// <param name="keywords">The keywords.</param>
        /// <param name="showAll">if set to <c>true</c> all keywords must match.</param>
        /// <param name="logicalIoType">Type of the IO.</param>
        /// <returns>
        ///   Array of matching logical device addresses.
        /// </returns>
        Address[] IQueriesLogicals.GetLogicals( string[] keywords, Boolean showAll, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle logicalIoType)
        {
            // The I/O style filter runs before the tag filter, so tag matching only sees logicals
            // of the requested style. With showAll true every keyword must match, otherwise any
            // keyword is enough, as the parameter comment states.
            return LogicalsServer.AllLogicalDeviceDomains
                                 .FilterLogicalsByIoStyle( logicalIoType)
                                 .FilterLogicalsByTags( keywords, showAll)
                                 .Select( logical => logical.Address)
                                 .ToArray();
        }

        /// <summary>
        /// Gets the query service version.
        /// </summary>
        /// <returns>
        /// The version of the service exposed by the returned channel.
        /// </returns>
        Int32 INetQueryService.NetQueryServiceVersion()
        {
            return ServiceVersion;
        }

        #region event handlers

        /// <summary>
        /// Called when a domain is registered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void OnDomainRegistered( Object sender, RegistrationEventArgs<Address> ea)
        {
            // These handlers run on the thread that raised the registry event, and
            // ConcurrencyMode.Multiple allows client calls to run at the same time.
            MakeAnnouncement( cb => cb.HandleDomainRegistered( ea.Item));
        }

        /// <summary>
        /// Called when a domain is deregistered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void OnDomainToBeDeregistered( Object sender, RegistrationEventArgs<Address> ea)
        {
            MakeAnnouncement( cb => cb.HandleDomainToBeDeregistered( ea.Item));
        }

        /// <summary>
        /// Called when a domain property changes, i.e. the name, network status, tags or
        /// logical aliasing configuration.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="EventArgs"/> instance containing the
        /// event date.</param>
        void OnDomainPropertyChanged( Object sender, EventArgs ea)
        {
            // The event arguments are tested in turn and the first matching type wins, each branch
            // returning at once. An argument of any other type is ignored without notice, so a new
            // property change kind needs its own branch here.
            var nameChangedEa = ea as NameChangedEventArgs<Address>;
            if (nameChangedEa != null)
            {
                AnnounceDomainNameChanged( nameChangedEa);
                return;
            }

            var networkStatusEa = ea as NetworkStatusEventArgs<Address>;
            if (networkStatusEa != null)
            {
                AnnounceDomainNetworkStatusChanged( networkStatusEa);
                return;
            }

            var tagsEa = ea as TagsEventArgs<Address>;
            if (tagsEa != null)
            {
                AnnounceDomainTagsChanged( tagsEa);
                return;
            }

            var logicalsEa = ea as AliasingConfigurationEventArgs;
            if (logicalsEa != null)
            {
                AnnounceDomainAliasingConfigurationChanged( logicalsEa);
                return;
            }
        }

        /// <summary>
        /// Called when a domain has been reassigned to another group.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="DomainGroupingEventArgs"/> instance containing the
        /// event date.</param>
        void OnDomainGroupChanged( Object sender, DomainGroupingEventArgs ea)
        {
            AnnounceDomainGroupChanged( ea);
        }

        /// <summary>
        /// Called when the number of homes per layer or the type of label combinations are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="LayersEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void OnDomainLayersChanged( Object sender, LayersEventArgs<Address> ea)
        {
            AnnounceDomainLayersChanged( ea);
        }

        /// <summary>
        /// Called when a global tag is registered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{GlobalTag}"/> instance containing the
        /// event date.</param>
        void OnTagRegistered( Object sender, RegistrationEventArgs<GlobalTag> ea)
        {
            MakeAnnouncement( cb => cb.HandleGlobalTagCreated( ea.Item));
        }

        /// <summary>
        /// Called when a global tag is deregistered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{GlobalTag}"/> instance containing the
        /// event date.</param>
        void OnTagDeregistered( Object sender, RegistrationEventArgs<GlobalTag> ea)
        {
            MakeAnnouncement( cb => cb.HandleGlobalTagDestroyed( ea.Item));
        }

        /// <summary>
        /// Called when a global tag is moved from one position to another in the list of tags.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{GlobalTag}"/> instance containing the
        /// event date.</param>
        void OnTagReordered( Object sender, RegistrationEventArgs<GlobalTag> ea)
        {
            // Both a single move and a full sort send the same parameterless notice; clients are
            // expected to fetch the whole list again with GetGlobalTags.
            MakeAnnouncement( cb => cb.HandleGlobalTagsReordered());
        }

        /// <summary>
        /// Called when the global tags have been sorted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="EventArgs"/> instance containing the
        /// event date.</param>
        void OnTagsSorted( Object sender, EventArgs ea)
        {
            // Same notice as a single reorder, for the reason given in OnTagReordered.
            MakeAnnouncement( cb => cb.HandleGlobalTagsReordered());
        }

        /// <summary>
        /// Called when a logical device set is registered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void OnLogicalDeviceRegistered( Object sender, RegistrationEventArgs<Address> ea)
        {
            MakeAnnouncement( cb => cb.HandleLogicalRegistered( ea.Item));
        }

        /// <summary>
        /// Called when a logical device set is deregistered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ea">The <see cref="RegistrationEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void OnLogicalDeviceDeregistered( Object sender, RegistrationEventArgs<Address> ea)
        {
            MakeAnnouncement( cb => cb.HandleLogicalDeregistered( ea.Item));
        }

        /// <summary>
        /// Called when the domain's name is changed.
        /// </summary>
        /// <param name="nameChangedEa">The <see cref="NameChangedEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void AnnounceDomainNameChanged( NameChangedEventArgs<Address> nameChangedEa)
        {
            MakeAnnouncement( cb => cb.HandleDomainNameChanged( nameChangedEa.Id,
                                                                       nameChangedEa.NewName));
        }

        /// <summary>
        /// Called when the domain's network status is changed.
        /// </summary>
        /// <param name="networkStatusEa">The <see cref="NetworkStatusEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void AnnounceDomainNetworkStatusChanged( NetworkStatusEventArgs<Address> networkStatusEa)
        {
            MakeAnnouncement( cb => cb.HandleDomainNetworkStatusChanged( networkStatusEa.Id,
                                                                                networkStatusEa.Status));
        }

        /// <summary>
        /// Called when the domain's tags are changed.
        /// </summary>
        /// <param name="tagsEa">The <see cref="TagsEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void AnnounceDomainTagsChanged( TagsEventArgs<Address> tagsEa)
        {
            MakeAnnouncement( cb =>
                              {
                                  // The split runs inside the callback lambda, so it is repeated
                                  // once for each client notified. A null tag list becomes two
                                  // empty arrays, so clients never receive null. Items that are
                                  // neither Tag nor GlobalTagReference are dropped.
                                  var tags = tagsEa.Tags;
                                  var localTags = tags == null ? new Tag[0]
                                                             : tags.OfType<Tag>().ToArray();
                                  var inheritedTags = tags == null ? new GlobalTagReference[0]
                                                                  : tags.OfType<GlobalTagReference>().ToArray();

                                  cb.HandleDomainTagsChanged( tagsEa.Id, localTags, inheritedTags);
                              });
        }

        /// <summary>
        /// Called when the domain's logical aliasing configuration is changed.
        /// </summary>
        /// <param name="logicalsEa">The <see cref="AliasingConfigurationEventArgs"/> instance containing the
        /// event date.</param>
        void AnnounceDomainAliasingConfigurationChanged( AliasingConfigurationEventArgs logicalsEa)
        {
            MakeAnnouncement( cb => cb.HandleDomainAliasingConfigurationChanged( logicalsEa.AliasingConfiguration));
        }

        /// <summary>
        /// Called when the domain has been reassigned to another group.
        /// </summary>
        /// <param name="ea">The <see cref="DomainGroupingEventArgs"/> instance containing the
        /// event date.</param>
        void AnnounceDomainGroupChanged( DomainGroupingEventArgs ea)
        {
            MakeAnnouncement( cb => cb.HandleDomainGroupChanged( ea.Address));
        }

        /// <summary>
        /// Called when the number of homes per layer or the type of label combinations are changed.
        /// </summary>
        /// <param name="ea">The <see cref="LayersEventArgs{Address}"/> instance containing the
        /// event date.</param>
        void AnnounceDomainLayersChanged( LayersEventArgs<Address> ea)
        {
            MakeAnnouncement( cb => cb.HandleDomainLayersChanged( ea.Id,
                                                                         ea.Layers));
        }

        #endregion

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose( Boolean disposing)
        {
            // The finally block ensures the base class is disposed even if removing a handler
            // throws.
            try
            {
                if (disposing)
                {
                    // remove event handler
                    DomainsServer.DomainRegistered               -= OnDomainRegistered;
                    // Unsubscribing reaches the registries through MainComponent.Instance, so the
                    // main component must still exist when this service is disposed.
                    DomainsServer.DomainToBeDeregistered         -= OnDomainToBeDeregistered;
                    DomainsServer.DomainPropertyChanged          -= OnDomainPropertyChanged;
                    DomainsServer.DomainGroupChanged             -= OnDomainGroupChanged;
                    DomainsServer.DomainLayersChanged            -= OnDomainLayersChanged;
                    TagsServer.TagRegistered                     -= OnTagRegistered;
                    TagsServer.TagDeregistered                   -= OnTagDeregistered;
                    TagsServer.TagReordered                      -= OnTagReordered;
                    TagsServer.TagsSorted                        -= OnTagsSorted;
                    LogicalsServer.LogicalDeviceRegistered       -= OnLogicalDeviceRegistered;
                    LogicalsServer.LogicalDeviceDeregistered     -= OnLogicalDeviceDeregistered;
                }
            }
            finally
            {
                // call base class' Dispose method to release base class managed and unmanaged resources
                base.Dispose( disposing);
            }
        }
    }


    /// <summary>
    /// This component dynamically binds the network query service and tag
    /// factory service to the process.
    /// </summary>
    /// <seealso cref="ServerBootstrapComponent"/>
    /// <seealso cref="IServerBootstrapComponent"/>
    [Export( typeof(IServerBootstrapComponent))]
    sealed class NetQueryComponent : DisposableObject, IServerBootstrapComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetQueryComponent"/> class.
        /// </summary>
        [ImportingConstructor]
        NetQueryComponent( MainComponent host, [ImportMany] IEnumerable<IDescribesService> descriptors)
        {
            // record construction of this instance
            TraceConstruction();

            // Each descriptor exported as IDescribesService, including the private ones nested in
            // NetQueryService and TagFactoryService, is built and opened while this component is
            // constructed. A failure in one stops the loop, and later services are not opened.
            foreach (var descriptor in descriptors)
                descriptor.BuildAndOpenManagedService();
        }

        #region IServerBootstrapComponent

        /// <summary>
        /// Diagnostically records the construction of an instance of this class.
        /// </summary>
        public void TraceConstruction()
        {
            ((IServerBootstrapComponent) this).TraceConstructionExtension();
        }

        #endregion
    }


    /// <summary>
    /// This app's main component.
    /// </summary>
    /// <remarks>
    /// Although this class is declared as a shared component, since only one single instance is ever created in
    /// the entire process, its lifetime is effectively as that of the process. Thus, this class can be considered
    /// a singleton.
    /// </remarks>
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class MainComponent : ServerBootstrapComponent
    {
        /// <summary>
        /// Private singleton field.
        /// </summary>
        static MainComponent instance;

        /// <summary>
        /// Private constructor to prevent instantiation. Use the <see cref="Instance"/> singleton instance field to access members.
        /// </summary>
        MainComponent()
        {
            // The static instance is set in the constructor, so any access to Instance before
            // composition creates this part returns null. The shared creation policy keeps it to
            // one instance per container.
            Instance = this;
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// The singleton instance.
        /// </value>
        public static MainComponent Instance { get { return instance; } private set { instance = value; } }

        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        public NetManager Manager { get { return NetManager.Instance; } }
    }
}
