/*
 * Implements SymbolManager explicitly for one node by forwarding each call to an AssistantStack,
 * passing the stored node ID where the call takes one. Each method also writes a Verbose trace.
 * Callers reach these members only through a SymbolManager reference.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class StreamResolver : SymbolManager
    {
        private readonly AssistantStack emulatorObj;
        private readonly int nodeID;

        public StreamResolver(AssistantStack activeSession, int parentLock)
        {
            emulatorObj = activeSession;
            nodeID = parentLock;
        }

        /// <summary>
        /// Forwards the regularity and index to CleanConnection without the node ID, which appears
        /// only in the trace.
        /// </summary>
        bool SymbolManager.CloneControl(AssignerRegularity activeSession, int parentLock)
        {
            var result = emulatorObj.CleanConnection(activeSession, parentLock);
            _log.TraceEvent(TraceEventType.Verbose, 0, "IsConfiguredToUseBus called for index \"{0}\", dest {1} {2}. result {3}", nodeID, activeSession, parentLock, result);
            return result;
        }

        int? SymbolManager.SortTextFile()
        {
            var result = emulatorObj.CleanDeployment(nodeID);
            _log.TraceEvent(TraceEventType.Verbose, 0, "GetFeedSlot called for \"{0}. slot {1}\"", nodeID, result);
            return result;
        }

        void SymbolManager.RemoveToolbox()
        {
            _log.TraceEvent(TraceEventType.Verbose, 0, "ClearSolo called for \"{0}\"", nodeID);
            emulatorObj.RemoveToolbox();
        }

        /// <summary>
        /// Only writes a trace; the result is always null.
        /// </summary>
        IPannerGains SymbolManager.Rebuild()
        {
            _log.TraceEvent(TraceEventType.Verbose, 0, "GetPanner called for \"{0}\"", nodeID);
            return null;
        }

        /// <summary>
        /// Not cached: each read calls DetachAddin with the node ID, and this getter writes no
        /// trace.
        /// </summary>
        FormatComponent SymbolManager.SaveDrive => emulatorObj.DetachAddin(nodeID);

        private static readonly SeverityTraceSource _log = new SeverityTraceSource("DownMixerSolo");
    }
}
