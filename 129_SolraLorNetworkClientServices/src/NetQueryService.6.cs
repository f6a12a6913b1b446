/*
 * Serves remote client queries about domains, global tags and logical devices, and pushes change
 * notifications back through callbacks. The constructor subscribes handlers to events of the
 * domains manager, the global tags registry and the logical devices registry, all reached through
 * NetManagerComponent.Instance. Each handler turns its event data into a lambda over
 * INetQueryServiceCallback and passes it to MakeAnnouncement. The query methods read the same
 * registries at call time and return wrapped or projected arrays. Dispose detaches exactly the
 * handlers the constructor attached, then lets the base class finish.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;

using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Groups;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Single instance mode with Multiple concurrency means one object serves every client, and calls
  /// may run on it in parallel. AddressFilterMode.Any accepts messages whatever their To address.
  /// MaxItemsInObjectGraph is raised to Int32.MaxValue so large domain and tag graphs are not cut
  /// off during serialization.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = Int32.MaxValue)]
  internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLogicals
  {
    /// <summary>
    /// Exporting this descriptor as IDescribesService puts it in ServicesBootstrapper's ImportMany
    /// collection, which builds and opens this service.
    /// </summary>
    [Export(typeof(IDescribesService))]
    private class Descriptor : ServiceDescriptor<NetQueryService, INetQueryService> { } public const Int32 DomainsVersion = 1;

    /// <summary>
    /// Each version constant is returned unchanged by the matching version query below.
    /// </summary>
    public const Int32 TagsVersion = 1;
    public const Int32 LogicalsVersion = 1;
    public const Int32 Version = 1;
    private const String ServiceId = "SolraLor.NetworkClientServices.NetQueryService";

    /// <summary>
    /// The same trace source is handed to the base constructor, so base-class and service tracing
    /// share the ServiceId name.
    /// </summary>
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource(NetQueryService.ServiceId);
    /// <summary>
    /// These properties re-read NetManagerComponent.Instance on every access, so they throw if that
    /// component has not yet been constructed.
    /// </summary>
    private static DomainsManager Domains => NetManagerComponent.Instance.NetManager.Domains;
    private static GlobalTagsRegistry GlobalTags => NetManagerComponent.Instance.NetManager.GlobalTagsRegistry;
    private static LogicalDevicesRegistry LogicalDevices => NetManagerComponent.Instance.NetManager.LogicalDevicesRegistry;




    /// <summary>
    /// The registries' events hold references to this instance until Dispose removes them, so every
    /// subscription added here needs a matching removal there.
    /// </summary>
    public NetQueryService() : base(NetQueryService.ServiceId, Trace)
    {
      // Subscribe to domains events
      Domains.DomainRegistered += OnDomainRegistered;
      Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
      Domains.DomainPropertyChanged += OnDomainPropertyChanged;
      Domains.DomainGroupChanged += OnDomainGroupChanged;
      Domains.DomainLayersChanged += OnDomainLayersChanged;


      // Subscribe to global tags events
      GlobalTags.TagRegistered += OnTagRegistered;
      GlobalTags.TagDeregistered += OnTagDeregistered;
      GlobalTags.TagReordered += OnTagReordered;
      GlobalTags.TagsSorted += OnTagsSorted;


      // Subscribe to logical devices events
      NetQueryService.LogicalDevices.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
      NetQueryService.LogicalDevices.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;
    }


    /// <summary>
    /// Only e.Item is captured, and the callback runs when MakeAnnouncement invokes the lambda, not
    /// at subscription time.
    /// </summary>
    private void OnDomainRegistered(Object sender, RegistrationEventArgs<Address> e) => base.MakeAnnouncement(cb => cb.HandleDomainRegistered(e.Item));
    private void OnDomainToBeDeregistered(Object sender, RegistrationEventArgs<Address> e) => base.MakeAnnouncement(cb => cb.HandleDomainToBeDeregistered(e.Item));
    /// <summary>
    /// DomainPropertyChanged delivers plain EventArgs, so runtime type tests choose the
    /// announcement in this order: name, network status, tags, aliasing. Any other argument type is
    /// dropped with no announcement. For example, a TagsEventArgs&lt;Address&gt; goes to
    /// AnnounceTagsChanged.
    /// </summary>
    private void OnDomainPropertyChanged(Object sender, EventArgs e)                     { if (e is NameChangedEventArgs<Address> nameArgs) AnnounceNameChanged(nameArgs); else if (e is NetworkStatusEventArgs<Address> statusArgs) AnnounceNetworkStatusChanged(statusArgs); else if (e is TagsEventArgs<Address> tagsArgs) AnnounceTagsChanged(tagsArgs); else if (e is AliasingConfigurationEventArgs aliasingArgs) AnnounceAliasingConfigurationChanged(aliasingArgs); }
    private void OnDomainGroupChanged(Object sender, DomainGroupingEventArgs e)                   => AnnounceGroupChanged(e);
    private void OnDomainLayersChanged(Object sender, LayersEventArgs<Address> e)                    => AnnounceLayersChanged(e);


    private void OnTagRegistered(Object sender, RegistrationEventArgs<GlobalTag> e) => base.MakeAnnouncement(cb => cb.HandleGlobalTagCreated(e.Item));
    private void OnTagDeregistered(Object sender, RegistrationEventArgs<GlobalTag> e) => base.MakeAnnouncement(cb => cb.HandleGlobalTagDestroyed(e.Item));
    /// <summary>
    /// Reordering and sorting both send the same argument-less notification, so the moved tag is
    /// not sent and the new order is only available by reading the tag list again.
    /// </summary>
    private void OnTagReordered(Object sender, RegistrationEventArgs<GlobalTag> e)       => base.MakeAnnouncement(cb => cb.HandleGlobalTagsReordered());
    private void OnTagsSorted(Object sender, EventArgs e)                              => base.MakeAnnouncement(cb => cb.HandleGlobalTagsReordered());


    private void OnLogicalDeviceRegistered(Object sender, RegistrationEventArgs<Address> e) => base.MakeAnnouncement(cb => cb.HandleLogicalRegistered(e.Item));
    private void OnLogicalDeviceDeregistered(Object sender, RegistrationEventArgs<Address> e)       => base.MakeAnnouncement(cb => cb.HandleLogicalDeregistered(e.Item));


    private void AnnounceNameChanged(NameChangedEventArgs<Address> args)                   => base.MakeAnnouncement(cb => cb.HandleDomainNameChanged(args.Id, args.NewName));
    private void AnnounceNetworkStatusChanged(NetworkStatusEventArgs<Address> args)                   => base.MakeAnnouncement(cb => cb.HandleDomainNetworkStatusChanged(args.Id, args.Status));
    /// <summary>
    /// Splits args.Tags by runtime type: Tags holding two Tag items and one GlobalTagReference
    /// yields arrays of length 2 and 1. Items of any other type are dropped, and null Tags gives
    /// two empty arrays. The split runs inside the lambda, when MakeAnnouncement invokes it.
    /// </summary>
    private void AnnounceTagsChanged(TagsEventArgs<Address> args)                           => base.MakeAnnouncement(cb => { var localTags = args.Tags?.OfType<Tag>().ToArray() ?? new Tag[0]; var globalTags = args.Tags?.OfType<GlobalTagReference>().ToArray() ?? new GlobalTagReference[0]; cb.HandleDomainTagsChanged(args.Id, localTags, globalTags); });
    private void AnnounceAliasingConfigurationChanged(AliasingConfigurationEventArgs args)                     => base.MakeAnnouncement(cb => cb.HandleDomainAliasingConfigurationChanged(args.AliasingConfiguration));
    private void AnnounceGroupChanged(DomainGroupingEventArgs args)                           => base.MakeAnnouncement(cb => cb.HandleDomainGroupChanged(args.Address));
    private void AnnounceLayersChanged(LayersEventArgs<Address> args)                           => base.MakeAnnouncement(cb => cb.HandleDomainLayersChanged(args.Id, args.Layers));




    int IQueriesDomains.QueriesDomainsVersion() => NetQueryService.DomainsVersion;

    DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
    {
      // Returns null when GetDomain finds nothing. Otherwise the domain is wrapped in a
      // serialization container for transport.
      var d = Domains.GetDomain(address);
      return d != null ? new DomainSerializationContainer(d) : null;
    }

    /// <summary>
    /// An unknown group name gives an empty array. Group members that are not Host are skipped by
    /// OfType, and each remaining host contributes its address's HostID.
    /// </summary>
    HostID[] IQueriesDomains.GetHostIdsInGroup(String groupName) => Domains.AllGroups.TryGetValue(groupName, out var group) ? group.Values.OfType<Host>().Select(h => h.Address.HostID).ToArray() : new HostID[0];
    /// <summary>
    /// Looks the host up by an Address built from its id. A missing domain, or one that is not a
    /// Host, yields GroupingID.None.
    /// </summary>
    GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId) => (Domains.GetDomain(new Address(hostId)) as Host)?.GroupingID ?? GroupingID.None;
    public HostID GetLocalHostId() => NetManagerComponent.Instance.NetManager.LocalId;




    int IQueriesTags.QueriesTagsVersion() => NetQueryService.TagsVersion;

    GlobalTag[] IQueriesTags.GetGlobalTags() => GlobalTags.AllTags;




    Int32 IQueriesLogicals.QueriesLogicalsVersion()                                                                         => NetQueryService.LogicalsVersion;
    /// <summary>
    /// Filters by I/O style first, then passes tags and matchAll unchanged to FilterLogicalsByTags,
    /// and finally returns only each matching domain's Address.
    /// </summary>
    Address[] IQueriesLogicals.GetLogicals(String[] tags, Boolean matchAll, RoutingAssignerArgs.IoStyle ioStyle) => NetQueryService.LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle).FilterLogicalsByTags(tags, matchAll).Select(d => d.Address).ToArray();




    Int32 INetQueryService.NetQueryServiceVersion() => NetQueryService.Version;




    /// <summary>
    /// Handlers are detached only when disposing is true. The finally block makes base.Dispose run
    /// even if a removal throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          // Unsubscribe from domains events
          Domains.DomainRegistered                  -= OnDomainRegistered;
          Domains.DomainToBeDeregistered            -= OnDomainToBeDeregistered;
          Domains.DomainPropertyChanged             -= OnDomainPropertyChanged;
          Domains.DomainGroupChanged                -= OnDomainGroupChanged;
          Domains.DomainLayersChanged               -= OnDomainLayersChanged;


          // Unsubscribe from global tags events
          GlobalTags.TagRegistered           -= OnTagRegistered;
          GlobalTags.TagDeregistered         -= OnTagDeregistered;
          GlobalTags.TagReordered            -= OnTagReordered;
          GlobalTags.TagsSorted              -= OnTagsSorted;


          // Unsubscribe from logical devices events
          NetQueryService.LogicalDevices.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
          NetQueryService.LogicalDevices.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
