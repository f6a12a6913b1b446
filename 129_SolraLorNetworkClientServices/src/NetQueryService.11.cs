/*
 * Serves read-only WCF queries about domains, host groups, global tags and logical devices, and
 * pushes change notifications to connected callback clients. The constructor subscribes nine
 * handlers to events on the domain manager, the global tag registry and the logical device
 * registry. Each handler turns its event arguments into a call on INetQueryServiceCallback, which
 * it hands to MakeAnnouncement. Dispose removes the same nine subscriptions. The registries are
 * fetched through static properties on each access instead of being cached. With a single instance
 * and multiple concurrency, query methods and event handlers can run on several threads at once.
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
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.NetworkClientServices.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Single plus Multiple means one shared instance handles all calls concurrently;
  /// AddressFilterMode.Any accepts messages whatever their To address; the raised object-graph
  /// limit lets large results serialize.
  /// </summary>
  [ServiceBehavior(
      InstanceContextMode = InstanceContextMode.Single,
      ConcurrencyMode = ConcurrencyMode.Multiple,
      AddressFilterMode = AddressFilterMode.Any,
      MaxItemsInObjectGraph = int.MaxValue)]
  internal sealed class NetQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IQueriesDomains, IQueriesTags, IQueriesLogicals
  {
    [Export(typeof(IDescribesService))]
    private class Descriptor : ServiceDescriptor<NetQueryService, INetQueryService>
    {
    }
    public const int NetQueryServiceVersion = 1;
    public const int QueriesDomainsVersion = 1;
    public const int QueriesTagsVersion = 1;
    public const int QueriesLogicalsVersion = 1;
    /// <summary>
    /// The same string names both the service and its trace source, and both are passed to the base
    /// constructor.
    /// </summary>
    private const string ServiceName = "SolraLor.NetworkClientServices.NetQueryService";

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SolraLor.NetworkClientServices.NetQueryService", true);

    private static DomainsManager Domains
    {
      get { return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.Domains; }
    }

    private static GlobalTagsRegistry GlobalTags
    {
      get { return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.GlobalTagsRegistry; }
    }

    private static LogicalDevicesRegistry LogicalDevices
    {
      get { return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.LogicalDevicesRegistry; }
    }

    /// <summary>
    /// These subscriptions hold this instance in the registries' event lists until Dispose removes
    /// them, so any handler added here needs a matching removal there.
    /// </summary>
    public NetQueryService()
        : base(ServiceName, Trace)
    {
      Domains.DomainRegistered += OnDomainRegistered;
      Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
      Domains.DomainPropertyChanged += OnDomainPropertyChanged;
      Domains.DomainGroupChanged += OnDomainGroupChanged;
      Domains.DomainLayersChanged += OnDomainLayersChanged;
      GlobalTags.TagRegistered += OnGlobalTagRegistered;
      GlobalTags.TagDeregistered += OnGlobalTagDeregistered;
      LogicalDevices.LogicalDeviceRegistered += OnLogicalDeviceRegistered;
      LogicalDevices.LogicalDeviceDeregistered += OnLogicalDeviceDeregistered;
    }

    int IQueriesDomains.QueriesDomainsVersion()
    {
      return 1;
    }

    DomainSerializationContainer IQueriesDomains.GetDomainByAddress(Address address)
    {
      var domain = Domains.GetDomain(address);
      // Null means no domain at that address; otherwise the domain is wrapped for transfer to the
      // client.
      return domain == null ? null : new DomainSerializationContainer(domain);
    }

    HostID[] IQueriesDomains.GetHostIdsInGroup(string groupName)
    {
      Dictionary<Index, Domain> domainsInGroup;
      // An unknown group name yields an empty array, and only Host members of the group are
      // returned, so other domain kinds in it are skipped.
      return Domains.AllGroups.TryGetValue(groupName, out domainsInGroup)
          ? domainsInGroup.Values.OfType<Host>().Select(host => host.Address.HostID).ToArray()
          : new HostID[0];
    }

    GroupingID IQueriesDomains.GetHostGroupingId(HostID hostId)
    {
      // A missing domain or one that is not a Host both give GroupingID.None.
      Host asHost = Domains.GetDomain(new Address(hostId)) as Host;
      return asHost == null ? GroupingID.None : asHost.GroupingID;
    }

    public HostID GetLocalHostId()
    {
      return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.LocalID;
    }

    int IQueriesTags.QueriesTagsVersion()
    {
      return 1;
    }

    GlobalTag[] IQueriesTags.GetGlobalTags()
    {
      return GlobalTags.AllTags;
    }

    int IQueriesLogicals.QueriesLogicalsVersion()
    {
      return 1;
    }

    Address[] IQueriesLogicals.GetLogicals(string[] tags, bool matchAll, RoutingAssignerArgs.IoStyle ioStyle)
    {
      // Logical devices are filtered by IO style first and then by tags, with matchAll passed to
      // the tag filter, and only their addresses are returned.
      return LogicalDevices.AllLogicalDeviceDomains.FilterLogicalsByIoStyle(ioStyle).FilterLogicalsByTags(tags, matchAll).Select(slot => slot.Address).ToArray();
    }

    int INetQueryService.NetQueryServiceVersion()
    {
      return 1;
    }

    #region Handling SolraLor Events

    private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
    {
      MakeAnnouncement(callback => callback.HandleDomainRegistered(e.Item));
    }

    private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
    {
      MakeAnnouncement(callback => callback.HandleDomainToBeDeregistered(e.Item));
    }

    /// <summary>
    /// The argument types are tested in a fixed order, and the first match decides the
    /// announcement; any other EventArgs type is ignored and sends nothing.
    /// </summary>
    private void OnDomainPropertyChanged(object sender, EventArgs e)
    {
      NameChangedEventArgs<Address> nameChanged;
      if ((nameChanged = e as NameChangedEventArgs<Address>) != null)
      {
        AnnounceDomainNameChanged(nameChanged);
        return;
      }
      NetworkStatusEventArgs<Address> statusChanged;
      if ((statusChanged = e as NetworkStatusEventArgs<Address>) != null)
      {
        AnnounceDomainNetworkStatusChanged(statusChanged);
        return;
      }
      TagsEventArgs<Address> tagsChanged;
      if ((tagsChanged = e as TagsEventArgs<Address>) != null)
      {
        // Returns here so that no later type test runs, as in the branches above.
        AnnounceDomainTagsChanged(tagsChanged); return;
      }
      AliasingConfigurationEventArgs aliasingChanged;
      if ((aliasingChanged = e as AliasingConfigurationEventArgs) != null)
        AnnounceDomainAliasingConfigurationChanged(aliasingChanged);
    }

    private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
    {
      AnnounceDomainGroupChanged(e);
    }

    private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
    {
      AnnounceDomainLayersChanged(e);
    }

    private void OnGlobalTagRegistered(object sender, RegistrationEventArgs<GlobalTag> e)
    {
      MakeAnnouncement(callback => callback.HandleGlobalTagCreated(e.Item));
    }

    private void OnGlobalTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
    {
      MakeAnnouncement(callback => callback.HandleGlobalTagDestroyed(e.Item));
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
        var tags = e.Tags;
        // Null tags become empty arrays; the mixed collection is split by type into plain Tag and
        // GlobalTagReference arrays, and elements of any other type are dropped.
        var lightTags = tags != null ? tags.OfType<Tag>().ToArray() : new Tag[0];
        var globalTags = tags != null ? tags.OfType<GlobalTagReference>().ToArray() : new GlobalTagReference[0];
        callback.HandleDomainTagsChanged(e.Id, lightTags, globalTags);
      });
    }

    private void AnnounceDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs e)
    {
      MakeAnnouncement(callback => callback.HandleDomainAliasingConfigurationChanged(e.AliasingConfiguration));
    }

    private void AnnounceDomainGroupChanged(DomainGroupingEventArgs e)
    {
      MakeAnnouncement(callback => callback.HandleDomainGroupChanged(e.Address));
    }

    private void AnnounceDomainLayersChanged(LayersEventArgs<Address> e)
    {
      MakeAnnouncement(callback => callback.HandleDomainLayersChanged(e.Id, e.Layers));
    }

    /// <summary>
    /// The subscriptions are removed only on an explicit dispose, and the finally block makes sure
    /// the base cleanup runs even if a removal throws.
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
          GlobalTags.TagRegistered -= OnGlobalTagRegistered;
          GlobalTags.TagDeregistered -= OnGlobalTagDeregistered;
          LogicalDevices.LogicalDeviceRegistered -= OnLogicalDeviceRegistered;
          LogicalDevices.LogicalDeviceDeregistered -= OnLogicalDeviceDeregistered;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }
}
