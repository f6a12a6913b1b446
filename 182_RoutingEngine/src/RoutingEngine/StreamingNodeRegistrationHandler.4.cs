using System;
using System.Diagnostics;
using System.ComponentModel.Composition;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Handler to automatically create default intra-machine Stream network equipment
  /// relationships when a new <see cref="SolralorHostRegistryTree">host</see> 
  /// is registered to the simulated network.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(SymbolContextStubLoader))]
  internal sealed class StreamingNodeRegistrationHandler : SymbolContextStubLoader
  {
    private readonly FileQueueRegistryTree _relationshipBuilder;

    [ImportingConstructor]
    private StreamingNodeRegistrationHandler(TeltanexFactoryRegistryTree network,
          FileQueueRegistryTree relationshipBuilder)
    {
      // The builder is kept because links are made later in the event handler, not at
      // construction.
      this._relationshipBuilder = relationshipBuilder;
      // Registration and deregistration are handled by separate parts hooked to different events
      // of the same store.
      network.SplitStore.cancelInitialized += this.StreamManager_RegisteredStreamingNode;
    }
    private static readonly SeverityTraceSource _trace = DriveLayoutRegistryTree.urlList;

    /// <summary>
    /// Stream Manager Registered Streaming Node event handler.
    /// </summary>
    /// <param name="sender">Stream Manager</param>
    /// <param name="e">EventArgs</param>
    private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
    {
      ((TraceSource)StreamingNodeRegistrationHandler._trace).TraceEvent(
          TraceEventType.Start,
          0,
          "StreamManager_RegisteredStreamingNode '{0}'.",
          e);

      try
      {
        var newHostID = e.Item;
        // The new host ID is wrapped as an Address, so default links are built for the whole host.
        _relationshipBuilder.InsertPane(new Address(newHostID));
      }
      finally
      {
        ((TraceSource)StreamingNodeRegistrationHandler._trace).TraceEvent(
            TraceEventType.Stop,
            0,
            "StreamManager_RegisteredStreamingNode '{0}'.",
            e);
      }
    }
  }
}
