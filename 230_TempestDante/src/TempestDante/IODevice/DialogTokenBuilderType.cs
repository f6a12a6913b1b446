/*
 * Serves as the network activity handler for browsing. It traces each node event, and for detected
 * or modified nodes it passes the node's device to the reference manager's DetachMethod. Removed
 * nodes are only traced.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DialogTokenBuilderType : IHandlesNetworkActivity
    {
        private readonly AssistantServiceBuilderType _referenceManager;

        [ImportingConstructor]
        private DialogTokenBuilderType(AssistantServiceBuilderType referenceManager)
        {
            _referenceManager = referenceManager;
        }


        private static readonly SeverityTraceSource BrowseTrace =
          new SeverityTraceSource(
            @"TempestDante.IODevice.BrowseHandling.NetworkActivityHandler", true);


        void IHandlesNetworkActivity.ProcessNodeDetected(
            NodeSpecification node)
        {
            BrowseTrace.TraceEvent(TraceEventType.Information, 0, "{0} detected.", node);

            _referenceManager.DetachMethod(node.Device);
        }


        void IHandlesNetworkActivity.ProcessNodeModified(
            NodeSpecification node)
        {
            BrowseTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} modified.", node);

            // A modified node takes the same path as a new one, so its device is processed again.
            _referenceManager.DetachMethod(node.Device);
        }


        void IHandlesNetworkActivity.ProcessNodeRemoved(
            NodeSpecification node)
        {
            // Removal only traces and makes no call to the reference manager.
            BrowseTrace.TraceEvent(TraceEventType.Information, 0, "{0} removed.", node);
        }
    }
}
