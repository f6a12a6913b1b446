/*
 * Presents the sync card as a timecode port. It registers itself with the TimecodePortManager when
 * constructed, forwards frame-rate and source changes to the card, and turns timecode data from
 * the card into port events. Frame-rate changes are allowed only while the source is Internal, and
 * only for a single rate among the card's supported internal rates. Setters commit local state and
 * raise FrameRateChanged or TimecodeSourceChanged only after the card accepts the request;
 * incoming data also updates the frame rate and raises the value events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    class SyncCardTimecodePort : ITimecodePort
    {
        private TimecodeSourceNames currentSource;
        private readonly eFrameRate internalFrameRates;
        private CFrameRate currentFrameRate = CFrameRate.DefaultFrameRate;
        private Timecode lastTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");
        private readonly string portName;
        private readonly TimecodeSourceNames validSources;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;
        private readonly bool lastTimecodeWasMmcLocate;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardAdaptor.TimecodePort");

        public SyncCardTimecodePort(string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            TimecodePortUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            this.portName = portName;
            this.adapter = adapter;

            this.currentSource = SyncCardConstants.DefaultTimecodeSource;
            // The supported internal rates are OR-ed into one flag set, starting from Unknown; two
            // supported rates give a value with both flags set, which
            // FrameRatesAvailableInCurrentSource returns while the source is Internal.
            internalFrameRates = SyncCardConstants.SupportedInternalFrameRates.Aggregate(eFrameRate.Unknown, (current, rate) => current | rate);

            validSources = SyncCardConstants.SupportedSourceNames;

            // Added last, so the manager receives the port only after every field is set.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        public int TimecodePortUid { get; }
        public string TimecodePortName => portName;

        public CFrameRate CurrentFrameRate => currentFrameRate;
        public bool LastTimecodeWasMmcLocate => lastTimecodeWasMmcLocate;

        public bool TrySetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TrySetFrameRate: No FrameRate value available");
                return false;
            }

            // The source check comes before the single-rate check, so with any source other than
            // Internal the request fails here, whatever the rate.
            var frameRatesAvailableInCurrentSource = FrameRatesAvailableInCurrentSource();
            if (frameRatesAvailableInCurrentSource == eFrameRate.Unknown)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "TrySetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            var frameRateEnum = frameRate.ToEnum();
            if (!frameRateEnum.HasSingleValue())
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TrySetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            if (!frameRatesAvailableInCurrentSource.HasValue(frameRateEnum))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "TrySetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            // A null SyncCard is handled like a refused send: the method returns false without
            // tracing.
            if (!(adapter.SyncCard?.SendFrameRate(frameRateEnum) ?? false))
            {
                return false;
            }

            // The rate is stored and FrameRateChanged raised only once the card accepts it.
            currentFrameRate = frameRate;
            FrameRateChanged?.Invoke(this, frameRate);
            return true;
        }

        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;
        public event EventHandler<CFrameRate> FrameRateChanged;
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;
        public event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged;

        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Only Internal exposes rates; every other source gets Unknown, which TrySetFrameRate
            // reads as "changes not allowed".
            return CurrentSource != TimecodeSourceNames.Internal ? eFrameRate.Unknown : internalFrameRates;
        }

        public TimecodeSourceNames ValidSources => validSources;

        public TimecodeSourceNames CurrentSource
        {
            get { return currentSource; }
            set
            {
                // The stored source changes only if the card accepts the new one; on failure the
                // old value stays and only a warning is traced, so reading the property back shows
                // whether the set worked.
                if (TrySendSource(value))
                {
                    currentSource = value;
                    // ValidFrameRates is computed after currentSource is updated, so switching to
                    // Internal reports the internal rates.
                    var timecodeSourceValueEventArgs = new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, currentSource))
                    {
                        ValidFrameRates = FrameRatesAvailableInCurrentSource()
                    };
                    TimecodeSourceChanged?.Invoke(this, timecodeSourceValueEventArgs);
                }
                else
                    trace.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source.");
            }
        }

        private bool TrySendSource(TimecodeSourceNames source)
        {
            // Sources outside SupportedSourceNames are rejected without contacting the card.
            if (!source.ValidSourceToSet(SyncCardConstants.SupportedSourceNames))
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"SetSource: Invalid source to set [{source}]");
                return false;
            }

            return adapter.SyncCard?.SendTimecodeSource(source) ?? false;
        }

        public void OnTimecodeDataReceived(object sender, TimecodeDataEventArgs e)
        {
            // A repeated value is dropped before any frame-rate update or event.
            if (e.Timecode == lastTimecode)
                return;

            // The rate reported by the card replaces the local rate and raises FrameRateChanged
            // even though TrySetFrameRate was not called.
            if (e.FrameRate != currentFrameRate)
            {
                currentFrameRate = e.FrameRate;

                FrameRateChanged?.Invoke(this, currentFrameRate);
            }

            // The same cloned value goes to both events and becomes lastTimecode for the next
            // repeat check.
            var timecodeValue = (Timecode) e.Timecode.Clone();
            NewTimecodeValueWithFrameRateArrived?.Invoke(this, new TimecodeValueEventArgs(new TimeFromTimecode(e.FrameRate, timecodeValue)));
            NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(timecodeValue));

            lastTimecode = timecodeValue;
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine($"{indent}Port UID: {TimecodePortUid}");
            Console.WriteLine(indent + "Port name: \"" + TimecodePortName + "\"");
            Console.WriteLine($"{indent}Current frame rate: {currentFrameRate}");
            Console.WriteLine($"{indent}Current timecode source: {this.currentSource}");
            Console.WriteLine($"{indent}Valid timecode sources: [{ValidSources}]");
            Console.WriteLine($"{indent}Frame rates supported by internal source: [{internalFrameRates}]");
            Console.WriteLine(indent + "Last timecode value received: " + (lastTimecode?.ToString() ?? "Nothing received"));
        }
    }
}
