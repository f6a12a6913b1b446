using System;
using System.Diagnostics;
using AudioEngine;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Listens for the Blacklight ports' device status message (65 from the live cards, 68 from a
    /// broadcast port index). The messages give each device's sample rate in raw codes that no
    /// file shows, so it decodes nothing: no device status is announced and no port has a sample
    /// rate status.
    /// </summary>
    public class BlacklightHardwareStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("BlacklightHardwareStatusPushHandler", SourceLevels.Information);

        private readonly int messageCode;

        internal BlacklightHardwareStatusPushHandler(DspConnections dspConnections, int messageCode)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");
            this.messageCode = messageCode;
            dspConnections.ShowBitmap(messageCode, HandleHCDeviceStatusMessage);
        }

#pragma warning disable 67
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;
#pragma warning restore 67

        internal SampleRateStatus GetSampleRateStatus(RedundancyRank rank, int port)
        {
            return null;
        }

        private void HandleHCDeviceStatusMessage(ConnectionConverter message)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                "Blacklight device status message {0} received: its sample rate codes are not known here.", messageCode);
        }
    }
}
