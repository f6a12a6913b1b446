/*
 * Presents a sync card as a timecode port. At construction it takes a new uid from the
 * TimecodePortManager singleton and adds itself there. It forwards frame-rate and source requests
 * to the adapter's sync card and raises events for incoming timecode. SetFrameRate succeeds only
 * when the current source is Internal, the rate is a single flag within the supported internal
 * rates, and the card accepts it. Setting CurrentSource stores the value and raises
 * TimecodeSourceChanged only when the card accepts it. OnTimecodeDataArrived drops repeats of the
 * last value, reports a frame-rate change first, and then publishes a copy of the timecode on two
 * events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SyncCardAdapter
{
    internal class TimecodePort : ITimecodePort
    {
        /// <summary>
        /// Starts at the default source and changes only through the CurrentSource setter after the
        /// card accepts the new source.
        /// </summary>
        private TimecodeSourceNames currentSource;
        /// <summary>
        /// Null until a rate is set through SetFrameRate or arrives with timecode data.
        /// </summary>
        private CFrameRate currentFrameRate;

        /// <summary>
        /// Seeded with a zero timecode at the default rate rather than null, so the first repeat
        /// check in OnTimecodeDataArrived has a value to compare with.
        /// </summary>
        private Timecode lastTimecode =
            new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        private readonly eFrameRate internalFrameRates;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SyncCardAdaptor.TimecodePort");
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;
        private readonly TimecodeSourceNames validSources;
        private readonly int portUid;
        private readonly string portName;

        public TimecodePort(string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            portUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            this.portName = portName;
            this.adapter = adapter;
            currentSource = SyncCardConstants.DefaultTimecodeSource;
            // ORs every supported internal rate into one flag set, starting from NoRate. For
            // example, two supported rates A and B give A|B.
            internalFrameRates = SyncCardConstants.SupportedInternalFrameRates.Aggregate(eFrameRate.NoRate, (a, b) => a |= b);
            validSources = SyncCardConstants.SupportedSourceNames;
            // The port is added to the manager last, after every field has been set.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        #region ITimecodePort Members
        public int TimecodePortUid { get { return portUid; } }
        public string TimecodePortName { get { return portName; } }
        public CFrameRate CurrentFrameRate { get { return currentFrameRate; } }

        public bool SetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: No FrameRate value available");
                return false;
            }

            //get the current source valid frame rate value
            eFrameRate rateAllowedInCurrentSource = FrameRatesAvailableInCurrentSource();
            // Any source other than Internal lands here, because
            // FrameRatesAvailableInCurrentSource returns NoRate for it.
            if (rateAllowedInCurrentSource == eFrameRate.NoRate)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "SetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }
            eFrameRate frameRateEnum = frameRate.ToEnum();
            // Exactly one flag is required, so the card is only ever asked for a single rate.
            if (!frameRateEnum.HasSingleValue())
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "SetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }
            if (!rateAllowedInCurrentSource.HasValue(frameRateEnum))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "SetFrameRate: FrameRate requested not available in current source");
                return false;
            }
            // With no sync card, the conditional call yields null, which is not true, so the
            // request fails the same way as a refusal by the card.
            if (adapter.SyncCard?.SendFrameRate(frameRateEnum) != true)
                return false;
            // The rate is stored and FrameRateChanged raised only after the card accepts it.
            currentFrameRate = frameRate;
            FrameRateChanged?.Invoke(this, frameRate);
            return true;
        }
        #endregion

        #region ITimecodePort Members

        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;

        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;

        public event EventHandler<CFrameRate> FrameRateChanged;

        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;

        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            if (CurrentSource == TimecodeSourceNames.Internal)
                return internalFrameRates;

            return eFrameRate.NoRate;
        }

        public TimecodeSourceNames ValidSources { get { return validSources; } }

        public TimecodeSourceNames CurrentSource
        {
            get { return currentSource; }

            set
            {
                // On failure the old source stays in place, no event is raised, and only a warning
                // is logged.
                if (SetSource(value))
                {
                    currentSource = value;
                    // The event carries the rates allowed by the new source, for example NoRate
                    // after switching away from Internal.
                    var args = new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName,
                        currentSource)) {ValidFrameRates = FrameRatesAvailableInCurrentSource()};
                    TimecodeSourceChanged?.Invoke(this, args);
                }
                else
                    Log.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source.");
            }
        }

        private bool SetSource(TimecodeSourceNames source)
        {
            // The source is checked against the supported names before the card is contacted.
            if (!source.ValidSourceToSet(SyncCardConstants.SupportedSourceNames))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("SetSource: Invalid source to set [{0}]", source));
                return false;
            }
            // Uses the same null handling as SetFrameRate, so a missing card yields false.
            return adapter.SyncCard?.SendTimecodeSource(source) == true;
        }
        #endregion

        #region Call-back methods

        public void OnTimecodeDataArrived(object sender, TimecodeDataEventArgs e)
        {
            // A repeated value returns early, so no event is raised and lastTimecode is left
            // unchanged.
            if (e.Timecode == lastTimecode)
                return;
            // A rate arriving with the data replaces any rate set through SetFrameRate, and
            // FrameRateChanged is raised before the timecode events.
            if (e.FrameRate != currentFrameRate)
            {
                currentFrameRate = e.FrameRate;
                FrameRateChanged?.Invoke(this, currentFrameRate);
            }

            // One clone is published on both events and then kept as lastTimecode for the next
            // repeat check.
            var value = (Timecode) e.Timecode.Clone();
            NewTimecodeValueWithFrameRateArrived?.Invoke(this, new TimecodeValueEventArgs(new TimeFromTimecode(e.FrameRate, value)));
            NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(value));

            lastTimecode = value;
        }

        public void ShowConnection(string indent)
        {
            Console.WriteLine("{0}Port UID: {1}", indent, TimecodePortUid);
            Console.WriteLine("{0}Port name: \"{1}\"", indent, TimecodePortName);
            Console.WriteLine("{0}Current frame rate: {1}", indent, currentFrameRate);
            Console.WriteLine("{0}Current timecode source: {1}", indent, currentSource);
            Console.WriteLine("{0}Valid timecode sources: [{1}]", indent, ValidSources);
            Console.WriteLine("{0}Frame rates supported by internal source: [{1}]", indent, internalFrameRates);
            Console.WriteLine("{0}Last timecode value received: {1}", indent,
                lastTimecode?.ToString() ?? "Nothing received");
        }
        #endregion
    }
}
