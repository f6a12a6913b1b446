/*
 * Exposes read-only queries over domains, global tags and logical devices, and pushes changes in
 * them to clients as callbacks. One instance serves all calls concurrently, and it reaches the
 * DomainsManager, GlobalTagsRegistry and LogicalDevicesRegistry through
 * NetManagerProvider.Instance on every access. The constructor subscribes to the registries'
 * events, and each handler turns its event into a lambda given to the inherited MakeAnnouncement.
 * Dispose removes the same subscriptions. Instance must already be set before the constructor
 * runs, or the first property read throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	using SolraLorService = ServiceWithCallback<INetQueryServiceCallback>;

	/// <summary>
	/// Service that provides <see cref="INetQueryService" />.  Channel pipe and host name are registered under the name "SolraLor.NetworkClientServices.NetQueryService".
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any,
	                  ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = Int32.MaxValue )]
	internal sealed class NetQueryService : SolraLorService, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLogicals
	{
		/// <summary>
		/// Each version constant is returned unchanged by its matching *Version method; any one can
		/// change without the others.
		/// </summary>
		public const int CurrentNetQueryServiceVersion = 1;
		public const int CurrentQueriesDomainsVersion = 1;
		public const int CurrentQueriesTagsVersion = 1;
		public const int CurrentQueriesLogicalsVersion = 1;

		/// <summary>
		/// ServiceName is declared after this line, but it is a const, so it already holds its
		/// value when this static field is initialized.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource( ServiceName );

		private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

		[Export( typeof( IDescribesService ) )]
		private class NetQueryServiceDescriptor : ServiceDescriptor<NetQueryService, INetQueryService> {}

		/// <summary>
		/// These three properties read NetManagerProvider.Instance on every call, so the lookup
		/// follows whatever instance the provider currently holds.
		/// </summary>
		private static DomainsManager Domains
		{
			get { return NetManagerProvider.Instance.NetManager.Domains; }
		}

		private static GlobalTagsRegistry GlobalTagsRegistry
		{
			get { return NetManagerProvider.Instance.NetManager.GlobalTagsRegistry; }
		}

		private static LogicalDevicesRegistry LogicalDevicesRegistry
		{
			get { return NetManagerProvider.Instance.NetManager.LogicalDevicesRegistry; }
		}

		public NetQueryService() : base( ServiceName, trace )
		{
			Domains.DomainRegistered += OnDomainRegistered;
			Domains.DomainToBeDeregistered += OnDomainDeregistered;
			Domains.DomainPropertyChanged += OnDomainPropertyChanged;
			Domains.DomainGroupChanged += OnDomainGroupChanged;
			Domains.DomainLayersChanged += OnDomainLayersChanged;

			GlobalTagsRegistry.TagRegistered += OnGlobalTagCreated;
			GlobalTagsRegistry.TagDeregistered += OnGlobalTagDestroyed;
			GlobalTagsRegistry.TagReordered += OnGlobalTagReordered;
			GlobalTagsRegistry.TagsSorted += OnGlobalTagsSorted;

			LogicalDevicesRegistry.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
			LogicalDevicesRegistry.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;
		}

		#region QueriesDomains implementation

		int IQueriesDomains.QueriesDomainsVersion()
		{
			return CurrentQueriesDomainsVersion;
		}

		/// <summary>
		/// Returns null, not an empty container, when no domain is registered at the address.
		/// </summary>
		DomainSerializationContainer IQueriesDomains.GetDomainByAddress( Address address )
		{
			Domain domain = Domains.GetDomain( address );
			if ( domain == null )
			{
				return null;
			}

			return new DomainSerializationContainer( domain );
		}

		/// <summary>
		/// An unknown group gives an empty array rather than null.
		/// </summary>
		HostID[] IQueriesDomains.GetHostIdsInGroup( String groupName )
		{
			Dictionary<Index, Domain> toReturn;
			if ( !Domains.AllGroups.TryGetValue( groupName, out toReturn ) )
			{
				return new HostID[ 0 ];
			}

			// Only Host members of the group are kept, so for a group holding two hosts and a
			// logical domain the result has two host IDs.
			return toReturn.Values.OfType<Host>().Select( host => host.Address.HostID ).ToArray();
		}

		/// <summary>
		/// An address that is unregistered or that belongs to a domain other than a Host gives
		/// GroupingID.None, so callers cannot tell these cases apart.
		/// </summary>
		GroupingID IQueriesDomains.GetHostGroupingId( HostID hostId )
		{
			Host host = Domains.GetDomain( new Address( hostId ) ) as Host;

			// ReSharper disable once MergeConditionalExpression
			return host == null ? GroupingID.None : host.GroupingID;
		}

		/// <summary>
		/// Unlike the other query members, this one is public rather than an explicit interface
		/// implementation, so it can also be called on the class itself.
		/// </summary>
		public HostID GetLocalHostId()
		{
			return NetManagerProvider.Instance.NetManager.LocalId;
		}

		#endregion

		#region QueriesTags implementation

		int IQueriesTags.QueriesTagsVersion()
		{
			return CurrentQueriesTagsVersion;
		}

		GlobalTag[] IQueriesTags.GetGlobalTags()
		{
			return GlobalTagsRegistry.AllTags;
		}

		#endregion

		#region QueriesLogicals implementation

		int IQueriesLogicals.QueriesLogicalsVersion()
		{
			return CurrentQueriesLogicalsVersion;
		}

		/// <summary>
		/// The I/O style filter runs first and the tag filter second, and the surviving slots are
		/// reduced to their addresses.
		/// </summary>
		Address[] IQueriesLogicals.GetLogicals( String[] tagExpression, bool shouldBeMatchAll, RoutingAssignerArgs.IoStyle ioStyle )
		{
			return LogicalDevicesRegistry.AllLogicalDeviceDomains.FilterLogicalsByIoStyle( ioStyle )
							  .FilterLogicalsByTags( tagExpression, shouldBeMatchAll )
							  .Select( slot => slot.Address )
							  .ToArray();
		}

		#endregion

		int INetQueryService.NetQueryServiceVersion()
		{
			return CurrentNetQueryServiceVersion;
		}

		private void OnDomainRegistered( object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainRegistered( e.Item ) );
		}

		private void OnDomainDeregistered( object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainToBeDeregistered( e.Item ) );
		}

		/// <summary>
		/// One event carries several kinds of property change. The args are tested in turn as a
		/// name change, network status, tags and aliasing configuration, and the first match is
		/// dispatched and ends the method. Args of any other type are dropped without an
		/// announcement.
		/// </summary>
		private void OnDomainPropertyChanged( object sender, EventArgs e )
		{
			var nameArgs = e as NameChangedEventArgs<Address>;
			if ( nameArgs != null )
			{
				DispatchNameChanged( nameArgs );
				return;
			}

			var netArgs = e as NetworkStatusEventArgs<Address>;
			if ( netArgs != null )
			{
				DispatchNetworkStatusChanged( netArgs );
				return;
			}

			var tagArgs = e as TagsEventArgs<Address>;
			if ( tagArgs != null )
			{
				DispatchTagsChanged( tagArgs );
				return;
			}

			var aliasArgs = e as AliasingConfigurationEventArgs;
			if ( aliasArgs != null )
			{
				DispatchAliasingConfigurationChanged( aliasArgs );
			}
		}

		private void OnDomainGroupChanged( object sender, DomainGroupingEventArgs e )
		{
			DispatchGroupChanged( e );
		}

		private void OnDomainLayersChanged( object sender, LayersEventArgs<Address> e )
		{
			DispatchLayersChanged( e );
		}

		private void OnGlobalTagCreated( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagCreated( e.Item ) );
		}

		private void OnGlobalTagDestroyed( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagDestroyed( e.Item ) );
		}

		/// <summary>
		/// The moved tag in e is not passed on: a reorder and a full sort both give the same
		/// argument-free callback.
		/// </summary>
		private void OnGlobalTagReordered( object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagsReordered() );
		}

		private void OnGlobalTagsSorted( object sender, EventArgs e )
		{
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

		private void DispatchNameChanged( NameChangedEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainNameChanged( args.Id, args.NewName ) );
		}

		private void DispatchNetworkStatusChanged( NetworkStatusEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainNetworkStatusChanged( args.Id, args.Status ) );
		}

		private void DispatchTagsChanged( TagsEventArgs<Address> args )
		{
			// The splitting of the tags runs inside the lambda, so it is repeated each time the
			// lambda is invoked rather than once per event.
			MakeAnnouncement( callback =>
			{
				ITag[] tags = args.Tags;
				// A null tag list becomes two empty arrays. Tags that are neither a Tag nor a
				// GlobalTagReference appear in neither array.
				Tag[] localTags = tags == null ? new Tag[ 0 ] : tags.OfType<Tag>().ToArray();
				GlobalTagReference[] globalTagRefs = tags == null ? new GlobalTagReference[ 0 ] : tags.OfType<GlobalTagReference>().ToArray();
				callback.HandleDomainTagsChanged( args.Id, localTags, globalTagRefs );
			} );
		}

		private void DispatchAliasingConfigurationChanged( AliasingConfigurationEventArgs args )
		{
			MakeAnnouncement( callback => callback.HandleDomainAliasingConfigurationChanged( args.AliasingConfiguration ) );
		}

		private void DispatchGroupChanged( DomainGroupingEventArgs args )
		{
			MakeAnnouncement( callback => callback.HandleDomainGroupChanged( args.Address ) );
		}

		private void DispatchLayersChanged( LayersEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainLayersChanged( args.Id, args.Layers ) );
		}

		/// <summary>
		/// The removals mirror the constructor's subscriptions. Without them the registries would
		/// keep this instance alive and keep calling its handlers. The finally block runs base
		/// disposal even when a removal throws, for example if Instance has become null.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if ( disposing )
				{
					Domains.DomainRegistered -= OnDomainRegistered;
					Domains.DomainToBeDeregistered -= OnDomainDeregistered;
					Domains.DomainPropertyChanged -= OnDomainPropertyChanged;
					Domains.DomainGroupChanged -= OnDomainGroupChanged;
					Domains.DomainLayersChanged -= OnDomainLayersChanged;
					GlobalTagsRegistry.TagRegistered -= OnGlobalTagCreated;
					GlobalTagsRegistry.TagDeregistered -= OnGlobalTagDestroyed;
					GlobalTagsRegistry.TagReordered -= OnGlobalTagReordered;
					GlobalTagsRegistry.TagsSorted -= OnGlobalTagsSorted;
					LogicalDevicesRegistry.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
					LogicalDevicesRegistry.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
	}
}
