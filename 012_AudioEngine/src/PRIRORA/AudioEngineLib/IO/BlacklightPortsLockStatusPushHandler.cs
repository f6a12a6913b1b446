/*
 * Receives the lock status message for Blacklight ports and forwards each port's locked flag, with
 * the sender's redundancy rank, to a HardwareRangeSignalLockUpdateHandler. The handler is attached
 * once through the property, which also tells it how many ports to expect. Until then, messages
 * are still read but nothing is forwarded.
 */
using System.Diagnostics;
using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class BlacklightPortsLockStatusPushHandler
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BlacklightPortsLockStatusPushHandler");

        private  HardwareRangeSignalLockUpdateHandler hardwareRangeSignalLockUpdateHandler;
        private readonly int numPorts;

        internal BlacklightPortsLockStatusPushHandler(DspConnections dspConnections, int portCount)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");

            numPorts = portCount;
            // dspConnections is used only here and is not kept.
            dspConnections.ShowBitmap(69, HandleLockStatusMessage);
        }

        public HardwareRangeSignalLockUpdateHandler HardwareRangeSignalLockUpdateHandler
        {
            get
            {
                return hardwareRangeSignalLockUpdateHandler;
            }

            set
            {
                PriroraAssert.Assert(value != null, "value != null");
                PriroraAssert.Assert(hardwareRangeSignalLockUpdateHandler == null, "m_hardwareRangeSignalLockUpdateHandler == null");
                hardwareRangeSignalLockUpdateHandler = value;
                // Sizes the handler to the port count given at construction.
                hardwareRangeSignalLockUpdateHandler.StatusCount = numPorts;
            }
        }

        private void HandleLockStatusMessage(ConnectionConverter receivedMessage)
        {
            // Every entry is read even when no handler is attached, because each SearchPath call
            // yields the next port's flag. i is the zero-based connector index.
            for (var i = 0; i < numPorts; i++)
            {
                var isLocked = receivedMessage.SearchPath();

                if (HardwareRangeSignalLockUpdateHandler != null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Received status for BL port. Connector index: {0}, Is locked: {1}, DSP redundancy rank: {2}", i, isLocked, receivedMessage.CloseBookmark.DspRedundancyRank);
                    HardwareRangeSignalLockUpdateHandler.ProcessStatusReportedByHardware(i, isLocked, receivedMessage.CloseBookmark.DspRedundancyRank);
                }
            }
        }
    }
}
