/*
 * Runs a single WCF service object that answers client queries about domains, host groups, global
 * tags and logical devices by reading the NetManager's registries, and pushes registry changes
 * back to clients. Its constructor subscribes to eleven registry events, and each handler builds a
 * lambda that calls the matching INetQueryServiceCallback method and hands it to the inherited
 * MakeAnnouncement. The registries are reached through NetManagerComponent.Instance, so that
 * instance must exist before this service is constructed or disposed. Dispose removes the same
 * eleven subscriptions before disposing the base.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
		/// <summary>
		/// With InstanceContextMode.Single every client call goes to this one object, and
		/// ConcurrencyMode.Multiple lets those calls run in parallel.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = Int32.MaxValue)]
internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLogicals
{
	private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SolraLor.NetworkClientServices.NetQueryService");
	private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";
	/// <summary>
	/// Subscribing here ties the event handlers to this object's lifetime; without the matching
	/// removals in Dispose the registries would keep calling a disposed service.
	/// </summary>
	public NetQueryService()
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
	}
	/// <summary>
	/// Each access walks the static chain again rather than caching a reference, so subscribe and
	/// unsubscribe both use whatever DomainsManager the manager holds at that moment.
	/// </summary>
	private static DomainsManager Domains {
		get {
			return NetManagerComponent.Instance.Manager.Domains;
		}
	}
	private static GlobalTagsRegistry GlobalTags {
		get {
			return NetManagerComponent.Instance.Manager.GlobalTagsRegistry;
		}
	}
	private static LogicalDevicesRegistry LogicalDevices {
		get {
			return NetManagerComponent.Instance.Manager.LogicalDevicesRegistry;
		}
	}
	int IQueriesDomains.QueriesDomainsVersion() {
		return QUERIES_DOMAINS_VERSION;
	}
	public const int QUERIES_DOMAINS_VERSION = 1;
	/// <summary>
	/// Returns null rather than throwing when no domain is registered at the address; otherwise the
	/// domain is wrapped for serialization.
	/// </summary>
	DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address) {
		Domain domain = Domains.GetDomain(address);
		if (domain == null) {
			return (null);
		}
		return new DomainSerializationContainer(domain);
	}
	/// <summary>
	/// An unknown group name yields an empty array. Only members that are Host instances are kept,
	/// so a group holding two hosts and one other domain returns two HostIDs.
	/// </summary>
	HostID[] IQueriesDomains.GetHostIdsInGroup(string name) {
		Dictionary<Groups.Index, Domain> _domains;
		if (!Domains.AllGroups.TryGetValue(name, out _domains)) {
			return (new HostID[0]);
		}
		return _domains.Values.OfType<Host>().Select(host => host.Address.HostID).ToArray();
	}
	/// <summary>
	/// The host is looked up by an Address built from its ID; a missing domain, or one that is not
	/// a Host, gives GroupingID.None.
	/// </summary>
	Groups.GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId) {
		Host host = (Domains.GetDomain(new Address(hostId)) as Host);
		if (host == null) {
			return (Groups.GroupingID.None);
		}
		return (host.GroupingID);
	}
	public HostID GetLocalHostId() {
		return (NetManagerComponent.Instance.Manager.LocalId);
	}
	int IQueriesTags.QueriesTagsVersion() {
		return QUERIES_TAGS_VERSION;
	}
	public const int QUERIES_TAGS_VERSION = 1;
	GlobalTag[] IQueriesTags.GetGlobalTags() {
		return (GlobalTags.AllTags);
	}
	int IQueriesLogicals.QueriesLogicalsVersion() {
		return QUERIES_LOGICALS_VERSION;
	}
	public const int QUERIES_LOGICALS_VERSION = 1;
	/// <summary>
	/// Filters run in order: I/O style first, then tags with logicalDefault passed through
	/// unchanged, and only the surviving slots' addresses are returned.
	/// </summary>
	Address[] IQueriesLogicals.GetLogicals(string[] includedTags, bool logicalDefault, RoutingAssignerArgs.IoStyle ioStyle) {
		return LogicalDevices.AllLogicalDeviceDomains
		.FilterLogicalsByIoStyle(ioStyle)
		.FilterLogicalsByTags(includedTags, logicalDefault)
		.Select(slot => slot.Address)
		.ToArray()
		;
	}
	int INetQueryService.NetQueryServiceVersion() {
		return NET_QUERY_SERVICE_VERSION;
	}
	public const int NET_QUERY_SERVICE_VERSION = 1;
	private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleDomainRegistered(e.Item));
	}
	private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleDomainToBeDeregistered(e.Item));
	}
	/// <summary>
	/// The event carries plain EventArgs, so the concrete type is tested in order and only the
	/// first match is announced; an argument of any other type produces no announcement.
	/// </summary>
	private void OnDomainPropertyChanged(object sender, EventArgs e) {
		var e1 = e as NameChangedEventArgs <Address>;
		if (e1 != null) {
			AnnounceNameChanged(e1);
			return;
		}
		var e2 = e as NetworkStatusEventArgs <Address>;
		if (e2 != null) {
			AnnounceNetworkStatusChanged(e2);
			return;
		}
		var e3 = e as TagsEventArgs <Address>;
		if (e3 != null) {
			AnnounceTagsChanged(e3);
			return;
		}
		var e4 = e as AliasingConfigurationEventArgs;
		if (e4 != null) {
			AnnounceAliasingConfigurationChanged(e4);
			return;
		}
	}
	private void OnDomainGroupChanged(object sender, Groups.DomainGroupingEventArgs e) {
		AnnounceGroupChanged(e);
		return;
	}
	private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e) {
		AnnounceLayersChanged(e);
	}
	private void OnTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e) {
		MakeAnnouncement(_ => _.HandleGlobalTagCreated(e.Item));
	}
	private void OnTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e) {
		MakeAnnouncement(_ => _.HandleGlobalTagDestroyed(e.Item));
	}
	/// <summary>
	/// Reordering and sorting both send the same argument-free callback, so the moved tag in e is
	/// not forwarded and clients must fetch the full order again.
	/// </summary>
	private void OnTagReordered(object sender, RegistrationEventArgs<GlobalTag> e) {
		MakeAnnouncement(_ => _.HandleGlobalTagsReordered());
	}
	private void OnTagsSorted(object sender, EventArgs e) {
		MakeAnnouncement(_ => _.HandleGlobalTagsReordered());
	}
	private void OnLogicalDeviceRegistered(object sender, RegistrationEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleLogicalRegistered(e.Item));
	}
	private void OnLogicalDeviceDeregistered(object sender, RegistrationEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleLogicalDeregistered(e.Item));
	}
	private void AnnounceNameChanged(NameChangedEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleDomainNameChanged(e.Id, e.NewName));
	}
	private void AnnounceNetworkStatusChanged(NetworkStatusEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleDomainNetworkStatusChanged(e.Id, e.Status));
	}
	/// <summary>
	/// The tag collection is split by runtime type inside the lambda: a null collection gives two
	/// empty arrays, and items that are neither Tag nor GlobalTagReference are dropped.
	/// </summary>
	private void AnnounceTagsChanged(TagsEventArgs<Address> e) {
		MakeAnnouncement(_ => {
			var tags = e.Tags;
			var localTags = (tags == null ? new Tag[0] : tags.OfType<Tag>().ToArray());
			var globalTagsReferences = (tags == null ? new GlobalTagReference[0] : tags.OfType<GlobalTagReference>().ToArray());
			_.HandleDomainTagsChanged(e.Id, localTags, globalTagsReferences);
		});
	}
	private void AnnounceAliasingConfigurationChanged(AliasingConfigurationEventArgs e) {
		MakeAnnouncement(_ => _.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration));
	}
	private void AnnounceGroupChanged(Groups.DomainGroupingEventArgs e) {
		MakeAnnouncement(_ => _.HandleDomainGroupChanged(e.Address));
	}
	private void AnnounceLayersChanged(LayersEventArgs<Address> e) {
		MakeAnnouncement(_ => _.HandleDomainLayersChanged(e.Id, e.Layers));
	}
	/// <summary>
	/// The finally block makes sure the base is disposed even if reaching a registry throws, for
	/// example when NetManagerComponent.Instance is null.
	/// </summary>
	protected override void Dispose(bool disposing) {
		try {
			if (disposing) {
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
		} finally{
			base.Dispose(disposing);
		}
	}
	/// <summary>
	/// Exported as IDescribesService so that ServicesBootstrapper's ImportMany finds it and builds
	/// and opens this service.
	/// </summary>
	[Export(typeof(IDescribesService))]
	private class Descriptor: ServiceDescriptor<NetQueryService, INetQueryService>
	{
	}
}
}
