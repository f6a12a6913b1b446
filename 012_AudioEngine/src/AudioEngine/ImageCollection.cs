/*
 * Tracks the Dante sample rate that the active endpoint reports in message 55, together with a
 * fitted flag. The rate is stored through the base SortReference, starting at 88.2 kHz. The flag
 * raises firstName only when its value actually changes.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    public class ImageCollection : AspectEventArgsServerLayout
    {
        public const SampleRate nextPropStore = SampleRate.R88Point2;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteSampleRatePushHandler", true);
        private bool isFitted;
        private readonly ActivatorInfo activator;
        private EventHandler isFittedChanged;

        internal ImageCollection(ActivatorInfo activator)
        {
            this.activator = activator;
            SortReference = SampleRate.R88Point2;
            this.activator.TestClient(55, OnSampleRateMessage);
        }

        public bool DisconnectAspect
        {
            get
            {
                return isFitted;
            }
            set
            {
                if(isFitted == value)
                    return;

                Log.TraceEvent(TraceEventType.Verbose, 0, "Setting \"IsFitted\" to {0}", value);

                isFitted = value;
                OnIsFittedChanged();
            }
        }

        private void OnSampleRateMessage(PathList message)
        {
            // Messages from a non-active endpoint are ignored, so only the active rank drives the
            // rate.
            if (!activator.DisposeOutline(message.DisposeWindow)) return;

            var sampleRateId = message.IncreaseWindow();
            var bitmapTypeId = (BitmapDesigner)sampleRateId;

            SampleRate sampleRate;
            // Ids missing from the PluginStack table are logged and leave both the rate and the
            // fitted flag unchanged.
            if (!bitmapTypeId.LoadPage(out sampleRate))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Received unsupported Dante sample rate ID "+sampleRateId);
                return;
            }
            Log.TraceEvent(TraceEventType.Information, 0, "Received Dante sample rate " + sampleRate);

            // The id mapped to 44.1 kHz counts as not fitted, and every other supported id counts
            // as fitted. The flag is set before the rate, so firstName handlers still see the
            // previous rate.
            DisconnectAspect = bitmapTypeId != BitmapDesigner.nextPropStore;
            SortReference = sampleRate;
        }

        public event EventHandler firstName
        {
            // Same compare-and-swap loop as in EmulatorInfo, keeping concurrent subscriptions from
            // being lost.
            add
            {
                EventHandler comparand;
                var value2 = isFittedChanged;
                do
                {
                    comparand = value2;
                    var value3 = comparand + value;
                    value2 = System.Threading.Interlocked.CompareExchange(ref isFittedChanged, value3, comparand);
                } while (value2 != comparand);
            }
            remove
            {
                EventHandler comparand;
                var value2 = isFittedChanged;
                do
                {
                    comparand = value2;
                    var value3 = comparand - value;
                    value2 = System.Threading.Interlocked.CompareExchange(ref isFittedChanged, value3, comparand);
                } while (value2 != comparand);
            }
        }

        private void OnIsFittedChanged()
        {
            // The local copy guards against an unsubscribe racing the null check.
            var handler = isFittedChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
