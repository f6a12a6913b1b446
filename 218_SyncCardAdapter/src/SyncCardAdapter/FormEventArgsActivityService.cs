/*
 * Exposes the sync card as a timecode port. The port takes a UID from TimecodePortManager and
 * registers itself with that manager when it is constructed. Setting the frame rate or source is
 * checked locally first and then sent to the card. Cached state changes, and events fire, only
 * when the send succeeds. Incoming timecode data arrives through InsertBitmap. Repeated values are
 * dropped there, and changes are passed on as a frame-rate event followed by the two timecode
 * events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    class FormEventArgsActivityService : ITimecodePort
    {

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("SyncCardAdaptor.TimecodePort");

        private TimecodeSourceNames currentSource;
        private CFrameRate currentFrameRate = CFrameRate.DefaultFrameRate;
        /// <summary>
        /// Starts at zero at the default rate, so an incoming zero timecode is treated as a repeat
        /// and is not announced.
        /// </summary>
        private Timecode lastTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        /// <summary>
        /// A bit mask of every rate the internal source supports, not a single rate.
        /// </summary>
        private readonly eFrameRate internalFrameRates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter;
        private readonly int portUid;
        private readonly string portName;
        private readonly TimecodeSourceNames validSources;

        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;
        public event EventHandler<CFrameRate> FrameRateChanged;
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;

        public FormEventArgsActivityService(string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter)
        {
            // The UID is requested before registration so TimecodePortUid is valid when the
            // manager sees the port.
            portUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            this.portName = portName;
            this.syncCardAdapter = syncCardAdapter;
            currentSource = SyncCardConstants.DefaultTimecodeSource;

            // ORs all supported rates into one mask; for example, two flags A and B give A|B, and
            // an empty list gives the zero value.
            internalFrameRates = SyncCardConstants.SupportedInternalFrameRates.Aggregate(default(eFrameRate),
                (rates, rate) => rates | rate);

            validSources = SyncCardConstants.SupportedSourceNames;

            // Registration comes last, after every field is set, because it hands out this partly
            // built object.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        public int TimecodePortUid
        {
            get { return portUid; }
        }

        public string TimecodePortName
        {
            get { return portName; }
        }

        public CFrameRate CurrentFrameRate
        {
            get { return currentFrameRate; }
        }

        public bool TrySetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("{0}: No FrameRate value available", "TrySetFrameRate"));
                return false;
            }

            // Only the Internal source gives a nonzero mask, so any other current source is
            // rejected here.
            var validSets = FrameRatesAvailableInCurrentSource();
            if (validSets == 0)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    string.Format("{0}: Current source does not allow changes to frame rate", "TrySetFrameRate"));
                return false;
            }

            var requestedRate = frameRate.ToEnum();
            // A CFrameRate whose enum form has several flags set cannot be sent to the card as one
            // rate.
            if (!requestedRate.HasSingleValue())
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("{0}: FrameRate variable has multiple rates set", "TrySetFrameRate"));
                return false;
            }

            // The single requested flag must be one of the rates in the current source's mask.
            if (!validSets.HasValue(requestedRate))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    string.Format("{0}: FrameRate requested not available in current source", "TrySetFrameRate"));
                return false;
            }

            // Returns false if there is no card or the card refuses the rate; the cached rate
            // stays unchanged.
            if (!(syncCardAdapter.SyncCard?.SendFrameRate(requestedRate) ?? false))
            {
                return false;
            }

            // The cached rate is updated and FrameRateChanged fires only after the card accepts it.
            currentFrameRate = frameRate;
            FrameRateChanged?.Invoke(this, frameRate);
            return true;
        }

        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Returns the internal mask only while the current source is Internal, and 0 for every
            // other source, which callers treat as "frame rate fixed".
            return CurrentSource == TimecodeSourceNames.Internal ? internalFrameRates : 0;
        }

        public TimecodeSourceNames ValidSources
        {
            get { return validSources; }
        }

        public TimecodeSourceNames CurrentSource
        {
            get { return currentSource; }
            set
            {
                // The card must accept the source first; on failure currentSource and listeners
                // keep the old value.
                if (TrySendSource(value))
                {
                    currentSource = value;
                    // currentSource is assigned first, so ValidFrameRates below reflects the new
                    // source; switching to Internal reports the full internal mask, and any other
                    // source reports 0.
                    var args = new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, currentSource))
                    {
                        ValidFrameRates = FrameRatesAvailableInCurrentSource()
                    };
                    TimecodeSourceChanged?.Invoke(this, args);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source.");
                }
            }
        }

        private bool TrySendSource(TimecodeSourceNames source)
        {
            // Checks against the supported source names before anything is sent to the card.
            if (!source.ValidSourceToSet(SyncCardConstants.SupportedSourceNames))
            {
                Log.TraceEvent(TraceEventType.Error, 0, string.Format("SetSource: Invalid source to set [{0}]", source));
                return false;
            }

            // A missing card counts as a failed send.
            return syncCardAdapter.SyncCard?.SendTimecodeSource(source) ?? false;
        }

        public void InsertBitmap(object sender, TimecodeDataEventArgs e)
        {
            // No sense in updating if we got the same data again/still
            if (e.Timecode == lastTimecode)
            {
                return;
            }

            // Tell the world we got a new frame rate, if needed
            if (e.FrameRate != currentFrameRate)
            {
                currentFrameRate = e.FrameRate;
                FrameRateChanged?.Invoke(this, currentFrameRate);
            }

            // Listeners and lastTimecode get a clone rather than the event's own instance.
            var timecode = (Timecode)e.Timecode.Clone();

            NewTimecodeValueWithFrameRateArrived?.Invoke(
                this,
                new TimecodeValueEventArgs(new TimeFromTimecode(e.FrameRate, timecode)));

            NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(timecode));

            // Updated only after both events are raised; if a handler throws, the same timecode is
            // not treated as a repeat next time.
            lastTimecode = timecode;
        }

        public void HideStream(string indent)
        {
            Console.WriteLine(string.Format("{0}Port UID: {1}", indent, TimecodePortUid));
            Console.WriteLine(string.Format("{0}Port name: \"{1}\"", indent, TimecodePortName));
            Console.WriteLine(string.Format("{0}Current frame rate: {1}", indent, currentFrameRate));
            Console.WriteLine(string.Format("{0}Current timecode source: {1}", indent, currentSource));
            Console.WriteLine(string.Format("{0}Valid timecode sources: [{1}]", indent, ValidSources));
            Console.WriteLine(string.Format("{0}Frame rates supported by internal source: [{1}]", indent, internalFrameRates));
            // Always has a value from construction, so the "Nothing received" fallback is not
            // reached in practice.
            Console.WriteLine(string.Format("{0}Last timecode value received: {1}", indent, lastTimecode?.ToString() ?? "Nothing received"));
        }
    }
}
