/*
 * Answers remote queries about domains, host groups, global tags, label associations and logical
 * devices by reading the net manager's registries, which it reaches through the plug-in singleton,
 * and relays registry changes to client callbacks. The constructor subscribes one handler per
 * registry event, and each handler builds a delegate naming the callback method to call and hands
 * it to the base class's MakeAnnouncement. Dispose removes exactly the same handlers before the
 * base class is disposed. The service runs as a single instance with concurrent calls allowed, so
 * queries and event relays can overlap.
 */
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
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>Wraps the Network Query service implementation and the Network Query services domain and configuration managers.</summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = int.MaxValue)]
	internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals, PRIRORA.RemotingFramework.ISubscribesServiceCallbacks, IKeepAlive
	{
		#region Exported service

		/// <summary>Exports this service.</summary>
		[Export(typeof(IDescribesService))]
		private class NetQueryServiceDescriptor : ServiceDescriptor<NetQueryService, INetQueryService>
		{
		}

		#endregion
		#region Static data

		/// <summary>
		/// Each version constant is returned unchanged by the matching *Version method; all are
		/// currently 1.
		/// </summary>
		public const int CurrentQueriesDomainsVersion = 1;
		public const int CurrentQueriesTagsVersion = 1;
		public const int CurrentQueriesLabelAssociationsVersion = 1;
		public const int CurrentQueriesLogicalsVersion = 1;
		public const int CurrentNetQueryServiceVersion = 1;
		/// <summary>
		/// One name serves both as the base service name and as the name of the shared trace source
		/// below.
		/// </summary>
		private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(ServiceName);

		#endregion
		#region Construction

		/// <summary>
		/// Reads NetworkClientServicesPlugin.Instance while subscribing, so the plug-in must
		/// already be composed, otherwise this throws NullReferenceException. Every subscription
		/// here needs a matching removal in Dispose.
		/// </summary>
		public NetQueryService()
			: base(ServiceName, traceSource)
		{
			Domains.DomainRegistered += new EventHandler<RegistrationEventArgs<Address>>(OnDomainRegistered);
			Domains.DomainToBeDeregistered += new EventHandler<RegistrationEventArgs<Address>>(OnDomainToBeDeregistered);
			Domains.DomainPropertyChanged += new EventHandler<EventArgs>(OnDomainPropertyChanged);
			Domains.DomainGroupChanged += new EventHandler<DomainGroupingEventArgs>(OnDomainGroupChanged);
			Domains.DomainLayersChanged += new EventHandler<LayersEventArgs<Address>>(OnDomainLayersChanged);

			GlobalTags.TagRegistered += new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagRegistered);
			GlobalTags.TagDeregistered += new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagDeregistered);
			GlobalTags.TagReordered += new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagReordered);
			GlobalTags.TagsSorted += new EventHandler<EventArgs>(OnTagsSorted);

			LogicalDevices.LogicalDeviceRegistered += new EventHandler<RegistrationEventArgs<Address>>(OnLogicalDeviceRegistered);
			LogicalDevices.LogicalDeviceDeregistered += new EventHandler<RegistrationEventArgs<Address>>(OnLogicalDeviceDeregistered);

			LabellingManager.Instance.LabelAssociationRegistered += new EventHandler<LabelAssociationEventArgs>(OnLabelAssociationRegistered);
			LabellingManager.Instance.LabelAssociationChanged += new EventHandler<LabelAssociationEventArgs>(OnLabelAssociationChanged);
			LabellingManager.Instance.LabelAssociationDeregistered += new EventHandler<RegistrationEventArgs<Address>>(OnLabelAssociationDeregistered);
		}

		#endregion
		#region Properties

		/// <summary>
		/// These properties are not cached: each access goes through the plug-in's net manager
		/// again.
		/// </summary>
		private static DomainsManager Domains
		{
			get { return NetworkClientServicesPlugin.Instance.NetManager.Domains; }
		}

		private static GlobalTagsRegistry GlobalTags
		{
			get { return NetworkClientServicesPlugin.Instance.NetManager.GlobalTagsRegistry; }
		}

		private static LogicalDevicesRegistry LogicalDevices
		{
			get { return NetworkClientServicesPlugin.Instance.NetManager.LogicalDevicesRegistry; }
		}

		#endregion
		#region IQueriesDomains

		int IQueriesDomains.QueriesDomainsVersion()
		{
			return CurrentQueriesDomainsVersion;
		}

		DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
		{
			// An unknown address gives null to the caller rather than an empty container.
			Domain d = Domains.GetDomain(address);
			if (d == null) { return null; }
			return new DomainSerializationContainer(d);
		}

		HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
		{
			// Groups map an index to a domain, so only the dictionary's values are needed here.
			Dictionary<Index, Domain> d;
			if (!Domains.AllGroups.TryGetValue(groupName, out d))
			{
				// An unknown group name yields an empty array, not null.
				return new HostID[0];
			}
			// Only Host entries count. For example, a group holding three domains of which two are
			// hosts returns two HostIDs.
			return d.Values.OfType<Host>().Select(host => host.Address.HostID).ToArray();
		}

		GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
		{
			// The host ID is turned into an address for the lookup; if nothing is found, or the
			// domain found is not a Host, the result is GroupingID.None.
			Host d = Domains.GetDomain(new Address(hostId)) as Host;
			if (d == null) { return GroupingID.None; }
			return d.GroupingID;
		}

		HostID IQueriesDomains.GetLocalHostId()
		{
			return NetworkClientServicesPlugin.Instance.NetManager.LocalId;
		}

		SubHostIdProvider IQueriesDomains.GetSubHostIdProvider(string name)
		{
			// The lookup by name is left entirely to the static provider manager.
			return SubHostIdProviderManager.GetProvider(name);
		}

		#endregion
		#region IQueriesTags

		int IQueriesTags.QueriesTagsVersion()
		{
			return CurrentQueriesTagsVersion;
		}

		GlobalTag[] IQueriesTags.GetGlobalTags()
		{
			// Hands out the registry's AllTags array as the registry returns it.
			return GlobalTags.AllTags;
		}

		#endregion
		#region IQueriesLabels

		int IQueriesLabelAssociations.QueriesLabelAssociationsVersion()
		{
			return CurrentQueriesLabelAssociationsVersion;
		}

		LabelAssociation[] IQueriesLabelAssociations.GetLabelAssociations()
		{
			LabellingSystem d;
			// Only the domain labelling system is searched. If it is not registered, an
			// empty array is returned.
			if (!LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Domain, out d))
			{
				return new LabelAssociation[0];
			}
			return d.AllLabelAssociations;
		}

		#endregion
		#region IQueriesLogicals

		int IQueriesLogicals.QueriesLogicalsVersion()
		{
			return CurrentQueriesLogicalsVersion;
		}

		Address[] IQueriesLogicals.GetLogicals(string[] tags, bool matchAllTags, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
		{
			// Logical device domains are first narrowed by I/O style, then by tags, where
			// matchAllTags chooses between needing every listed tag or any of them; only the
			// addresses of the survivors are returned.
			return LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle).FilterLogicalsByTags(tags, matchAllTags).Select(slot => slot.Address).ToArray();
		}

		#endregion
		#region INetQueryService

		int INetQueryService.NetQueryServiceVersion()
		{
			return CurrentNetQueryServiceVersion;
		}

		#endregion

		#region Domain change event handling

		private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
		{
			// Every relay below follows this pattern: the event data is captured by an anonymous
			// delegate that takes the callback and calls its matching Handle method.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainRegistered(e.Item); });
		}

		private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainToBeDeregistered(e.Item); });
		}

		private void OnDomainPropertyChanged(object sender, EventArgs e)
		{
			// The property event carries several argument types, so it is dispatched on the
			// runtime type. The first matching cast wins and returns, so if one of these types
			// derives from another, the order of the checks decides which announcement is sent.
			// Any other argument type is ignored.
			NameChangedEventArgs<Address> nameChanged = e as NameChangedEventArgs<Address>;
			if (nameChanged != null)
			{
				AnnounceDomainNameChanged(nameChanged); return;
			}
			NetworkStatusEventArgs<Address> statusChanged = e as NetworkStatusEventArgs<Address>;
			if (statusChanged != null)
			{
				AnnounceDomainNetworkStatusChanged(statusChanged); return;
			}
			TagsEventArgs<Address> tagsChanged = e as TagsEventArgs<Address>;
			if (tagsChanged != null)
			{
				AnnounceDomainTagsChanged(tagsChanged); return;
			}
			AliasingConfigurationEventArgs aliasingChanged = e as AliasingConfigurationEventArgs;
			if (aliasingChanged != null)
			{
				AnnounceDomainAliasingConfigurationChanged(aliasingChanged); return;
			}
		}

		/// <summary>
		/// Group and layer changes go through the same Announce helpers as the property changes.
		/// </summary>
		private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
		{
			AnnounceDomainGroupChanged(e);
		}

		private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
		{
			AnnounceDomainLayersChanged(e);
		}

		#endregion
		#region Tag registry change event handling

		private void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagCreated(e.Item); });
		}

		private void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagDestroyed(e.Item); });
		}

		private void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e)
		{
			// Reordering passes no tag: clients only learn that the order changed.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagsReordered(); });
		}

		private void OnTagsSorted(object sender, EventArgs e)
		{
			// A full sort is reported with the same callback as a single reorder.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleGlobalTagsReordered(); });
		}

		#endregion
		#region Logical device registry change event handling

		private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleLogicalRegistered(e.Item); });
		}

		private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleLogicalDeregistered(e.Item); });
		}

		#endregion
		#region Core event handlers

		#region Network domains events

		private void AnnounceDomainNameChanged(NameChangedEventArgs<Address> e)
		{
			// Only the domain's address and its new name travel to the callback.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainNameChanged(e.Id, e.NewName); });
		}

		private void AnnounceDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainNetworkStatusChanged(e.Id, e.Status); });
		}

		private void AnnounceDomainTagsChanged(TagsEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback)
			{
				// The split happens inside the delegate, so it is recomputed each time the
				// delegate runs.
				ITag[] tags = e.Tags;
				// A null tag list yields two empty arrays. Otherwise the elements are split by
				// type, and anything that is neither Tag nor GlobalTagReference is dropped. For
				// example, [Tag, GlobalTagReference, Tag] gives two Tags and one reference.
				Tag[] tagsData = (tags != null) ? tags.OfType<Tag>().ToArray() : new Tag[0];
				GlobalTagReference[] tagReferences = (tags != null) ? tags.OfType<GlobalTagReference>().ToArray() : new GlobalTagReference[0];
				callback.HandleDomainTagsChanged(e.Id, tagsData, tagReferences);
			});
		}

		private void AnnounceDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
		{
			// Only the new aliasing configuration is sent; the address of the affected domain is
			// not passed.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration); });
		}

		private void AnnounceDomainGroupChanged(DomainGroupingEventArgs e)
		{
			// Clients receive just the address whose grouping changed, not the new grouping.
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainGroupChanged(e.Address); });
		}

		private void AnnounceDomainLayersChanged(LayersEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleDomainLayersChanged(e.Id, e.Layers); });
		}

		#endregion
		#region Address label events

		private void OnLabelAssociationRegistered(object sender, LabelAssociationEventArgs e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleLabelAssociationRegistered(e.LabelAssociation); });
		}

		private void OnLabelAssociationChanged(object sender, LabelAssociationEventArgs e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleLabelAssociationChanged(e.LabelAssociation); });
		}

		/// <summary>
		/// Unlike registration and change, deregistration carries only the address, not a label
		/// association.
		/// </summary>
		private void OnLabelAssociationDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			MakeAnnouncement(delegate(INetQueryServiceCallback callback) { callback.HandleLabelAssociationDeregistered(e.Item); });
		}

		#endregion
		#endregion

		#region IDisposable

		/// <summary>
		/// Unsubscribing with freshly created delegates works because delegate equality compares
		/// target and method. Without these removals the registries would keep this instance
		/// reachable and keep calling it after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// unregister event handling
					Domains.DomainRegistered -= new EventHandler<RegistrationEventArgs<Address>>(OnDomainRegistered);
					Domains.DomainToBeDeregistered -= new EventHandler<RegistrationEventArgs<Address>>(OnDomainToBeDeregistered);
					Domains.DomainPropertyChanged -= new EventHandler<EventArgs>(OnDomainPropertyChanged);
					Domains.DomainGroupChanged -= new EventHandler<DomainGroupingEventArgs>(OnDomainGroupChanged);
					Domains.DomainLayersChanged -= new EventHandler<LayersEventArgs<Address>>(OnDomainLayersChanged);

					GlobalTags.TagRegistered -= new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagRegistered);
					GlobalTags.TagDeregistered -= new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagDeregistered);
					GlobalTags.TagReordered -= new EventHandler<RegistrationEventArgs<GlobalTag>>(OnTagReordered);
					GlobalTags.TagsSorted -= new EventHandler<EventArgs>(OnTagsSorted);

					LogicalDevices.LogicalDeviceRegistered -= new EventHandler<RegistrationEventArgs<Address>>(OnLogicalDeviceRegistered);
					LogicalDevices.LogicalDeviceDeregistered -= new EventHandler<RegistrationEventArgs<Address>>(OnLogicalDeviceDeregistered);

					LabellingManager.Instance.LabelAssociationRegistered -= new EventHandler<LabelAssociationEventArgs>(OnLabelAssociationRegistered);
					LabellingManager.Instance.LabelAssociationChanged -= new EventHandler<LabelAssociationEventArgs>(OnLabelAssociationChanged);
					LabellingManager.Instance.LabelAssociationDeregistered -= new EventHandler<RegistrationEventArgs<Address>>(OnLabelAssociationDeregistered);
				}
			}
			finally
			{
				// Sits in finally so the base class is disposed even if an unsubscription throws,
				// for example when the plug-in instance is no longer available.
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
