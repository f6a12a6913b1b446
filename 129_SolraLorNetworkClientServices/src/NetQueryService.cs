/*
 * Implements a single shared WCF service that answers remote queries about domains, host groups,
 * the local host ID, sub-host ID providers, global tags, label associations and logical devices,
 * and pushes change notifications back to subscribed clients. Queries read live registries reached
 * through DatabaseContextActivityQueue.Instance.ReplaceStub or LabellingManager.Instance. The
 * constructor attaches handlers to registry and labelling events, and Dispose detaches them before
 * base disposal. Each data query sets a thread debug name, traces any exception, clears the name
 * in a finally block, and returns null, an empty array or a default ID on failure. Each event
 * handler hands a lambda that calls one client callback method to the inherited MakeAnnouncement.
 */
using System;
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
	/// Single instance mode means one object serves every client, so the constructor's event
	/// subscriptions happen once for the whole service. Multiple concurrency lets calls run in
	/// parallel on different threads, so members keep no per-call state on the instance.
	/// MaxItemsInObjectGraph is raised to Int32.MaxValue so large result arrays, such as every
	/// global tag, stay under the serializer's item limit. AddressFilterMode.Any accepts messages
	/// whatever their To address.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = Int32.MaxValue)]
	internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
	{
		#region Single-Use Core Methods

		private const String ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

		/// <summary>
		/// A single static tracer is shared by every call and is also handed to the base class, so
		/// base and derived messages share one source name.
		/// </summary>
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource( ServiceName );

		/// <summary>
		/// Each accessor re-reads ReplaceStub on every use, so the handlers are attached to
		/// whichever registry instances are current when the service is constructed.
		/// </summary>
		public NetQueryService()
			: base( ServiceName, Tracer )
		{
			DomainManager.DomainRegistered += OnDomainRegistered;
			DomainManager.DomainToBeDeregistered += OnDomainToBeDeregistered;
			DomainManager.DomainPropertyChanged += OnDomainPropertyChanged;
			DomainManager.DomainGroupChanged += OnDomainGroupChanged;
			DomainManager.DomainLayersChanged += OnDomainLayersChanged;

			TagsRegistry.TagRegistered += OnTagRegistered;
			TagsRegistry.TagDeregistered += OnTagDeregistered;
			TagsRegistry.TagReordered += OnTagReordered;
			TagsRegistry.TagsSorted += OnTagsSorted;

			LogicalsRegistry.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
			LogicalsRegistry.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;

			LabellingManager.Instance.LabelAssociationRegistered += OnLabelAssociationRegistered;
			LabellingManager.Instance.LabelAssociationChanged += OnLabelAssociationChanged;
			LabellingManager.Instance.LabelAssociationDeregistered += OnLabelAssociationDeregistered;
		}
		
		/// <summary>
		/// Handlers are removed only on explicit disposal. This stops the registries from keeping
		/// the service alive and from calling MakeAnnouncement after disposal. The finally block
		/// makes sure base disposal still runs if an unsubscription throws.
		/// </summary>
		protected override void Dispose( Boolean disposing )
		{
			try
			{
				if( disposing )
				{
					DomainManager.DomainRegistered -= OnDomainRegistered;
					DomainManager.DomainToBeDeregistered -= OnDomainToBeDeregistered;
					DomainManager.DomainPropertyChanged -= OnDomainPropertyChanged;
					DomainManager.DomainGroupChanged -= OnDomainGroupChanged;
					DomainManager.DomainLayersChanged -= OnDomainLayersChanged;
					
					TagsRegistry.TagRegistered -= OnTagRegistered;
					TagsRegistry.TagDeregistered -= OnTagDeregistered;
					TagsRegistry.TagReordered -= OnTagReordered;
					TagsRegistry.TagsSorted -= OnTagsSorted;

					LogicalsRegistry.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
					LogicalsRegistry.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;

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
		#endregion

		#region MEF Export
		/// <summary>
		/// The descriptor has no body of its own. ServiceDescriptor pairs the service class with
		/// its INetQueryService contract, and the Export makes it discoverable to MEF as an
		/// IDescribesService.
		/// </summary>
		[Export( typeof(IDescribesService) )]
		private class NetQueryServiceDescriptor : ServiceDescriptor<NetQueryService, INetQueryService>
		{
		}
		#endregion

		#region Shorthand Accessors
		/// <summary>
		/// These are expression-bodied properties, so each use fetches the registry again rather
		/// than caching it at construction.
		/// </summary>
		private static DomainsManager DomainManager => DatabaseContextActivityQueue.Instance.ReplaceStub.Domains;
		private static GlobalTagsRegistry TagsRegistry => DatabaseContextActivityQueue.Instance.ReplaceStub.GlobalTagsRegistry;
		private static LogicalDevicesRegistry LogicalsRegistry => DatabaseContextActivityQueue.Instance.ReplaceStub.LogicalDevicesRegistry;
		#endregion

		#region INetQueryService
		/// <summary>
		/// Each interface exposes a version method that returns its constant unchanged, letting a
		/// client check which revision of that contract the service implements.
		/// </summary>
		public const Int32 NetQueryServiceInterfaceVersion = 1;

		Int32 INetQueryService.NetQueryServiceVersion()
		{
			return NetQueryServiceInterfaceVersion;
		}
		#endregion

		#region IQueriesDomains
		public const Int32 QueriesDomainsInterfaceVersion = 1;

		Int32 IQueriesDomains.QueriesDomainsVersion()
		{
			return QueriesDomainsInterfaceVersion;
		}

		/// <summary>
		/// The domain is wrapped in a serialization container before it is returned. A missing
		/// domain and an exception both produce null, so a caller cannot tell the two apart.
		/// </summary>
		DomainSerializationContainer IQueriesDomains.GetDomainByAddress( Address address )
		{
			try
			{
				// The debug name is set per call because concurrent calls run on shared threads.
				// Clearing it in finally keeps the next call on the same thread from inheriting
				// it.
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetDomainByAddress" );
				var domain = DomainManager.GetDomain( address );
				return domain != null ? new DomainSerializationContainer( domain ) : null;
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetDomainByAddress: Encountered Exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return null;
		}

		HostID[] IQueriesDomains.GetHostIdsInGroup( String groupName )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetHostIdsInGroup" );
				// An unknown group name returns an empty array, not null, so callers can enumerate
				// the result without a null check.
				if( !DomainManager.AllGroups.TryGetValue( groupName, out var group ) )
					return System.Array.Empty<HostID>();

				// Only members that are Host instances contribute, and other domain kinds in the
				// group are skipped. For example, a group holding two hosts and one other domain
				// yields two HostIDs.
				return group.Values.OfType<Host>().Select( host => host.Address.HostID ).ToArray();
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetHostIdsInGroup: Encountered Exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return System.Array.Empty<HostID>();
		}

		GroupingID IQueriesDomains.GetHostGroupingId( HostID hostId )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetHostGroupingId" );
				// The cast with as yields null both when no domain exists at that address and when
				// the domain is not a Host, and either case returns GroupingID.None.
				var host = DomainManager.GetDomain( new Address( hostId ) ) as Host;
				return host != null ? host.GroupingID : GroupingID.None;
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetHostGroupingId: Encountered Exception {exception}" );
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
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetLocalHostId" );
				return DatabaseContextActivityQueue.Instance.ReplaceStub.LocalId;
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetLocalHostId: Encountered Exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			// On failure HostID.Default is returned, which a caller receives as an ordinary value,
			// not as an error.
			return HostID.Default;
		}

		SubHostIdProvider IQueriesDomains.GetSubHostIdProvider( String providerKey )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetSubHostIdProvider" );
				// The provider comes straight from SubHostIdProviderManager. Null is returned here
				// only when the lookup throws.
				return SubHostIdProviderManager.GetProvider( providerKey );
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetSubHostIdProvider: Encountered Exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return null;
		}
		#endregion

		#region IQueriesTags

		public const Int32 QueriesTagsInterfaceVersion = 1;

		Int32 IQueriesTags.QueriesTagsVersion()
		{
			return QueriesTagsInterfaceVersion;
		}

		GlobalTag[] IQueriesTags.GetGlobalTags()
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetGlobalTags" );
				// The registry's AllTags array is returned as-is, and an empty array is returned
				// only when reading it throws.
				return TagsRegistry.AllTags;
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetGlobalTags: Encountered exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return System.Array.Empty<GlobalTag>();
		}
		#endregion

		#region IQueriesLabelAssociations

		public const Int32 QueriesLabelAssociationsInterfaceVersion = 1;

		Int32 IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
		{
			return QueriesLabelAssociationsInterfaceVersion;
		}

		LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetLabelAssociations" );
				// Only the ProGlance labelling system is consulted. If it is not present in the
				// labelling database, the result is an empty array.
				if( !LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem( LabellingSystemId.ProGlance, out var labellingSystem ) )
					return System.Array.Empty<LabelAssociation>();

				return labellingSystem.AllLabelAssociations;
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetLabelAssociations: Encountered Exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return System.Array.Empty<LabelAssociation>();
		}
		#endregion

		#region IQueriesLogicals

		public const Int32 QueriesLogicalsInterfaceVersion = 1;

		Int32 IQueriesLogicals.QueriesLogicalsVersion()
		{
			return QueriesLogicalsInterfaceVersion;
		}

		Address[] IQueriesLogicals.GetLogicals( String[] tags, Boolean matchAllTags, RoutingAssignerArgs.IoStyle ioStyle )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "NetQueryService.GetLogicals" );
				// The filters run in order: first by I/O style, then by tags, with tags and
				// matchAllTags passed through unchanged. The surviving devices are then reduced to
				// their addresses.
				return LogicalsRegistry.AllLogicalDeviceDomains.FilterLogicalsByIoStyle( ioStyle )
									  .FilterLogicalsByTags( tags, matchAllTags )
									  .Select( logicalDevice => logicalDevice.Address )
									  .ToArray();
			}
			catch( Exception exception )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, $"GetLogicals: Encountered exception {exception}" );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return System.Array.Empty<Address>();
		}
		#endregion
		
		#region Event handling
		/// <summary>
		/// The lambda captures the event arguments, and e.Item is read whenever MakeAnnouncement
		/// invokes the lambda.
		/// </summary>
		private void OnDomainRegistered( Object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainRegistered( e.Item ) );
		}

		private void OnDomainToBeDeregistered( Object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleDomainToBeDeregistered( e.Item ) );
		}

		/// <summary>
		/// The argument type picks the notification. The checks run in this order, the first match
		/// announces and returns, and argument types not listed here produce no announcement.
		/// </summary>
		private void OnDomainPropertyChanged( Object sender, EventArgs e )
		{
			if( e is NameChangedEventArgs<Address> nameChangedEventArgs )
			{
				AnnounceNameChanged( nameChangedEventArgs );
				return;
			}
			if( e is NetworkStatusEventArgs<Address> networkStatusEventArgs )
			{
				AnnounceNetworkStatusChanged( networkStatusEventArgs );
				return;
			}
			if( e is TagsEventArgs<Address> tagsEventArgs )
			{
				AnnounceTagsChanged( tagsEventArgs );
				return;
			}
			if( e is AliasingConfigurationEventArgs aliasingConfigurationEventArgs )
			{
				AnnounceAliasingConfigurationChanged( aliasingConfigurationEventArgs );
			}
		}

		private void OnDomainGroupChanged( Object sender, DomainGroupingEventArgs e )
		{
			AnnounceGroupChanged( e );
		}

		private void OnDomainLayersChanged( Object sender, LayersEventArgs<Address> e )
		{
			AnnounceLayersChanged( e );
		}

		private void OnTagRegistered( Object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagCreated( e.Item ) );
		}

		private void OnTagDeregistered( Object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagDestroyed( e.Item ) );
		}

		/// <summary>
		/// Both a single reorder and a full sort map to the same callback, which carries no tag
		/// data, so the tag in e is never sent to clients.
		/// </summary>
		private void OnTagReordered( Object sender, RegistrationEventArgs<GlobalTag> e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagsReordered() );
		}

		private void OnTagsSorted( Object sender, EventArgs e )
		{
			MakeAnnouncement( callback => callback.HandleGlobalTagsReordered() );
		}

		private void OnLogicalDeviceRegistered( Object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleLogicalRegistered( e.Item ) );
		}

		private void OnLogicalDeviceDeregistered( Object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleLogicalDeregistered( e.Item ) );
		}

		private void AnnounceNameChanged( NameChangedEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainNameChanged( args.Id, args.NewName ) );
		}

		private void AnnounceNetworkStatusChanged( NetworkStatusEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainNetworkStatusChanged( args.Id, args.Status ) );
		}

		private void AnnounceTagsChanged( TagsEventArgs<Address> args )
		{
			// The tag split runs inside the lambda, so it is recomputed each time the lambda is
			// invoked.
			MakeAnnouncement( callback =>
			                  {
								  var tags = args.Tags;
								  // A null Tags collection becomes two empty arrays. Items that
								  // are neither Tag nor GlobalTagReference are dropped. For
								  // example, tags holding two Tag objects and one
								  // GlobalTagReference are sent as a two-element array and a
								  // one-element array.
								  var tag = tags?.OfType<Tag>().ToArray() ?? System.Array.Empty<Tag>();
								  var tagReference = tags?.OfType<GlobalTagReference>().ToArray() ?? System.Array.Empty<GlobalTagReference>();
								  callback.HandleDomainTagsChanged( args.Id, tag, tagReference );
							  } );
		}

		private void AnnounceAliasingConfigurationChanged( AliasingConfigurationEventArgs args )
		{
			// Only the aliasing configuration is forwarded, with no domain address, unlike the
			// other domain notifications here.
			MakeAnnouncement( callback => callback.HandleDomainAliasingConfigurationChanged( args.AliasingConfiguration ) );
		}

		private void AnnounceGroupChanged( DomainGroupingEventArgs args )
		{
			MakeAnnouncement( callback => callback.HandleDomainGroupChanged( args.Address ) );
		}

		private void AnnounceLayersChanged( LayersEventArgs<Address> args )
		{
			MakeAnnouncement( callback => callback.HandleDomainLayersChanged( args.Id, args.Layers ) );
		}

		private void OnLabelAssociationRegistered( Object sender, LabelAssociationEventArgs e )
		{
			MakeAnnouncement( callback => callback.HandleLabelAssociationRegistered( e.LabelAssociation ) );
		}

		private void OnLabelAssociationChanged( Object sender, LabelAssociationEventArgs e )
		{
			MakeAnnouncement( callback => callback.HandleLabelAssociationChanged( e.LabelAssociation ) );
		}

		/// <summary>
		/// Deregistration events carry only an address, so clients receive the address rather than
		/// the full association sent on registration or change.
		/// </summary>
		private void OnLabelAssociationDeregistered( Object sender, RegistrationEventArgs<Address> e )
		{
			MakeAnnouncement( callback => callback.HandleLabelAssociationDeregistered( e.Item ) );
		}
		#endregion
	}
}
