/*
 * Presents the sync card as a timecode port. The port registers itself with the
 * TimecodePortManager when it is built. Frame rate and source changes are sent to the card through
 * the adapter, and the local state changes and events fire only when the card accepts. Incoming
 * timecode data from OnTimecodeDataReceived is filtered against the last value, updates the frame
 * rate if it differs, and is raised on both timecode events as one shared clone.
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
    internal class SyncCardTimecodePort : ITimecodePort
    {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardAdaptor.TimecodePort");

        /// <summary>
        /// Not assigned in the constructor, so it has no rate until SetFrameRate succeeds or
        /// timecode data arrives with one.
        /// </summary>
        CFrameRate frameRate;
        /// <summary>
        /// Starts at SyncCardConstants.DefaultTimecodeSource and changes only when the card accepts
        /// a new source through the CurrentSource setter.
        /// </summary>
        TimecodeSourceNames currentSource;

        public int TimecodePortUid
        {
            get
            {
                return portUid;
            }
        }

        public string TimecodePortName
        {
            get
            {
                return portName;
            }
        }

        public CFrameRate CurrentFrameRate
        {
            get
            {
                return frameRate;
            }
        }

        /// <summary>
        /// The new rate is stored and FrameRateChanged is raised only once the card accepts it.
        /// </summary>
        public bool SetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: No FrameRate value available");
                return false;
            }

            // Only the internal source exposes rates, so with any other source every request is
            // refused here.
            var framerateAvailable = FrameRatesAvailableInCurrentSource();

            if (framerateAvailable == eFrameRate.NONE)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            var frameRateAsEnum = frameRate.ToEnum();

            // The flags value must carry exactly one rate, so a value that combines two rates is
            // rejected.
            if (!frameRateAsEnum.HasSingleValue())
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            // The single rate must be one of the bits in internalFrameRates.
            if (!framerateAvailable.HasValue(frameRateAsEnum))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetFrameRate: FrameRate requested not available in current source");
                return false;
            }
                
            // A missing SyncCard and a refused send both return false and leave frameRate
            // unchanged.
            if (!(adapter.SyncCard?.SendFrameRate(frameRateAsEnum) ?? false))
            {
                return false;
            }

            this.frameRate = frameRate;

            if (FrameRateChanged != null)
            {
                FrameRateChanged(this, frameRate);
            }

            return true;
        }

        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;
        public event EventHandler<CFrameRate> FrameRateChanged;
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;

        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Returns the combined internal rate mask for the internal source, and NONE for every
            // other source.
            return CurrentSource == TimecodeSourceNames.INTERNAL ? internalFrameRates : eFrameRate.NONE;
        }

        public TimecodeSourceNames ValidSources
        {
            get
            {
                return validSources;
            }
        }

        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return currentSource;
            }
            set
            {
                // SetSource validates the value and sends it to the card. Only when it succeeds is
                // the value stored and the event raised.
                if (SetSource(value))
                {
                    currentSource = value;

                    var args = new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, currentSource));
                    // This is computed after currentSource is assigned, because
                    // FrameRatesAvailableInCurrentSource reads CurrentSource and must report the
                    // rates of the new source.
                    args.ValidFrameRates = FrameRatesAvailableInCurrentSource();
                    if (TimecodeSourceChanged != null)
                    {
                        TimecodeSourceChanged(this, args);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source.");
                }
            }
        }

        readonly TimecodeSourceNames validSources;

        /// <summary>
        /// Seed value for the duplicate check in OnTimecodeDataReceived, before any data has
        /// arrived.
        /// </summary>
        Timecode lastTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        bool SetSource(TimecodeSourceNames source)
        {
            // Sources outside SyncCardConstants.SupportedSourceNames are rejected without
            // contacting the card.
            if (!TimecodeSourceNamesHelper.ValidSourceToSet(source, SyncCardConstants.SupportedSourceNames))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("SetSource: Invalid source to set [{0}]", source));
                return false;
            }

            return adapter.SyncCard?.SendTimecodeSource(source) ?? false;
        }

        public void OnTimecodeDataReceived(object sender, TimecodeDataEventArgs e)
        {
            // A repeated timecode returns at once, so a frame rate change carried with it is not
            // seen until the timecode differs.
            if (e.Timecode == lastTimecode)
                return;

            // The frame rate was changed from the SyncCard emulator
            if (e.FrameRate != frameRate)
            {
                // A rate reported by the card is taken as it is, without checking it against
                // internalFrameRates.
                frameRate = e.FrameRate;
                if (FrameRateChanged != null)
                {
                    FrameRateChanged(this, frameRate);
                }
            }

            // One clone is passed to both events and then stored as lastTimecode, so later
            // comparisons use the value that was raised.
            var timecodeCopy = (Timecode)e.Timecode.Clone();
            if (NewTimecodeValueWithFrameRateArrived != null)
            {
                NewTimecodeValueWithFrameRateArrived(this, new TimecodeValueEventArgs(new TimeFromTimecode(e.FrameRate, timecodeCopy)));
            }
            if (NewTimecodeValueArrived != null)
            {
                NewTimecodeValueArrived(this, new TimecodeInputEventArgs(timecodeCopy));
            }
            lastTimecode = timecodeCopy;
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine("{0}Port UID: {1}", indent, TimecodePortUid);
            Console.WriteLine("{0}Port name: \"{1}\"", indent, TimecodePortName);
            Console.WriteLine("{0}Current frame rate: {1}", indent, frameRate);
            Console.WriteLine("{0}Current timecode source: {1}", indent, currentSource);
            Console.WriteLine("{0}Valid timecode sources: [{1}]", indent, ValidSources);
            Console.WriteLine("{0}Frame rates supported by internal source: [{1}]", indent, internalFrameRates);
            Console.WriteLine("{0}Last timecode value received: {1}", indent, lastTimecode != null ? lastTimecode.ToString() : "Nothing received");
        }

        readonly int portUid;
        readonly string portName;
        readonly eFrameRate internalFrameRates;
        readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        public SyncCardTimecodePort(string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            // The UID is requested before registration so that TimecodePortUid is set when the
            // manager receives the port.
            portUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            this.portName = portName;
            this.adapter = adapter;
            currentSource = SyncCardConstants.DefaultTimecodeSource;
            // Combines the supported rates into one flags mask with OR, so rates A and B give A|B.
            // An empty list gives NONE, and then SetFrameRate refuses every rate.
            internalFrameRates = SyncCardConstants.SupportedInternalFrameRates.Aggregate(eFrameRate.NONE, (all, rate) => all | rate);
            validSources = SyncCardConstants.SupportedSourceNames;
            // Runs last, after every field is assigned, so the manager receives a fully
            // initialised port.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }


    }
}
