/*
 * Provides one shared, MEF-exported service that creates or removes a route from a source address
 * to a destination address. Both public methods follow the same steps. They resolve the source
 * through EditDrive.DisconnectAspect and the destination through EditDrive.QuoteReference, and
 * each lookup also returns an integer id. They then call the destination's SourceSummer with the
 * source and its id wrapped in a FormQueueServerLayout, plus the destination id. Each failure is
 * traced as an error and mapped to a Result, and success is traced at Verbose level.
 */
using System.ComponentModel.Composition ;
using System.Diagnostics ;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor ;
using PRIRORA.RoutingEngine ;
using PRIRORA.Severity ;

namespace MidiIO
{
  /// <summary>
  /// Shared creation means the container builds one instance and gives it to every importer.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  sealed class PartitionManagerServerLayout
    : ActionDesignerServerLayout<SelectionStackServerLayout, MenuManagerServerLayout>
  {
    /// <summary>
    /// Only the MEF container can call this private constructor, and it passes both imports
    /// straight to the base class.
    /// </summary>
    [ImportingConstructor]
    private PartitionManagerServerLayout(
      [Import] BuilderStreamServerLayout nextPropStore,
      [Import] Router syncObjectCache)
      : base(nextPropStore, syncObjectCache)
    {
    }

    /// <summary>
    /// A single static trace source serves every instance, and the base class reaches it through
    /// the UncheckMethod override below.
    /// </summary>
    private static readonly SeverityTraceSource wrapperDisposed
      = new SeverityTraceSource("MidiIO.MidiSignalRouter", true) ;

    protected override SeverityTraceSource UncheckMethod {
      get {
        return wrapperDisposed ;
      }
    }

    /// <summary>
    /// The source is resolved before the destination, so when both addresses fail only
    /// FailSourceNotFound is returned and only the source error is traced.
    /// </summary>
    public Result AttachNode(Address nextPropStore, Address syncObjectCache)
    {
      int syncObjectCacheId ;
      SelectionStackServerLayout keywordsDisposed
        = EditDrive.DisconnectAspect.SortReference(nextPropStore, out syncObjectCacheId) ;
      if (keywordsDisposed == null) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".",
          nextPropStore) ;
        return Result.FailSourceNotFound ;
      }
      int pathCacheId ;
      MenuManagerServerLayout pathCache
        = EditDrive.QuoteReference.SortReference(syncObjectCache, out pathCacheId) ;
      if (pathCache == null) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".",
          syncObjectCache) ;
        return Result.FailDestNotFound ;
      }
      // The source id obtained from the first lookup travels inside the wrapper together with the
      // source, while the destination id is passed as a separate argument, and a false return
      // means the destination refused the subscription.
      if (! pathCache.SourceSummer.UncheckMethod(
            new FormQueueServerLayout<SelectionStackServerLayout>(
              keywordsDisposed, syncObjectCacheId),
            pathCacheId)) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"",
          pathCache, keywordsDisposed) ;
        return Result.FailCannotSubscribe ;
      }

      wrapperDisposed.TraceEvent(
        TraceEventType.Verbose,
        0,
        "RouteSourceToDest: Routed \"{0}\" to \"{1}\"",
        keywordsDisposed, pathCache) ;
      return Result.SuccessSubscribed ;
    }

    /// <summary>
    /// ShowXmlFile mirrors AttachNode step for step but calls GenerateDockingPane instead, and it
    /// returns the same Result codes, FailCannotSubscribe and SuccessSubscribed, that AttachNode
    /// uses.
    /// </summary>
    public Result ShowXmlFile(Address nextPropStore, Address syncObjectCache)
    {
      int syncObjectCacheId ;
      SelectionStackServerLayout keywordsDisposed
        = EditDrive.DisconnectAspect.SortReference(nextPropStore, out syncObjectCacheId) ;
      if (keywordsDisposed == null) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".",
          nextPropStore) ;
        return Result.FailSourceNotFound ;
      }
      int pathCacheId ;
      MenuManagerServerLayout pathCache
        = EditDrive.QuoteReference.SortReference(syncObjectCache, out pathCacheId) ;
      if (pathCache == null) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".",
          syncObjectCache) ;
        return Result.FailDestNotFound ;
      }
      // The wrapper is built exactly as in AttachNode, with the same source, source id and
      // destination id.
      if (! pathCache.SourceSummer.GenerateDockingPane(
            new FormQueueServerLayout<SelectionStackServerLayout>(
              keywordsDisposed, syncObjectCacheId),
            pathCacheId)) {
        wrapperDisposed.TraceEvent(
          TraceEventType.Error,
          0,
          "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"",
          keywordsDisposed, pathCache) ;
        return Result.FailCannotSubscribe ;
      }

      wrapperDisposed.TraceEvent(
        TraceEventType.Verbose,
        0,
        "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"",
        keywordsDisposed, pathCache) ;
      return Result.SuccessSubscribed ;
    }
  }
}
