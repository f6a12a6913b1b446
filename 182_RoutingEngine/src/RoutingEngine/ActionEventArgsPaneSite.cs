/*
 * Keeps a set of routing subjects together with a cache of routing domains built from them.
 * Assigning AttachAssistant stores the subjects and immediately calls DisableNode, which feeds
 * each subject's Domain value to the injected factory and wraps the result in a new
 * RegistryCollectionPaneSite, or clears the cache when there are no subjects. AttachContext totals
 * the domains the subjects span, using the context's domain lookup. Dispose clears the subjects,
 * the cache and the factory.
 */
namespace PRIRORA.RoutingEngine {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;

  public class ActionEventArgsPaneSite : IDisposable {
    private readonly DeploymentStreamPaneSite.PackageSetPaneSite context;
    private ActivitySerializerPaneSite.FileListPaneSite domainCollectionFactory;
    private ServerProviderPaneSite routingSubjects;
    private RegistryCollectionPaneSite domainsCache;

    internal ActionEventArgsPaneSite(DeploymentStreamPaneSite.PackageSetPaneSite context, ActivitySerializerPaneSite.FileListPaneSite domainCollectionFactory) {
      this.context = context;
      this.domainCollectionFactory = domainCollectionFactory;
    }

    private DeploymentStreamPaneSite.PackageSetPaneSite Context {
      get { return context; }
    }

    internal ServerProviderPaneSite AttachAssistant {
      get {
        return routingSubjects;
      }

      set {
        ((TraceSource)Context.RebuildStore).TraceEvent(TraceEventType.Information, 0, "SessionResources.set_RoutingSubjects");
        routingSubjects = value;
        // Rebuilding here keeps DomainsCache in step with the subjects; assigning null leaves the
        // cache null.
        DisableNode();
      }
    }

    public RoutingSubject[] DisconnectServer {
      get {
        var subjects = AttachAssistant; return subjects == null ? null : subjects.DisconnectServer;
      }
    }

    public ushort AttachContext() {
      var counter = new SubDomainCounter();
      counter.domains = Context.DisconnectServer;

      if (counter.domains == null) {
        throw new InvalidOperationException("Context has not provided a means to look-up domains.");
      }

      var subjects = routingSubjects;
      // Each subject entry adds its sub-domain count, or 1 when it has none, so entries with 3 and
      // 0 sub-domains give 3 + 1 = 4; having no subjects gives 0.
      return subjects == null ? (ushort)0 : (ushort)subjects.Aggregate(0, counter.Add);
    }

    internal RegistryCollectionPaneSite DomainsCache {
      get {
        return domainsCache;
      }

      private set {
        domainsCache = value;
      }
    }

    public RoutingDomain[] CloseConfig {
      get {
        var cache = DomainsCache;
        return cache == null ? null : cache.ToArray();
      }
    }

    internal RegistryCollectionPaneSite DisableNode() {
      ((TraceSource)Context.RebuildStore).TraceEvent(TraceEventType.Information, 0, "SessionResources.RebuildRoutingDomainsCache");
      var domains = CreateDomainCollection();
      return DomainsCache = domains != null ? new RegistryCollectionPaneSite(domains) : null;
    }

    private ActivitySerializerPaneSite CreateDomainCollection() {
      var subjects = AttachAssistant;
      if (subjects == null) { return null; }
      return domainCollectionFactory(from t in subjects select t.Value);
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    ~ActionEventArgsPaneSite() {
      // Passes false, so the finalizer clears nothing.
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the routing subjects and the routing domains cache.
    /// </summary>
    /// <param name="disposing">True when called from Dispose.</param>
    private void Dispose(Boolean disposing) {
      if (disposing) {
        // Going through the setter also traces the change and rebuilds, which here sets the cache
        // to null.
        AttachAssistant = null;
        DomainsCache = null;
        domainCollectionFactory = null;
      }
    }

    /// <summary>
    /// Carries the domain lookup so that Add can be passed straight to Aggregate as the
    /// accumulator.
    /// </summary>
    private sealed class SubDomainCounter {
      public IManagesDomains domains;

      public Int32 Add(Int32 total, KeyValuePair<RoutingSubject, Domain> entry) {
        var subDomains = this.domains.GetSubDomains(entry.Value.Address);
        return total + (subDomains.Length > 0 ? subDomains.Length : 1);
      }
    }
  }
}
