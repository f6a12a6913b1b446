/*
 * Receives network node notifications through an explicit IHandlesNetworkActivity implementation
 * and routes them into driver handling. Detected and modified nodes follow the same path: each
 * passes its Device to the shared NodeStreamActivityService, which updates or builds the matching
 * drivers. The only difference between those two cases is the trace level used. The handler is
 * supplied once through the importing constructor and kept for the object's lifetime.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OutlineProviderActivityService : IHandlesNetworkActivity
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.NetworkActivityHandler");
        private readonly NodeStreamActivityService browsedDeviceHandler;
        [ImportingConstructor]
        private OutlineProviderActivityService(NodeStreamActivityService handler)
        {
            browsedDeviceHandler = handler;
        }
        void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification node)
        {
            OutlineProviderActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                "{0} detected.", node);

            browsedDeviceHandler.IncreaseAction(node.Device);
        }
        void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification node)
        {
            OutlineProviderActivityService.trace.TraceEvent(TraceEventType.Verbose, 0,
                "{0} modified.", node);

            browsedDeviceHandler.IncreaseAction(node.Device);
        }
        /// <summary>
        /// Removal is only traced: no driver is updated, unregistered or destroyed here.
        /// </summary>
        void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification node)
        {
            OutlineProviderActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                "{0} removed.", node);
        }
    }
}
