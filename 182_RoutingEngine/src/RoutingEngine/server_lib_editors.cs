/*
 * Batch handlers that react to domain renames, network status changes, registrations and
 * unregistrations by finding the affected routing domains and passing them to the session. Every
 * handler traces start and stop around its work, reads the session's resources and their domains
 * cache, and returns early when either is null, still tracing stop in the finally block. Rename
 * and status handlers update matching cached domains in place, while registration handlers read
 * from the cache returned by Session.SplitControl. Affected domains go to Session.ConnectView
 * together with that cache's AttachContext.
 */
namespace PRIRORA.RoutingEngine {
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.SolraLor;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using Utils;

  /// <summary>
  /// Gives subclasses a null base argument and a RebuildStore that ignores its items.
  /// </summary>
  internal abstract class EmulatorInfoPaneSite : AssemblyEditorPaneSite {
    protected EmulatorInfoPaneSite() : base(null) { }

    public override void RebuildStore(System.Collections.Generic.IEnumerable<object> items) { }
  }

  /// <summary>
  /// Generic counterpart whose batch handler ignores every item.
  /// </summary>
  internal abstract class ServerEventArgsPaneSite<T> : DockingPaneEditorPaneSite<T> {
    protected ServerEventArgsPaneSite() : base(null) { }
    protected override void DisconnectServer(T[] items) { }
  }

  internal sealed class AssistantQueuePaneSite : DockingPaneEditorPaneSite<NameChangedEventArgs<Address>> {
    public AssistantQueuePaneSite(DeploymentStreamPaneSite context) : base(context) { }

    protected override void DisconnectServer(NameChangedEventArgs<Address>[] items) {
      Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", items.Length);

      try {
        var resources = Session.ShowStub;
        if (resources == null) return;
        var cache = resources.DomainsCache;
        if (cache == null) return;

        // Extract domains that have changed
        var refreshed = new List<RoutingDomain>();
        foreach (var change in items) {
          // The change Id in string form is the key for the cache lookup.
          var id = change.Id.ToString();
          var domains = cache.CloseConfig(id).ToArray();
          if (domains.Length > 0) {
            foreach (var domain in domains) {
              // The same domain objects are changed here and then handed to ConnectView.
              domain.DisplayName = change.NewName;
            }
          }

          // Collects every matched domain; an Id with no match adds nothing.
          refreshed.AddRange(domains);
        }

        // Process the routing domains
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, refreshed.Count);
        if (refreshed.Count > 0) {
          // Skipped when nothing matched, so ConnectView only receives a non-empty batch.
          Session.ConnectView(refreshed, cache.AttachContext);
        }
      } finally {
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", items.Length);
      }
    }
  }

  internal sealed class ToolbarDictionaryPaneSite : DockingPaneEditorPaneSite<NetworkStatusEventArgs<Address>> {
    public ToolbarDictionaryPaneSite(DeploymentStreamPaneSite context) : base(context) { }

    protected override void DisconnectServer(NetworkStatusEventArgs<Address>[] items) {
      Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", items.Length);

      try {
        var resources = Session.ShowStub;
        if (resources == null) return;
        var cache = resources.DomainsCache;
        if (cache == null) return;

        // Extract domains that have changed
        var refreshed = new List<RoutingDomain>();
        foreach (var change in items) {
          var id = change.Id.ToString();
          var domains = cache.CloseConfig(id).ToArray();
          if (domains.Length > 0) {
            // Set the flag
            var isOnline = change.Status == NetworkStatus.Online;
            foreach (var domain in domains) {
              domain.IsOnline = isOnline;
            }
          }

          refreshed.AddRange(domains);
        }

        // Process the routing domains
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, refreshed.Count);
        if (refreshed.Count > 0) {
          Session.ConnectView(refreshed, cache.AttachContext);
        }
      } finally {
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", items.Length);
      }
    }
  }

  internal sealed class AssistantSettingsPaneSite : DockingPaneEditorPaneSite<AssistantSettingsPaneSite.ControlCollectionPaneSite> {
    public AssistantSettingsPaneSite(DeploymentStreamPaneSite context) : base(context) { }

    protected override void DisconnectServer(AssistantSettingsPaneSite.ControlCollectionPaneSite[] items) {
      Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "DomainRegistrationBatchProcessor.Process(count: {0})", items.Length);

      try {
        var value = new RegistrationState();

        var resources = Session.ShowStub;
        if (resources == null) return;
        var cache = resources.DomainsCache;
        if (cache == null) return;

        // Collect the top-level addresses of the registered domains
        var domains = (from t in items select t.Address).OrderBy(t => t.QualifiedTo).Select(cache.ChangeMethod).ToArray();
        value.addresses = domains.RebuildNode().Select(t => t.Address).Distinct().ToArray();
        // Keeps only addresses that no address in the batch nests; with A and B where A nests B, B
        // is dropped.
        var collection = value.addresses.Where(value.IsTopLevel).ToArray();

        // Routing domains are read from the cache SplitControl returns, not from the cache used to
        // resolve the addresses; without it the handler stops.
        value.currentCache = Session.SplitControl();
        if (value.currentCache == null) { return; }
        // Each top-level address contributes the routing domains the new cache holds for it.
        var refreshed = collection.SelectMany(value.GetRoutingDomains).ToArray();

        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, refreshed.Length);
        if (refreshed.Length > 0) {
          Session.ConnectView(refreshed, value.currentCache.AttachContext);
        }
      } finally {
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "DomainRegistrationBatchProcessor.Process(count: {0})", items.Length);
      }
    }

    /// <summary>
    /// Batch item for the registration handler, carrying only the registered address.
    /// </summary>
    public struct ControlCollectionPaneSite {
      private Address address;

      public Address Address {
        get { return address; }
        set { address = value; }
      }
    }

    /// <summary>
    /// Holds the address list and the cache so that IsTopLevel and GetRoutingDomains can be passed
    /// as method groups to Where and SelectMany.
    /// </summary>
    private sealed class RegistrationState {
      public Address[] addresses;
      public RegistryCollectionPaneSite currentCache;

      public bool IsTopLevel(Address address) {
        // True when no address in the batch nests the given one.
        return !this.addresses.Any(t => t.Nests(address));
      }

      public IEnumerable<RoutingDomain> GetRoutingDomains(Address address) {
        // Looks up routing domains by the address string, as the other handlers do with change
        // Ids.
        return currentCache.CloseConfig(address.ToString());
      }
    }
  }

  internal sealed class ViewSerializerPaneSite : DockingPaneEditorPaneSite<ViewSerializerPaneSite.PackageStackPaneSite> {
    public ViewSerializerPaneSite(DeploymentStreamPaneSite context) : base(context) { }

    protected override void DisconnectServer(ViewSerializerPaneSite.PackageStackPaneSite[] items) {
      Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", items.Length);

      try {
        var value = new UnregistrationState();

        var resources = Session.ShowStub;
        if (resources == null) return;
        value.previousCache = resources.DomainsCache;
        if (value.previousCache == null) return;

        // Routing domains being removed are looked up by address string in the cache that was
        // current before this batch, then deduplicated.
        var removed = items.Select(t => t.Address).SelectMany(value.GetPreviousRoutingDomains).RebuildNode().Distinct().ToArray();

        // Extract domains that have changed
        value.currentCache = Session.SplitControl();
        if (value.currentCache == null) { return; }
        // Each item's address is resolved to a Domain in the new cache, and the routing domains of
        // those domains are read again from that cache to be refreshed.
        var parents = items.Select(value.FindCurrentDomain).RebuildNode().Distinct();
        var refreshed = parents.SelectMany(value.GetCurrentRoutingDomains).ToArray();

        // Process the routing domains from the previous cache
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, removed.Length);
        if (removed.Length > 0) {
          // Removed domains go to BatchBuildRegistry before refreshed ones go to ConnectView; both
          // use the new cache's AttachContext.
          Session.BatchBuildRegistry(removed, value.currentCache.AttachContext);
        }

        // Process the routing domains
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, refreshed.Length);
        if (refreshed.Length > 0) {
          Session.ConnectView(refreshed, value.currentCache.AttachContext);
        }
      } finally {
        Session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", items.Length);
      }
    }

    /// <summary>
    /// Batch item for the unregistration handler, carrying only the unregistered address.
    /// </summary>
    public struct PackageStackPaneSite {
      private Address address;

      public Address Address {
        get { return address; }
        set { address = value; }
      }
    }

    /// <summary>
    /// Holds the caches from before and after this batch so that its lookups can be passed as
    /// method groups.
    /// </summary>
    private sealed class UnregistrationState {
      public RegistryCollectionPaneSite previousCache;
      public RegistryCollectionPaneSite currentCache;

      public IEnumerable<RoutingDomain> GetPreviousRoutingDomains(Address address) {
        return this.previousCache.CloseConfig(address.ToString());
      }

      public Domain FindCurrentDomain(PackageStackPaneSite item) {
        // ChangeMethod maps an address to its Domain in the new cache.
        return currentCache.ChangeMethod(item.Address);
      }

      public IEnumerable<RoutingDomain> GetCurrentRoutingDomains(Domain domain) {
        return currentCache.CloseConfig(domain.Address.ToString());
      }
    }
  }
}
