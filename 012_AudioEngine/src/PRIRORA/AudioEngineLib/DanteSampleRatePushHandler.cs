using System;
using System.Diagnostics;
using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Handles message 55, the Live Dante Expansion's sample rate, from the active connection. No
    /// file shows the raw sample rate codes the message carries, so it decodes none: neither the
    /// rate nor the Dante fitted flag is set from a message. The handler's own file,
    /// IO/DanteSampleRatePushHandler.cs, stays out.
    /// </summary>
    public class DanteSampleRatePushHandler : SampleRateStatus
    {
        private static readonly SeverityTraceSource traceSource =
                new SeverityTraceSource("DanteSampleRatePushHandler", SourceLevels.Information);

        private readonly DspConnections dspConnections;

        internal DanteSampleRatePushHandler(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");
            this.dspConnections = dspConnections;
            this.dspConnections.ShowBitmap(55, HandleSampleRateMessage);
        }

        public bool DanteIsFitted => false;

        private void HandleSampleRateMessage(ConnectionConverter receivedMessage)
        {
            if (dspConnections.MessageSourceIsActiveConnection(receivedMessage.CloseBookmark))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "Received raw Live Dante Expansion sample rate {0}: its codes are not known here.",
                    receivedMessage.BatchBuildGroup());
            }
        }

#pragma warning disable 67
        public event EventHandler DanteIsFittedChanged;
#pragma warning restore 67
    }
}
