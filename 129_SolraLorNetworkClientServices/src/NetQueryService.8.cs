/*
 * Exposes the network manager's domains, global tags and logical devices to remote clients through
 * one shared service, and pushes their changes back to clients as callbacks. Queries read the
 * registries fresh on each call through static accessors that go through
 * NetManagerProvider.Instance, so that provider must be constructed before this service is. The
 * constructor subscribes handlers to registry events, and each handler wraps the matching callback
 * call in an action and hands it to MakeAnnouncement. Dispose removes the same handlers. Without
 * that, the registries would keep referencing and calling the service after it is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Single instance mode means one object serves every client. Multiple concurrency lets queries
	/// and event handlers run on different threads at once, so no member may rely on having
	/// exclusive access.
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
	                  AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = int.MaxValue )]
	internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>,
	                                              INetQueryService, IQueriesDomains, IQueriesTags,
	                                              IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
	{
		#region Service Descriptor

		/// <summary>
		/// Exported as IDescribesService so that ServiceBootstrapper's ImportMany collects it and
		/// calls BuildAndOpenManagedService to host this service.
		/// </summary>
		[Export( typeof( IDescribesService ) )]
		private class Descriptor : ServiceDescriptor<NetQueryService, INetQueryService> {}

		#endregion

		#region Service Versioning

		public const int NetQueryServiceVersion = 1;

		int INetQueryService.NetQueryServiceVersion()
		{
			return NetQueryServiceVersion;
		}

		#endregion

		/// <summary>
		/// Every subscription made here has a matching removal in Dispose, so adding or removing an
		/// event means editing both places.
		/// </summary>
		public NetQueryService()
			: base( ServiceName, Trace )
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
		}

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource( ServiceName );

		/// <summary>
		/// Resolved on every access rather than cached, and throws if NetManagerProvider.Instance
		/// is still null.
		/// </summary>
		private static DomainsManager Domains
		{
			get
			{
				return NetManagerProvider.Instance.NetManager.Domains;
			}
		}

		public const int QueriesDomainsVersion = 1;
		public const int QueriesTagsVersion = 1;
		public const int QueriesLogicalsVersion = 1;

		private static GlobalTagsRegistry GlobalTags
		{
			get
			{
				return NetManagerProvider.Instance.NetManager.GlobalTagsRegistry;
			}
		}

		private static LogicalDevicesRegistry LogicalDevices
		{
			get
			{
				return NetManagerProvider.Instance.NetManager.LogicalDevicesRegistry;
			}
		}

		private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

		int IQueriesDomains.QueriesDomainsVersion()
		{
			return QueriesDomainsVersion;
		}

		DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
		{
			// Returns null when no domain has this address. Otherwise the domain is wrapped in a
			// serialization container before it goes to the client.
			var result = Domains.GetDomain( address );
			if ( result == null )
				return null;
			return new DomainSerializationContainer( result );
		}

		HostID[] IQueriesDomains.GetHostIdsInGroup( string groupName )
		{
			Dictionary<Index, Domain> domains;
			// An unknown group name yields an empty array, not null. Only Host members count: a
			// group holding two hosts and one other domain returns two IDs.
			return !Domains.AllGroups.TryGetValue( groupName, out domains )
				       ? new HostID[0]
				       : domains.Values.OfType<Host>().Select( host => host.Address.HostID ).
				                 ToArray();
		}

		GroupingID IQueriesDomains.GetHostGroupingId( HostID hostId )
		{
			// The as cast maps both a missing address and a domain that is not a Host to
			// GroupingID.None.
			var result = Domains.GetDomain( new Address( hostId ) ) as Host;
			return result == null
				       ? GroupingID.None
				       : result.GroupingID;
		}

		public HostID GetLocalHostId()
		{
			return NetManagerProvider.Instance.NetManager.LocalId;
		}

		int IQueriesTags.QueriesTagsVersion()
		{
			return QueriesTagsVersion;
		}

		GlobalTag[] IQueriesTags.GetGlobalTags()
		{
			return GlobalTags.AllTags;
		}

		int IQueriesLogicals.QueriesLogicalsVersion()
		{
			return QueriesLogicalsVersion;
		}

		Address[] IQueriesLogicals.GetLogicals(string[] tags, bool matchAllTags, IoStyle ioStyle)
		{
			// Filters by I/O style first and then by tags, passing matchAllTags on to the tag
			// filter, and returns only the addresses of the devices that remain.
			return
				LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle( ioStyle ).FilterLogicalsByTags(
				                                                                                             tags,
				                                                                                             matchAllTags ).
				            Select( slot => slot.Address ).ToArray();
		}

		#region Event Handlers

		private void OnDomainRegistered( object sender, RegistrationEventArgs<Address> e )
		{
			// Each handler builds an action for one callback method and leaves delivery to
			// MakeAnnouncement. The lambda captures e.Item.
			MakeAnnouncement( callback => callback.HandleDomainRegistered( e.Item ) );
		}

		private void OnDomainToBeDeregistered( object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainToBeDeregistered( e.Item ) );
		}

		private void OnDomainPropertyChanged( object sender, EventArgs e )
		{
			// The argument types are tested in this order, and the first match is announced before
			// returning. An EventArgs of any other type is ignored and sends nothing.
			var nameChanged = e as NameChangedEventArgs<Address>;
			if ( nameChanged != null )
			{
				AnnounceNameChanged( nameChanged );
				return;
			}

			var statusChanged = e as NetworkStatusEventArgs<Address>;
			if ( statusChanged != null )
			{
				AnnounceNetworkStatusChanged( statusChanged );
				return;
			}

			var tagsChanged = e as TagsEventArgs<Address>;
			if ( tagsChanged != null )
			{
				AnnounceTagsChanged( tagsChanged );
				return;
			}

			var configChanged = e as AliasingConfigurationEventArgs;
			if ( configChanged != null )
				AnnounceAliasingConfigurationChanged( configChanged );
		}

		private void OnDomainGroupChanged( object sender, DomainGroupingEventArgs e )
		{
			AnnounceGroupChanged( e );
		}

		private void OnDomainLayersChanged( object sender, LayersEventArgs<Address> e )
		{
			AnnounceLayersChanged( e );
		}

		private void OnTagRegistered( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagCreated( e.Item ) );
		}

		private void OnTagDeregistered( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagDestroyed( e.Item ) );
		}

		private void OnTagReordered( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			// The reordered tag is not passed on, so clients learn only that the order changed and
			// must fetch the tags again, for example through GetGlobalTags, to see it.
			MakeAnnouncement( callback => callback.HandleGlobalTagsReordered() );
		}

		private void OnTagsSorted( object sender, EventArgs e )
		{
			// A full sort raises the same no-argument callback as a single reorder.
			MakeAnnouncement( callback => callback.HandleGlobalTagsReordered() );
		}

		private void OnLogicalDeviceRegistered( object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleLogicalRegistered( e.Item ) );
		}

		private void OnLogicalDeviceDeregistered( object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleLogicalDeregistered( e.Item ) );
		}

		private void AnnounceNameChanged( NameChangedEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainNameChanged( e.Id, e.NewName ) );
		}

		private void AnnounceNetworkStatusChanged( NetworkStatusEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainNetworkStatusChanged( e.Id, e.Status ) );
		}

		private void AnnounceTagsChanged( TagsEventArgs<Address> e )
		{
			MakeAnnouncement( callback =>
			{
				// The split is computed inside the action, so it is redone each time the action
				// runs. A null tag list becomes two empty arrays, and items that are neither Tag
				// nor GlobalTagReference are dropped. Example: tags {Tag a, GlobalTagReference g,
				// Tag b} give local [a, b] and global [g].
				var resultingTags = e.Tags;
				var localTags = resultingTags != null
					                ? resultingTags.OfType<Tag>().ToArray()
					                : new Tag[0];
				var globalTags = resultingTags != null
					                 ? resultingTags.OfType<GlobalTagReference>().ToArray()
					                 : new GlobalTagReference[0];
				callback.HandleDomainTagsChanged( e.Id, localTags, globalTags );
			} );
		}

		private void AnnounceAliasingConfigurationChanged( AliasingConfigurationEventArgs e )
		{
			MakeAnnouncement( callback => callback.HandleDomainAliasingConfigurationChanged( e.AliasingConfiguration ) );
		}

		private void AnnounceGroupChanged( DomainGroupingEventArgs e )
		{
			MakeAnnouncement( callback => callback.HandleDomainGroupChanged( e.Address ) );
		}

		private void AnnounceLayersChanged( LayersEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainLayersChanged( e.Id, e.Layers ) );
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			try
			{
				// Handlers are removed only on explicit disposal, matching the constructor's
				// subscriptions one for one.
				if ( disposing )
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
				}
			}
			finally
			{
				// Placed in finally so that the base cleanup still runs if an unsubscription
				// throws, for example when NetManagerProvider.Instance is null.
				base.Dispose( disposing );
			}
		}
	}
}
