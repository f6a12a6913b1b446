/*
 * Tracks whether a Dante expansion is fitted and what its sample rate is, using a message received
 * through DspConnections, and exposes both through the inherited SampleRateStatus. Messages from
 * any connection other than the active one are ignored. Raw values that ViewConverter cannot map
 * leave both properties unchanged.
 */
using PRIRORA.AudioEngineLib;
using System;
using System.Diagnostics;
using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace  PRIRORA.AudioEngineLib.IO
{
    public class DanteSampleRatePushHandler : SampleRateStatus
    {
        private static readonly SeverityTraceSource traceSource =
                new SeverityTraceSource("DanteSampleRatePushHandler", SourceLevels.Information);

        private bool danteIsFitted;
        private readonly DspConnections dspConnections;

        internal DanteSampleRatePushHandler(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");
            this.dspConnections = dspConnections;
            this.dspConnections.ShowBitmap(55, HandleSampleRateMessage);
        }

        public bool DanteIsFitted
        {
            get { return danteIsFitted; }
            set
            {
                // Only a real change is traced and raises DanteIsFittedChanged.
                if (danteIsFitted == value)
                {
                    return;
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Setting \"IsFitted\" to {0}", value);
                danteIsFitted = value;
                OnDanteIsFittedChanged();
            }
        }

        private void HandleSampleRateMessage(ConnectionConverter receivedMessage)
        {
            if (dspConnections.MessageSourceIsActiveConnection(receivedMessage.CloseBookmark))
            {
                var incomingSampleRateAsInt = receivedMessage.BatchBuildGroup();
                var viewConverted = (MenuItemHelper)incomingSampleRateAsInt;
                SampleRate sampleRateFromDevice;
                // An unmapped raw value is logged and dropped before anything is updated.
                if (!viewConverted.AddCommand(out sampleRateFromDevice))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw Live Dante Expansion sample rate {0}.", incomingSampleRateAsInt);
                    return;
                }
                
                traceSource.TraceEvent(TraceEventType.Information, 0, "Received Live Dante Expansion sample rate {0}.", sampleRateFromDevice);

                // Only nameToken means not fitted. syncObjectLength and reasonCount also map to
                // NoSampleRate, yet they leave DanteIsFitted true. DanteIsFitted is set before
                // SampleRate, so its listeners still see the previous rate.
                DanteIsFitted = (viewConverted != MenuItemHelper.nameToken);
                SampleRate = sampleRateFromDevice;
            }
        }

        public event EventHandler DanteIsFittedChanged;

        void OnDanteIsFittedChanged()
        {
            DanteIsFittedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
